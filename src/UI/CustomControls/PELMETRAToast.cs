/*
 * Short messages shown to the user as toasts through the platform's IMessage: Show for the long
 * display length, ShowShort for the short one. The app has no setting that reads messages aloud,
 * so suppressDefaultSpeech changes nothing.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public static class PELMETRAToast
    {
        public static void Show(string msg, bool suppressDefaultSpeech = false)
        {
            ThreadHelper.DoOnMainThread(() => DependencyService.Get<IMessage>().LongAlert(msg));
        }

        public static void ShowShort(string msg, bool suppressDefaultSpeech)
        {
            ThreadHelper.DoOnMainThread(() => DependencyService.Get<IMessage>().ShortAlert(msg));
        }
    }
}
