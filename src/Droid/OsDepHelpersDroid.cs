/*
 * Platform helpers behind IOsDepHelpers: ending the process, toggling keep-screen-on for the main
 * activity window, and opening input method and speech settings. They also report whether
 * animations will run and return the package name, the accepted file types and the app's external
 * files folder. They rely on MainActivity.TheInstance and CrossCurrentActivity having been set
 * during startup.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Widget;
using Xamarin.Essentials;
using Xamarin.Forms;
using AltActivity = Plugin.CurrentActivity.CrossCurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(TorlaDex.Droid.OsDepHelpersDroid))]
namespace TorlaDex.Droid
{
    class OsDepHelpersDroid : IOsDepHelpers
    {
		public void CloseApp()
		{
			// Kills the process at once, so no activity lifecycle callbacks run.
			Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
		}

		public void SetKeepAwake(bool value)
		{
            if (value)
            {
                // The flag applies only while this window is visible, and it needs
                // MainActivity.OnCreate to have set TheInstance.
                MainActivity.TheInstance.Window.SetFlags(Android.Views.WindowManagerFlags.KeepScreenOn,
                                                         Android.Views.WindowManagerFlags.KeepScreenOn);
            }
            else
            {
                MainActivity.TheInstance.Window.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
            }
		}
        public void InstallKeyboard()
        {
            Intent intent = new Intent();
            intent.SetAction("android.settings.INPUT_METHOD_SUBTYPE_SETTINGS");
            intent.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        public bool AreAnimationsEnabled()
        {
            var powerManager = Android.App.Application.Context.GetSystemService("power") as PowerManager;
            if (powerManager != null && powerManager.IsPowerSaveMode)
            {
                // Power Saver mode disables animations.
                return false;
            }
            // A missing setting reads as 0, so it counts as animations off; a scale of 1 or 0.5
            // returns true.
            float animationScale = Android.Provider.Settings.Global.GetFloat(Android.App.Application.Context.ContentResolver, "animator_duration_scale", 0f);
            if (animationScale == 0f)
            {
                // Animator duration scale is set to 0x.  Disable animations.
                return false;
            }
            return true;
        }

		public string GetPackageName()
		{
			return AltActivity.Current.AppContext.PackageName;
		}

		public void OpenSettings()
		{
			try {
				Intent ttsIntent = new Intent();
				// API 14 and above use the speech settings action, while older versions open the
				// settings component by its explicit class name.
				if ((int)Android.OS.Build.VERSION.SdkInt >= 14)
				{
					ttsIntent.SetAction("com.android.settings.TTS_SETTINGS");
				}
				else
				{
					ttsIntent.AddCategory(Intent.CategoryLauncher);
					ttsIntent.SetComponent(new ComponentName("com.android.settings", "com.android.settings.TextToSpeechSettings"));
				}
				ttsIntent.SetFlags(ActivityFlags.NewTask);
				AltActivity.Current.Activity.StartActivity(ttsIntent);
				ttsIntent.SetAction("com.android.settings.TTS_SETTINGS");
				ttsIntent.SetFlags(ActivityFlags.NewTask);
			}
			catch(Exception exc) {
				Logger.Log(exc, Logger.LogType.Error, "OpenSettings");
			}
		}
		public string[] GetValidFileType() {
			// MIME types for the plain text, HTML and EPUB files the app accepts.
			string[] types = new[]
			{
				"text/plain",
				"text/html",
				"text/htm",
				"application/epub+zip"
			};
			return types;
		}

        public System.Threading.Tasks.Task<bool> ExportFile(string fileContent) {
            // Only iOS exports through here; on Android ExportData saves the file to the downloads
            // folder itself.
            return System.Threading.Tasks.Task.FromResult(false);
        }

        public string GetExternalFilesDir() {
            // Passing null asks for the root of the app-specific external files folder.
            return Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;
        }
	}
}
