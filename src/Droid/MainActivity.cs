/*
 * Hosts the Forms app. On create it initialises the platform libraries, stores the clipboard,
 * audio and package managers and itself in static fields, then loads the App. Helper services
 * elsewhere read these statics, so they are null until OnCreate has run. Billing and permission
 * results are forwarded to their plugins.
 */
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using FFImageLoading.Forms.Platform;
using TorlaDex.UI.CustomControls;
using Plugin.CurrentActivity;
using Plugin.InAppBilling;
using Plugin.Permissions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Rect = Android.Graphics.Rect;
using Intent = Android.Content.Intent;
using Xamarin.Essentials;

namespace TorlaDex.Droid
{
	/// <summary>
	/// Rotation and screen size changes don't recreate the activity, so OnCreate and
	/// LoadApplication run once per activity instance.
	/// </summary>
	[Activity(Label = "DuShu", Icon = "@drawable/icon", MainLauncher = true, ConfigurationChanges=ConfigChanges.Orientation|ConfigChanges.ScreenSize)]
	public class MainActivity : FormsApplicationActivity
	{
		public static ClipboardManager MyClipboardManager { get; private set; }
		public static AudioManager MyAudioManager;
		public static PackageManager MyPackageManager;
		public static MainActivity TheInstance;
		/// <summary>
		/// Despite its name, this accepts a certificate only when there are no SSL policy errors.
		/// </summary>
		public bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
		}
		protected override void OnCreate(Bundle bundle)
		{
			var guid = PerformanceTools.LogStart("MainActivity.OnCreate", 0);
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			base.OnCreate(bundle); 
			Xamarin.Essentials.Platform.Init(this, bundle);
			if(!XLabs.Ioc.Resolver.IsSet) {
				XLabs.Ioc.Resolver.SetResolver(new XLabs.Ioc.SimpleContainer()
							.Register<XLabs.Platform.Device.IDevice>(t => XLabs.Platform.Device.AndroidDevice.CurrentDevice)
							.GetResolver());
			}
			ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
			AesCryptoServiceProvider fun = new AesCryptoServiceProvider();
			// Set before Forms.Init and LoadApplication, so services created by the app can
			// already reach the activity window.
			TheInstance = this;
			Forms.Init(this, bundle);
			MyAudioManager = (AudioManager)ApplicationContext.GetSystemService(Context.AudioService);
			MyClipboardManager = (ClipboardManager)GetSystemService(Context.ClipboardService);
			MyPackageManager = PackageManager;
			ActionBar.SetIcon(global::Android.Resource.Color.Transparent);
			// The hardware volume keys then adjust the music stream while this activity is in
			// front.
			VolumeControlStream = Stream.Music;
			// Appends a second check with the same rule as AcceptAllCertifications, so the
			// validation outcome stays the same.
			ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
			CrossCurrentActivity.Current.Init(this, bundle);
			CachedImageRenderer.Init(false);
			UserDialogs.Init(this);
			MediaManager.MediaManagerExtensions.Init(MediaManager.CrossMediaManager.Current, this);
			// Comes last so every plugin above is ready before the shared App starts.
			LoadApplication(new App());
			PerformanceTools.LogEnd(guid, 0);
		}
		protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// InAppBilling
			InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
		}
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			// The permissions plugin needs the result to complete its pending requests.
			PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}
		public void Sleep()
		{
			// Blocks the calling thread for one second; on the UI thread this freezes the screen.
			SystemClock.Sleep(1000);
		}
	}
}
