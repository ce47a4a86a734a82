/*
 * Static wrappers that look up the platform's IOsDepHelpers implementation through the
 * Xamarin.Forms DependencyService on every call and forward to it. Shared code can therefore close
 * the app, open system settings, keep the screen awake, export files and get package or directory
 * details without referring to platform projects.
 */
using System;
using System.Threading.Tasks;
using TorlaDex;
using Xamarin.Forms;

namespace TorlaDex
{
	public static class OsDepHelpers
	{
		public static void CloseApp()
		{
			DependencyService.Get<IOsDepHelpers>().CloseApp();
		}

		public static void SetKeepAwake(bool value)
		{
			DependencyService.Get<IOsDepHelpers>().SetKeepAwake(value);
		}

		public static void InstallKeyboard()
		{
			DependencyService.Get<IOsDepHelpers>().InstallKeyboard();
		}

		public static bool AreAnimationsEnabled()
		{
			return DependencyService.Get<IOsDepHelpers>().AreAnimationsEnabled();
		}

		public static string GetPackageName()
		{
			return DependencyService.Get<IOsDepHelpers>().GetPackageName();
		}

		public static void OpenSettings()
		{
			DependencyService.Get<IOsDepHelpers>().OpenSettings();
		}

		public static string[] GetValidFileType()
		{
			return DependencyService.Get<IOsDepHelpers>().GetValidFileType();
		}

		public static async Task<bool> ExportFile(string fileContent)
		{
			return await DependencyService.Get<IOsDepHelpers>().ExportFile(fileContent);
		}

		/// <summary>
		/// AudioMP3 uses this directory to store its silent MP3 file.
		/// </summary>
		public static string GetExternalFilesDir()
		{
			return DependencyService.Get<IOsDepHelpers>().GetExternalFilesDir();
		}
	}
}
