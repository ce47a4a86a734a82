/*
 * Hosts the app's side-drawer menu and the navigation stack behind it. The constructor decides
 * whether the detail area starts on the setup page or the main page, then builds the menu through
 * InitMasterPage. Each menu item carries an async action from GetMenuItem that pushes a new page
 * onto the detail stack. The MasterPageInitialized flag links the parts: while it is false, taps
 * only show a wait message.
 */
using FFImageLoading.Forms;
using TorlaDex.Model;
using TorlaDex.UI;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.MainMenuPages;
using TorlaDex.UI.MainMenuPages.Tutorial;
using TorlaDex.UI.SettingsPages;
using TorlaDex.UI.TextPageAndHelpers;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace TorlaDex {
public class DSMasterPage : MasterDetailPage {
    private ListView lvMenu = new ListView();
    public bool MasterPageInitialized { get; set; }

    //Constructor
    public DSMasterPage(){
        //Create Menu Page
        Grid grid = new Grid {
            BackgroundColor = Color.Black,
            ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(200) } },
            RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition { Height = GridLength.Auto } }
        };

        grid.AddChild(lvMenu);
        if (Globals.OnIOS) {
            lvMenu.Margin = new Thickness(0, 40, 0, 0);
        }
        // Saved known characters or annotations show that setup already ran once, so the
        // completion flag is forced on even if it was never stored.
        if (!string.IsNullOrEmpty(Settings.KnownChars) || Settings.AnnotationCount > 0) {
            Settings.IsInitialisationCompleted = true;
        }
        // Example: with no known characters, zero annotations and the database not yet
        // initialized, this is true and the detail area starts on SetupPage.
        IsNewInstallation = !Settings.IsInitialisationCompleted || !Settings.DBInitialized;
        if (IsNewInstallation) {
            Detail = new NavigationPage(new SetupPage(true));
        } else {
            Detail = new NavigationPage(Globals.GetMainPage());
        }
        ((Detail as NavigationPage)).BarBackgroundColor = Color.Black;
        ((Detail as NavigationPage)).BarTextColor = Color.White;
        // The detail area is always a NavigationPage, so the menu actions can push and pop pages
        // on its Navigation.
        NavigationPage.SetHasNavigationBar(Detail, true);

        ContentPage menuContentPage = new ContentPage {
            Title = "Master",
            BackgroundColor = Color.Black,
            Icon = Globals.OnIOS ? "MenuDrawerIOS.png" : "MenuDrawerSmall.png",
            Content = lvMenu,
            WidthRequest = 100
        };
        Master = menuContentPage;

        // This must run after IsNewInstallation is set above, because InitMasterPage copies that
        // value into MasterPageInitialized.
        InitMasterPage();
        NavigationPage.SetHasBackButton(this, false);
    }

    /// <summary>
    /// The menu is built only while MasterPageInitialized is false. The method is public, so it can
    /// be called again to rebuild the menu after setup ends.
    /// </summary>
    public void InitMasterPage() {
        if (!MasterPageInitialized) {
            IsGestureEnabled = true;
            List<PELMETRAMenuItem> menu = new List<PELMETRAMenuItem>() {
                                    GetMenuItem("Settings", typeof(SettingsPage), () => new SettingsPage(true), "mm_settings.png")

                                    ,GetMenuItem("FAQ",typeof (FAQPage), ()=> new FAQPage()   ,"mm_faq.png")
                                    ,GetMenuItem("Tutorial", typeof(TutorialPickerPage), () => new TutorialPickerPage(), "mm_tutorial.png")
                                    ,GetMenuItem("Premium Version", typeof(PremiumVersionPage), () => new PremiumVersionPage(), Licensing.HasPremiumBundle ? "tickwhite.png" : "mm_cart.png")
                                    ,GetMenuItem("Starred Sentences", typeof(StarredSentsPage), () => new StarredSentsPage(), "mm_sentstar.png")
                                    ,GetMenuItem("Starred Words", typeof(StarredWordsPage), () => new StarredWordsPage(), "mm_star.png")
                                    ,GetMenuItem("Known Words", typeof(KnownWordsPage), () => new KnownWordsPage(), "mm_words.png")
                                    ,GetMenuItem("Known Characters", typeof(KnownCharsPage), () => new KnownCharsPage(), "mm_chars.png")
                                    ,GetMenuItem("Character Components", typeof(RadicalsPage), () => new RadicalsPage(), "mm_radicals.png")
                                    ,GetMenuItem("Import/Export", typeof(ImportExportPage), () => new ImportExportPage(),"mm_importexport.png")
                                    };

            // Statistics is added only when the setting is on, and About is always appended last.
            if (Settings.ShowStats) {
                menu.Add(GetMenuItem("Statistics", typeof(StatsPage), () => new StatsPage(), "mm_stats.png"));
            }
            menu.Add(GetMenuItem("About", typeof(AboutPage), () => new AboutPage(), "mm_info.png"));

            SetMenuItems(menu.ToArray());
            // On a new installation the flag stays false, so taps stay blocked and a later call to
            // this method builds the menu again.
            MasterPageInitialized = !IsNewInstallation;
        }
    }

    public bool IsNewInstallation { get; set; } = true;
    /// <summary>
    /// Returns a menu item whose action takes the detail stack to a new page from getPage. The
    /// action does nothing when a page of destType is already on top, and any exception is logged
    /// rather than thrown.
    /// </summary>
    private PELMETRAMenuItem GetMenuItem(string name, Type destType, Func<Page> getPage, string icon) {
        return new PELMETRAMenuItem(name, async () => {
            try {
                if (((Detail as NavigationPage)?.CurrentPage)?.GetType() == destType) {
                    Globals.DoNothing();
                }
                else {
                    if (destType == typeof(TextPage)) {
                        if ((((Detail as NavigationPage)?.CurrentPage)?.GetType() != typeof(TextPage))) {
                            // Going to TextPage from another page removes the top page first, so
                            // the new page takes its place instead of stacking above it.
                            await Detail.Navigation.PopAsync();
                        }
                    }
                    else {
                        // In landscape on a large screen, any page except TextPage is replaced the
                        // same way. In every other case the new page is pushed on top.
                        if (Globals.InLandscapeMode && Settings.IsLargeScreenTmp && (((Detail as NavigationPage)?.CurrentPage)?.GetType() != typeof(TextPage))) {
                            await Detail.Navigation.PopAsync();
                        }
                    }
                    await Detail.Navigation.PushAsync(getPage());
                }
            }
            catch (Exception ex) {
                Logger.LogException(ex, Logger.LogType.Error, "GetMenuItem");
            }
        }, icon);

    }



    public void SetMenuItems(params PELMETRAMenuItem[] menuItems) {
        // The items source is cleared before the template is replaced, so the list is re-bound
        // with the new cell type.
        lvMenu.ItemsSource = null;
        lvMenu.ItemTemplate = new DataTemplate(typeof(CustomCellMenu));
        lvMenu.ItemsSource = menuItems;

        lvMenu.BackgroundColor = Color.Black;
        // Unsubscribing before subscribing keeps exactly one handler attached when SetMenuItems is
        // called more than once.
        lvMenu.ItemTapped -= LvMenu_ItemTapped;
        lvMenu.ItemTapped += LvMenu_ItemTapped;
    }

    private void LvMenu_ItemTapped(object sender, ItemTappedEventArgs e) {
        // Until setup is finished, a tap turns off usage logging for this session, shows a toast
        // and skips navigation.
        if (!MasterPageInitialized) {
            Settings.LogUsageDataThisSession = false;
            PELMETRAToast.Show("Please wait until the setup is finished", true);
            return;
        }
        (e.Item as PELMETRAMenuItem)?.OnClicked();
        // The drawer is closed after the item's action starts.
        IsPresented = false;
    }

    /// <summary>
    /// Shows a menu row: the icon bound to IconImage sits in an auto-width column, and the name
    /// bound to Text fills the rest.
    /// </summary>
    private class CustomCellMenu : ViewCell {
        private readonly CachedImage imgIcon = new CachedImage();
        private readonly Label lblName = new Label();
        public CustomCellMenu() {
            imgIcon.SetBinding(CachedImage.SourceProperty, "IconImage");
            imgIcon.Margin = 3;
            lblName.FontSize = 18;
            lblName.TextColor = Color.White;
            lblName.VerticalOptions = LayoutOptions.Center;
            lblName.SetBinding(Label.TextProperty, "Text");
            Grid container = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Star);
            container.AddChild(imgIcon);
            container.AddChild(lblName, 1);
            View = container;
        }
    }
}
}
