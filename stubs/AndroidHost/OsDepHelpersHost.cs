/*
 * Stands in for OsDepHelpersDroid: closing the app ends the host at once; settings screens that
 * Android would open are printed as "open: settings <action>"; the package name, the accepted file
 * types and the app's external files folder are those of the phone.
 */
using System.IO;
using System.Threading.Tasks;

namespace TorlaDex.AndroidHost
{
	public class OsDepHelpersHost : IOsDepHelpers
	{
		public void CloseApp() => HostServices.CloseApp();

		/// <summary>There is no screen to keep on.</summary>
		public void SetKeepAwake(bool value)
		{
		}

		public void InstallKeyboard() => System.Console.WriteLine("open: settings android.settings.INPUT_METHOD_SUBTYPE_SETTINGS");

		/// <summary>Off, as the host runs every animation straight to its end.</summary>
		public bool AreAnimationsEnabled() => false;

		public string GetPackageName() => HostServices.PackageName;

		public void OpenSettings() => System.Console.WriteLine("open: settings com.android.settings.TTS_SETTINGS");

		public string[] GetValidFileType() => new[] { "text/plain", "text/html", "text/htm", "application/epub+zip" };

		/// <summary>Only iOS exports through here, as on Android.</summary>
		public Task<bool> ExportFile(string fileContent) => Task.FromResult(false);

		public string GetExternalFilesDir()
		{
			string path = Path.Combine(HostServices.ExternalStorageDir, "Android", "data", HostServices.PackageName, "files");
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
