/*
 * Writes data objects to the device's file system and fetches checksums from it. Download opens
 * the target under the data directory and copies the source stream in 220-byte chunks. The
 * checksum client is created on first use, reused after that and released by Dispose.
 */
using System;
using System.IO;

using GALVONIA.WelraNor.Hermes.FileIO;
using File = GALVONIA.WelraNor.Hermes.FileIO.File;



namespace GALVONIA.WelraNor.Hermes.Data
{
	class DataImpl : IData, IDisposable
	{
		private readonly IHermesDevice _device;
		private ClientChecksum _checksum = null;

		internal DataImpl(IHermesDevice device)
		{
			_device = device;
		}


		public void Download(IDataObject obj)
		{
			// get content
			Stream source = obj.SourceStream;
			if (source == null)
				throw new InvalidOperationException("Can not download IDataObject that does not return a valid SourceStream");
			long len = source.Length;
			// generate name
			string targetPath = DataPath.GetDevicePath(obj.DeviceDataPath);

			this.Download(source, len, targetPath);
		}

		public void GetChecksum(ChecksumCallback callback)
		{
			if (_checksum == null)
			{
				_checksum = new ClientChecksum(_device, DataPath.DEVICE_PATH);
			}
			_checksum.GetChecksum(callback);
		}

		private void Download(Stream stream, long length, string devicePath)
		{
			using (File file = File.Open(_device, devicePath, OpenFileMode.WriteErase))
			{
				// download the file
				byte[] transferBuffer = new byte[220];

				// Stream.Read may return fewer bytes than asked before the end, so only a count of
				// zero ends the loop.
				while (true)
				{
					// read till buffer is full or EOF
					int read = stream.Read(transferBuffer, 0, transferBuffer.Length);

					// write as much as we have
					if (read > 0)
					{
						file.Write(transferBuffer, 0, read);
					}

					// get out only when no bytes were returned = EOF
					if (read == 0)
						break;
				}
			}
		}

		public void Dispose()
		{
			if (_checksum != null)
			{
				_checksum.Dispose();
				// Cleared so that a later GetChecksum creates a fresh client instead of using the
				// disposed one.
				_checksum = null;
			}
		}
	}
}
