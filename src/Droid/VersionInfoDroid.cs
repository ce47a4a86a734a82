/*
 * Reports the installed package's version name from the PackageManager, and the Android release and
 * SDK level from Android.OS.Build.
 */
using Android.App;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(TorlaDex.Droid.VersionInfoDroid))]
namespace TorlaDex.Droid
{
	public class VersionInfoDroid : IVersionInfo
	{
		public string Version => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;

		public string OSVersion => Build.VERSION.Release;

		public int OSSdkVersion => (int)Build.VERSION.SdkInt;
	}
}
