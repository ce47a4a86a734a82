/*
 * Page with an "Add Feed" button above a list of RSS feed titles, which is reloaded each time the
 * page appears. It also defines a per-row view model and a list cell that binds to that view
 * model's Title, Info, BackgroundColor and RemoveImage properties, and it reports taps on the
 * remove icon through a static callback.
 */
using System;
using System.Linq;
using FFImageLoading.Forms;
using TorlaDex.UI.CustomControls;
using RSSFeed = TorlaDex.UI.MainPageAndHelpers.RSSFeed;
using Xamarin.Forms;

namespace TorlaDex.UI.SettingsPages
{
    public class RSSFeedManagerPage : PELMETRAContentPage
    {        
        /// <summary>
        /// Fills the star-sized second row of the grid and is repopulated in OnAppearing.
        /// </summary>
        ListView lvFeeds=new ListView();

        public RSSFeedManagerPage() : base(false)
        {
            // Row 0 sizes to the button and row 1 takes the remaining height for the list.
            var grid = PELMETRAGrid.GetRowsGrid(PELMETRAGridLength.Auto, PELMETRAGridLength.Star);
            var btn = new Button { Text = "Add Feed" };
            grid.AddChild(btn);
            grid.AddChildInRow(lvFeeds, 1);
            Content = grid;
        }

        /// <summary>
        /// async void so the base call runs first and the list fills in once the feed list has
        /// loaded.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            var feeds = await RSSFeed.FeedInfo.GetList();
            // Each row receives only the feed's title string, not a FeedInfo object.
            lvFeeds.ItemsSource = feeds.Select(n=>n.Title);
        }

        /// <summary>
        /// Row data for a feed: the URL is shown as the info line, and the index sets the stripe
        /// colour.
        /// </summary>
        public class FeedInfoViewModel
        {
            public string Title { get; set; }
            public string Info { get; set; }
            public RSSFeed.FeedInfo FeedInfo { get; set; }
            public Color BackgroundColor { get;set; }

            public ImageSource RemoveImage => "remove.png";
            public ImageSource EditImage => "edit.png";
            public FeedInfoViewModel(RSSFeed.FeedInfo feedInfo, int index)
            {
                FeedInfo = feedInfo;
                Title = feedInfo.Title;
                Info = feedInfo.URL;
                // Even indexes get the light gray background and odd ones the normal background,
                // so 0 is gray, 1 is plain, 2 is gray again.
                BackgroundColor = index % 2 == 0 ? Settings.BackgroundLightGray : Settings.BackgroundColor;
            }
        }

        public class CustomCellFeedInfo : ViewCell
        {
            /// <summary>
            /// Static, so one handler is shared by every cell and must be assigned before a remove
            /// icon is tapped.
            /// </summary>
            public static Action<FeedInfoViewModel> OnRemove { get; set; }
            protected TapGestureRecognizer tgr { get; set; } = new TapGestureRecognizer();
            CachedImage imgRemove = new CachedImage();
            CachedImage imgEdit = new CachedImage();
            PELMETRALabel lblTitle = new PELMETRALabel { FontAttributes = global::Xamarin.Forms.FontAttributes.Bold };
            PELMETRALabel lblInfo = new PELMETRALabel();

            public CustomCellFeedInfo()
            {
                try
                {
                    var grid = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Star);
                    grid.RowSpacing = 0;
                    grid.VerticalOptions = LayoutOptions.CenterAndExpand;
                    // The grid background follows the row's BackgroundColor property, giving the
                    // alternating stripes.
                    grid.SetBinding(BackgroundColorProperty, "BackgroundColor");
                    grid.Padding = new Thickness(0, 3);
                    // BindingContext is read when the icon is tapped, so the callback receives the
                    // view model of the row currently shown in the cell, even after the cell has
                    // been reused.
                    var tgrRemove = new TapGestureRecognizer() { Command = new Command(() => OnRemove(this.BindingContext as FeedInfoViewModel)) };
                    imgRemove.GestureRecognizers.Add(tgrRemove);
                    imgRemove.SetBinding(CachedImage.SourceProperty, "RemoveImage");
                    var tgrEdit = new TapGestureRecognizer();
                    imgEdit.GestureRecognizers.Add(tgrEdit);
                    imgEdit.SetBinding(CachedImage.SourceProperty, "EditImage");

                    lblTitle.SetBinding(Label.TextProperty, "Title");

                    lblInfo.SetBinding(Label.TextProperty, "Info");
                    // Long URLs are cut off at the end so each row stays one line high.
                    lblInfo.LineBreakMode = LineBreakMode.TailTruncation;
                    var stack = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
                    stack.Children.Add(lblTitle);
                    stack.Children.Add(lblInfo);
                    // The remove icon fills the auto-width column 0, and the title and URL stack
                    // fills the star column 1.
                    grid.Children.Add(new PELMETRALvIcon(imgRemove), 0, 0);
                    grid.Children.Add(stack, 1, 0);
                    View = grid;
                }
                catch (Exception ex)
                {
                    // If building the layout throws, the error is logged and the cell keeps no
                    // View.
                    Logger.LogException(ex, Logger.LogType.Error, ".ctor");
                }
            }
        }
    }
}
