/*
 * Stands in for VersionInfoDroid: the version name of the app's manifest, and the host's system in
 * place of the Android release (with the SDK level of Android 10).
 */
namespace TorlaDex.AndroidHost
{
	public class VersionInfoHost : IVersionInfo
	{
		public string Version => "1.10.00";

		public string OSVersion => "Linux";

		public int OSSdkVersion => 29;
	}
}
