/*
 * Gets and sets clipboard text through the activity's shared manager, and reads missing text as an
 * empty string.
 */
[assembly: Xamarin.Forms.Dependency(typeof(TorlaDex.Droid.ClipboardServiceDroid))]
namespace TorlaDex.Droid
{
	public class ClipboardServiceDroid: IClipboardService {
		public string GetClipboard() {
			return MainActivity.MyClipboardManager.Text ?? "";
		}
		public void SetClipboard(string text) {
			MainActivity.MyClipboardManager.Text = text;
		}
	}
}
