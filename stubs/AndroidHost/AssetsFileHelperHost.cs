/*
 * Stands in for AssetsFileHelperDroid: the assets are read from src/Droid/Assets, the app data
 * folder is the data folder's "files", databases lie in "Library/Databases" beside it, and exports
 * go to the Documents folder of the stand-in shared storage ("sdcard"). As on Android, most methods
 * let IO exceptions propagate; only the two line readers catch and log them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace TorlaDex.AndroidHost
{
	public class AssetsFileHelperHost : IAssetsFileHelper
	{
		static string AssetPath(string filename) => Path.Combine(HostServices.AssetsDir, filename);

		public byte[] ReadBytes(string filename) => File.ReadAllBytes(AssetPath(filename));

		public string[] ReadLines(string filename)
		{
			List<string> lines = new List<string>();
			try {
				using (var sr = new StreamReader(AssetPath(filename))) {
					while (!sr.EndOfStream)
						lines.Add(sr.ReadLine());
				}
			} catch (Exception exc) {
				Logger.LogException(exc, Logger.LogType.Error, "ReadLines");
			}
			return lines.ToArray();
		}

		public async Task<string[]> ReadLinesAsync(string filename)
		{
			List<string> lines = new List<string>();
			try {
				using (var sr = new StreamReader(AssetPath(filename))) {
					while (!sr.EndOfStream)
						lines.Add(await sr.ReadLineAsync());
				}
			} catch (Exception exc) {
				Logger.LogException(exc, Logger.LogType.Error, "ReadLinesAsync");
			}
			return lines.ToArray();
		}

		/// <summary>An exact, case-sensitive name among those listed in the asset's folder.</summary>
		public bool FileExists(string filename)
		{
			string dir = AssetPath(Path.GetDirectoryName(filename) ?? "");
			return Directory.Exists(dir) && Directory.EnumerateFileSystemEntries(dir).Any(n => Path.GetFileName(n) == Path.GetFileName(filename));
		}

		public string ReadText(string filename) => File.ReadAllText(AssetPath(filename));

		public string GetAppDataFolder() => HostServices.PersonalDir;

		public string GetDBFilePath(string filename)
		{
			var path = Path.Combine(HostServices.DataDir, "Library", "Databases");
			Directory.CreateDirectory(path);
			return Path.Combine(path, filename);
		}

		public string SaveTextFileToDownloads(string filename, string text)
		{
			var path = Path.Combine(GetDocumentsPath(), "TorlaDex");
			Directory.CreateDirectory(path);
			path = Path.Combine(path, filename);
			File.WriteAllText(path, text, Encoding.UTF8);
			return path;
		}

		public string CopyFileToDownloads(string sourceFullPath, string destFilename)
		{
			Directory.CreateDirectory(GetDocumentsPath());
			var path = Path.Combine(GetDocumentsPath(), destFilename);
			File.Copy(sourceFullPath, path);
			return path;
		}

		public bool CopyDBFromAssetsToDBDir(string filename)
		{
			File.Copy(AssetPath(filename), GetDBFilePath(filename), true);
			return true;
		}

		public bool SaveDBToDBDir(byte[] bytes)
		{
			File.WriteAllBytes(GetDBFilePath(Settings.CurrDictDBFilename), bytes ?? new byte[0]);
			return true;
		}

		public bool CopyFromAssetsToAppDataFolder(string filename)
		{
			File.Copy(AssetPath(filename), Path.Combine(HostServices.PersonalDir, filename), true);
			return true;
		}

		public string GetDocumentsPath() => Path.Combine(HostServices.ExternalStorageDir, "Documents");
	}
}
