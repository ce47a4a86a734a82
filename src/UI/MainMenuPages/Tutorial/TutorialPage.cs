/*
 * Shows a paged tutorial built from the entries of an asset text file. When opened during setup,
 * it also serves as the waiting screen for initialization. The constructor loads the matching
 * entries, and the first real size allocation shows the first page; each page's view then calls
 * back into ShowNext or ShowPrev to move. Going past the last page, or pressing skip, leads to
 * SkipPressed. Outside setup that pops the page; in setup it waits for both the database flag in
 * Settings and the local InitializationView, plus any extra tasks, before ClosePage pushes the
 * main page. The skipPressed and navigated flags make those steps run only once.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.SettingsPages;

namespace TorlaDex.UI.MainMenuPages.Tutorial
{
    public class TutorialPage : PELMETRAContentPage
    {
        PELMETRAButton btnSkip = new PELMETRAButton("Skip Tutorial", false) { Large = true, BackgroundColor = Color.Black };
        Label lblRedirect = new Label() { IsVisible = false, BackgroundColor = Color.Black, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 0) };

        Func<Task> InitTasks;
        bool initialized = false;
        bool skipPressed = false;
        bool navigated = false;
        bool localInitComplete = false;
        /// <summary>
        /// Shown as "step N/3" in the redirect label; it starts at 1, is raised by each completion
        /// event and is capped at 3.
        /// </summary>
        int CurrStepIdx { get; set; } = 1;

        InitializationView vInit { get; set; }
        bool IsSetup { get; set; }
        /// <summary>
        /// Index of the next entry to show: after entry k is shown it equals k+1, which is also the
        /// 1-based page number used in the title.
        /// </summary>
        int TutIdx { get; set; }
        int MainImgIdx { get; set; }
        List<TutEntry> TutEntries { get; set; }
        View vTutImgView { get; set; }
        bool ShowSkipBtn { get; set; }
        /// <summary>
        /// During setup after a shutdown that was not clean, no tutorial pages are shown, only an
        /// empty grid with the initialization waiting text.
        /// </summary>
        bool SetupOnlyMode => IsSetup && !Settings.LastShutdownWasClean;

        public TutorialPage(bool isSetup, bool showSkipBtn, Tutorials tutType, Tutorials tutType2 = Tutorials.Undefined, Func<Task> iniTasks = null) : base(true)
        {
            try
            {

                if (isSetup) Logger.LogMessage("Setup - TutorialPage1");

                IsSetup = isSetup;
                BackgroundColor = Color.Gray;
                if (SetupOnlyMode)
                {
                    Title = "Initialization";
                }
                else
                {
                    Title = "Tutorial";
                }

                ShowSkipBtn = showSkipBtn;
                InitTasks = iniTasks;
                btnSkip.Clicked += BtnSkip_Clicked;

                TutEntries = new List<TutEntry>();
                string[] lines = AssetFile.ReadLines("Tutorial.txt");
                // Starts at 1, so the first line of the file is never turned into an entry.
                for (int i = 1; i < lines.Length; i++)
                {
                    TutEntry entry = new TutEntry(lines[i]);
                    // With Tutorials.All the last clause holds for any entry, so every entry is
                    // taken; otherwise an entry must match one of the two requested types.
                    if (entry.tutType == tutType || entry.tutType == tutType2 || tutType == Tutorials.All && tutType != Tutorials.Export)
                    {
                        TutEntries.Add(entry);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, ".ctor");
                Logger.LogIssue("Tut Constructor", e.ToString(), false);
            }
        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Waits for a real width because page views are sized from Height; the flag stops
            // later re-layouts from rebuilding the first page.
            if (width > 0 && !initialized)
            {
                initialized = true;
                try
                {
                    if (IsSetup) Logger.LogMessage("Setup - TutorialPage2");
                    base.OnAppearing();
                    await ShowNext();
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error, "OnSizeAllocated");
                    Logger.LogIssue("Tut OnAppearing", e.ToString(), false);
                }
            }
        }

        private async Task ShowPrev()
        {
            // TutIdx already points past the shown entry, so stepping back two and calling
            // ShowNext redisplays the previous one. Showing entry 2 leaves TutIdx at 3; it becomes
            // 1, entry 1 is shown, and TutIdx ends at 2. On entry 0 TutIdx is 1 and nothing
            // happens.
            if (TutIdx >= 2)
            {
                TutIdx -= 2;
                await ShowNext();
            }
        }

        private async Task ShowNext()
        {
            try
            {
                // Past the last entry, moving forward acts like pressing skip; if skip was already
                // pressed, the user is only told to wait. The null check keeps this from firing
                // before the first page has been built.
                if (vTutImgView != null && TutIdx >= TutEntries.Count)
                {
                    if (skipPressed)
                    {
                        PELMETRAToast.Show("Tutorial finished - please wait until initialization is finished", true);
                    }
                    else
                    {
                        await SkipPressed();
                    }

                    return;
                }
                (vTutImgView as TutorialImgView)?.Dispose();
                vTutImgView = null;
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();

                if (SetupOnlyMode)
                {
                    vTutImgView = new Grid();
                }
                else
                {
                    vTutImgView = new TutorialImgView(TutEntries[TutIdx], ShowNext, ShowPrev);
                }

                Grid g;

                if (ShowSkipBtn)
                {
                    g = PELMETRAGrid.GetRowsGrid(GridLength.Star, GridLength.Auto);
                    if (IsSetup)
                    {
                        // The InitializationView is created once and reused on every rebuild, so
                        // its completion handler is attached only once.
                        if (vInit == null)
                        {
                            vInit = new InitializationView(true);
                            vInit.InitializationCompleted += VInit_InitializationCompleted;
                        }
                        g.AddChild(vInit, 0);
                        g.AddChild(lblRedirect, 1);
                    }

                    g.AddChild(vTutImgView);
                    // The skip button and the redirect label share row 1; SkipPressed hides the
                    // button and shows the label in its place.
                    g.AddChild(btnSkip, 1);
                    vTutImgView.HeightRequest = Height - btnSkip.StandardHeight;
                    Content = g;
                    if (SetupOnlyMode)
                    {
                        // In setup-only mode there is no tutorial to show, so the page goes
                        // straight to the waiting state.
                        await SkipPressed();
                    }
                }
                else
                {
                    Content = vTutImgView;
                    vTutImgView.HeightRequest = Height;
                }
                vTutImgView.WidthRequest = WidthRequest;

                TutIdx++;
                if (SetupOnlyMode)
                {
                    Title = "Initialization";
                }
                else
                {
                    Title = $"Tutorial Page {TutIdx}/{TutEntries.Count}";
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "ShowNext");
                Logger.LogIssue("Tut ShowNext", e.ToString(), false);
            }
        }

        private void UpdateInfoText(bool increment)
        {

            // For example, calls with true move the step from 1 to 2 to 3, and later calls leave
            // it at 3.
            if (increment) CurrStepIdx = Math.Min(CurrStepIdx + 1, 3);
            lblRedirect.FormattedText = new FormattedString();
            lblRedirect.FormattedText.Spans.Add(new Span() { Text = $"Initialization step " });
            lblRedirect.FormattedText.Spans.Add(new Span() { Text = $"{CurrStepIdx}/3", FontSize = 20 });
            lblRedirect.FormattedText.Spans.Add(new Span() { Text = "...\n" });
            lblRedirect.FormattedText.Spans.Add(new Span() { Text = "You'll be redirected when initialization is completed" });
        }
        private async void BtnSkip_Clicked(object sender, EventArgs e)
        {
            await SkipPressed();
        }

        private async Task SkipPressed()
        {
            // Stops the flow from running twice when both the button and the end of the tutorial
            // trigger it.
            if (skipPressed)
            {
                return;
            }
            skipPressed = true;
            try
            {


                if (IsSetup)
                {
                    if (Settings.DBInitialized)
                    {
                        // If the database is ready but local initialization is not, execution
                        // falls through to the waiting text, and VInit_InitializationCompleted
                        // closes the page later.
                        if (localInitComplete)
                        {
                            await ClosePage();
                            return;
                        }
                    }
                    else
                    {
                        // Once the database is ready, this handler closes the page, provided local
                        // initialization has already finished.
                        Settings.OnDBInitialized += Settings_OnDBInitialized;
                    }
                    btnSkip.IsVisible = false;

                    IsBusy = IsSetup;
                    UpdateInfoText(false);
                    lblRedirect.IsVisible = true;
                }
                else
                {
                    await ClosePage();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "SkipPressed");
                Logger.LogIssue("Tut SkipPressed", e.ToString(), false);
            }
        }

        private async void Settings_OnDBInitialized(object sender, EventArgs e)
        {
            // Detaches itself so the event is handled only once.
            Settings.OnDBInitialized -= Settings_OnDBInitialized;
            if (localInitComplete && skipPressed)
            {
                await ClosePage();
            }

            UpdateInfoText(true);
        }

        private async Task ClosePage()
        {
            // Keeps the page from being pushed or popped twice when several completion paths reach
            // this point.
            if (navigated)
            {
                return;
            }
            navigated = true;
            if (IsSetup)
            {
                // In setup the main page is pushed on top; otherwise this page is popped back to
                // its caller.
                if (Settings.DBInitialized && localInitComplete)
                {
                    await Navigation.PushAsync(Globals.GetMainPage());
                }
                else
                {
                    IsBusy = IsSetup;
                }
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        private async void VInit_InitializationCompleted(object sender, EventArgs e)
        {
            GeneralSettingsView.TextSizeChanged = false;
            if (skipPressed)
            {
                IsBusy = IsSetup;
            }

            UpdateInfoText(true);

            if (InitTasks != null)
            {
                // Extra startup work passed to the constructor runs after the view completes, and
                // its completion counts as a further step.
                await InitTasks();

                UpdateInfoText(true);
            }


            // Set only after InitTasks finish, so neither Settings_OnDBInitialized nor SkipPressed
            // closes the page before then.
            localInitComplete = true;
            if (skipPressed && Settings.DBInitialized)
            {
                await ClosePage();
            }
        }
    }
}
