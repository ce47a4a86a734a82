using TorlaDex.Model;
using TorlaDex.Model.Annotator;
using TorlaDex.UI.MainMenuPages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRAContentPage : ContentPage
    {
        /// <summary>
        /// What is the smallest size for the pink "Menu"-bar to appear on top?
        /// </summary>
        public const double MEDIUM_DEVICE_MIN_SIZE = 800; 

        /// <summary>
        /// What is the smallest width for the right panel to appear? (in portrait-mode)
        /// <para> Only in Landscape mode on very large devices (ex. tablet, iPad) this will be achieved!</para>
        /// </summary>
        public const double LARGE_DEVICE_MIN_SIZE = 1200; 

        //Store the real content while the entire page is "busy" showing an image
        private View _contentStoreWhileBusy;

        //shown instead of the normal page content while the page is in a busy state
        private Label busyLabel;
       

        /// <summary>
        /// Translates all texts and shows the alert with an "ok" and a "cancel" button.
        /// </summary>
        public async Task<bool> DisplayAlert(string title, string msg, string ok, string cancel)
        {
            title = TorlaDex.Model.Annotator.Trans.GUIString(title);
            msg = TorlaDex.Model.Annotator.Trans.GUIString(msg);
            ok = TorlaDex.Model.Annotator.Trans.GUIString(ok);
            cancel = TorlaDex.Model.Annotator.Trans.GUIString(cancel);

            return await base.DisplayAlert(title, msg, ok, cancel);
        }

        /// <summary>
        /// Translates all texts and shows the alert with a single button.
        /// </summary>
        public async Task DisplayAlert(string title, string msg, string cancel)
        {
            title = TorlaDex.Model.Annotator.Trans.GUIString(title);
            msg = TorlaDex.Model.Annotator.Trans.GUIString(msg);
            cancel = TorlaDex.Model.Annotator.Trans.GUIString(cancel);

            await base.DisplayAlert(title, msg, cancel);
        }

        //*** BEGIN code for custom busy indicator
        public event EventHandler OrientationChanged;
        private AbsoluteLayout al = new AbsoluteLayout();
        private PELMETRABusyIndicator _mBusyIndicator;
        public PELMETRABusyIndicator BusyIndicator
        {
            get { return _mBusyIndicator; }
        }

        /// <summary>
        /// Override the default ContentPage.Content because we will hide all pages and show our busy-indicator in these cases.
        /// <para/>
        /// Also we now always have the menu on this page ... maybe later allow to switch it off or also turn everything fullscreen ... but for now it is "simple and stupid" :}
        /// </summary>
        private PELMETRAComboButton cbMenu = new PELMETRAComboButton();
        private Grid gContent = new Grid();
        public new View Content
        {
            get { return base.Content; }
            set
            {
                gContent.Children.Clear();
                gContent.Children.Add(value);
                
                base.Content = gContent;
            }
        }


        /// <summary>
        /// Allow the PELMETRA-Page to provide states usually done in the "code-behind" ... when using MVVM "correctly" this is setup in the ViewModel from within the later/view's constructor :)
        /// </summary>
        public PELMETRAContentPage(bool hasBackButton = false)
        {
            _mBusyIndicator = new PELMETRABusyIndicator(this);
            //other constructor defaults
            NavigationPage.SetHasBackButton(this, hasBackButton);
            if (Globals.OnIOS)
                NavigationPage.SetHasNavigationBar(this, true);

            SizeChanged += PELMETRAContentPage_SizeChanged;
            Appearing += PELMETRAContentPage_Appearing;
        }

        private void PELMETRAContentPage_Appearing(object sender, EventArgs e)
        {
            try
            {
                Settings.LastOpenedPage = GetType().ToString().Replace("TorlaDex.UI.", "");
                Logger.LogWarning( Settings.LastOpenedPage + " opened");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "PELMETRAContentPage_Appearing");
            }
        }

        public void InitMenu(params PELMETRAMenuItem[] items)
        {
            cbMenu.Init(true, this, gContent, items);
        }

        /// <summary>
        /// Removes the drop-down menu from the page content.
        /// To re-use the menu from within OrientationChanged you need to call RemoveMenu() first or you can also only do "Refresh".
        /// </summary>
        protected virtual void RemoveMenu()
        {
            try
            {
                if (gContent != null && cbMenu != null && gContent.Children.Contains(cbMenu))
                    gContent.Children.Remove(cbMenu);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "RemoveMenu");
            }
        }
        /// <summary>
        /// Returns: true if the current page layout is in Portrait :)
        /// </summary>
        public bool InPortraitMode
        {
            get { return Orientation == ScreenOrientation.Portrait; }
        }

        /// <summary>
        /// Returns: true if the current page layout is in Landscape :)
        /// </summary>
        public bool InLandscapeMode
        {
            get { return Orientation == ScreenOrientation.Landscape; }
        }

        /// <summary>
        /// Shows if the orrientation of the phone is portrait or landscaep ... avoids to compare params using ifs and multiple logical operands
        /// </summary>
        public ScreenOrientation Orientation { get; private set; }
        private void PELMETRAContentPage_SizeChanged(object sender, EventArgs e)
        {
            if (Width > 0)
            {
                ScreenOrientation newOrientation = Width >= Height * 0.9 ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
                bool changed = newOrientation != Orientation && Orientation != default(ScreenOrientation);
                Orientation = newOrientation;
                if (changed && OrientationChanged != null)
                    OrientationChanged(this, new EventArgs());
            }
        }

        public async Task ShowErrorMessage(Exception ex)
        {
            await ShowErrorMessage("", ex);
        }

        public async Task ShowErrorMessage(string msg, Exception ex = null)
        {
            if (msg == "")
                msg = "Sorry, something went wrong.\r\n If this happens repeatedly please restart the app.\r\nIf that doesn't help please delete and re-install or contact us at support@mail.example.";

            if (ex != null)
                Logger.LogException(msg, ex, Logger.LogType.Error, "ShowErrorMessage");

            ThreadHelper.DoOnMainThread(async () =>
            {
                await DisplayAlert("Error", msg, "OK");
            });
        }
        #region ToolbarItem handling (instead of the pink App-Menu on top)
        /// <summary>
        /// Reset the general toolbar menu to empty (artefact from early versions) .... all icons are now part of the box at the top "View/Dictionary/Blog/More" ...
        /// </summary>
        public void ClearMenuItems()
        {
            ToolbarItems.Clear();
        }

        /// <summary>
        /// Set Menu-Items ...
        /// </summary>
        public void SetMenuItems(params PELMETRAMenuItem[] menuItems)
        {
            SetMenuItems(true, menuItems);
        }

        public void SetMenuItems(bool doReset = true, params PELMETRAMenuItem[] menuItems)
        {
            if (ToolbarItems.Count > 0 && !doReset)
                return;

            NavigationPage.SetHasNavigationBar(this, true);
            ToolbarItems.Clear();
            foreach (PELMETRAMenuItem itm in menuItems)
            {
                ToolbarItems.Add(new ToolbarItem() { Text = itm.Text, Icon = (FileImageSource)itm.IconForMenuBar, Order = ToolbarItemOrder.Primary, Command = new Command(itm.OnClicked) });
            }
        }

        
        /// <summary>
        /// Refreshes the item on the "drop-down-menu"/"combo-button" and the icon of the matching item on the normal menu-bar.
        /// </summary>
        /// <param name="itmToRefresh"></param>
        public void RefreshMenuItem(PELMETRAMenuItem itmToRefresh)
        {
            cbMenu.Refresh(itmToRefresh);
            foreach (ToolbarItem itm in ToolbarItems)
            {
                if (itm.Text == itmToRefresh.Text)
                    itm.Icon = (FileImageSource)itmToRefresh.IconForMenuBar;
            }
        }

        #endregion
        /// <summary>
        /// Loads the dictionary if it is not loaded yet.
        /// </summary>
        /// <param name="busyMsg"></param>
        /// <returns></returns>
        public async Task SwitchDictionary(bool busyMsg = true)
        {
            if (Globals.MiniDict == null)
            {
                if (busyMsg)
                    BusyIndicator.Show("Loading...");

                await HSK.LoadDefInst(false);

                await Task.Run(() =>
                {
                    MiniDictionary d = new MiniDictionary();
                    
                    Globals.MiniDict= d;
                    return d; 
                });

                if (busyMsg)
                    BusyIndicator.Hide();

            }
        }

        public static readonly Thickness DEFAULT_PAGE_MARGIN = new Thickness(10, 0);
        public class CustomCellMenu : ViewCell
        {
            public CustomCellMenu()
            {
                Label l = new Label();
                l.SetBinding(Label.TextProperty, "Text");
                View = l;
            }
        }

        public void ShowPopUp(StackLayout v)
        {
            v.VerticalOptions = LayoutOptions.FillAndExpand;
            v.BackgroundColor = Color.FromHex("#ff610000");
            v.Opacity = 0.5;
            v.Children.Add(new BoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#ff610000"),
                Opacity = 1,
                Margin = new Thickness(20),
            });
            AbsoluteLayout.SetLayoutBounds(v, new Rectangle(0.5, .5, .8, .8));
            AbsoluteLayout.SetLayoutFlags(v, AbsoluteLayoutFlags.All);
            al.Children.Add(v);
            if (al.Parent == null)
                gContent.Children.Add(al);
        }

        public async Task<bool> CheckIfHasModuleAndShowMsgIfNot(Modules module)
        {
            await this.ShowPremiumMsg(module);
            return Licensing.HasModule(module);
        }

        public async Task ShowPremiumMsg(Modules module, string title = "Premium Feature", string msg = "")
        {
            if (!Licensing.HasModule(module) && (DateTime.Now > Licensing.FreeUntilDate))
            {
                if (String.IsNullOrEmpty(msg))
                {
                    Licensing.GetModuleName(module);
                    msg = "This is a premium feature. Do you want to go to the \"Premium Version\"-page to enable it?";
                }
                if (await DisplayAlert(title, msg, "OK", "Cancel"))
                    await Navigation.PushAsync(new PremiumVersionPage());
            }
        }
        #region **** Not specific => general idea ******

        /// <summary>
        /// Determine layout (any page may call this and then adapt view components to landscape or portrait mode as it likes)
        /// </summary>
        /// <returns></returns>
        public bool IsHorizontal()
        {
            return Width > Height;
        }

        /// <summary>
        /// also here :) nice too
        /// </summary>
        /// <returns></returns>
        public bool IsVertical()
        {
            return Width <= Height;
        }
        #endregion
    }
}
