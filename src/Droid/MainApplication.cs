/*
 * Records the application context for renderers and starts Bugfender logging. Through lifecycle
 * callbacks it also keeps CrossCurrentActivity pointed at the most recently created, started or
 * resumed activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Com.Bugfender.Sdk;
using TorlaDex.UI.CustomControls;
using Plugin.CurrentActivity;

namespace TorlaDex.Droid
{
	[Application(Debuggable = false)]
	public class MainApplication : Application, Application.IActivityLifecycleCallbacks
	{
		public static Context AppContext { get; private set; }

		/// <summary>
		/// The Android runtime uses this constructor to wrap the native application object.
		/// </summary>
		public MainApplication(System.IntPtr handle, Android.Runtime.JniHandleOwnership transer) : base(handle, transer)
		{
		}
		public override void OnCreate()
		{
			base.OnCreate();
			RegisterActivityLifecycleCallbacks(this);
			AppContext = ApplicationContext;
			// Exceptions are swallowed here, and if Bugfender.Init throws,
			// CrossCurrentActivity.Init is skipped as well.
			try {
				Bugfender.Init(ApplicationContext, "YOUR_BUGFENDER_APP_KEY", true);
				CrossCurrentActivity.Current.Init(this);
			}
			catch(Exception exc) {
			}
		}
		public override void OnTerminate()
		{
			base.OnTerminate();
			UnregisterActivityLifecycleCallbacks(this);
		}

		public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
		{
            // Created, started and resumed all update the current activity, which
            // OsDepHelpersDroid reads for the package name and for launching settings.
            CrossCurrentActivity.Current.Activity = activity;
        }

		public void OnActivityDestroyed(Activity activity)
		{
		}

		public void OnActivityPaused(Activity activity)
		{
		}

		public void OnActivityResumed(Activity activity)
		{
            CrossCurrentActivity.Current.Activity = activity;
        }

		public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
		{
		}

		public void OnActivityStarted(Activity activity)
		{
            CrossCurrentActivity.Current.Activity = activity;
        }

		public void OnActivityStopped(Activity activity)
		{
		}
	}
}
