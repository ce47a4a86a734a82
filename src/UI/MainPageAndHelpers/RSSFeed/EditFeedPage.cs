/*
 * Shows an editor for one news feed, filled from an entry in Settings.Feeds or from a fresh
 * FeedInfo, and validates the three text fields on every change. Each time all fields pass, the
 * handler copies them into the shared FeedInfo and writes it back to Settings.Feeds, so there is
 * no separate save step. On leaving the page, a log entry is written if any save happened.
 * FeedConfigViewModel pairs a FeedInfo with its list index and a copy of its title and URL.
 */
using System;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.MainPageAndHelpers.RSSFeed
{
    public class EditFeedPage : PELMETRAContentPage
    {
        private bool _changesSaved;
        private int FeedInfoIndex { set; get; }
        private FeedInfo FeedInfo { get; }

        private Entry txtURL = new Entry();
        private Entry txtLinkURL = new Entry();
        private Entry txtTitle = new Entry();

        private Label lblError = new Label
        {
            TextColor = Color.Red
        };

        /// <summary>
        /// A negative index means a new feed. It stays out of Settings.Feeds until the first fully
        /// valid edit.
        /// </summary>
        public EditFeedPage(int feedInfoIndex) : base(true)
        {
            Title = "Edit RSS Feed";
            FeedInfoIndex = feedInfoIndex;

            if (feedInfoIndex < 0)
            {
                FeedInfo = new FeedInfo();
            }
            else
            {
                FeedInfo = Settings.Feeds[feedInfoIndex];
            }

            var root = new StackLayout
            {
                Margin = DEFAULT_PAGE_MARGIN
            };

            var grid1 = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto);
            grid1.AddChild(new PELMETRAWhiteLabel("RSS Feed URL")
            {
                VerticalOptions = LayoutOptions.End
            });
            grid1.AddChild(
                    new PELMETRAInfoButton("The URL entered here must be an RSS Feed! And Feed Items must (at lest partially) contain Chinese Characters (any Items that don't contain Chinese Characters won't be displayed in the list)", this),
                1);

            root.AddChild(grid1);
            root.AddChild(txtURL);

            var grid2 = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto);
            grid2.AddChild(new PELMETRAWhiteLabel("Title")
            {
                VerticalOptions = LayoutOptions.End
            });
            grid2.AddChild(
                    new PELMETRAInfoButton("The feed-title you'd like to be displayed for items of this feed", this),
                 1);

            root.AddChild(grid2);
            root.AddChild(txtTitle);

            var grid3 = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto);
            grid3.AddChild(new PELMETRAWhiteLabel("Default Link URL")
            {
                VerticalOptions = LayoutOptions.End
            });
            grid3.AddChild(
                    new PELMETRAInfoButton("A link can be opened via the icon on the right side of each list-item. If the feed item contains a link then that is used - otherwise the URL you enter here is used. If you don't enter anything the Feed URL is used as the default link.", this),
                 1);

            root.AddChild(grid3);
            root.AddChild(txtLinkURL);

            lblError.SetMargin(top: 20.0);
            root.AddChild(lblError);

            Content = root;

            txtURL.Text = FeedInfo.URL;
            txtLinkURL.Text = FeedInfo.LinkURL;
            txtTitle.Text = FeedInfo.Title;

            // The handlers are attached only after the fields are filled, so loading an existing
            // feed does not count as a save.
            txtURL.TextChanged += Entry_TextChanged;
            txtLinkURL.TextChanged += Entry_TextChanged;
            txtTitle.TextChanged += Entry_TextChanged;
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This first test checks txtURL, the feed address.
            bool isLinkURLValid =
                Uri.TryCreate(txtURL.Text, UriKind.Absolute, out var uriResult) &&
                (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

            if (!isLinkURLValid)
            {
                lblError.Text = "\"RSS Feed URL\" must be a valid URL.";
                return;
            }

            if (string.IsNullOrWhiteSpace(txtTitle.Text))
            {
                lblError.Text = "\"Title\" cannot be empty.";
                return;
            }

            isLinkURLValid =
                Uri.TryCreate(txtLinkURL.Text, UriKind.Absolute, out uriResult) &&
                (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

            if (!string.IsNullOrEmpty(txtLinkURL.Text) && !isLinkURLValid)
            {
                lblError.Text = "\"Default Link URL\" must be empty or a valid URL.";
                return;
            }

            lblError.Text = "";

            FeedInfo.URL = txtURL.Text;
            FeedInfo.LinkURL = txtLinkURL.Text;
            FeedInfo.Title = txtTitle.Text;

            // For a new feed, the first valid edit appends it and records its position. For
            // example, with three feeds the index becomes 3, and later edits replace slot 3
            // instead of appending again.
            if (FeedInfoIndex >= 0)
            {
                Settings.Feeds[FeedInfoIndex] = FeedInfo;
            }
            else
            {
                Settings.Feeds.Add(FeedInfo);
                FeedInfoIndex = Settings.Feeds.IndexOf(FeedInfo);
            }

            // Assigning the list back to itself runs the Feeds setter, which the in-place edits
            // above do not go through.
            Settings.Feeds = Settings.Feeds;

            _changesSaved = true;
            FeedListView.FeedsUpdated = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The log uses the last saved URL. Nothing is logged if no valid state was ever
            // reached.
            if(_changesSaved)
            {
                Logger.LogIssue("RSS Feed Entered", FeedInfo.URL, false);
            }
        }
    }

    public class FeedConfigViewModel
    {
        public string URL { set; get; }
        public string Title { set; get; }

        public int Index { set; get; }

        public FeedInfo FeedInfo;

        /// <summary>
        /// Title and URL are copied once at construction, so later edits to fi do not change them.
        /// The FeedInfo field still refers to the same object.
        /// </summary>
        public FeedConfigViewModel(FeedInfo fi, int index)
        {
            FeedInfo = fi;
            Title = fi.Title;
            URL = fi.URL;
            Index = index;
        }
    }
}
