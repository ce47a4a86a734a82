/*
 * Shows the view returned by Globals.GetReadingMaterialsTextMsg in a scrolling, margined page with
 * the app's background colour.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

using TorlaDex.UI.CustomControls;
using TorlaDex.Model;

using XLabs.Forms.Controls;
using Xamarin.Forms.PlatformConfiguration;

namespace TorlaDex.UI.MainMenuPages
{
    public class ReadingMaterialPage : PELMETRAContentPage
    {

        public ReadingMaterialPage() : base(true)
        {

            Title = "Reading Material";
            // The colour is set on the page itself, not on the scroll view.
            BackgroundColor = Settings.BackgroundColor;

            Content = new ScrollView()
            {
                Content = Globals.GetReadingMaterialsTextMsg(null, true),
                Margin = DEFAULT_PAGE_MARGIN
            };

            Logger.LogMessage("ReadingMaterialPage opened");
        }
    }
}
