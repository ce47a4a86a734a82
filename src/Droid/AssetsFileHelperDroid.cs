/*
 * Reads bundled assets as bytes, lines or text, checks whether an asset exists by listing its
 * folder, and copies assets or strings to local storage. Database files live in a
 * Library/Databases folder beside the personal folder. GetDBFilePath creates that folder on first
 * use, and the database copy and save methods both go through it. Text exports go to a DuShu
 * folder under the external Documents directory, while copied files land directly in Documents.
 * Most methods let IO exceptions propagate; only the two line readers catch and log them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Text;
using Android.App;
using Android.OS;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(TorlaDex.Droid.AssetsFileHelperDroid))]
namespace TorlaDex.Droid
{
	public class AssetsFileHelperDroid : IAssetsFileHelper
	{
		/// <summary>
		/// Copies the asset stream into memory in 512-byte chunks; the reader is used only for its
		/// base stream, so no text decoding happens.
		/// </summary>
		public byte[] ReadBytes(string filename) {
			using (var sr = new StreamReader(Application.Context.Assets.Open(filename))) {
			byte[] bytes2 = null;
			using (MemoryStream ms = new MemoryStream()) {
				byte[] b = new byte[512];
				int len = 0;
				while ((len = sr.BaseStream.Read(b, 0, b.Length)) > 0) {
					ms.Write(b, 0, len);
				}
				bytes2 = ms.ToArray();
			}
			return bytes2;
			}
		}

		public string[] ReadLines(string filename) {
			List<string> lines = new List<string>();
			// Any failure is logged and the lines read before it are still returned, so a missing
			// asset yields an empty array instead of an exception.
			try {
				var stream = Application.Context.Assets.Open(filename);
				var sr = new StreamReader(stream);
				while (!sr.EndOfStream) {
					lines.Add(sr.ReadLine());
				}
				sr.Close();
			} catch(Exception exc) {
				Logger.LogException(exc, Logger.LogType.Error, "ReadLines");
			}
			return lines.ToArray();
		}

		public async System.Threading.Tasks.Task<string[]> ReadLinesAsync(string filename)
		{
			List<string> lines = new List<string>();
			try
			{
				var stream = Application.Context.Assets.Open(filename);
				var sr = new StreamReader(stream);
				while (!sr.EndOfStream)
				{
					lines.Add(await sr.ReadLineAsync());
				}
				sr.Close();
			}
			catch (Exception exc)
			{
				Logger.LogException(exc, Logger.LogType.Error, "ReadLinesAsync");
			}
			return lines.ToArray();
		}
		public bool FileExists(string filename)
		{
			string dir = "";
			string fn = filename;
			// Splits at the last slash: "dicts/en.db" gives folder "dicts" and name "en.db", while
			// a name without a slash is looked up in the asset root.
			if (filename.Contains("/")) {
				dir = filename.Substring(0, filename.LastIndexOf("/"));
				fn = filename.Substring(filename.LastIndexOf("/") + 1);
			}
			// Only an exact, case-sensitive match against the names listed in that folder counts.
			if(Application.Context.Assets.List(dir).Any(n => {
				return n == fn;
			})) {
				return true;
			}
			return false;
		}

		public async System.Threading.Tasks.Task<bool> FileExistsAsync(string filename) {
			string dir = "";
			string fn = filename;
			if (filename.Contains("/"))
			{
				dir = filename.Substring(0, filename.LastIndexOf("/"));
				fn = filename.Substring(filename.LastIndexOf("/") + 1);
			}
			var a = await Application.Context.Assets.ListAsync(dir);
			if (a.Any(n => {
				return n == fn;
			}))
			{
				return true;
			}
			return false;
		}

		public string ReadText(string filename) {
			var sr = new StreamReader(Application.Context.Assets.Open(filename));
			var text = sr.ReadToEnd();
			sr.Close();
			return text;			
		}

		public string GetAppDataFolder()
		{
			return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
		}

		public string GetDBFilePath(string filename) {
			var path = System.IO.Path.Combine(
				System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
				"..", "Library", "Databases");
			if(!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}
			return System.IO.Path.Combine(path, filename);
		}
		public string SaveTextFileToDownloads(string filename, string text)
		{
			var path = System.IO.Path.Combine(
				Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, 
				Android.OS.Environment.DirectoryDocuments);
			path = System.IO.Path.Combine(path, "DuShu");
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			path = System.IO.Path.Combine(path, filename);
			// Overwrites any existing file of the same name and writes the text as UTF-8.
			StreamWriter sr = new StreamWriter(path, false, Encoding.UTF8);
			sr.Write(text);
			sr.Close();
			return path;
		}
		public string CopyFileToDownloads(string sourceFullPath, string destFilename)
		{
			var path = System.IO.Path.Combine(
				Android.OS.Environment.ExternalStorageDirectory.AbsolutePath,
				Android.OS.Environment.DirectoryDocuments);
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			path = System.IO.Path.Combine(path, destFilename);
			// File.Copy without an overwrite flag throws if the destination already exists.
			File.Copy(sourceFullPath, path);
			return path;
		}
		public bool CopyDBFromAssetsToDBDir(string filename) {
			// Overwrites any database already at the target path; the result is always true, and
			// failures surface as exceptions.
			using (var input = Xamarin.Forms.Forms.Context.Resources.Assets.Open(filename))
			{
				using (var output = File.Create(GetDBFilePath(filename)))
				{
					input.CopyTo(output);
				}
			}
			return true;
		}

		public bool SaveDBToDBDir(byte[] bytes) {
			// The target name comes from Settings.CurrDictDBFilename, and null bytes produce an
			// empty file.
			File.WriteAllBytes(GetDBFilePath(Settings.CurrDictDBFilename), bytes ?? new byte[0]);
			return true;
		}

		public bool CopyFromAssetsToAppDataFolder(string filename) {
			using (var input = Xamarin.Forms.Forms.Context.Resources.Assets.Open(filename))
			{
				using (var output = File.Create(System.IO.Path.Combine(
						System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
						filename)))
				{
					input.CopyTo(output);
				}
			}
			return true;
		}

		public string GetDocumentsPath()
		{
			// Uses the same base folder as the export methods, but does not create it.
			return System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, 
				Android.OS.Environment.DirectoryDocuments);
		}
	}
}
