/*
 * Loads the bundled FAQ.html into a WebView as inline HTML, with the current language setting put
 * in place of the §Language§ placeholder. While the browser has history, the hardware back button
 * returns to that start page.
 */
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.MainMenuPages
{
    public class FAQPage : PELMETRAContentPage
    {
        private WebView browser;
        public FAQPage() : base()
        {
            Title = Title = "FAQ";
            Init();

            Logger.LogMessage("FAQPage opened");
        }

        private void Init()
        {
            browser = new WebView();



            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
            string content = DependencyService.Get<IAssetsFileHelper>().ReadText("FAQ.html");

            htmlSource.Html = content.Replace("§Language§", Settings.Language.ToString());
            browser.Source = htmlSource;
            browser.Margin = DEFAULT_PAGE_MARGIN;

            Content = browser;
        }

        protected override bool OnBackButtonPressed()
        {
            if (browser.CanGoBack)
            {
                // Rebuilding the WebView from the asset, rather than going back one step, jumps
                // straight to the FAQ start page and consumes the back press.
                Init();
                return true;
            }
            else
                return base.OnBackButtonPressed();
        }
    }
}
