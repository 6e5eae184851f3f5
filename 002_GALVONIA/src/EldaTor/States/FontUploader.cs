using System;
using System.IO;
using System.Resources;
using System.Security.AccessControl;
using GALVONIA.WelraNor.OMCmdSequences.Classic;

namespace EldaTor.States {
	/// <summary>
	/// Font uploader
	/// </summary>
	internal class FontUploader {
	    private readonly int _chunkSize = 128;

	    private readonly Device _dev;
		private readonly string _devFilePath;
		private Stream _fstream;
		private long _currpos;
		private readonly long _fullSize;
		private readonly int _blocks;
		private int _currentBlock;

		private Device.Stati _status = Device.Stati.file_upload;



		public FontUploader(Device dev, Stream stream, string targetFilename) {
			_dev = dev;
			_devFilePath = targetFilename;
			_currpos = 0;
			_fstream = stream;

			_fullSize = stream.Length;
			// Truncating division: a 300-byte stream gives 2 blocks. A stream under 128 bytes
			// gives 0, and the progress division then yields NaN.
			_blocks = Convert.ToInt32(_fullSize / _chunkSize);
			_currentBlock = _blocks;
		}

		public void abort() {
			_fstream.Close();
		}

		/// <summary>
		/// Retrieves the next data block
		/// </summary>
		/// <param name="buf">OUT: Byte Array (in der Länge chunksize, oder kürzer wenn es nichts mehr zu schicken gibt)</param>
		/// <returns>
		/// die Nummer der Queuendatei (Pos)
		///                  '-1' wenn es sich um die letzte Nachricht in der Queue handelt 
		/// </returns>
		public int nextChunk(out byte[] buf) {
		    const int RETURN_CODE_LAST_MESSAGE = -1;

            buf = new byte[_chunkSize];

            // The counter counts down from _blocks, so blocks+1 full chunks are read before it
            // goes negative.
            if (_currentBlock < 0) {
                _fstream.Close();
                return RETURN_CODE_LAST_MESSAGE;
            }



            // Lese die nächsten 128 Byte aus der Datei
            if (_fstream.Read(buf, 0, _chunkSize) != _chunkSize) {
                // nicht genug Daten in der Datei vorhanden
                _fstream.Close();
                return RETURN_CODE_LAST_MESSAGE;
            }
            
		    int currentblock = _currentBlock;
		    _currentBlock--;
		    // Remaining blocks turn into percent done, e.g. 10 blocks with 4 left gives 60.
		    _dev.Progress = 100 - Convert.ToInt32(_currentBlock * 100.0 / _blocks);
		    LibManager.getEldaTorInstance().fireProgressChangedEvent(_dev);
            return currentblock;
        }
    }
}
