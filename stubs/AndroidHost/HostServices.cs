/*
 * Stands in for what MainActivity.OnCreate and MainApplication.OnCreate set up on a phone besides
 * Forms: the app's folders (here all under one data folder), the Droid services in DependencyService,
 * and the plugins' hooks (the settings store's file).
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TorlaDex.UI;
using Xamarin.Forms;

namespace TorlaDex.AndroidHost
{
	public static class HostServices
	{
		/// <summary>The manifest's package name.</summary>
		public const string PackageName = "com.torladex.app";

		/// <summary>The data folder: everything the app writes lies below it.</summary>
		public static string DataDir { get; private set; }

		/// <summary>The app's private files folder, Environment.SpecialFolder.Personal on Android.</summary>
		public static string PersonalDir => Path.Combine(DataDir, "files");

		/// <summary>The shared storage that Android.OS.Environment.ExternalStorageDirectory names.</summary>
		public static string ExternalStorageDir => Path.Combine(DataDir, "sdcard");

		/// <summary>src/Droid/Assets, the files an Android build packs into the app.</summary>
		public static string AssetsDir { get; private set; }

		public static void Register(string dataDir)
		{
			DataDir = dataDir;
			Directory.CreateDirectory(PersonalDir);
			// The shared code keeps files in Environment.SpecialFolder.Personal, the app's files folder on
			// Android; on Linux .NET takes it from XDG_DOCUMENTS_DIR.
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", PersonalDir);
			AssetsDir = FindAssets();
			Plugin.Settings.CrossSettings.SettingsFilePath = Path.Combine(DataDir, "shared_prefs", "settings.txt");
			DependencyService.Register<IAssetsFileHelper, AssetsFileHelperHost>();
			DependencyService.Register<IOsDepHelpers, OsDepHelpersHost>();
			DependencyService.Register<IClipboardService, ClipboardServiceHost>();
			DependencyService.Register<IAudioPlayer, TextToSpeechHost>();
			DependencyService.Register<IMessage, MessageHost>();
			DependencyService.Register<IBugfender, BugfenderHost>();
			DependencyService.Register<IVersionInfo, VersionInfoHost>();
		}

		/// <summary>
		/// TORLADEX_ASSETS, else src/Droid/Assets above the program or the current folder, else in
		/// the repository the program was built from.
		/// </summary>
		static string FindAssets()
		{
			string fromEnvironment = Environment.GetEnvironmentVariable("TORLADEX_ASSETS");
			if (!string.IsNullOrEmpty(fromEnvironment))
				return Path.GetFullPath(fromEnvironment);
			string builtIn = typeof(HostServices).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "RepoRoot")?.Value;
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory(), builtIn }.Where(s => s != null))
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
					if (Directory.Exists(Path.Combine(dir.FullName, "src", "Droid", "Assets")))
						return Path.Combine(dir.FullName, "src", "Droid", "Assets");
			throw new DirectoryNotFoundException("src/Droid/Assets not found; set TORLADEX_ASSETS");
		}

		/// <summary>Ends the host at once, as Android kills the app's process.</summary>
		public static void CloseApp()
		{
			Console.WriteLine("(app closed)");
			Console.Out.Flush();
			Environment.Exit(0);
		}
	}
}
