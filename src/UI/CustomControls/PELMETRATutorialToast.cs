/*
 * Tutorial hints shown as toasts. Each hint has a key; Settings.ShowTutorialMessages says how many
 * times a hint with the same key is shown (never, 1 to 5 times, or always), and the count of each
 * key is kept in Settings under "Tut_" + key.
 */
namespace TorlaDex.UI.CustomControls
{
    public static class PELMETRATutorialToast
    {
        /// <summary>
        /// Shows the hint if it has not yet been shown as often as the setting allows.
        /// Returns whether it was shown.
        /// </summary>
        public static bool Show(string key, string msg, bool suppressDefaultSpeech = false)
        {
            if (!CountIfShown(key))
                return false;

            PELMETRAToast.Show(msg, suppressDefaultSpeech);
            return true;
        }

        public static bool ShowLong(string key, string msg)
        {
            return Show(key, msg);
        }

        private static bool CountIfShown(string key)
        {
            Settings.TutorialMessages times = Settings.ShowTutorialMessages;
            int shown = Settings.Load("Tut_" + key, 0);
            if (times != Settings.TutorialMessages.Always && shown >= (int)times)
                return false;

            Settings.Save("Tut_" + key, shown + 1);
            return true;
        }
    }
}
