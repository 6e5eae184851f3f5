/*
 * Builds device-side paths below the data directory and builds record set file names.
 */
using System.IO;

namespace GALVONIA.WelraNor.Hermes.Data
{
	internal static class DataPath
	{
		public const string DEVICE_PATH = "data";
		public const string RECORDSET_DIR = "recsets";

		internal static string GetRecordSetFileName(int id)
		{
			// Four uppercase hex digits, so 26 becomes 001A.
			return id.ToString("X4");
		}

		internal static string GetDevicePath(string relativePath)
		{
			return Path.Combine(DataPath.DEVICE_PATH, relativePath);
		}
	}
}
