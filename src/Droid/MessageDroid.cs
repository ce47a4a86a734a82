/*
 * Shows toast messages with the application context, at long or short duration, so no activity
 * reference is needed.
 */
using Android.Widget;
using Java.Net;
using TorlaDex.UI;

[assembly: Xamarin.Forms.Dependency(typeof(TorlaDex.Droid.MessageDroid))]
namespace TorlaDex.Droid
{
	public class MessageDroid: IMessage {
		public void LongAlert(string message) {
            Toast.MakeText(Android.App.Application.Context,
                message, ToastLength.Long).Show();
        }

		public void ShortAlert(string message) {
            Toast.MakeText(Android.App.Application.Context,
                message, ToastLength.Short).Show();
        }
	}
}
