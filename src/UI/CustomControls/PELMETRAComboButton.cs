/*
 * Builds an overlay grid that holds a black, scrollable stack of entries, in one of two modes: a
 * menu built from menu items, or rows built around existing buttons with text labels. In menu mode
 * the control opens and closes by adding itself to and removing itself from the host grid `gMain`.
 * A tap on the half-transparent backdrop or on any entry removes it again. When it sits in the
 * menu bar, the page header receives the pinned items plus a trailing "Menu" entry that toggles
 * the overlay, and pin taps rebuild that header. In button mode, both a button's own click and a
 * tap on its row end in `ClickedHandler`.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using FFImageLoading.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRAComboButton : PELMETRAGrid
    {
        /// <summary>
        /// `MenuItems` and `ImagesList` are index-aligned: `ImagesList[i]` is the icon image built
        /// for `MenuItems[i]`, and `Refresh` depends on that.
        /// </summary>
        private PELMETRAMenuItem[] MenuItems { get; set; }
        private CachedImage[] ImagesList { get; set; }
        /// <summary>
        /// The host grid the overlay is inserted into and removed from. If it is unset,
        /// `ToggleMenu` and `RemoveMenu` fail inside their try blocks and only log an error.
        /// </summary>
        public Grid gMain { get; set; }
        public PELMETRAContentPage ParentPage { get; set; }
        private ScrollView svMain;

        private Action _onClicked;
        /// <summary>
        /// The setter both stores the action and installs it as the whole control's tap handler.
        /// `ClickedHandler` also runs it after the per-button callback.
        /// </summary>
        public Action OnClicked
        {
            get
            {
                return _onClicked;
            }
            set
            {
                this._onClicked = value;
                this.SetTapRecognizer(_onClicked);
            }
        }

        private Action<Button> OnBtnClicked { get; set; }

        /// <summary>
        /// Leaves the control empty; one of the `Init` overloads must be called before it shows
        /// anything.
        /// </summary>
        public PELMETRAComboButton()
        { }

        public PELMETRAComboButton(bool inMenuBar, PELMETRAContentPage parentPage, Grid gMain, params PELMETRAMenuItem[] items)
        {
            Init(inMenuBar,"", parentPage, gMain, items);
        }

        /// <summary>
        /// Always builds with `inMenuBar` false, so the page header is never changed by this
        /// constructor.
        /// </summary>
        public PELMETRAComboButton(string headerText, PELMETRAContentPage parentPage, Grid gMain, params PELMETRAMenuItem[] items)
        {
            Init(false, headerText, parentPage, gMain, items);
        }

        public PELMETRAComboButton(Button[] buttons, string[] descriptions, Action<Button> onBtnClicked, bool textBeforeIcon = false)
        {
            Init(buttons,descriptions,onBtnClicked,textBeforeIcon);
        }

        public void Init(bool inMenuBar, PELMETRAContentPage parentPage, Grid gMain, params PELMETRAMenuItem[] items)
        {
            Init(inMenuBar, "", parentPage, gMain, items);
        }

        public void Init(bool inMenuBar, string headerText, PELMETRAContentPage parentPage, Grid gMain, params PELMETRAMenuItem[] items)
        {
            // When `Init` runs again, the previous item array and scroll view are released before
            // the layout is rebuilt from scratch.
            if (MenuItems != null)
            {
                if (!ReferenceEquals(MenuItems, items))
                    for(int i = 0;i<MenuItems.Length;i++)
                        MenuItems[i] = null;
                MenuItems = null;
                if (svMain != null)
                {
                    svMain.Content = null;
                    svMain = null;
                }
            }
            this.MenuItems = items;
            this.gMain = gMain;
            this.ParentPage = parentPage;
            // The half-transparent gray fill is the backdrop around the list; the tap recognizer
            // set at the end of `Init` makes a tap on it close the menu.
            BackgroundColor = new Color(0.5, 0.5, 0.5, 0.5);
            Children.Clear();
            Padding = 0;
            Margin = 0;
            ColumnSpacing = 0;
            RowSpacing = 0;
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            Padding = new Thickness(7, 0, 0, 7);
            var sl = new StackLayout();
            sl.Margin = 0;
            sl.Padding = new Thickness(5, 0, 5, 5);
            sl.BackgroundColor = Color.Black;
            ImagesList = new CachedImage[items.Length];
            // Walks the items backwards but stores images at index `i`, so alignment with
            // `MenuItems` holds while the rows stack in reverse: items A, B, C appear as C, B, A
            // from the top.
            for (int i = items.Length - 1; i >= 0; i--)
            {
                var itm = items[i];
                var img = new CachedImage { Source = itm.Icon, HeightRequest = 32, WidthRequest = 32 };
                var imgPin = new CachedImage { HeightRequest = 32, WidthRequest = 32 };
                SetPinIcon(itm, imgPin);
                var g = GetColumnsGrid(new[] { GridLength.Auto, GridLength.Auto, GridLength.Auto });

                g.Margin = new Thickness(5, 1, 5, 1);
                var lb = new Label { Text = itm.Text, VerticalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 18 };
                g.HorizontalOptions = LayoutOptions.End;
                lb.HorizontalTextAlignment = TextAlignment.End;
                // The pin image is added only for a header menu when pinning is allowed; otherwise
                // the Auto-width column 0 stays empty.
                if(inMenuBar && Settings.AllowPinningMenuItems)
                    g.AddChild(imgPin, 0);
                g.AddChild(lb, 1);
                g.AddChild(img, 2);
                // `itm` is declared inside the loop, so each row's action captures its own item.
                // The menu is removed before the item's callback runs.
                Action action = () => { RemoveMenu(); itm.OnClicked?.Invoke(); };
                img.SetTapRecognizer(action);
                g.SetTapRecognizer(action);
                // A pin tap leaves the menu open: it flips the item's header flag, swaps the pin
                // image and republishes the header icons.
                imgPin.SetTapRecognizer(() => {
                    itm.ShowIconInHeader = !itm.ShowIconInHeader;
                    SetPinIcon(itm, imgPin);
                    SetHeaderIcons();
                });
                ImagesList[i] = img;
                sl.AddChild(g);
            }
            svMain = new ScrollView { Content = sl };

            // The grid has a stretching and a sized column, and a sized and a stretching row, and
            // the scroll view is placed into one of these cells.
            AddColumns(new[] { GridLength.Star, GridLength.Auto });
            AddRows(new[] { GridLength.Auto, GridLength.Star });

            this.AddChild(svMain, 1, 0);

            if (inMenuBar)
                SetHeaderIcons();

            this.SetTapRecognizer(RemoveMenu);
        }

        /// <summary>
        /// With more than one item, the header gets only pinned or forced items plus a "Menu" entry
        /// that toggles this overlay. For example, three items with one pinned give that item plus
        /// "Menu". With one item the array goes to the header as is, with no overlay entry.
        /// </summary>
        private void SetHeaderIcons()
        {
            if (MenuItems.Length > 1)
            {
                var list = MenuItems.Where(n => n.ShowIconInHeader || n.ForceShowIconInHeader).ToList();
                list.Add(new PELMETRAMenuItem("Menu", () => ToggleMenu(), "menudots.png"));
                ParentPage.SetMenuItems(list.ToArray());
            }
            else
                ParentPage.SetMenuItems(MenuItems);
        }

        /// <summary>
        /// Matches by reference and swaps that row's icon to `IconImage`; an item not in
        /// `MenuItems` changes nothing. It requires a menu-mode `Init` first, so that `MenuItems`
        /// is set.
        /// </summary>
        public void Refresh(PELMETRAMenuItem itmToRefresh)
        {
            for(int i = 0;i<MenuItems.Length;i++)
            {
                if (MenuItems[i] == itmToRefresh)
                    ImagesList[i].Source = itmToRefresh.IconImage;
            }
        }

        private static void SetPinIcon(PELMETRAMenuItem items, CachedImage imgPin)
        {
            if (items.ShowIconInHeader)
                imgPin.Source = "pinned_light.png";
            else
                imgPin.Source = "notpinned_light.png";
        }

        /// <summary>
        /// Adds the control to `gMain` if it is absent and removes it if present; any exception is
        /// logged and not rethrown.
        /// </summary>
        public void ToggleMenu()
        {
            try
            {
                if (gMain.Children.Contains(this))
                    gMain.Children.Remove(this);
                else
                    gMain.Children.Add(this);
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "ToggleMenu");
            }
        }

        /// <summary>
        /// Does nothing when the overlay is not currently shown.
        /// </summary>
        private void RemoveMenu()
        {
            try
            {
                if (gMain.Children.Contains(this))
                    gMain.Children.Remove(this);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "RemoveMenu");
            }
        }

        /// <summary>
        /// Button mode: `descriptions[i]` labels `buttons[i]`, so `descriptions` needs at least as
        /// many entries as `buttons`.
        /// </summary>
        public void Init(Button[] buttons, string[] descriptions, Action<Button> onBtnClicked, bool textBeforeIcon)
        {
            BackgroundColor = Color.Transparent;
            Children.Clear();
            OnBtnClicked = onBtnClicked;
            Padding = 0;
            Margin = 0;
            ColumnSpacing = 0;
            RowSpacing = 0;
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            var sl = new StackLayout();
            sl.Margin = 0;
            if (textBeforeIcon)
                sl.Padding = new Thickness(5, 0, 5, 5);
            else
                sl.Padding = new Thickness(0, 5, 5, 0);
            sl.BackgroundColor = Color.Black;
            // Reverse order again, so the last button ends up as the top row.
            for (int i = buttons.Length - 1; i >= 0; i--)
            {
                var btn = buttons[i];
                var g = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                };
                g.Margin = new Thickness(5, 1, 5, 1);
                var lb = new Label
                {
                    Text = descriptions[i],
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                if (textBeforeIcon)
                {
                    lb.HorizontalTextAlignment = TextAlignment.End;
                    g.AddChild(lb);
                    g.AddChild(btn);
                }
                else
                {
                    g.AddChild(btn);
                    g.AddChild(lb);
                }

                // A button click and a tap anywhere on its row both reach `ClickedHandler` with
                // the same button.
                btn.Clicked += Btn_Clicked;
                g.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Xamarin.Forms.Command(() => { ClickedHandler(btn); })
                }) ;
                sl.AddChild(g);
            }
            var scroll = new ScrollView { Content = sl };
            // `textBeforeIcon` mirrors the layout: the row and column sizes swap between sized and
            // stretching, and the scroll view goes into the matching cell.
            if (textBeforeIcon)
            {
                AddRows(new[] { GridLength.Auto, GridLength.Star });
                AddColumns(new[] { GridLength.Star, GridLength.Auto });

                this.AddChild(scroll, 1, 0);
            }
            else
            {
                AddColumns(new[] { GridLength.Auto, GridLength.Star });
                AddRows(new[] { GridLength.Star, GridLength.Auto });

                this.AddChild(scroll, 0, 1);
            }
        }

        private void Btn_Clicked(object sender, EventArgs e)
        {
            ClickedHandler(sender as Button);
        }

        /// <summary>
        /// Runs the per-button callback first, then the control-wide `OnClicked`; either one may be
        /// null and is skipped.
        /// </summary>
        private void ClickedHandler(Button sender)
        {
            OnBtnClicked?.Invoke(sender);
            OnClicked?.Invoke();
        }
    }
}
