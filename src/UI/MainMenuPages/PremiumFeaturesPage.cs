/*
 * Builds a page that lists the premium bundle with its store price and sells it through the in-app
 * billing plugin. Below the list it also offers a code entry and a contact button. OnAppearing
 * rebuilds the whole list each time through ShowList. ShowList fetches the price asynchronously,
 * wraps it in a ModulesViewModel and renders it through the binding paths in CustomCellModules.
 * Tapping a row passes that row's module to MakePurchase, which connects to billing, checks the
 * attempt limits, buys, saves the result and disconnects in its finally block. The static attempt
 * counter is shared by every instance of the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.MainMenuPages
{
    public class PremiumFeaturesPage : PELMETRAContentPage
    {
        /// <summary>
        /// Recreated on every ShowList call; it holds the header, the single bundle row and the
        /// footer with the FAQ, code entry and contact button.
        /// </summary>
        private ListView lvModules;
        /// <summary>
        /// Created in ShowList and read by TxtCode_TextChanged, so the handler only works once the
        /// list has been built.
        /// </summary>
        private Entry txtCode;

        /// <summary>
        /// Only allow 5 purchase attempts per session,
        /// in case the Google Play Service is not behaving as it should (just to be safe)
        /// </summary>
        public static int PurchaseAttemptsCount { get; set; }

        public static bool DiscountEnabled { get; set; }

        /// <summary>
        /// ShowList assigns this header after the discount header, so when true it replaces the
        /// discount text; developer mode in turn replaces it with a test button.
        /// </summary>
        public bool ShowRemoveAsHeader { get; set; }

        /// <summary>
        /// Row data for one module. The property names are the string binding paths used by
        /// CustomCellModules, so renaming a property silently blanks that part of the cell.
        /// </summary>
        public class ModulesViewModel
        {
            public Modules Module { get; set; }
            public string Key { get; set; }
            public string Name { get; set; }
            public string Price { get; set; }
            public FormattedString PriceFormatted { get; set; }
            public string Description { get; set; }
            public Color BackgroundColor { get; set; }
            public ImageSource Buy { get; set; }

            /// <summary>
            /// price is the store price and discountedPrice the literal shown in bold while the
            /// discount runs. index only selects the alternating background colour.
            /// </summary>
            public ModulesViewModel(Modules mod, string price, string discountedPrice, int index, string description)
            {
                Module = mod;
                Key = PurchaseInfos.GetPurchaseID(mod);
                TextInfo myTi = new CultureInfo("en-US", false).TextInfo;
                Name = Licensing.GetModuleName(mod, true);
                PriceFormatted = new FormattedString();
                // Only the date part of now is compared with <=, so the discount text still shows
                // for the whole of the DiscountUntil day itself.
                if (DateTime.Now.Date <= Licensing.DiscountUntil)
                {
                    // Plain-text mirror of PriceFormatted; for example discountedPrice "4.99€" and
                    // price "9.99€" give "4.99€\r\ninstead of\r\n9.99€ ". The cell binds only the
                    // formatted version.
                    Price = discountedPrice + "\r\ninstead of\r\n" + price + " ";
                    PriceFormatted.Spans.Add(new Span() { Text = discountedPrice, FontAttributes = FontAttributes.Bold });
                    PriceFormatted.Spans.Add(new Span() { Text = "\r\ninstead of\r\n" + price + " ", FontAttributes = FontAttributes.None });
                }
                else
                {
                    Price = price;
                    PriceFormatted.Spans.Add(new Span() { Text = price, FontAttributes = FontAttributes.Bold });
                }
                Description = description;
                // Even indexes get the normal background and odd ones the gray, so rows 0, 1, 2
                // alternate normal, gray, normal.
                BackgroundColor = index % 2 == 0 ? Settings.BackgroundColor : Settings.BackgroundGray;
                // The icon reflects ownership at construction time: a tick when owned, a basket
                // otherwise, with white variants for dark mode. It only changes when the list is
                // rebuilt.
                if (Licensing.ReallyHasModule(mod))
                {
                    Buy = Settings.DarkMode ? "tickwhite.png" : "tick.png";
                }
                else
                {
                    Buy = Settings.DarkMode ? "basketwhite.png" : "basket.png";
                }
            }
        }

        /// <summary>
        /// Instantiated by the ListView through DataTemplate(typeof(...)), so it needs this
        /// parameterless constructor and gets its data only through the bindings set below.
        /// </summary>
        public class CustomCellModules : ViewCell
        {
            private PELMETRALabel lblName = new PELMETRALabel() { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center};
            private PELMETRALabel lblPrice = new PELMETRALabel() { HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.End };
            private PELMETRALabel lblDescription = new PELMETRALabel() { };
            public CustomCellModules()
            {
                try
                {
                    // The star column takes the name and description and the auto column fits the
                    // price and buy icon, so long descriptions wrap instead of pushing the price
                    // off screen.
                    var grid = PELMETRAGrid.GetColumnsGrid(Xamarin.Forms.GridLength.Star, Xamarin.Forms.GridLength.Auto);
                    grid.SetMargin(-1, 4, -1, 4);
                    grid.Padding = new Thickness(5, 0);
                    StackLayout stackLabels = new StackLayout();
                    stackLabels.AddChild(lblName);
                    stackLabels.AddChild(lblDescription);
                    grid.AddChild(stackLabels, 0);
                    var img = new CachedImage() { HeightRequest = 32, WidthRequest = 32, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
                    StackLayout sl = new StackLayout();
                    sl.AddChild(lblPrice);
                    sl.AddChild(img);

                    grid.AddChild(sl, 1);
                    // Each binding path must match a ModulesViewModel property; a mismatch
                    // produces an empty field rather than an error.
                    img.SetBinding(CachedImage.SourceProperty, "Buy");
                    lblName.SetBinding(Label.TextProperty, "Name");
                    lblPrice.SetBinding(Label.FormattedTextProperty, "PriceFormatted");
                    lblDescription.SetBinding(Label.TextProperty, "Description");
                    grid.SetBinding(Grid.BackgroundColorProperty, "BackgroundColor");
                    this.View = grid;
                }
                catch (Exception ex)
                {
                    // A failure here is only logged, and the cell is then left without a View.
                    Logger.LogException(ex);
                }
            }
        }

        public PremiumFeaturesPage(bool showRemoveAsHeader = false) : base(true)
        {
            ShowRemoveAsHeader = showRemoveAsHeader;
            Title = "Premium Version";
            BackgroundColor = Settings.BackgroundColor;
        }

        /// <summary>
        /// Async void override, so the catch here is what keeps an exception from ShowList, such as
        /// a failing price lookup, from escaping unobserved. The log line runs only after the list
        /// has been built.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                await ShowList();
                Logger.LogMessage("Premium Version Page opened");
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        private async Task ShowList()
        {
            // The page shows an empty grid while the price is awaited below, and lvModules only
            // replaces it at the end.
            Content = new Grid();
            lvModules = new ListView();

            // Header holds a single object, so later assignments win: discount text first, then
            // the ad-removal text, then the developer test button.
            if (DateTime.Now <= Licensing.DiscountUntil)
            {
                string header = "";
                if (DateTime.Now <= Licensing.DiscountUntil)
                {
                    header += "\r\nIntroductory discount of 50 % on all purchases until December 31, 2019:";
                }
                lvModules.Header = new PELMETRALabel(header);
            }

            if (ShowRemoveAsHeader)
            {
                lvModules.Header = new PELMETRALabel("Want to get rid of annoying ads? Purchase Premium to remove all ads!");
            }

            lvModules.ItemTemplate = new DataTemplate(typeof(CustomCellModules));
            lvModules.HasUnevenRows = true;
            lvModules.ItemTapped += LvModules_ItemTapped;
            // Incremented per row to alternate colours; with only the bundle row added it stays at
            // index 0.
            int cnt = 0;
            var vmList = new List<ModulesViewModel>();
            // Freemium mode sells the bundle as ad removal, while other modes sell it as a feature
            // unlock. The second price literal is what the row shows as the discounted price.
            if (Licensing.SalesMode == Licensing.SalesStatus.Freemium)
                vmList.Add(new ModulesViewModel(Modules.PremiumBundle, await PurchaseInfos.GetPrice(Modules.PremiumBundle), "4.99€", cnt++, "Removes all ads permanently. One-time purchase, no subscription!"));
            else
                vmList.Add(new ModulesViewModel(Modules.PremiumBundle, await PurchaseInfos.GetPrice(Modules.PremiumBundle), "9.99€", cnt++, "Unlocks all Premium Features: Unlimited Translations, Flashcards, Exercises, and File Reader for files of unlimited length. One-time purchase, no subscription!"));

            lvModules.ItemsSource = vmList;

            StackLayout sl = new StackLayout();
            bool isFree = Licensing.IsInFreePeriod;
            // The FAQ label is built from spans: the contact hint, a bold heading, and text read
            // from the PremiumFAQ.txt asset through the dependency service.
            PELMETRALabel lblFAQInfo = new PELMETRALabel() { FormattedText = new FormattedString() { Spans = { new Span() { Text = "Please use the button below to contact us about any questions or issues with items you've purchased or consider purchasing." } } } };
            lblFAQInfo.SetMargin(margTop: 10);
            lblFAQInfo.FormattedText.Spans.Add(new Span() { Text = "\n\nPremium Version FAQ:\n", FontAttributes = FontAttributes.Bold });
            lblFAQInfo.FormattedText.Spans.Add(new Span() { Text = DependencyService.Get<IAssetsFileHelper>().ReadText("PremiumFAQ.txt") });
            PELMETRABlackWhiteButton btnEmail = new PELMETRABlackWhiteButton("Contact", true);
            sl.AddChild(lblFAQInfo);
            // Three columns: the fixed "Code" label, the stretching entry, and the info button.
            Grid gridCode = PELMETRAGrid.GetColumnsGrid(PELMETRAGridLength.Auto, GridLength.Star, GridLength.Auto);
            gridCode.AddChild(new PELMETRALabel() { Text = "Code", VerticalOptions = LayoutOptions.Center });
            txtCode = new Entry() { HorizontalTextAlignment = TextAlignment.Center };
            gridCode.AddChild(txtCode, 1);
            txtCode.TextColor = Color.Black;
            gridCode.AddChild(new PELMETRAInfoButton("Info", "If you've received a code from us, enter it here.",this), 2);
            // TextChanged fires on every keystroke, so the code check runs against each partial
            // input until the full code matches.
            txtCode.TextChanged += TxtCode_TextChanged;
            sl.Children.Add(gridCode);
            sl.AddChild(btnEmail);
            btnEmail.Clicked += BtnEmail_Clicked;
            // Placing these controls in the footer makes them scroll together with the list.
            lvModules.Footer = sl;
            lvModules.BackgroundColor = Settings.BackgroundColor;
            lvModules.Margin = DEFAULT_PAGE_MARGIN;
            Content = lvModules;

            // Runs after Content is assigned and overwrites any earlier header with a button that
            // toasts the fetched price.
            if (Settings.DeveloperMode)
            {
                var btnTestPurchase = new PELMETRAMainMenuButton("Test2", true);
                lvModules.Header = btnTestPurchase;
                btnTestPurchase.Clicked += BtnTest_Clicked;
            }
        }

        /// <summary>
        /// Accepts text whose decryption equals this device's ID. The second condition rejects
        /// typing the raw ID itself. On a match it saves the bundle purchase and shows a toast.
        /// </summary>
        private async void TxtCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SimpleEncryption.Decrypt(txtCode.Text) == Globals.DeviceID && txtCode.Text != Globals.DeviceID)
            {
                Licensing.SavePurchase(Modules.PremiumBundle);
                PELMETRAToast.Show($"Premium Bundle activated", IOSToastType.Short);
            }
        }

        private async void BtnTest_Clicked(object sender, EventArgs e)
        {
            PELMETRAToast.Show(await PurchaseInfos.GetPrice(Modules.PremiumBundle), IOSToastType.Short);
        }

        /// <summary>
        /// Only list items raise ItemTapped, so the item is expected to be a ModulesViewModel
        /// produced by ShowList.
        /// </summary>
        private async void LvModules_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Modules m = (e.Item as ModulesViewModel).Module;
            await MakePurchase(m);
        }

        private async void BtnEmail_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The subject carries the language, the device ID and, when stored, the purchase
                // ID, so a support request can be matched to this device and purchase.
                string subject = "R&L " + Settings.LanguageString + " Premium Features ID:" + Globals.DeviceID;
                if (Settings.PurchaseInfo != null)
                {
                    subject += " PID: " + Settings.PurchaseInfo.ID;
                }
                string body = "";
                // Subject and body are escaped with EscapeDataString so spaces, colons and
                // ampersands do not break the mailto query string.
                Device.OpenUri(new Uri("mailto:support@mail.example" + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body)));
            }
            catch (Exception ex)
            {
                await ShowErrorMessage(ex);
            }
        }

        /// <summary>
        /// When purchase failed, try restoring purchase before displaying error message
        /// </summary>
        private async Task<bool> MakePurchase(Modules module)
        {
            try
            {
                // The checks run in order: ownership, the developer test shortcut, connection,
                // then the attempt limits. Only then is the store asked to purchase.
                if (Licensing.ReallyHasModule(module))
                {
                    await DisplayAlert("Already purchased", "You've already purchased this module. If it's not working properly please contact us with via the button below", "OK");
                    return false;
                }

                string moduleName = Licensing.GetModuleName(module, true);
                string productID = PurchaseInfos.GetPurchaseID(module);
                // Developer mode in a debug run saves a test purchase and returns without
                // contacting the billing service at all.
                if (Settings.DeveloperMode && Globals.InDebugMode)
                {
                    Licensing.SaveTestPurchase(module);
                    await DisplayAlert("", moduleName + " activated for this session (TEST)", "OK");
                    return true;
                }

                var billing = CrossInAppBilling.Current;
                // Every return inside the try, including the early ones above, still runs the
                // finally block, so DisconnectAsync is called even when ConnectAsync was never
                // reached.
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    await DisplayAlert("Error", "Connection to the Play Store could not be established. Please make sure you're online. If you can't access the Play Store even when you're online, please contact us via the contact button below for other payment options.", "OK");
                    return false;
                }

                // Both counters are incremented before the check, so the sixth attempt in a
                // session is the first refused (6 > 5). The Settings counter refuses from its
                // 101st attempt.
                PurchaseAttemptsCount++;
                Settings.PurchaseAttemptsCnt++;
                if (PurchaseAttemptsCount > 5 || Settings.PurchaseAttemptsCnt > 100)
                {
                    await DisplayAlert("Error", "It seems that you are having trouble purchasing via the Play Store. Please send us an email via the button below if you would like to purchase via PayPal.", "OK");
                    return false;
                }

                try
                {
                    string info = "Purchase attempted" + productID + string.Format("\nFreeExercises={0}", Licensing.TotalExerciseCount) + string.Format("\nFreeFlashcard={0}", Licensing.TotalFlashcardCount) + string.Format("\nFreeLinks={0}", Licensing.TotalLinkCount) + string.Format("\nFreeExports={0}", Licensing.TotalExportsCount) + string.Format("\nTodaysTranslationCount={0}", Licensing.TodaysTranslationCount);
                }
                catch (Exception) { }

                // A fresh GUID per attempt serves as the developer payload passed to
                // PurchaseAsync.
                string payload = Guid.NewGuid().ToString();
                var purchase = await billing.PurchaseAsync(productID, ItemType.InAppPurchase, payload, null);

                // A null purchase triggers a restore first. Only if the module or ad removal is
                // still missing is the user offered to close the app. Either way the result is
                // false.
                if (purchase == null)
                {
                    Logger.LogIssue("Der BÖHSE FEHLER!!", "purchase == null", false);
                    await Globals.RestorePurchases();
                    if (!Licensing.HasModuleOrAds(module))
                    {
                        bool doClose = await DisplayAlert("Please restart app", "Sorry there was an error, the item could not be purchased. Please try restarting the app, and if that doesn't help contact us via the contact button below for other payment options.", "Close app", "Cancel");
                        if (doClose)
                        {
                            DependencyService.Get<IOsDepHelpers>().CloseApp();
                        }
                    }
                    else
                    {

                        Logger.LogIssue("Purchase restored", "Purchase restored nach böhsem Fehler");
                    }
                    return false;
                }

                string id = purchase.Id;
                string token = purchase.PurchaseToken;
                PurchaseState state = purchase.State;
                try
                {

                    // Saving or confirmation errors are only logged; the method still returns true
                    // because the store purchase itself succeeded.
                    PurchaseInfos pinfo = new PurchaseInfos(purchase);
                    pinfo.SavePurchase();

                    // Debug runs show the raw purchase details instead of the user-facing success
                    // message.
                    if (Globals.InDebugMode)
                        await DisplayAlert(purchase.Id, pinfo.ToString(), "OK");
                    else
                    {
                        await DisplayAlert("Success", $"Module {moduleName} successfully purchased!", "OK");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogIssue("Purchase error", ex.ToString());
                }
                return true;
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // User cancellations are only logged, while other billing errors also alert the
                // user. Both fall through to return false after the finally block.
                if (purchaseEx.PurchaseError != PurchaseError.UserCancelled)
                {
                    Logger.LogIssue("Purchase Error", purchaseEx.PurchaseError.ToString() + " " + purchaseEx.ToString());
                    await DisplayAlert("Error", "Sorry there was an error, the item could not be purchased. If this happens repeatedly, please contact us via the contact button below for other payment options.", "OK");
                }
                else
                {
                    Logger.LogIssue("Purchase Cancelled by User", purchaseEx.PurchaseError.ToString() + " " + purchaseEx.ToString());
                }
            }
            finally
            {
                // Runs on success, failure and early return alike. Exceptions other than
                // InAppBillingPurchaseException are not caught here and propagate to the caller
                // once this completes.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            return false;
        }

        /// <summary>
        /// Takes a raw product ID and skips the ownership and limit checks. Unlike MakePurchase, it
        /// catches every exception and sets ExtendFreePeriod when something fails.
        /// </summary>
        private async Task<bool> MakeTestPurchase(string productId)
        {
            try
            {
                var billing = CrossInAppBilling.Current;
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    await DisplayAlert("Error", "Connection to the Play Store could not be established. Please make sure you're online. You have not been charged, please try again later.", "OK");
                    return false;
                }

                PurchaseAttemptsCount++;
                string payload = Guid.NewGuid().ToString();
                var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, payload);

                if (purchase == null)
                {
                    Logger.LogIssue("Der BÖHSE FEHLER!!", "purchase == null", false);
                    // On the first null result in a session it only returns false. From the second
                    // attempt on, it restores purchases, alerts the user and extends the free
                    // period.
                    if (PurchaseAttemptsCount > 1)
                    {
                        await Globals.RestorePurchases();
                        await DisplayAlert("Error", "Sorry there was an error, the item could not be purchased. To apologize for the inconvenience we've enabled all premium features for free until end of May on this device. We'll fix the bugs in the payment-system until then.", "OK");
                        Licensing.ExtendFreePeriod = true;
                        Logger.LogIssue("Purchase Error", "Free period extended");
                    }
                    return false;

                }
                string id = purchase.Id;
                string token = purchase.PurchaseToken;
                PurchaseState state = purchase.State;
                try
                {

                    PurchaseInfos pinfo = new PurchaseInfos(purchase);
                    pinfo.SavePurchase();

                    if (Globals.InDebugMode)
                        await DisplayAlert(purchase.Id, pinfo.ToString(), "OK");
                    else
                    {
                        await DisplayAlert("Success", $"Module test successfully purchased!", "OK");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogIssue("Purchase error", ex.ToString());
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception reaches this branch, including a user cancellation, so every
                // failure here also sets ExtendFreePeriod.
                await DisplayAlert("Error", "Sorry there was an error, the item could not be purchased. To apologize for the inconvenience we've enabled all premium features for free until end of May on this device. We'll fix the bugs in the payment-system until then.", "OK");
                Licensing.ExtendFreePeriod = true;
                Logger.LogIssue("Purchase Error", ex.ToString());
            }
            finally
            {
                // The disconnect runs regardless of the outcome, matching the connection opened at
                // the start of the try block.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            return false;
        }
    }
}
