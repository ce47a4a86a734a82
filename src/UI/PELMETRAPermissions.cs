/*
 * Makes sure storage permission is granted before an action that needs it. If it is missing, an
 * explanation alert is shown when the platform asks for one, and then the permission is requested.
 * If the permission is still not granted afterwards, an alert is shown and false is returned;
 * otherwise the result is true.
 */
using TorlaDex.UI;
using Plugin.Permissions.Abstractions;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Plugin.Permissions.CrossPermissions;

namespace TorlaDex.UI {
public static class PELMETRAPermissions  {
    public static async Task<bool> AssertStoragePermissions(ContentPage page) {
        var status = await Current.CheckPermissionStatusAsync(Permission.Storage);
        if (status != PermissionStatus.Granted) {
            if (await Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage)) {
                await page.DisplayAlert("Need storage permission", "The app needs permission to access your storage for this function", "OK");
            }

            var results = await Current.RequestPermissionsAsync(Permission.Storage);
            //Best practice to always check that the key exists
            if (results.ContainsKey(Permission.Storage))
                status = results[Permission.Storage];
        }
        if (status != PermissionStatus.Granted) {
            await page.DisplayAlert("No storage permission", "The app does not have storage permission. This is required for this function", "OK");
            return false;
        }
        return true;
    }
}
}
