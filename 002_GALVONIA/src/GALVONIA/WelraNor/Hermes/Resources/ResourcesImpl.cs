/*
 * Manages the resource set that belongs to one device, with one instance per device kept in a
 * static registry. Init must run first: it fixes the local root directory, and Reset loads record,
 * image and keyboard definitions plus one Forms set per language folder. Download builds a list of
 * local resource files and has ResDownloader stream each one to the device under "res/" in
 * 220-byte chunks. LoadForm parses a form file for the current language, attaches it to the device
 * frontend and tells the device macros to load it. Init and changing Language are refused while
 * the frontend holds any forms.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Forms;
using System.IO;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.Utils.Statistics;
using GALVONIA.WelraNor.Hermes.FileIO;

namespace GALVONIA.WelraNor.Hermes.Resources
{
	internal class ResourcesImpl : IResources
	{
		#region fields

		static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.Hermes.Resources.ResourceImpl");

		/// <summary>
		/// Created on first GetChecksum and disposed and cleared by Reset, so the next checksum
		/// request after a reload builds a new one.
		/// </summary>
		ClientChecksum _checksum = null;

		/// <summary>
		/// Shared by every device. GetRessources adds entries and nothing in this class removes
		/// them.
		/// </summary>
		static IDictionary<IHermesDevice, ResourcesImpl> _resources = new Dictionary<IHermesDevice, ResourcesImpl>(4);

		IHermesDevice _device;
		ResourcesPathInfo _resPathInfo;

		RecordDefinitions _records;
		KeyboardDefinitions _keyboards;

		/// <summary>
		/// Replaced on every Reset. The Language setter pushes the current language into it.
		/// </summary>
		IIDProvider _idProvider = new HermesFrontendIDProvider();
		/// <summary>
		/// Keyed by the name of each language folder under the forms directory and refilled by
		/// Reset.
		/// </summary>
		IDictionary<string, Forms> _formsPerLanguage = new Dictionary<string, Forms>();
		/// <summary>
		/// The setter only accepts a value that is a key of FromsPerLanguage.
		/// </summary>
		string _curLanguage = ResourcesImpl.DEFAULT_LANGUAGE;

		Images _images;

		#endregion

		/// <summary>
		/// Download prefixes every file path, taken relative to the local root, with this value.
		/// </summary>
		internal const string RESSOURCE_PATH_ON_DEVICE = "res/";

		/// <summary>
		/// The Language setter appends the language name, giving for example "res/forms/(default)",
		/// and passes the result to the device macros.
		/// </summary>
		internal const string RESSOURCE_FORMS_PATH_ON_DEVICE = "res/forms/";

		public const string DEFAULT_LANGUAGE = "(default)";

		#region Constructor

		internal ResourcesImpl()
		{
		}

		#endregion

		#region IResources Members


		/// <summary>
		/// Can be called again to point at a new root. Reset then discards the IDs, forms and
		/// checksum and reloads everything from the new path.
		/// </summary>
		public void Init(string resPath)
		{
			_logger.Debug("ResourcesImpl.Init start - resPath=" + resPath);

			// A device is only present when the instance was created through GetRessources; an
			// instance made directly skips this guard.
			if (null != Device)
			{
				if (((Frontend)((HermesDevice)Device).Frontend).Forms.Count > 0)
					throw new Exception("Resources.Init is only allowed to be called if no Form / Widget is currently running / instantiated! It is best done via WelraNor.Hermes.DevicePowerOn event.");
			}

			_resPathInfo = new ResourcesPathInfo(resPath);
			
			this.Reset();
			_logger.Debug("ResourcesImpl.Init end");
		}


		public IHermesDevice Device
		{
			get
			{
				return _device;
			}
			set { _device = value; }
		}

		public IIDProvider IDProvider
		{
			get
			{
				return _idProvider;
			}
		}

		/// <summary>
		/// Lookup-or-create: the first call for a device creates the instance and registers it, and
		/// later calls return that same instance.
		/// </summary>
		public static IResources GetRessources(IHermesDevice device)
		{
			if (_resources.ContainsKey(device))
				return _resources[device];
			else
			{
				ResourcesImpl newInstance = new ResourcesImpl();
				newInstance.Device = device;

				_resources.Add(device, newInstance);

				return newInstance;
			}
		}

		/// <summary>
		/// Before Init has set a path, only the ID provider, forms and checksum are reset, and the
		/// record, image and keyboard fields keep their earlier values (null initially).
		/// </summary>
		internal void Reset()
		{
			_logger.Debug("ResourcesImpl.Reset");

			_idProvider = new HermesFrontendIDProvider();
			_formsPerLanguage.Clear();

			if (null != _checksum)
				_checksum.Dispose();

			_checksum = null;

			if (null != _resPathInfo)
			{
				_records = new RecordDefinitions(this.RessourcesInfo);
				_images = new Images(this.RessourcesInfo);
				_keyboards = new KeyboardDefinitions(this.RessourcesInfo);

				foreach (string lang in this.RessourcesInfo.FormLanguages)
				{
					Forms forms = new Forms(lang, this.RessourcesInfo, this);

					_formsPerLanguage.Add(lang, forms);
				}
			}
		}

		#region expose resource items ...

		/// <summary>
		/// Throws until Init has run, which makes it the gate that Reset, Download and the language
		/// listings depend on.
		/// </summary>
		public ResourcesPathInfo RessourcesInfo
		{
			get
			{
				if (null == _resPathInfo)
					throw new Exception("Before using resources they must be initialized by using .Init(...)");
				return _resPathInfo;
			}
		}

		/// <summary>
		/// Unlike RessourcesInfo this getter does not check Init and returns null before it.
		/// </summary>
		public RecordDefinitions RecordDefinitions
		{
			get
			{
				return _records;
			}
		}

		public KeyboardDefinitions KeyboardDefinitions
		{
			get
			{
				return _keyboards;
			}
		}

		public Images Images
		{
			get
			{
				return _images;
			}
		}

		public IDictionary<string, Forms> FromsPerLanguage
		{
			get
			{
				if(null == _resPathInfo)
					throw new InvalidOperationException("Resources must be initialized before they are useable.");
				return _formsPerLanguage;
			}
		}


		/// <summary>
		/// Files are queued, and later sent, in this order: forms for every language, record
		/// definitions, keyboard definitions including subfolders, themes, images, then strings for
		/// every language. Record and image files only count if their name is four hex digits.
		/// </summary>
		public void Download(ProgressDelegate progress)
		{
			_logger.Debug("ResourcesImpl.Download start - progress is " + (null == progress ? "null" : "not null"));

			if (null == _resPathInfo)
				throw new InvalidOperationException("Not able to download resources because these are not initialized. See IResources.Init(...) for details.");

			Queue<string> filesToDownload = new Queue<string>();

			foreach (string lang in this.RessourcesInfo.FormLanguages)
			{
				string[] langFiles = this.RessourcesInfo.GetFormPaths(lang);
				foreach (string file in langFiles)
					filesToDownload.Enqueue(file);
			}

			foreach (FileInfo file in this.RessourcesInfo.GetRecordDefinitionFiles())
			{
				filesToDownload.Enqueue(file.FullName);
			}

			foreach (FileInfo file in this.RessourcesInfo.GetKeyboardDefinitionFiles(true))
			{
				filesToDownload.Enqueue(file.FullName);
			}

			foreach (FileInfo file in this.RessourcesInfo.GetThemeFiles())
			{
				filesToDownload.Enqueue(file.FullName);
			}

			foreach (FileInfo file in this.RessourcesInfo.GetImageFiles())
			{
				filesToDownload.Enqueue(file.FullName);
			}

			foreach (string lang in this.RessourcesInfo.StringLanguages)
			{
				string[] langFiles = this.RessourcesInfo.GetStringPaths(lang);
				foreach (string file in langFiles)
					filesToDownload.Enqueue(file);
			}

			ResDownloader resDL = new ResDownloader(this.Device, progress, this.RessourcesInfo);
			resDL.DoDownload(filesToDownload);

			_logger.Debug("ResourcesImpl.Download end");
		}

		/// <summary>
		/// Path.GetDirectoryName drops the trailing separator, so the checksum is built over the
		/// device folder "res".
		/// </summary>
		public void GetChecksum(ChecksumCallback callback)
		{
			_logger.Debug("ResourcesImpl.GetChecksum - callback is " + (null == callback ? "null" : "not null"));
			if (null == _checksum)
				_checksum = new ClientChecksum(this.Device, Path.GetDirectoryName(RESSOURCE_PATH_ON_DEVICE));

			_checksum.GetChecksum(callback);
		}

		/// <summary>
		/// Assigning the current value does nothing. Any other value must be a loaded form language
		/// and needs a frontend with no forms; only then are the ID provider and the macros' form
		/// path switched.
		/// </summary>
		public string Language
		{
			get
			{
				return _curLanguage;
			}
			set
			{
				if (_curLanguage != value)
				{
					if (!FromsPerLanguage.ContainsKey(value))
						throw new Exception("The language requested is not provided with the assigned ressources. Setting the new language is ignored. (Language stays " + _curLanguage + ")");

					Frontend frontEnd = ((HermesDevice)this.Device).Frontend as Frontend;

					int count = frontEnd.Forms.Count;
					if (count > 0)
						throw new Exception("Changing the language is only possible if no form is currently loaded for this device! (currently loaded forms count = " + count);

					_curLanguage = value;

					_idProvider.Language = _curLanguage;

					((Macros)((HermesDevice)Device).Macros).SetFormResourcePath(ResourcesImpl.RESSOURCE_FORMS_PATH_ON_DEVICE + _curLanguage);
				}
			}
		}

		/// <summary>
		/// Returns null if the name is unknown in the current language or its file is missing on
		/// disk. Otherwise the parser gets only the record and keyboard definitions through
		/// TempResources. A non-empty parse error raises an exception with that text. The form is
		/// then attached to the frontend, its commands are moved to the out buffer, and the macros
		/// are told its ID.
		/// </summary>
		public WelraNor.Hermes.Forms.Form LoadForm(string name)
		{
			_logger.Debug("ResourcesImpl.LoadForm - name=" + name);

			IMacros macros = ((HermesDevice)Device).Macros;

			if (!FromsPerLanguage[Language].FromsByName.ContainsKey(name))
				return null;

			WelraNor.Hermes.Forms.Form ff = FromsPerLanguage[Language].FromsByName[name];

			if (!System.IO.File.Exists(ff.RessourcePath))
				return null;

			string error = string.Empty;
			TempResources tempRes = new TempResources();
			tempRes.RecordDefinitions = this.RecordDefinitions;
			tempRes.KeyboardDefinitions = this.KeyboardDefinitions;

			WelraNor.Hermes.Forms.Form theForm = Frontend.LoadFormResource(ff.RessourcePath, tempRes, ref error);

			theForm.GetCommands(true);

			theForm.IDProvider = this.IDProvider;

			if (error != string.Empty)
				throw new Exception(error);

			Frontend frontend = ((HermesDevice)Device).Frontend as Frontend;
			theForm.Parent = frontend;
			frontend.TransferCmdsToOutBuffer();

			macros.LoadForm(theForm.ID);

			return theForm;
		}

		/// <summary>
		/// A minimal IResources handed to Frontend.LoadFormResource. Only IDProvider,
		/// RecordDefinitions and KeyboardDefinitions return values, and its own fresh ID provider
		/// is separate from the one LoadForm assigns afterwards. Language, Images, Download and
		/// GetChecksum throw, and Init fails a debug assertion.
		/// </summary>
		internal class TempResources : IResources
		{
			public void Init(string resPath)
			{
				System.Diagnostics.Debug.Assert(false);
			}

			IIDProvider _idProvider = new HermesFrontendIDProvider();

			public IIDProvider IDProvider
			{
				get { return _idProvider; }
			}

			RecordDefinitions _recDefs;

			public RecordDefinitions RecordDefinitions
			{
				get { return _recDefs; }
				internal set { _recDefs = value; }
			}


			public string Language
			{
				get
				{
					throw new Exception("The method or operation is not implemented.");
				}
				set
				{
					throw new Exception("The method or operation is not implemented.");
				}
			}

			public Images Images
			{
				get { throw new Exception("The method or operation is not implemented."); }
			}

			public void Download(ProgressDelegate progress)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			KeyboardDefinitions _kbDefs;

			public KeyboardDefinitions KeyboardDefinitions
			{
				get { return _kbDefs; }
				internal set { _kbDefs = value; }
			}

			public void GetChecksum(ChecksumCallback callback)
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Sends local files to the device through its FileIO service and reports progress from 0
		/// to 100 percent by bytes.
		/// </summary>
		class ResDownloader
		{
			StatSubject<int, int> _outBuffSizeProvider;

			public ResDownloader(IHermesDevice device, ProgressDelegate progress, ResourcesPathInfo pInfo)
			{
				_currentProgDelegate = progress;
				// Looks up the send-buffer size statistic for this device by serial number.
				// DoDownload polls it until the buffer has drained.
				StatManager<int, int> sm = StatManager<int, int>.GetManager("GALVONIA.ProtocolLayer.Device.SEND_BUF_SIZE");
				_outBuffSizeProvider = sm[device.SerialNumber];
				_pathInfo = pInfo;

				_fileService = ((HermesDevice)device).FileIO as FileIOService;
			}

			static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.Hermes.Resources.ResourceImpl.ResDownloader");

			ProgressDelegate _currentProgDelegate;
			ResourcesPathInfo _pathInfo;
			FileIOService _fileService;

			/// <summary>
			/// First sums the sizes of all files, then, when a progress delegate is set, waits for
			/// the send buffer to empty before writing anything.
			/// </summary>
			public void DoDownload(Queue<string> filesToDownload)
			{
				long totalSize = 0;

				foreach (string file in filesToDownload)
				{
					FileInfo fi = new FileInfo(file);
					totalSize += fi.Length;
				}

				while (_outBuffSizeProvider.Value > 0 && _currentProgDelegate != null)
					System.Threading.Thread.Sleep(20);

				long transferredBytes = 0;
				// The root length is used to cut the root off each file path. With root C:\res,
				// the file C:\res\forms\en\0001 becomes "\forms\en\0001", then "/forms/en/0001",
				// then "res/forms/en/0001".
				int idx = _pathInfo.RessourceRootPath.Length;

				foreach (string file in filesToDownload)
				{
					using (FileStream fileStream = System.IO.File.OpenRead(file))
					{
						string fileOnDev = file.Substring(idx).Replace('\\', '/');
						if (fileOnDev[0] == '/')
							fileOnDev = ResourcesImpl.RESSOURCE_PATH_ON_DEVICE + fileOnDev.Remove(0, 1);
						else
							fileOnDev = ResourcesImpl.RESSOURCE_PATH_ON_DEVICE + fileOnDev;

						_logger.Info("Downloaing file '{0}'\t\t-->'{1}", file, fileOnDev);

						using (FileIO.File remoteFile = FileIO.File.Open(_fileService.Device, fileOnDev, OpenFileMode.WriteErase))
						{
							while (true)
							{
								// Each chunk is written and transmitted at once. The loop ends on
								// the first short read, so a 440-byte file is sent as 220, 220 and
								// a final write of 0 bytes.
								byte[] buffer = new byte[220];

								int readBytes = fileStream.Read(buffer, 0, buffer.Length);

								remoteFile.Write(buffer, 0, readBytes);

								_fileService.Device.Transmit();

								if (_currentProgDelegate != null)
								{
									transferredBytes += readBytes;

									// Waiting for the buffer to drain makes the percentage follow
									// bytes actually sent rather than bytes queued.
									while (_outBuffSizeProvider.Value > 0)
										System.Threading.Thread.Sleep(10);

									// For example, 110 bytes out of 440 gives 25. The value 100 is
									// held back here and reported once after the last file.
									int percentage = (int)(((long)100 * transferredBytes) / totalSize);

									if (percentage != 100)
										_currentProgDelegate(percentage);
								}

								if (readBytes < buffer.Length)
								{
									break;
								}
							}
						}
					}
				}

				if (_currentProgDelegate != null)
					_currentProgDelegate(100);

				// Pushes out anything still buffered after the final progress report.
				_fileService.Device.Transmit();
			}
		}
	}

	/// <summary>
	/// Maps a local resource root to its category folders and lists the files that Reset and
	/// Download use. The root is made absolute, so ResDownloader can cut it off full file paths by
	/// length.
	/// </summary>
	internal class ResourcesPathInfo
	{

		public const string DIR_NAME_FORMS = "forms";

		public const string DIR_NAME_STRINGS = "strings";

		public const string DIR_NAME_RECORDS = "records";

		public const string DIR_NAME_KEYBOARDS = "keyboards";

		public const string DIR_NAME_THEMES = "themes";

		public const string DIR_NAME_IMAGES = "images";

		#region fields
		string _ressourceRootPath;
		#endregion

		public ResourcesPathInfo(string ressourceRootPath)
		{
			_ressourceRootPath = Path.GetFullPath(ressourceRootPath);
		}

		public string RessourceRootPath
		{
			get
			{
				return _ressourceRootPath;
			}
		}

		string FormsRootPath
		{
			get
			{
				return Path.Combine(this.RessourceRootPath, ResourcesPathInfo.DIR_NAME_FORMS);
			}
		}

		string StringsRootPath
		{
			get
			{
				return Path.Combine(this.RessourceRootPath, ResourcesPathInfo.DIR_NAME_STRINGS);
			}
		}

		string RecordsRootPath
		{
			get
			{
				return Path.Combine(this.RessourceRootPath, ResourcesPathInfo.DIR_NAME_RECORDS);
			}
		}

		string KeyboardsRootPath
		{
			get
			{
				return Path.Combine(this.RessourceRootPath, ResourcesPathInfo.DIR_NAME_KEYBOARDS);
			}
		}

		string ThemesRootPath
		{
			get
			{
				return Path.Combine(this.RessourceRootPath, ResourcesPathInfo.DIR_NAME_THEMES);
			}
		}

		string ImagesRootPath
		{
			get
			{
				return Path.Combine(this.RessourceRootPath, ResourcesPathInfo.DIR_NAME_IMAGES);
			}
		}

		/// <summary>
		/// Returns the names of the subfolders of the given folder, skipping ".svn" and hidden
		/// folders, in the order the directory listing gives them. Directory.GetDirectories throws
		/// DirectoryNotFoundException if the folder is missing, so the forms and strings folders
		/// must exist.
		/// </summary>
		string[] GetLanguages(string itemsRootPath)
		{
			string[] dirs = Directory.GetDirectories(itemsRootPath, "*.");

			Queue<string> retVal = new Queue<string>(dirs.Length);

			foreach (string d in dirs)
			{
				DirectoryInfo dInfo = new DirectoryInfo(d);

				//ignore svn dirs and hidden dirs
				if (!IsSVNDir(dInfo) && ((dInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden))
					retVal.Enqueue(dInfo.Name);
			}

			string[] res = new string[retVal.Count];
			retVal.CopyTo(res, 0);

			return res;
		}

		public string[] FormLanguages
		{
			get
			{
				return GetLanguages(this.FormsRootPath);
			}
		}

		public string[] StringLanguages
		{
			get
			{
				return GetLanguages(this.StringsRootPath);
			}
		}

		/// <summary>
		/// Get the forms available for specified language
		/// </summary>
		/// <param name="language">the language</param>
		/// <returns>the paths of the form files</returns>
		public string[] GetFormPaths(string language)
		{
			string targetDir = Path.Combine(this.FormsRootPath, language);

			string[] formPaths = Directory.GetFiles(targetDir, "*.");

			return formPaths;
		}

		public string[] GetStringPaths(string language)
		{
			string targetDir = Path.Combine(this.StringsRootPath, language);

			string[] formStrings = Directory.GetFiles(targetDir, "*.");

			return formStrings;
		}

		/// <summary>
		/// A missing records folder gives an empty list rather than an error.
		/// </summary>
		public IList<FileInfo> GetRecordDefinitionFiles()
		{
			DirectoryInfo dir = new DirectoryInfo(this.RecordsRootPath);

			if (dir.Exists)
			{
				FileInfo[] files = dir.GetFiles();
				return FilterIdFiles(files);
			}
			else
				return new List<FileInfo>();
		}

		/// <summary>
		/// With recurse false, only files directly in the keyboards folder are returned and
		/// subfolders are skipped.
		/// </summary>
		internal IList<FileInfo> GetKeyboardDefinitionFiles(bool recurse)
		{
			DirectoryInfo dir = new DirectoryInfo(this.KeyboardsRootPath);

			return this.GetFilesRecursive(dir, recurse);
		}

		internal IList<FileInfo> GetThemeFiles()
		{
			DirectoryInfo dir = new DirectoryInfo(this.ThemesRootPath);

			return this.GetFilesRecursive(dir, true);
		}

		/// <summary>
		/// Depth-first: the files of each subfolder are added where that subfolder appears in the
		/// listing. GetFileSystemInfos throws for a missing folder, so the keyboards and themes
		/// folders must exist.
		/// </summary>
		IList<FileInfo> GetFilesRecursive(DirectoryInfo dir, bool recurse)
		{
			List<FileInfo> files = new List<FileInfo>();

			FileSystemInfo[] filesInfos = dir.GetFileSystemInfos();
			foreach (FileSystemInfo info in filesInfos)
			{
				if (info is DirectoryInfo && recurse)
				{
					files.AddRange(GetFilesRecursive((DirectoryInfo)info, recurse));
				}
				else if (info is FileInfo)
				{
					files.Add((FileInfo)info);
				}
			}

			return files;
		}

		public IList<FileInfo> GetImageFiles()
		{
			DirectoryInfo dir = new DirectoryInfo(this.ImagesRootPath);

			if (dir.Exists)
			{
				FileInfo[] files = dir.GetFiles();
				return FilterIdFiles(files);
			}
			else
				return new List<FileInfo>();
		}

		/// <summary>
		/// The name must equal ".svn" exactly, with case counted.
		/// </summary>
		bool IsSVNDir(DirectoryInfo dir)
		{
			if (".svn" == dir.Name)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Matches names of exactly four hex digits in either case: "00A1" passes, while "00A1.bmp"
		/// and "logo" do not.
		/// </summary>
		static System.Text.RegularExpressions.Regex _isIdRegex = new System.Text.RegularExpressions.Regex("^[0-9a-fA-F]{4}$");

		/// <summary>
		/// Keeps the files whose whole name matches, in their input order.
		/// </summary>
		internal static IList<FileInfo> FilterIdFiles(IList<FileInfo> files)
		{
			List<FileInfo> retVal = new List<FileInfo>(files.Count);

			foreach (FileInfo file in files)
			{
				if (_isIdRegex.IsMatch(file.Name))
					retVal.Add(file);
			}

			return retVal;
		}
	}
}
