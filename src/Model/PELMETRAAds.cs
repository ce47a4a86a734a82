/*
 * Decides when to show an interstitial ad or the premium offer, and builds AdMob banner views.
 * `Show` does nothing for premium users or when the chosen ad type is not interstitials.
 * `BannerHeight` is shared by all banners: it starts at 60, and each banner that reports a
 * positive height overwrites it.
 */
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.MainMenuPages;
using Xamarin.Forms;
using Xamarinos.AdMob.Forms;

namespace TorlaDex.Model
{
    public static class PELMETRAAds
    {
        public const string AD_INTERSTITIAL_ID = "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID";

        private const string AD_BANNER_TESTID = "ca-app-pub-3940256099942544/6300978111";
        private const string AD_BANNER__REALID = "YOUR_ADMOB_BANNER_AD_UNIT_ID";

        static AdBanner _banner;
        public static string AdBannerID
        {
            get
            {
                // In debug mode the test banner unit is used instead of the real one.
                return Globals.InDebugMode ? AD_BANNER_TESTID : AD_BANNER__REALID;
            }
        }

        public static async System.Threading.Tasks.Task Show(PELMETRAContentPage page)
        {
            if (Licensing.ReallyHasPremiumBundle || Settings.AdType != Enums.AdType.Interstitials)
                return;

            // When `GetRandomInt(10)` returns 1, the premium features page is pushed instead of
            // the ad.
            if (Globals.GetRandomInt(10) == 1)
                await page.Navigation.PushAsync(new PremiumFeaturesPage(asModalPopup: true));
            else
                await CrossAdmobManager.Current.Show();
        }

        public static double BannerHeight { get; private set; } = 60;

        public static View GetBanner(PELMETRAContentPage page)
        {
            // The grid takes the height known at creation time, so banners built after a
            // measurement use the measured height.
            var grid = new Grid { BackgroundColor = Settings.BackgroundLightGray, HeightRequest = BannerHeight };
            var banner = new AdBanner { AdID = AdBannerID };
            banner.SizeChanged += _banner_SizeChanged;
            grid.AddChild(banner);
            return grid;
        }

        private static void _banner_SizeChanged(object sender, System.EventArgs e)
        {
            var b = sender as AdBanner;
            if (b.Height > 0)
                BannerHeight = b.Height;
        }
    }
}
