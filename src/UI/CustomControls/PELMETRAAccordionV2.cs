/*
 * Builds a collapsible section as a StackLayout. Init creates a dark header frame holding a title
 * grid plus either the open or the closed content view, produced by caller-supplied factories
 * keyed by sort order. Tapping the title grid toggles the open state, swaps the content views,
 * updates the arrow icon and the "Show all/less" text, then reports the new state through
 * OnOpenClose. Tapping the sort icon flips between Alphabetical and Chonological and calls Init
 * again, which rebuilds the header and content from scratch.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRAAccordionV2 : StackLayout
    {
        private bool _isOpen;
        private string _label;
        /// <summary>
        /// When set, the constructor forces _isOpen to true and the header tap handler returns
        /// early, so the section cannot be collapsed.
        /// </summary>
        private bool _alwaysOpen = false;

        private Color DefBackgroundColor => Color.FromRgb(50,50,50);

        public Func<Element, ScrollToPosition, bool, System.Threading.Tasks.Task> ScrollToEnsureVisibility { get; set; }

        public enum SortOrder
        {
            NotReSortable = 0, Alphabetical = 1, Chonological = 2
        }

        /// <summary>
        /// Both an open-content factory and a sort order other than NotReSortable are required;
        /// otherwise Init adds no sort icon or column.
        /// </summary>
        public bool Sortable => GetContentOpen != null && CurrSortOrder != SortOrder.NotReSortable;
        public Func<SortOrder, View> GetContentOpen { get; set; }
        public Func<SortOrder, View> GetContentClosed { get; set; }

        public string Info { get; set; }
        private PELMETRAContentPage ParentPage { get; set; }

        public Color BackgroundColor
        {
            get { return fClosed.BackgroundColor; }
            set { fClosed.BackgroundColor = fOpen.BackgroundColor = value; }
        }

        ScrollView ParentScrollView = null;

        public Action<bool> OnOpenClose;

        private Frame fClosed = new Frame();
        private Frame fOpen = new Frame();

        private int HEADER_FONT_SIZE = 18;

        private SortOrder CurrSortOrder { get; set; } = SortOrder.Alphabetical;

        /// <summary>
        /// Init runs at the end, so the factories must already be assigned; GetContentOpen is
        /// called without a null check whenever the section starts open or is opened.
        /// </summary>
        public PELMETRAAccordionV2(Func<SortOrder, View> getContentOpen,
            Func<SortOrder, View> getContentClosed,
            string label,
            bool isOpen = false,
            bool alwaysOpen = false,
            SortOrder defaultSO = SortOrder.Alphabetical, 
            string info = "",
            PELMETRAContentPage parent = null)
        {
            this._label = label;
            this._isOpen = isOpen || alwaysOpen;
            this._alwaysOpen = alwaysOpen;

            CurrSortOrder = defaultSO;

            GetContentOpen = getContentOpen;
            GetContentClosed = getContentClosed;

            this.Info = info;
            this.ParentPage = parent;

            Init();
        }
        public void Init()
        {
            // Clearing first lets a re-sort replace the old header instead of stacking a second
            // one; the old tap handlers and their cached content views are dropped with it.
            Children.Clear();
            // Three columns: the title takes the remaining width, the show-all label is auto-sized
            // and the arrow gets 32 units. The sort and info icons each add a 32-unit column and
            // go at Count - 2, so the arrow stays last. With both icons: sort goes to column 2 of
            // 4, info to column 3 of 5, and the arrow to column 4.
            var g = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto, new GridLength(32));
            g.HeightRequest = 40;
            g.Margin = 0;
            g.Padding = 0;
            var l = new Label()
            {
                Text = _label,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0,0,0),
                FontSize = HEADER_FONT_SIZE,
                TextColor = Color.White
            };
            g.Children.Add(l);

            var lblShowAll = new PELMETRAWhiteLabel(GetShowAllText())
            {
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            // The label is only shown when a closed view exists, though the tap handler still
            // updates its text.
            if (GetContentClosed != null)
            {
                g.AddChild(lblShowAll, 1);
            }

            CachedImage imgOpenClose = new CachedImage
            {
                Source = GetImgName(_isOpen),
                HeightRequest = 32,
                WidthRequest = 32,
                Margin = 0,
                HorizontalOptions = LayoutOptions.End
            };

            var imgSort = new CachedImage
            {
                Source = CurrSortOrder == SortOrder.Alphabetical ? "sort_by_date.png" : "sort_by_name.png",
                HeightRequest = 32,
                WidthRequest = 32,
                Margin = 0,
                HorizontalOptions = LayoutOptions.End
            };

            if (Sortable)
            {
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(32) });
                g.AddChild(imgSort, g.ColumnDefinitions.Count - 2);
                imgSort.SetTapRecognizer(() =>
                {
                    //do a re-sort and rebuild stuff
                    CurrSortOrder = CurrSortOrder == SortOrder.Alphabetical ? SortOrder.Chonological : SortOrder.Alphabetical;
                    Init();
                });
                // The sort icon is shown only while open; the header tap handler keeps this in
                // step.
                imgSort.IsVisible = _isOpen;
            }

            if (!string.IsNullOrEmpty(Info))
            {
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(32) });
                var imgI = new CachedImage
                {
                    Source = "info_gray.png",
                    HeightRequest = 32,
                    WidthRequest = 32,
                    Margin = 0,
                    HorizontalOptions = LayoutOptions.End
                };
                g.AddChild(imgI, g.ColumnDefinitions.Count - 2);
                // With no parent page the tap does nothing.
                imgI.SetTapRecognizer((() => { ParentPage?.DisplayAlert("Info", this.Info, "OK"); }));
            }
            g.AddChild(imgOpenClose, g.ColumnDefinitions.Count - 1);

            var header_StackFrame = new Frame() { BackgroundColor = DefBackgroundColor, Padding = new Thickness(5), Margin = new Thickness(5) };
            var slContent = new StackLayout() { Spacing = 0, Margin = 0, Padding = 0 };
            slContent.Children.Add(g);
            View contentClosed = null;
            View contentOpen = null;

            // Starting closed without a closed factory leaves only the header row.
            if (GetContentClosed != null && !_isOpen)
            {
                contentClosed = GetContentClosed(CurrSortOrder);
                slContent.Children.Add(contentClosed);
            }
            else if (_isOpen)
            {
                contentOpen = GetContentOpen(CurrSortOrder);
                slContent.Children.Add(contentOpen);
            }

            header_StackFrame.Content = slContent;

            g.SetTapRecognizer(() =>
            {
                if (_alwaysOpen)
                    return;
                _isOpen = !_isOpen;
                imgSort.IsVisible = _isOpen;

                if (_isOpen)
                {
                    // Each content view is built at most once per Init and reused on later
                    // toggles, so a view keeps the sort order it was built with until the next
                    // re-sort.
                    if (contentClosed != null)
                    {
                        slContent.Children.Remove(contentClosed);
                    }

                    if (contentOpen == null)
                    {
                       contentOpen = GetContentOpen(CurrSortOrder);
                    }

                    slContent.Children.Add(contentOpen);
                    this.Focus();

                    // The scroll callback receives this accordion, End and animated = true.
                    ScrollToEnsureVisibility?.Invoke(this,Xamarin.Forms.ScrollToPosition.End,true);

                    if (ParentScrollView != null)
                        ParentScrollView.ScrollToAsync(this, ScrollToPosition.Start, false);


                }
                else
                {
                    if (contentOpen != null)
                    {
                        slContent.Children.Remove(contentOpen);
                    }

                    // The closed view is built lazily, since a section that starts open has none
                    // yet.
                    if (contentClosed == null && GetContentClosed != null)
                    {
                        contentClosed = GetContentClosed(CurrSortOrder);
                    }
                    if (contentClosed != null)
                    {
                        slContent.Children.Add(contentClosed);
                    }

                    this.Focus();
                }

                // GetShowAllText reads _isOpen, so it must run after the toggle above.
                lblShowAll.Text = GetShowAllText();

                imgOpenClose.Source = GetImgName(_isOpen);
                imgOpenClose.HeightRequest = 32;
                imgOpenClose.WidthRequest = 32;

                // Listeners are told the new state only after the content and icons have been
                // updated.
                OnOpenClose?.Invoke(_isOpen);
            });


            this.Children.Add(header_StackFrame);
        }

        private string GetShowAllText()
        {
            if (_isOpen)
            {
                return "Show less";
            }
            return "Show all";
        }

        /// <summary>
        /// Up arrow when open, down arrow when closed.
        /// </summary>
        private string GetImgName(bool isOpen) => isOpen ? "accordionup32.png" : "accordiondown32.png";

    }
}
