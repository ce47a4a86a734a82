/*
 * Shows the bundled About.txt text in a scrolling label, with the app version put in place of its
 * <version> placeholder. In debug mode, each time the page appears it also awaits a Translation
 * call for HSK definitions.
 */
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.MainMenuPages
{
    public class AboutPage : PELMETRAContentPage
    {
        public AboutPage()
        {
            Title = Title = "About";
            BackgroundColor = Settings.BackgroundColor;

            string content = DependencyService.Get<IAssetsFileHelper>().ReadText("About.txt");
            content = content.Replace("<version>", Settings.Version);

            Content = new ScrollView()
            { Content = new PELMETRALabel() { Text = content }, Margin = DEFAULT_PAGE_MARGIN };

            Logger.LogMessage("About opened");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Globals.InDebugMode)
            {
                await Translation.GetHSKDefinitionsNeu();
            }
        }
    }
}
