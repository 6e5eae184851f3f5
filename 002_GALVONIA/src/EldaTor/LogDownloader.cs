/*
 * Fetches log directories from a device in two passes and packs them into a zip file. The first
 * pass lists the root, keeps the requested directories that exist there, and lists each of them
 * and their subdirectories to add up file sizes; finito then raises CalcDone.
 * LogDownloader_CalcDone restores the saved directories and runs the same walk again, this time
 * downloading each file and writing it under the output folder. When that walk runs out, the
 * device status goes into status.txt, every saved file is zipped and deleted, and Done is raised
 * with "finito"; a watchdog can raise Done with "timeout" instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALVONIA.WelraNor.Hermes.FileIO;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;

namespace EldaTor
{
    class LogDownloader
    {
        /// <summary>
        /// The root listing picks which requested directories exist; every later listing walks one
        /// directory.
        /// </summary>
        private enum LS_STATE{
            lsRootDir,
            lsDir
        };
        
        private EventHandler<GenericEventArgs<string>> _done;
        private EventHandler<GenericEventArgs<string>> _calcDone;
        private Device _device;
        private string _currentDir;
        /// <summary>
        /// Holds the requested names until the root listing replaces them with the ones it finds;
        /// afterwards it holds the directories still to list.
        /// </summary>
        private Stack<string> _dirStack = new Stack<string>();
        /// <summary>
        /// Snapshot of the requested directories found at the root, so the download pass can walk
        /// them again after the size pass.
        /// </summary>
        private Stack<string> _dirStackCopy;

        internal GALVONIA.WelraNor.Hermes.FileIO.File fileDescriptor { get { return _fileDescriptor; } set { _fileDescriptor = value; } }
        
        /// <summary>
        /// Each entry is a local path and a zip entry name joined by '|', and compressDir consumes
        /// them.
        /// </summary>
        public Stack<string> _doneStack = new Stack<string>();
        private string _outDir;

        private LS_STATE _lsState;

        private int NUMBYTESREQUESTED = 229;
        private List<byte> _fileData = new List<byte>();

        private string _zipFileName = "logfile.zip";


        internal GALVONIA.WelraNor.Hermes.FileIO.File _fileDescriptor;

        public event EventHandler<GenericEventArgs<string>> Done{
            add { _done+=value; }
            remove { _done-=value; }
        }
        public event EventHandler<GenericEventArgs<string>> CalcDone {
            add { _calcDone += value; }
            remove { _calcDone -= value; }
        }
        private Info _info;

        private int _dirCnt;

        /// <summary>
        /// True during the size pass; nextFile then only counts files and downloads nothing.
        /// </summary>
        bool _calcOnly = true;

        private EldaTor _lib;

        /// <summary>
        /// queued holds the files of the directory being walked; processedSize divided by
        /// calculatedSize gives the download progress.
        /// </summary>
        private struct Info
        {
            public Stack<DirectoryEntry> queued;
            public string currentFilename;
            public long calculatedSize;
            public long processedSize;
        }


        /// <summary>
        /// Only the names in logdirs matter here, because the root listing later keeps the ones it
        /// finds.
        /// </summary>
        public LogDownloader(Device dev, StringCollection logdirs, string outDir, EldaTor lib)
        {
            _lib = lib;
            _device = dev;
            _outDir = outDir;

            _info.queued = new Stack<DirectoryEntry>();

            _dirCnt = logdirs.Count;

            foreach (var sub in logdirs)
            {
                _dirStack.Push(sub);
            }

        }

        /// <summary>
        /// If no directories were requested, nothing starts and only the watchdog can end the run.
        /// </summary>
        public void start()
        {
            _info.calculatedSize = 0;

            // The watchdog raises Done with "timeout" independently of the normal finish; either
            // end removes the handler.
            _device.watchdog.Elapsed += new System.Timers.ElapsedEventHandler(watchdog_Elapsed);
            _device.watchdog.start();

            _lsState = LS_STATE.lsRootDir;

            // Wired here so that the end of the size pass starts the download pass.
            _calcDone += LogDownloader_CalcDone;
            if (_dirStack.Count > 0)
            {
                nextDir();
            }
        }

        /// <summary>
        /// _lsState stays lsDir, so the download pass starts straight from the saved directories
        /// without listing the root again.
        /// </summary>
        void LogDownloader_CalcDone(object sender, GenericEventArgs<string> e)
        {
            Console.WriteLine("************* CALCULATED_SIZE:" + _info.calculatedSize);
            _info.processedSize = 0;
            _dirStack = _dirStackCopy;
            _calcOnly = false;
            if (_dirStack.Count > 0)
            {
                nextDir();
            }
        }

        void watchdog_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _device.watchdog.Elapsed -= watchdog_Elapsed;
            GenericEventArgs<String>.Raise(this._done,this,"timeout");
        }

        /// <summary>
        /// Each directory visit first starts the object from getSimpleUploader for the directory's
        /// '.tag' path, then lists the directory; ls_Done continues the walk. This happens in both
        /// passes.
        /// </summary>
        private void nextDir()
        {
            LS ls;
            if (_lsState == LS_STATE.lsRootDir)
            {
                _currentDir = "";
                ls = new LS(_device, _currentDir);
                ls.Done += ls_Done;
                ls.start();
            }
            else
            {
                if (_dirStack.Count > 0)
                {
                    _currentDir = _dirStack.Pop();
                    var sfu = _lib.getSimpleUploader(_currentDir + "/.tag", _device);
                    sfu.start();
                    ls = new LS(_device, _currentDir);
                    ls.Done += ls_Done;
                    ls.start();
                }
            }
        }

        /// <summary>
        /// At the root, directories are kept only if they were requested. Elsewhere, files other
        /// than '.tag' are queued, and summed during the size pass, while subdirectories are pushed
        /// for a later visit, so the walk covers the whole tree below each requested directory.
        /// </summary>
        void ls_Done(object sender, GenericEventArgs<List<GALVONIA.WelraNor.Hermes.FileIO.DirectoryEntry>> e)
        {
            Stack<string> updirs;
            DirectoryEntry de;

            if (_lsState == LS_STATE.lsRootDir)
            {
                updirs = new Stack<string>();
                foreach (var item in e.Args)
                {
                    de = item;
                    if (de.Type == GALVONIA.WelraNor.Hermes.FileIO.DirEntryType.Directory)
                    {
                        Console.Write(de.Name);
                        if (_dirStack.Contains(de.Name))
                        {
                            updirs.Push(de.Name);
                        }
                    }
                }
                _dirStack = updirs;
                // Taken after the root filter, so the download pass walks only directories that
                // exist. A Stack copied from a Stack reverses its order, so the second pass visits
                // directories in reverse.
                _dirStackCopy = new Stack<string>(_dirStack);
                _lsState = LS_STATE.lsDir;

                // If no requested directory exists, nothing follows: neither CalcDone nor Done is
                // raised except by the watchdog.
                if (_dirStack.Count > 0)
                {
                    nextDir();
                }
            }
            else
            {
                // Replaced for each listing, because the previous directory's files have all been
                // handled by the time the next one is listed.
                _info.queued = new Stack<DirectoryEntry>();
                foreach (var item in e.Args)
                {
                    de = item;
                    if (de.Type == GALVONIA.WelraNor.Hermes.FileIO.DirEntryType.File)
                    {
                        Console.WriteLine("download_COUNT:" + e.Args.Count + "/" + de.Size);
                        if (".tag".Equals(de.Name))
                            continue;

                        _info.queued.Push(de);
                        if (_calcOnly)
                        {
                            _info.calculatedSize += de.Size;
                        }
                    }
                    else
                    {
                        _dirStack.Push(_currentDir + "/" + de.Name);
                    }
                }
                
                if (!processNext()) {
                    finito();
                }
            }

        }
        /// <summary>
        /// In the size pass it pops a file and moves on at once, recursing through processNext once
        /// per file. In the download pass it starts a FileDownloader, whose Done continues the
        /// walk.
        /// </summary>
        private void nextFile()
        {
            if (_info.queued.Count > 0)
            {
                var de = _info.queued.Pop();
                var filename = de.Name;

                var absfile = _currentDir + "/" + filename;

                if (_calcOnly)
                {
                    if (!processNext())
                    {
                        finito();
                    }
                }
                else
                {

                    FileDownloader fd = new FileDownloader(_device, absfile);
                    _device.StatusAdditionalInfo = absfile;

                    fd.Done += downloader_Done;
                    fd.start();
                }
            }
        }

        /// <summary>
        /// Files of the current directory come before further directories. False means the walk is
        /// over, and the caller must then call finito.
        /// </summary>
        private bool processNext()
        {
            if (_info.queued.Count > 0)
            {
                nextFile();
                return true;
            }
            else
            {
                if (_dirStack.Count > 0)
                {
                    nextDir();
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Both passes end here. The download pass asks for the device status and finishes inside
        /// that callback; status.txt is pushed last onto _doneStack, so it becomes the first zip
        /// entry.
        /// </summary>
        private void finito()
        {
            if (_calcOnly)
            {
                GenericEventArgs<String>.Raise(this._calcDone,this,"calcDone");
            }
            else
                _device.requestHermesStatus2(
                    (o, ee) =>
                {
                    Dictionary<string, string> status = ee.Args;
                    var statusfilename = Path.Combine(_outDir, "status.txt");

                    var fw = new StreamWriter(statusfilename);
                    foreach (var item in status)
                    {
                        fw.WriteLine(item.Key + "=" + item.Value);
                    }
                    fw.Close();
                    _doneStack.Push(statusfilename + "|" + Path.GetFileName(statusfilename));

                    compressDir();

                    // Detached before Done so that a later watchdog tick cannot also raise Done
                    // with "timeout".
                    _device.watchdog.Elapsed -= watchdog_Elapsed;
                    GenericEventArgs<String>.Raise(this._done,this,"finito");
                }
            );

        }
        /// <summary>
        /// The downloader's Filepath is joined to the output folder, and the file is written only
        /// if the result stays inside that folder. Progress counts bytes received: 50 of 200
        /// calculated bytes gives 25.
        /// </summary>
        private void downloader_Done(object sender, GenericEventArgs<List<byte>> e)
        {
            string filename = ((FileDownloader)sender).Filepath;
            var dirname = _outDir;

            string fullpath = System.IO.Path.Combine(dirname, filename);

            // Device paths use '/', turned into the local separators before the containment check.
            fullpath = fullpath.Replace('/', Path.DirectorySeparatorChar);
            _info.processedSize += e.Args.Count;

            var pro = _info.processedSize;
            var cal =_info.calculatedSize;
            var progress = (int)(100D * pro / cal);

             _device.Progress =(int)progress;

            if (isInsideOutDir(fullpath))
            {
                file_put_contents(fullpath, e.Args);

                _doneStack.Push(fullpath + "|" + filename);
            }
            else
            {
                Console.WriteLine("skipping file outside output folder: " + filename);
            }

            if (!processNext())
            {
                finito();
            }
        }

        /// <summary>
        /// Writes every saved file into the zip at the highest level, naming each entry by the part
        /// after '|'. Each source file is deleted once copied, and its folder too when left empty;
        /// the output folder holds the zip itself, so it stays.
        /// </summary>
        private void compressDir()
        {
            var fullpath = System.IO.Path.Combine(_outDir, _zipFileName);

            using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(System.IO.File.Create(fullpath)))
            {

                s.SetLevel(9); // 0-9, 9 being the highest level of compression

                byte[] buffer = new byte[4096];
                foreach (var var in _doneStack)
                {
                    var el = var.Split('|');
                    var f = el[0];
                    var name = el[1];
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(name);
                    entry.DateTime = System.DateTime.Now;

                    s.PutNextEntry(entry);

                    using (FileStream fs = System.IO.File.OpenRead(f))
                    {
                        // Using a fixed size buffer here makes no noticeable difference for output
                        // but keeps a lid on memory usage.
                        int sourceBytes;
                        do
                        {
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            // The last Read returns 0 and writes nothing, which ends the loop.
                            s.Write(buffer, 0, sourceBytes);
                        } while (sourceBytes > 0);
                    }
                    System.IO.File.Delete(f);
                    if (Directory.GetFiles(Path.GetDirectoryName(f)).Length == 0)
                    {
                        Directory.Delete(Path.GetDirectoryName(f), true);
                    }
                }

                s.Finish();
                s.Close();
            }
        }

        /// <summary>
        /// Both paths are made absolute first, so '..' segments are resolved before the comparison.
        /// The trailing separator stops a folder such as logs2 from passing as inside logs; case is
        /// ignored.
        /// </summary>
        private bool isInsideOutDir(string path)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(_outDir) ? "." : _outDir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates any missing parent folders and overwrites an existing file.
        /// </summary>
        void file_put_contents(string filename, List<byte> data)
        {
            DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(filename));

            di.Create();
            BinaryWriter bw = new BinaryWriter(System.IO.File.Open(filename, FileMode.Create));
            byte[] buf = data.ToArray();
            bw.Write(buf);
            bw.Close();
        }
    }
}
