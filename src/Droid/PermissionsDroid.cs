/*
 * Checks and requests external storage permission on the Forms activity, mapping Read to the read
 * permission and every other type to write. Requests use code 1, the only code
 * OnRequestPermissionsResult inspects.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;

[assembly: Xamarin.Forms.Dependency(typeof(TorlaDex.Droid.PermissionsDroid))]
namespace TorlaDex.Droid
{
	public class PermissionsDroid: TorlaDex.UI.IE2KPermissions
	{
		public bool CheckPermission(UI.PELMETRAPermissionTypes permission) {
			string permissionString = GetPermissionString(permission);
			// Forms.Context is cast to an activity, so it must be the hosting activity when this
			// is called.
			var activity = Xamarin.Forms.Forms.Context as Android.App.Activity;
			if (ContextCompat.CheckSelfPermission(activity, permissionString) != (int)Permission.Granted)
			{
				return false;
			}
			return true;
		}
		public void AskForPermission(UI.PELMETRAPermissionTypes permission) {
			string permissionString = GetPermissionString(permission);
			// The request is asynchronous; the answer arrives through the activity's permission
			// result callback, not as a return value.
			ActivityCompat.RequestPermissions(Xamarin.Forms.Forms.Context as Android.App.Activity, new string[] { permissionString }, 1);
		}
		private string GetPermissionString(UI.PELMETRAPermissionTypes permission) {
			if (permission == UI.PELMETRAPermissionTypes.ReadExternalStorage) {
				return Android.Manifest.Permission.ReadExternalStorage;
			}
			else {
				return Android.Manifest.Permission.WriteExternalStorage;
			}
		}
		public void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) {
			if (requestCode == 1)
			{
				if (grantResults.Length > 0)
				{
					Permission permission = grantResults[0];
				}
			}
		}
	}
}
