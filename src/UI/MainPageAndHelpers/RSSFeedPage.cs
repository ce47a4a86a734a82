/*
 * Shows a page of links from the configured RSS feeds, filtered by a feed picker and a from/to
 * difficulty range. The constructor builds the optional disclaimer and the three pickers. The list
 * itself, a FeedListView, is created anew in LoadList each time the page appears. All three
 * pickers share one handler, which keeps the range ordered, asks the current list to refilter and
 * shows lblEmpty when nothing matches. The inPicker flag is shared by the appearing handler and
 * the picker handler so that index changes made in code do not start a filter pass.
 */
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.MainPageAndHelpers.RSSFeed;
using TorlaDex.UI.TextPageAndHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorlaDex.UI.MainPageAndHelpers
{
    public class RSSFeedPage : PELMETRAContentPage
    {
        FeedListView lvFeeds = null;

        /// <summary>
        /// Item 0 of pFeeds is "All RSS feeds", so that choice yields -1. The first real feed
        /// yields 0, an index into Settings.Feeds in the order the appearing handler lists them.
        /// </summary>
        public int SelFeedIndex { get { return pFeeds.SelectedIndex - 1; } }

        private PELMETRAPicker pFeeds = new PELMETRAPicker();
        /// <summary>
        /// Maps the zero-based picker index to difficulty levels 1 to 9: the first of the nine
        /// entries gives 1 and the last gives 9.
        /// </summary>
        public int SelFromIndex { get { return pFrom.SelectedIndex + 1; } }
        public int SelToIndex { get { return pTo.SelectedIndex + 1; } }

        private PELMETRAPicker pFrom = new PELMETRAPicker();
        private PELMETRAPicker pTo = new PELMETRAPicker();

        private Grid gMain;

        private Label lblEmpty = new
            Label() 
        { Text = "No links that fit your current criteria were found.",
            TextColor = Color.White, IsVisible = false };

        public RSSFeedPage() : base(false)
        {
            var temp = Settings.Feeds; //to initialize the static variable

            Title = "Links";
            Icon = "rss.png";
            BackgroundColor = Globals.DS_BLUE;

            gMain = PELMETRAGrid.GetRowsGrid(new GridLength[] { GridLength.Auto, GridLength.Star});
            gMain.Margin = DEFAULT_PAGE_MARGIN;

            var sl = new StackLayout();

            // The disclaimer is built only when the setting is on or in debug mode. Tapping the
            // close image clears the setting and hides this grid, so in debug mode the disclaimer
            // returns the next time the page is constructed.
            if (Settings.ShowRSSDisclaimer || Globals.InDebugMode)
            {                
                var gDisclaimer = PELMETRAGrid.GetColumnsGrid(
                    new GridLength[] { GridLength.Star, GridLength.Auto });

                var lbl = new PELMETRAWhiteLabel(
"RSS Feeds are just a convenient way of loading texts into the app - none of the texts below were produced by us, and we're not associated with the producers in any way. Pinyin for these texts is automatically generated, and only Google Translations are available. If you want to add other RSS Feeds you can do so in Settings->Other->Link Settings.\r\nRSS Feeds are part of the Links-Premium-Module");

                gDisclaimer.AddChild(lbl);
                
                var img = new FFImageLoading.Forms.CachedImage() { Source = "cancelwhite.png", VerticalOptions = LayoutOptions.Start };
                img.SetTapRecognizer(() =>
                {
                    Settings.ShowRSSDisclaimer = false;
                    gDisclaimer.IsVisible = false;
                });
                gDisclaimer.AddChild(img, 1);


                sl.AddChild(gDisclaimer);                
            }

            pFeeds.SelectedIndexChanged += Picker_SelectedIndexChanged;

            var gFeed = PELMETRAGrid.GetColumnsGrid(new GridLength[] { GridLength.Auto, GridLength.Star});
            gFeed.AddChild(new PELMETRAWhiteLabel()
            {
                Text = "Show links from",
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16
            }
            );
            gFeed.AddChildInCol(pFeeds, 1);


            var l = new List<string>();
            for (int i = 1; i < 10; i++)
                l.Add(Model.Annotator.TextInfo.GetDifficultyText(i));

            pFrom.ItemsSource = l;
            pFrom.SelectedIndex = 0;
            // pTo gets its own list with the same nine strings and starts at the last entry, so
            // the initial range covers every level.
            pTo.ItemsSource = l.Select(n => n).ToList();
            pTo.SelectedIndex = pTo.ItemsSource.Count - 1;
            pFrom.SelectedIndexChanged += Picker_SelectedIndexChanged;
            pTo.SelectedIndexChanged += Picker_SelectedIndexChanged;

            var gLevel = PELMETRAGrid.GetColumnsGrid(new GridLength[] { GridLength.Star, GridLength.Auto, GridLength.Star });
            gLevel.AddChildInCol(pFrom, 0);
            gLevel.AddChildInCol(new PELMETRAWhiteLabel()
            {
                Text = "to",
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            }, 1);
            gLevel.AddChildInCol(pTo, 2);

            sl.AddChild(gFeed);
            sl.AddChild(gLevel);

            lblEmpty.IsVisible = false;
            sl.AddChild(lblEmpty);

            gMain.AddChild(sl);
            //lvFeeds is added asynchronously in LoadList when the page appears
            Content = gMain;

            var miShowTexts = new PELMETRATradSimplMenuItem(this, async () =>
            {
                await SwitchDictionary(false);
            });

            InitMenu(new PELMETRAMenuItem[] {
                miShowTexts
            });

            Disappearing += RSSFeedPage_Disappearing;
            Appearing += RSSFeedPage_Appearing;            
        }

        private void RSSFeedPage_Disappearing(object sender, EventArgs e)
        {
            if (lvFeeds != null)
                lvFeeds.IsVisible = false;
        }


        /// <summary>
        /// Rebuilds the feed names from Settings.Feeds on each appearance. inPicker is set while
        /// doing so, so replacing ItemsSource and restoring the selection does not trigger a filter
        /// pass.
        /// </summary>
        private async void RSSFeedPage_Appearing(object sender, EventArgs e)
        {
            BusyIndicator.Hide();
            CancelLoading = false;
            inPicker = true;
            var selFeed = pFeeds.SelectedItem as string;
            var lf = new List<string>();
            lf.Add("All RSS feeds");
            lf.AddRange(Settings.Feeds.Select(n => n.Title));
            pFeeds.ItemsSource = lf;
            // Restores the earlier feed by title. If nothing was selected or that title is gone,
            // IndexOf returns -1 and Math.Max falls back to 0, "All RSS feeds".
            pFeeds.SelectedIndex = Math.Max(0, lf.IndexOf(selFeed));
            inPicker = false;
            if (lvFeeds != null)
                lvFeeds.IsVisible = true;
            await LoadList();
        }

        private void CallAddToShownIfFitsCriteria(FeedLVViewModel vm)
        {
            lvFeeds.AddToShownIfFitsCriteria(vm);
        }

        public static bool CancelLoading { get; set; }

        /// <summary>
        /// Discards any earlier list and starts a new FeedListView. Errors from construction or
        /// Init are shown to the user instead of escaping the async call.
        /// </summary>
        public async Task LoadList()
        {
            try
            {
                if (lvFeeds != null)
                    if (gMain.Children.Contains(lvFeeds))
                        gMain.Children.Remove(lvFeeds);

                lvFeeds = new FeedListView(this);
                lvFeeds.SetMargin(-1, -1, -1, 10);
                                
                gMain.AddChild(lvFeeds, 0, 1);

                await lvFeeds.Init();
            }
            catch (Exception ex)
            {
                await ShowErrorMessage(ex);
            }
        }

        bool inPicker = false;
        /// <summary>
        /// Setting inPicker before moving the other picker matters: that assignment raises
        /// SelectedIndexChanged again, and the nested call returns at once instead of filtering
        /// twice.
        /// </summary>
        private async void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (inPicker)
                return;

            inPicker = true;
            try
            {
                // Moves the picker the user did not touch. For example, with From at level 5,
                // changing To to level 3 sets pFrom to index 2, so both show level 3.
                if (SelToIndex < SelFromIndex)
                {
                    if (sender == pTo)
                        pFrom.SelectedIndex = pTo.SelectedIndex;
                    else
                        pTo.SelectedIndex = pFrom.SelectedIndex;
                }

                bool match = await lvFeeds.FilterItems();
                lblEmpty.IsVisible = !match;
            }
            catch (Exception ex)
            {
                await ShowErrorMessage(ex);
            }
            // Reset after the try/catch so the guard is released even when filtering throws.
            inPicker = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops loading in the list currently shown when the page is left; the Disappearing
            // handler separately hides it.
            lvFeeds.CancelLoading();
        }

     }
}
