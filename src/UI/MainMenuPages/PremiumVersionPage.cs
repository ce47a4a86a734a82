/*
 * Builds and runs the Premium Version screen, which offers premium purchases through the in-app
 * billing plugin and records what was bought. Each time the page appears, ShowList asks the store
 * for existing one-time purchases and then subscriptions, and from that picks the header text and
 * which offers to list. Tapping an offer calls MakePurchase, which connects, buys, saves the
 * resulting PurchaseInfos and rebuilds the list so the owned state shows. The footer adds a FAQ
 * read from an asset file, a code entry that can unlock the bundle, and a contact button that
 * opens a mail draft. The static PurchaseAttemptsCount is shared by both purchase methods and
 * persists across page instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using XLabs.Ioc;
using XLabs.Platform.Device;
using FFImageLoading.Forms;

namespace TorlaDex.UI.MainMenuPages
{
    public class PremiumVersionPage : PELMETRAContentPage
    {
        /// <summary>
        /// Rebuilt from scratch by every ShowList call and then assigned as the page Content, so
        /// any state on the old list is discarded each time.
        /// </summary>
        PELMETRAListView lvModules;
        /// <summary>
        /// Recreated with the footer in ShowList; its TextChanged handler checks each edit for an
        /// unlock code.
        /// </summary>
        Entry txtCode;
		/// <summary>
		/// Static, so the count survives leaving and reopening the page. It is raised once per
		/// billing attempt that reached a connected store, in both MakePurchase and
		/// MakeTestPurchase.
		/// </summary>
		public static int PurchaseAttemptsCount { get; set; } = 0;
		public static bool DiscountEnabled { get; set; } = false;

        public PremiumVersionPage() : base(true)
        {
            Title = "Premium Version";
            BackgroundColor = Settings.BackgroundColor;
        }

        /// <summary>
        /// The list is built here rather than in the constructor, so returning to the page always
        /// re-queries the store and picks up purchases made elsewhere.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ShowList();
            Logger.LogMessage("PremiumFeaturesPage opened");
        }

        /// <summary>
        /// Also called after a successful purchase to refresh the view. If any store call or price
        /// lookup throws, the catch replaces the header with a connection message and ItemsSource
        /// is never set, but the footer below is still built, so the contact button stays
        /// reachable.
        /// </summary>
        async Task ShowList()
        {
            lvModules = new PELMETRAListView();
            lvModules.ItemTemplate = new DataTemplate(typeof(CustomCellModules));
            lvModules.HasUnevenRows = true;
            lvModules.ItemTapped += LvModules_ItemTapped;

            int cnt = 0;
            List<ModulesViewModel> vmList = new List<ModulesViewModel>();
            try
            {
                var headerText = "You can choose between a monthly subscription and a one-time purchase - either removes all restrictions of the free version. You don't need to purchase both!\n";

				var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);
                bool hasSubscription = false;
                bool hasPurchased = false;
                // A one-time purchase counts only if the store lists at least one purchase, the
                // first one's state passes PurchaseIsOK, and Licensing.DisablePremium is off. If
                // DisablePremium is on, the code falls through to the subscription check instead.
                if (purchases != null && purchases.Count() > 0 && purchases.First().State.PurchaseIsOK() && !Licensing.DisablePremium)
                {
                    var theOne = purchases.FirstOrDefault();
                    headerText = "You already own a full Premium Version. Thanks for purchasing!";
                    hasPurchased = true;
                }
                else
                {
                    // Subscriptions are queried only when no valid one-time purchase was found, so
                    // a user with both is treated as having purchased.
                    purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
                    if (purchases != null && purchases.Count() > 0 && purchases.First().State.PurchaseIsOK())
                    {
                        var theOne = purchases.First();

                        headerText = "You have an active subscription. Thanks for subscribing!\n\nIf you want to make changes to your subscription please use the \"Play Store\" app to do so.";
                        headerText += "\nIf you'd like to purchase the app please make sure to cancel your subscription via the Play Store (this will not happen automatically, and there is no additional benefit to having both).";
                        // Saving the active subscription here keeps the stored purchase info
                        // current every time the page opens.
                        var purchaseInfo = new PurchaseInfos(theOne);
                        purchaseInfo.SavePurchase();
                        hasSubscription = true;
                    }
                }

                lvModules.Header = new PELMETRALabel(headerText);

                // The shared description prefix depends on which free-version limitation scheme
                // Licensing reports, and each offer appends its own ending.
                var premPrefix = Licensing.UseNewFreeVersionLimitations ? "Allows you to read all texts (both integrated HSK Sentences and texts loaded via copy & paste, txt/html/epub-files or links) in their entirety " : "Enables all Premium Features - Translations, Flashcards, Exercises, Links and File Reader - ";

                // Three cases: nothing owned lists the monthly and bundle offers (indices 0 and
                // 1); a subscription alone lists only the bundle; a one-time purchase lists
                // nothing, leaving just the thanks header.
                if ((!hasSubscription && !hasPurchased))
                {
                    // The third argument is the price shown as discounted while
                    // Licensing.DiscountUntil has not passed; the second is the live store price
                    // from GetPrice.
                    vmList.Add(new ModulesViewModel(Modules.Monthly, await PurchaseInfos.GetPrice(Modules.Monthly), "1.99", cnt++, premPrefix + "for a small monthly fee."));

                    vmList.Add(new ModulesViewModel(Modules.PremiumBundle, await PurchaseInfos.GetPrice(Modules.PremiumBundle), "14.99", cnt++, premPrefix + "forever with one single purchase."));
                }
                //subscription
                else if (!hasPurchased)
                {
                    vmList.Add(new ModulesViewModel(Modules.PremiumBundle, await PurchaseInfos.GetPrice(Modules.PremiumBundle), "14.99", cnt++, premPrefix + "forever with one single purchase."));
                }

                lvModules.ItemsSource = vmList;
            }
            catch (Exception ex)
            {
                lvModules.Header = new PELMETRALabel("Cannot connect to the Play Store. Please try again later. If the Play Store is permanently blocked in your location, please contact us via the button below.");
            }

            var footerstack = new StackLayout();
            PELMETRALabel lblFAQ = new PELMETRALabel();
            lblFAQ.FormattedText = new FormattedString();
            lblFAQ.FormattedText.Spans.Add(new Span { Text = "Please use the button below to contact us about any questions or issues with items you've purchased.\n" });
            lblFAQ.SetMargin(top: 10);
            lblFAQ.FormattedText.Spans.Add(new Span { Text = "\n\nPremium Version FAQ:\n", FontAttributes = FontAttributes.Bold });
            // The FAQ asset matches the limitation scheme chosen for premPrefix, so the
            // description and FAQ stay consistent.
            var filename = Licensing.UseNewFreeVersionLimitations ? "PremiumFAQNeu.txt" : "PremiumFAQ.txt";
			lblFAQ.FormattedText.Spans.Add(new Span { Text = DependencyService.Get<IAssetsFileHelper>().ReadText(filename) });
            var btnContact = new PELMETRABlackWhiteButton("Contact", true);

            footerstack.AddChild(lblFAQ);

            // The label and info button size to their content, and the code entry takes the
            // remaining width.
            var codeGrid = PELMETRAGrid.GetColumnsGrid(PELMETRAGridLength.Auto, GridLength.Star, GridLength.Auto);
            codeGrid.AddChild(new PELMETRALabel { Text = "Code", VerticalOptions = LayoutOptions.Center });
            txtCode = new Entry { HorizontalTextAlignment = TextAlignment.Center };
            codeGrid.AddChild(txtCode, 1);
            txtCode.TextColor = Color.Black;
            codeGrid.AddChild(new PELMETRAInfoButton("Info", "If you've received a code from us, enter it here.", this), 2);
            txtCode.TextChanged += TxtCode_TextChanged;

            footerstack.Children.Add(codeGrid);

            footerstack.AddChild(btnContact);

            btnContact.Clicked += BtnEmail_Clicked;

            lvModules.Footer = footerstack;

            lvModules.BackgroundColor = Settings.BackgroundColor;
            lvModules.Margin = DEFAULT_PAGE_MARGIN;
            Content = lvModules;
        }

        /// <summary>
        /// Runs on every keystroke. The bundle is saved and a toast shown whenever the decrypted
        /// text equals this device's ID while the raw text does not, so typing the plain device ID
        /// is not enough. Each later edit that still matches saves again.
        /// </summary>
        private async void TxtCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SimpleEncryption.Decrypt(txtCode.Text) == Settings.DeviceID && txtCode.Text != Settings.DeviceID)
            {
                Licensing.SavePurchase(Modules.PremiumBundle);
                PELMETRAToast.Show("Premium Bundle activated");
            }
        }

        private async void BtnTest_Clicked(object sender, EventArgs e)
        {
            PELMETRAToast.Show(await PurchaseInfos.GetPrice(Modules.PremiumBundle), true);
        }

        /// <summary>
        /// A PremiumBundle_Sale item is bought with the sale product ID but recorded under the
        /// PremiumBundle module, so licensing checks only need to know about the regular bundle.
        /// </summary>
        private async void LvModules_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var module = (e.Item as ModulesViewModel).Module;
            if (module != Modules.PremiumBundle_Sale)
                await MakePurchase(module);
            else
                await MakePurchase(Modules.PremiumBundle, PurchaseInfos.GetPurchaseID(Modules.PremiumBundle_Sale));
        }

        /// <summary>
        /// Builds a mail draft whose subject carries the device ID and, if a purchase was stored,
        /// its ID, so support can match the request. Any exception is shown to the user through
        /// ShowErrorMessage.
        /// </summary>
        async void BtnEmail_Clicked(object sender, EventArgs e)
        {
            try
            {
                Resolver.Resolve<IDevice>();

                var subject = "DuShu Premium Features ID: " + Settings.DeviceID;
                if (Settings.PurchaseInfo != null)
                    subject += " PID: " + Settings.PurchaseInfo.ID;

                var body = PurchaseInfos.GetAllPurchaseInfosText();
                // The prompt is appended only when purchase details exist, so an empty body stays
                // empty.
                if (!string.IsNullOrEmpty(body)) body += "\n\nYour message:";

                Device.OpenUri(new Uri("mailto:support@reader-app.example?subject=" + subject + "&body=" + body));
            }
            catch (Exception ex)
            {
                await ShowErrorMessage(ex);
            }
        }

        /// <summary>
        /// Row model for the offers list; CustomCellModules binds to its properties by name, so
        /// renaming one silently breaks that binding.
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

            public ModulesViewModel(Modules mod, string price, string discountedPrice, int index, string description)
            {
                Module = mod;
                Key = PurchaseInfos.GetPurchaseID(mod);
                Name = Licensing.GetModuleName(mod, true);
                PriceFormatted = new FormattedString();
                // During the discount window the bold part is the fixed discountedPrice and the
                // store price follows as the "instead of" text; for example, "14.99" in bold over
                // the store price. Afterwards only the store price is shown.
                if (DateTime.Now.Date <= Licensing.DiscountUntil)
                {
                    Price = discountedPrice + "\ninstead of\n" + price + " ";
                    PriceFormatted.Spans.Add(new Span { Text = discountedPrice , FontAttributes = FontAttributes.Bold });
                    PriceFormatted.Spans.Add(new Span { Text = "\ninstead of\n" + price + " ", FontAttributes = FontAttributes.None });
                }
                else
                {
                    Price = price;
                    PriceFormatted.Spans.Add(new Span { Text = price, FontAttributes = FontAttributes.Bold });
                }
                Description = description;
                // Alternates row shading by position: index 0 gets the normal background, index 1
                // gray, index 2 normal again.
                BackgroundColor = index % 2 == 0 ? Settings.BackgroundColor : Settings.BackgroundGray;
                // Picks the white basket icon in dark mode so it stays visible on the dark
                // background.
                Buy = Settings.DarkMode ? "basketwhite.png" : "basket.png";
            }
        }

        /// <summary>
        /// Cell layout for one offer: name and description on the left, price and basket icon on
        /// the right.
        /// </summary>
        public class CustomCellModules : ViewCell
        {
            PELMETRALabel lblName = new PELMETRALabel { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center };
            PELMETRALabel lblPrice = new PELMETRALabel { HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.End };
            PELMETRALabel lblDescription = new PELMETRALabel();

            /// <summary>
            /// If building the layout throws, the exception is only logged and the cell's View is
            /// never set.
            /// </summary>
            public CustomCellModules()
            {
                try
                {
                    var baseGrid = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto);
                    baseGrid.SetMargin(top: 4, bottom: 4);
                    baseGrid.Padding = new Thickness(5, 0);

                    var nameStacklayout = new StackLayout();
                    nameStacklayout.AddChild(lblName);
                    nameStacklayout.AddChild(lblDescription);
                    baseGrid.AddChild(nameStacklayout, 0);

                    CachedImage imgBuy = new CachedImage { HeightRequest = 32, WidthRequest = 32, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
                    var buyStacklayout = new StackLayout();
                    buyStacklayout.AddChild(lblPrice);
                    buyStacklayout.AddChild(imgBuy);
                    baseGrid.AddChild(buyStacklayout, 1);

                    imgBuy.SetBinding(CachedImage.SourceProperty, "Buy");
                    lblName.SetBinding(Label.TextProperty, "Name");
                    // The cell binds the formatted price, so the bold discounted part comes from
                    // PriceFormatted and not from the plain Price string.
                    lblPrice.SetBinding(Label.FormattedTextProperty, "PriceFormatted");
                    lblDescription.SetBinding(Label.TextProperty, "Description");
                    baseGrid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

                    this.View = baseGrid;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Returns true only when the store returned a purchase object. An empty productId means
        /// the module's normal purchase ID is used.
        /// </summary>
        async Task<bool> MakePurchase(Modules module, string productId = "")
        {
            bool output = false;

            try
            {
                var moduleName = Licensing.GetModuleName(module, true);

                if (productId == "")
                {
                    productId = PurchaseInfos.GetPurchaseID(module);
                }

                // Real billing runs unless debug mode and developer mode are both on. In that case
                // the purchase is only recorded as a session test via SaveTestPurchase.
                if (!Globals.InDebugMode || !Settings.DeveloperMode)
                {
                    IInAppBilling billing = CrossInAppBilling.Current;
                    bool isConnected = await billing.ConnectAsync(ItemType.InAppPurchase);
                    if (!isConnected)
                    {
                        await DisplayAlert("Error", "Connection to the Play Store could not be established. Please make sure you're online. If you can't access the Play Store even when you're online, please contact us via the contact button below for other payment options.", "OK");
                        output = false;
                    }
                    else
                    {
						// Counted only after a successful connection, so connection failures do
						// not raise the count.
						PurchaseAttemptsCount++;
						// Logging is wrapped so a logging failure cannot stop the purchase from
						// starting.
						try
						{
							var message = "Purchase attempted" + productId;
							Logger.LogIssue("Purchase attempted" + productId, message, enableReset: true);
						}
						catch (Exception e)
						{

						}
                        // A fresh random payload is sent with each purchase attempt.
                        var payload = Guid.NewGuid().ToString();
                        //try purchasing
                        InAppBillingPurchase purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, payload);
                        //possibility that a null purchase is returned if max free inventory is exceeded
                        if (purchase == null)
                        {
                            Logger.LogIssue("Der BÖHSE FEHLER!!", "purchase == null", enableReset: false);
                            // A null purchase can still mean the store charged the user, so the
                            // code disconnects and restores purchases, then trusts
                            // Licensing.HasModule to decide between an error dialog and a success
                            // message.
                            await CrossInAppBilling.Current.DisconnectAsync();

                            await Globals.RestorePurchases();

                            if (!Licensing.HasModule(module))
                            {
                                // Choosing "Close app" asks the platform helper to close the
                                // application, and "Cancel" leaves the page as it is.
                                bool answer = await DisplayAlert("Please restart app", "Sorry there was an error, the item could not be purchased. Please try restarting the app, and if that doesn't help contact us via the contact button below for other payment options.", "Close app", "Cancel");
                                if (answer)
                                    DependencyService.Get<IOsDepHelpers>().CloseApp();
                            }
                            else
                            {
                                await DisplayAlert("Success", "Successfully purchased! You can now use all premium features.", "OK");

                                await ShowList();
                            }
                        }
                        else
                        {
                            // Saving and the success dialog sit in their own try, so if either
                            // throws, the error is only logged and output still becomes true,
                            // because the store returned a purchase.
                            try
                            {
                                string t1 = purchase.Id;
                                string t2 = purchase.PurchaseToken;
                                string t3 = purchase.State.ToString();
                                var purchaseInfo = new PurchaseInfos(purchase);
                                purchaseInfo.SavePurchase();

                                Logger.LogIssue("Purchase " + productId, purchaseInfo.ToString(), enableReset: true);
                                // Debug builds show the raw purchase details in place of the
                                // user-facing success message.
                                if (Globals.InDebugMode)
                                    await DisplayAlert(purchase.Id, purchaseInfo.ToString(), "OK");
                                else
                                    await DisplayAlert("Success", "Successfully purchased! You can now use all premium features.", "OK");

                                // Rebuilds the list so the header and offers reflect the new
                                // ownership right away.
                                await ShowList();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogIssue("Purchase error", ex.ToString(), enableReset: true);
                            }
                            output = true;
                        }
                    }
                    return output;
                }
                else
                {
                    Licensing.SaveTestPurchase(module);
                    await DisplayAlert("", moduleName + " activated for this session (TEST)", "OK");
                    return true;
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // A user cancellation is only logged; every other billing error is logged and also
                // shown. In both cases the method falls through and returns false.
                if (purchaseEx.PurchaseError != PurchaseError.UserCancelled)
                {
                    Logger.LogIssue("Purchase Error", purchaseEx.PurchaseError.ToString() + " " + purchaseEx.ToString(), enableReset: true);
                    await DisplayAlert("Error", "Sorry there was an error, the item could not be purchased. If this happens repeatedly, please contact us via the contact button below for other payment options.", "OK");

                }
                else
                {
                    Logger.LogIssue("Purchase Cancelled by User", purchaseEx.PurchaseError.ToString() + " " + purchaseEx.ToString(), enableReset: true);
                }
            }
            finally
            {
                // Runs on every exit, including the early returns, so the billing connection is
                // released after each attempt.
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return output;
        }

        /// <summary>
        /// A variant of the purchase flow that always uses real billing and never restores the UI
        /// list. After a null purchase, or any exception, it sets Licensing.ExtendFreePeriod so
        /// premium stays usable.
        /// </summary>
        async Task<bool> MakeTestPurchase(string productId)
        {
            object exep;
            bool output = false;

            try
            {
                 IInAppBilling billing = CrossInAppBilling.Current;
                 bool isConnected = await billing.ConnectAsync(ItemType.InAppPurchase);
                 if (!isConnected)
                 {
                     await DisplayAlert("Error", "Connection to the Play Store could not be established. Please make sure you're online. You have not been charged, please try again later.", "OK");
                     output = false;
                 }
                 else
                 {
                     PurchaseAttemptsCount++;
                     var t = "Purchase attempted" + productId;
                     Logger.LogIssue("Purchase attempted" + productId, t, enableReset: true);

                     var purse = Guid.NewGuid().ToString();
                     //try purchasing
                     InAppBillingPurchase purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, purse);
                     //possibility that a null purchase is returned if max free inventory is exceeded
                     if (purchase == null)
                     {
                         Logger.LogIssue("Der BÖHSE FEHLER!!", "purchase == null", enableReset: false);

                         // Because the count is static and shared, the first null result only
                         // logs. For example, a null on the first attempt leaves the count at 1
                         // and changes nothing, while a null on the second attempt (count 2)
                         // restores purchases and extends the free period.
                         if (PurchaseAttemptsCount > 1)
                         { 

                             await Globals.RestorePurchases();


                             await DisplayAlert("Error", "Sorry there was an error, the item could not be purchased. To apologize for the inconvenience we've enabled all premium features for free until end of May on this device. We'll fix the bugs in the payment-system until then.", "OK");
                             Licensing.ExtendFreePeriod = true;
                             Logger.LogIssue("Purchase Error", "Free period extended", enableReset: true);
                         }
                     }
                     else
                     {
                         try
                         {
                             string r1 = purchase.Id;
                             string r2 = purchase.PurchaseToken;
                             string r3 = purchase.State.ToString();
                             var purchaseInfo = new PurchaseInfos(purchase);
                             purchaseInfo.SavePurchase();

                                Logger.LogIssue("Purchase " + productId, purchaseInfo.ToString(), enableReset: true);
                                if (Globals.InDebugMode)
                                 await DisplayAlert(purchase.Id, purchaseInfo.ToString(), "OK");
                             else
                                 await DisplayAlert("Success", "Module test successfully purchased!", "OK");
                         }
                         catch (Exception ex)
                         {
                             Logger.LogIssue("Purchase error", ex.ToString(), enableReset: true);
                         }
                         // As in MakePurchase, a returned purchase yields true even if saving or
                         // the dialog threw.
                         output = true;
                     }
                 }
                return output;
            }
            catch (Exception purEx)
            {
                // Every exception type is caught here, unlike MakePurchase, so a user cancellation
                // also shows the error dialog and extends the free period.
                exep = purEx;

                await DisplayAlert("Error", "Sorry there was an error, the item could not be purchased. To apologize for the inconvenience we've enabled all premium features for free until end of May on this device. We'll fix the bugs in the payment-system until then.", "OK");
                Licensing.ExtendFreePeriod = true;
                Logger.LogIssue("Purchase Error", ((Exception)exep).ToString(), enableReset: true);
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return output;
        }
    }
}
