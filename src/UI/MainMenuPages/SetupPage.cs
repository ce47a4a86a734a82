/*
 * Builds a setup page that asks which character set to study, how far along the learner is
 * (frequency sliders and HSK level) and, on first run in some builds, which dictionary to use,
 * then turns those choices into settings. The charset picker writes the Traditional and
 * ShowSimplAndTradInDictionary settings at once and switches which sliders and the HSK row are
 * visible. On Continue, the characters chosen on the visible sliders and every character of the
 * completed HSK levels are gathered into one string. In initial setup that string drives vocab
 * options, audio speed and font sizes, and goes to the tutorial page inside a deferred step that
 * records the known characters and, if the database is not yet initialized, builds it. Otherwise
 * the characters are added at once and the page pops.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorlaDex.UI.CustomControls;
using TorlaDex.Model;
using Xamarin.Essentials;
using TorlaDex.UI.VocabListAndHelpers;
using TorlaDex.UI.MainMenuPages.Tutorial;

namespace TorlaDex.UI.MainMenuPages
{
    public class SetupPage : PELMETRAContentPage
    {
        /// <summary>
        /// Values follow the order of the pCharset items (Simplified, Traditional, Both), so
        /// SelectedIndex is compared against them cast to int.
        /// </summary>
        private enum SimplTradSetup
        {
            Simpl = 0,
            Trad = 1,
            Both = 2
        }
        private Picker pCharset = new Picker();
        /// <summary>
        /// Starts hidden and the simplified slider starts shown, matching the picker's initial
        /// index 0 (Simplified).
        /// </summary>
        private CharFreqSliderView sliCharsTrad = new CharFreqSliderView(true) { IsVisible = false };
        private CharFreqSliderView sliCharsSimpl = new CharFreqSliderView(false);
        PELMETRAButton btnContinue = new PELMETRAButton(false, true, true) { Text = "Continue", DSStyle = true, Large = true };
        private Picker pHSK = new Picker();
        private List<string> dictList = new List<string>() { "CEDict (English)", "HanDeDict (German)", "CFDict (French)" };
        private PELMETRAPicker pDict = new PELMETRAPicker();
        private Label lblDictInfo = new PELMETRAWhiteLabel();
        private Label lblSimpl = new PELMETRAWhiteLabel("Simplified:") { FontSize = 30, IsVisible = false };
        private Label lblTrad = new PELMETRAWhiteLabel("Traditional:") { FontSize = 30, IsVisible = false };
        private bool buttonPushed = false;
        private Grid gHsk;
        private Grid gDict;
        private bool InitialSetup
        {
            get; set;
        }
        /// <summary>
        /// Built on Continue and handed to the tutorial page; the closure captures the gathered
        /// knownChars string.
        /// </summary>
        private Func<Task> InitFinalSteps;
        /// <summary>
        /// True only in developer or debug builds with a German or French system language; it gates
        /// both building the dictionary picker and reading its choice on Continue.
        /// </summary>
        private bool ShowDeFrDicts
        {
            get
            {
                return Settings.DeveloperOrDebug && (Settings.SystemLanguage == "de" || Settings.SystemLanguage == "fr");
            }
        }

        public SetupPage(bool initialSetup) : base(true)
        {
            this.BackgroundColor = Color.Black;
            this.Title = "Setup";
            InitialSetup = initialSetup;

            // Initial setup resets the dictionary to the English default and subscribes to
            // database initialization; later edits only relabel the button.
            if (!initialSetup)
            {
                btnContinue.Text = "Save";
            }
            else
            {
                Settings.CurrDict = Dicts.CCCE;
                Settings.OnDBInitialized += Settings_OnDBInitialized;
            }

            Logger.LogMessage($"Setup Page opened - initialSetup={InitialSetup}");
            var sl = new StackLayout();

            sl.AddChild(new PELMETRAWhiteLabel("Which set of Chinese characters do you want to study?"));

            Grid glChar = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto);
            pCharset.HorizontalOptions = LayoutOptions.End;
            pCharset.ItemsSource = new List<string>() { "Simplified", "Traditional", "Both" };
            pCharset.SelectedIndex = 0;
            glChar.AddChild(pCharset);
            glChar.AddChild(new PELMETRAInfoButton("Simplified characters are used in Mainland China. Traditional characters are used in" +
                " Taiwan and Hong Kong. If you're not sure or want to study both you can still switch later.", this), 1);
            sl.AddChild(glChar);

            // Attached after the initial index is set, so the handler does not run here; it reads
            // gHsk, which is only created further down.
            pCharset.SelectedIndexChanged += PCharset_SelectedIndexChanged;

            sl.AddChild(new PELMETRAWhiteLabel("Please slide until you encounter characters you don't recognize and/or pick the highest HSK level you've completed." +
                "\nBeginners simply tap continue."));

            sl.AddChild(lblSimpl);
            sl.AddChild(sliCharsSimpl);

            // The picker index equals the number of completed HSK levels (0 = none, n = Level n),
            // which AddHSKSelChars and MinHSK rely on.
            pHSK.Items.Add($"None (beginner)");
            for (int i = 1; i <= 6; i++)
            {
                pHSK.Items.Add($"Level {i}");
            }
            pHSK.SelectedIndex = 0;
            gHsk = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Star, GridLength.Auto).SetChildrenCols(
                new PELMETRAWhiteLabel() { Text = "HSK Level:", VerticalTextAlignment = TextAlignment.Center },
                pHSK, new PELMETRAInfoButton("HSK = Hanyu Shuiping Kaoshi (Chinese proficiency test). Only applies to simplified characters. If you haven't studied Chinese before, leave this at none.", this));
            sl.AddChild(gHsk);

            sl.AddChild(lblTrad);
            sl.AddChild(sliCharsTrad);
            // Rebuilt with only the English entry; at most one language-specific entry is added
            // below.
            dictList =  new List<string>() { "CEDict (English)" };
            if (initialSetup && ShowDeFrDicts)
            {
                if (Settings.SystemLanguage == "fr")
                {
                    dictList.Add("CFDict (French)");
                }
                else
                {
                    dictList.Add("HanDeDict (German)");
                }
                gDict = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, PELMETRAGridLength.Star, GridLength.Auto);
                gDict.Children.Add(new PELMETRASettingsLabel { Text = "Dictionary", VerticalOptions = LayoutOptions.Center, });
                pDict.ItemsSource = dictList;
                // Index 1 preselects the French or German dictionary just added, so the info label
                // starts at "Download required".
                pDict.SelectedIndex = 1;
                gDict.AddChild(pDict, 1);
                gDict.AddChild(new PELMETRAInfoButton("You can always switch later via Settings->Translation", this), 2);
                sl.Children.Add(gDict);

                sl.Children.Add(lblDictInfo);
                SetLblDictText();
                pDict.SelectedIndexChanged += (s, e) => SetLblDictText();
            }
            sl.AddChild(btnContinue);
            btnContinue.PELMETRAClicked += BtnContinue_PELMETRAClicked;

            Content = new ScrollView() { Content = sl, Margin = DEFAULT_PAGE_MARGIN };
        }

        /// <summary>
        /// Any index above 0 means a non-English dictionary, which is the case that needs a
        /// download.
        /// </summary>
        private void SetLblDictText()
        {
            if(pDict.SelectedIndex > 0)
            {
                lblDictInfo.Text = "Download required (~30mb)";
            }
            else
            {
                lblDictInfo.Text = "No download required";
            }
        }

        private void PCharset_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Settings are written as soon as the picker changes, not on Continue. For Both (2):
            // Traditional false, ShowSimplAndTradInDictionary true, both headings, both sliders
            // and the HSK row visible.
            Settings.Traditional = (pCharset.SelectedIndex == (int)SimplTradSetup.Trad);
            Settings.ShowSimplAndTradInDictionary = (pCharset.SelectedIndex == (int)SimplTradSetup.Both);
            lblSimpl.IsVisible = lblTrad.IsVisible = Settings.ShowSimplAndTradInDictionary;
            // HSK levels only cover simplified characters, so the row is hidden only for
            // Traditional.
            gHsk.IsVisible = (pCharset.SelectedIndex != (int)SimplTradSetup.Trad);
            sliCharsSimpl.IsVisible = (pCharset.SelectedIndex != (int)SimplTradSetup.Trad);
            sliCharsTrad.IsVisible = (pCharset.SelectedIndex != (int)SimplTradSetup.Simpl);
        }

        /// <summary>
        /// Returns the longer of the simplified set (slider plus HSK characters) and the
        /// traditional slider set; on equal length the traditional one wins. Example: Both with 300
        /// simplified and 500 traditional characters returns the 500.
        /// </summary>
        private string GetMaxKnownChars() // per selected HSK-Level or slider
        {
            string knownChars = "";
            string knownCharsTrad = "";
            if (pCharset.SelectedIndex != (int)SimplTradSetup.Trad)
            {
                knownChars += sliCharsSimpl.SelChars;
                AddHSKSelChars(ref knownChars);
            }
            if (pCharset.SelectedIndex != (int)SimplTradSetup.Simpl)
            {
                knownCharsTrad += sliCharsTrad.SelChars;
            }
            if (knownChars.Length > knownCharsTrad.Length)
            {
                return knownChars;
            }
            return knownCharsTrad;
        }
        /// <summary>
        /// The button is disabled first so repeated taps cannot start the flow twice; it is
        /// re-enabled when the user answers No to the beginner prompt or when the page appears
        /// again.
        /// </summary>
        private async void BtnContinue_PELMETRAClicked(object sender, EventArgs e)
        {
            btnContinue.IsEnabled = false;
            var knownChars = "";

            // For Both, the two slider selections are joined into one string.
            if (pCharset.SelectedIndex != (int)SimplTradSetup.Trad)
            {
                knownChars += sliCharsSimpl.SelChars;
            }
            if (pCharset.SelectedIndex != (int)SimplTradSetup.Simpl)
            {
                knownChars += sliCharsTrad.SelChars;
            }

            if (InitialSetup)
            {
                Settings.CurrDict = Dicts.CCCE;
            }
            // The dictionary is matched by the picker's display text, so these strings must stay
            // equal to the ones added in the constructor.
            if (InitialSetup && ShowDeFrDicts)
            {
                if (pDict.SelectedItem?.ToString() == "CFDict (French)")
                {
                    Settings.CurrDict = Dicts.CF;
                }
                else if (pDict.SelectedItem?.ToString() == "HanDeDict (German)")
                {
                    Settings.CurrDict = Dicts.HanDe;
                }
            }

            // Only asked on initial setup with no HSK level and no slider selection; short-circuit
            // evaluation skips the dialog otherwise.
            if (pHSK.SelectedIndex == 0 && knownChars == "" && InitialSetup &&
                !await DisplayAlert("Total beginner?", "You haven't selected anything. Are you really a total beginner?\r\n" +
                "If not, make sure to select your known characters or HSK level.", "Yes", "No"))
            {
                btnContinue.IsEnabled = true;
                return;
            }

            var vo = VocabOptions.GetDefault();
            // MinHSK is the first level not yet completed: Level 3 (index 3) gives MinHSK 4.
            vo.ByHSK = pHSK.SelectedIndex > 0;
            vo.MinHSK = pHSK.SelectedIndex + 1;
            // HSK characters are appended after the beginner check, so audio speed and the
            // known-character import count them.
            AddHSKSelChars(ref knownChars);

            if (InitialSetup)
            {
                vo.ByFreq = true;
                // MaxFreq is the frequency rating of the last character of the longer single set;
                // with nothing selected it falls back to 100.
                if (GetMaxKnownChars().Length > 0)
                {
                    vo.MaxFreq = Hanzi.GetFrequencyRating(GetMaxKnownChars().Last());
                }
                else
                {
                    vo.MaxFreq = 100;
                }
                Settings.VocabOptions = vo;

                // Uses the combined string: under 750 characters slow, 750 to 1499 medium, 1500 or
                // more fast.
                if (knownChars.Length < 750)
                {
                    Settings.SetAudioSpeed(1, Settings.AudioSpeeds.Slow);
                }
                else if (knownChars.Length < 1500)
                {
                    Settings.SetAudioSpeed(1, Settings.AudioSpeeds.Medium);
                }
                else
                {
                    Settings.SetAudioSpeed(1, Settings.AudioSpeeds.Fast);
                }

                // Font sizes use the longer single set, not the combined string.
                SetFontSizes(GetMaxKnownChars().Length);

                // The log call is wrapped so any exception while formatting or logging cannot stop
                // setup.
                try
                {
                    Logger.LogMessage($"Setup - Selected Char Count Simpl: {sliCharsSimpl.Value} Trad: {sliCharsTrad.Value} Selected HSK Level: {pHSK.SelectedIndex}");
                }
                catch (System.Exception)
                { }
                Settings.UserGUID = Guid.NewGuid();
                Settings.UpdatedToTraditionalVersion = true;
                // With the database already initialized the deferred step only records known
                // characters; otherwise it also creates the dictionary database (downloading for a
                // non-English dictionary) and initializes SavedText, logging any exception instead
                // of rethrowing.
                if (Settings.DBInitialized)
                {
                    InitFinalSteps = async () => 
                    {
                        await InitKnownChars(knownChars);
                    };
                    await Navigation.PushAsync(new TorlaDex.UI.MainMenuPages.Tutorial.TutorialPage(true, true, Tutorials.Intro, Tutorials.Text, InitFinalSteps));
                }
                else
                {
                    InitFinalSteps = async () => {
                        try
                        {
                            await InitKnownChars(knownChars);
                            if (Settings.CurrDict != Dicts.CCCE)
                            {
                                await new FileCEDict().DownloadDictAndCreateSQLiteDB(this);
                            }
                            else
                            {
                                await new FileCEDict().CreateSQLiteDBCCCE();
                            }
                            await SavedText.InitializeDB();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex, Logger.LogType.Error, "BtnContinue_PELMETRAClicked");
                            Logger.LogIssue("Tut InitFinalSteps", ex.ToString());
                        }
                    }; 
                    await Navigation.PushAsync(new TorlaDex.UI.MainMenuPages.Tutorial.TutorialPage(true, true, Tutorials.Intro, Tutorials.Text, InitFinalSteps));
                }
            }
            else
            {
                if (knownChars == "")
                {
                    PELMETRAToast.Show("No characters added to known list", true);
                }
                else
                {
                    // In edit mode known characters are read first; the toast shows only the
                    // characters AddKnownChar reported as added.
                    Settings.ReadKnownChars();
                    int cnt = await SetupPage.InitKnownChars(knownChars);
                    PELMETRAToast.Show($"{cnt} characters added to known list", true);
                }

                await Navigation.PopAsync();
            }

            
        }

        /// <summary>
        /// For index n, appends the characters of Hanzi.HSKLevelChars[0] through [n-1] that are not
        /// already in the string; ref lets the caller's string grow. Level 2 adds levels at indices
        /// 0 and 1.
        /// </summary>
        private void AddHSKSelChars(ref string knownChars)
        {
            for (int j = 0; j < pHSK.SelectedIndex; j++)
            {
                foreach (var c in Hanzi.HSKLevelChars[j].ToCharArray())
                {
                    var charSel = c.ToString();
                    if (!knownChars.Contains(charSel))
                    {
                        knownChars += charSel;
                    }
                }
            }
        }

        /// <summary>
        /// Adds each character with DateTime.MinValue and counts only those for which AddKnownChar
        /// returns true.
        /// </summary>
        private static async Task<int> InitKnownChars(string knownChars)
        {
            int cntAdded = 0;
            foreach (var c in knownChars.ToCharArray())
            {
                if (await Settings.AddKnownChar(c, DateTime.MinValue, true))
                {
                    cntAdded++;
                }
            }

            return cntAdded;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-enables the button when returning, for example from the tutorial page.
            btnContinue.IsEnabled = true;
            if (InitialSetup)
            {
                // Removing before adding keeps a single subscription although the constructor also
                // subscribes and the page can appear more than once.
                Settings.OnDBInitialized -= Settings_OnDBInitialized;
                Settings.OnDBInitialized += Settings_OnDBInitialized;
                Globals.MiniDict.DownloadDictAsyncIfNecessary();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscription in OnAppearing so a page that is not shown does not stay
            // subscribed.
            Settings.OnDBInitialized -= Settings_OnDBInitialized;
        }

        /// <summary>
        /// Maps known-character count to a factor from 0.9 down to 0.3, then hanzi size = 20 + 20t
        /// and pinyin size = 12 + 10t, truncated. Example: 0 characters give 38 and 21; 2000 or
        /// more give 26 and 15.
        /// </summary>
        private void SetFontSizes(int knownCharsCount)
        {
            double t = 1;
            if (knownCharsCount < 100)
            {
                t = 0.9;
            }
            else if (knownCharsCount < 200)
            {
                t = 0.8;
            }
            else if (knownCharsCount < 500)
            {
                t = 0.7;
            }
            else if (knownCharsCount < 1000)
            {
                t = 0.6;
            }
            else if (knownCharsCount < 1500)
            {
                t = 0.5;
            }
            else if (knownCharsCount < 2000)
            {
                t = 0.4;
            }
            else
            {
                t = 0.3;
            }
            var hz = 20 + (double)20 * t;
            var py = 12 + (double)10 * t;
            Settings.HanziFontSize = (int)hz;
            Settings.PinyinFontSize = (int)py;
        }

        private async void Settings_OnDBInitialized(object sender, EventArgs e)
        {
        }
    }
}
