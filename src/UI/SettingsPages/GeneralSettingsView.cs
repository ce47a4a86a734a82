/*
 * Builds a scrollable black panel of general display, behaviour and licensing settings and writes
 * each change back to the static Settings store. The constructor adds the rows to slMain top to
 * bottom. Each control gets its current setting before its handler is attached, and the
 * initalising flag keeps handlers that check it from acting during that setup. ShowSampleText
 * builds a two-row preview of a short sentence, with pinyin above the characters.
 * SetColorSchemeGrid then fills a reserved slot with one radio button per tone colour scheme and
 * recolours that preview. The static ValueChanged and TextSizeChanged flags are cleared on
 * construction and set by the pinyin-mode and font-size handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;
using static TorlaDex.Settings;

namespace TorlaDex.UI.SettingsPages
{
    /// <summary>
    /// Settings view that is hosted inside a PELMETRAContentPage. That page is kept so handlers can
    /// show alerts, info popups and premium prompts on it.
    /// </summary>
    public class GeneralSettingsView : ContentView
    {
        #region Member variables
        /// <summary>
        /// Static, so every instance shares it, and building a new view clears it. It is set only
        /// by the pinyin-mode and slider handlers, and only after initialisation.
        /// </summary>
        public static bool ValueChanged { get; set; }
        /// <summary>
        /// Set only by Slider_ValueChanged, together with ValueChanged, when a rounded font size
        /// actually differs from the stored one.
        /// </summary>
        public static bool TextSizeChanged { get; set; }

        /// <summary>
        /// Font size ranges: characters 20 to 40, pinyin 12 to 22. Slider_ValueChanged rounds the
        /// value to an int before storing it.
        /// </summary>
        readonly Slider sdHanzi = new Slider() { Maximum = 40, Minimum = 20 };
        readonly Slider sdPinyin = new Slider() { Maximum = 22, Minimum = 12 };
        readonly PELMETRAPicker pShowPinyin = new PELMETRAPicker();
        readonly PELMETRAPicker pColorScheme = new PELMETRAPicker();
        readonly Grid gSampleText = new Grid();

        /// <summary>
        /// Replaced on every ShowSampleText call. SetColorSchemeGrid iterates both arrays, so
        /// ShowSampleText must have run before it.
        /// </summary>
        Label[] lblHanzi;
        Label[] lblPinyin;
        readonly PELMETRASettingsLabel lblAudioSpeed = new PELMETRASettingsLabel();

        readonly PELMETRAPicker pAudioSpeed = new PELMETRAPicker();
        readonly PELMETRAPicker pAudioMode = new PELMETRAPicker();
        readonly PELMETRAPicker pAudioWait = new PELMETRAPicker();
        readonly PELMETRAPicker pTutorial = new PELMETRAPicker();
        readonly PELMETRAPicker pDarkMode = new PELMETRAPicker();
        readonly PELMETRAPicker pSysLang = new PELMETRAPicker();
        readonly PELMETRAPicker pShowTransType = new PELMETRAPicker();
        readonly PELMETRAPicker pShowTransDetails = new PELMETRAPicker();
        readonly PELMETRALabel lblTransDetails = new TorlaDex.UI.CustomControls.PELMETRAWhiteLabel("in");
        readonly Entry txtSplit = new Entry() { Keyboard = Keyboard.Numeric, WidthRequest = 75, HorizontalTextAlignment = TextAlignment.Center };
        readonly Entry txtCode = new Entry() { Keyboard = Keyboard.Numeric, HorizontalTextAlignment = TextAlignment.Center };
        readonly StackLayout slMain = new StackLayout();
        readonly StackLayout slColorScheme = new StackLayout();
        readonly PELMETRAContentPage ParentPage;
        /// <summary>
        /// True from the start of the constructor until every initial value and the colour scheme
        /// grid are in place. Handlers that test it then skip side effects such as setting
        /// ValueChanged or resetting saved pages.
        /// </summary>
        bool initalising = true;
        /// <summary>
        /// Five characters. The pinyin string in ShowSampleText has five matching syllables, and
        /// the preview grid indexes both label arrays by this length.
        /// </summary>
        const string SampleText = "我喜欢读书";

        #endregion
        public GeneralSettingsView(PELMETRAContentPage parentPage)
        {
            initalising = true;
            ParentPage = parentPage;
            BackgroundColor = Color.Black;
            ValueChanged = false;
            TextSizeChanged = false;

            #region CharacterSize
            slMain.AddChild(new PELMETRASettingsLabel() { Text = "Character Size" });
            slMain.AddChild(sdHanzi);

            // The value is assigned before ValueChanged is subscribed below, so loading the stored
            // size does not fire Slider_ValueChanged.
            sdHanzi.Value = Settings.HanziFontSize;

            sdHanzi.ValueChanged += Slider_ValueChanged;

            slMain.AddChild(new PELMETRASettingsLabel() { Text = "Pinyin Size" });

            slMain.AddChild(sdPinyin);
            sdPinyin.Value = Settings.PinyinFontSize;

            sdPinyin.ValueChanged += Slider_ValueChanged;

            // Must run before SetColorSchemeGrid, which recolours the label arrays created here.
            ShowSampleText();
            slMain.AddChild(gSampleText);

            slMain.AddChild(new PELMETRASettingsLabel() { Text = "Show Pinyin", VerticalOptions = LayoutOptions.Center });
            pShowPinyin.Items.Add("For unknown characters");
            pShowPinyin.Items.Add("Always");
            pShowPinyin.Items.Add("Never");
            // The fourth option is offered only when Hide is already the stored value. That keeps
            // the cast on the next line in range, and it means Hide cannot be newly chosen from
            // this list.
            if (Settings.ShowPinyin == ShowPinyinOptions.Hide)
                pShowPinyin.Items.Add("Hide (but leave space)");

            // The cast assumes item order equals ShowPinyinOptions order, e.g. Never is index 2.
            // The handler is attached afterwards.
            pShowPinyin.SelectedIndex = (int)Settings.ShowPinyin;
            pShowPinyin.SelectedIndexChanged += PShowPinyin_SelectedIndexChanged;
            slMain.AddChild(pShowPinyin);

            // Shown only in debug builds or developer mode. The callback writes the setting
            // straight away.
            if (Globals.InDebugMode || Settings.DeveloperMode)
                slMain.AddChild(new PELMETRACheckBox("Show alternate charset (simplified/traditional) instead of Pinyin", "Show simplified variant above traditional characters or the other way around instead of Pinyin. Recommended if you're already fluent in simplified or traditional chracters and want to learn the other version.", Settings.ShowAlternateCharset, ParentPage, new System.Action<bool>(val => { Settings.ShowAlternateCharset = val; })));

            slMain.AddChild(new PELMETRASettingsLabel() { Text = "Show Tone colors", VerticalOptions = LayoutOptions.Center });
            // Index meaning: 0 both, 1 characters only, 2 pinyin only, 3 off.
            // PToneColor_SelectedIndexChanged decodes it the same way.
            var pToneColor = new Picker()
            {
                ItemsSource = new System.Collections.Generic.List<string> { "For characters & Pinyin", "For characters only", "For Pinyin only", "Off" }
            };
            // Three stored booleans are folded into one index. ToneColor false always gives Off.
            // ToneColor true with both sub-flags false also shows Off. Example: ToneColor,
            // ToneColorHanzi true and ToneColorPinyin false select index 1.
            if (!Settings.ToneColor)
                pToneColor.SelectedIndex = 3;
            else if (Settings.ToneColorHanzi && Settings.ToneColorPinyin)
                pToneColor.SelectedIndex = 0;
            else if (Settings.ToneColorHanzi)
                pToneColor.SelectedIndex = 1;
            else if (Settings.ToneColorPinyin)
                pToneColor.SelectedIndex = 2;
            else pToneColor.SelectedIndex = 3;
            pToneColor.SelectedIndexChanged += PToneColor_SelectedIndexChanged;
            slMain.AddChild(pToneColor);


            // Added empty here so the tone scheme block keeps this position. SetColorSchemeGrid
            // fills it at the end of the constructor and again when the checkbox dark mode
            // toggles.
            slMain.Children.Add(slColorScheme);

            // On Android with an OS SDK version below 10 there is no System option, so a plain
            // checkbox maps to Dark or Light. Its callback rebuilds the scheme grid, whose labels
            // and the preview use Settings.BackgroundColor.
            if (DependencyService.Get<IVersionInfo>().OSSdkVersion < 10 && Globals.OnAndriod)
                slMain.AddChild(new PELMETRACheckBox("Dark Mode", "Good for reading in dark environments. Also saves battery.", Settings.DarkMode, ParentPage, val => { Settings.DarkModeSetting = val ? DarkModes.Dark : DarkModes.Light; SetColorSchemeGrid(); }));
            else
            {
                Grid g = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, PELMETRAGridLength.Star, GridLength.Auto);
                g.Children.Add(new PELMETRASettingsLabel() { Text = "Dark Mode", VerticalOptions = LayoutOptions.Center });

                pDarkMode.Items.Add("System");
                pDarkMode.Items.Add("On");
                pDarkMode.Items.Add("Off");
                // The cast needs the DarkModes values in the same order as the three items:
                // System, On, Off.
                pDarkMode.SelectedIndex = (int)Settings.DarkModeSetting;
                pDarkMode.SelectedIndexChanged += PDarkMode_SelectedIndexChanged;
                g.Children.Add(pDarkMode, 1, 0);
                g.Children.Add(new PELMETRAInfoButton("In Android 10 you can globally set dark mode for all apps - set this to \"System\" to use the global setting in DuShu", ParentPage), 2, 0);

                slMain.Children.Add(g);
            }

            // These checkboxes write their setting immediately through the callback and do not
            // touch ValueChanged.
            slMain.AddChild(new PELMETRACheckBox("Show underline (indicating which characters form words)", "Note that words are a fuzzy concept in Chinese - what is considered a word will vary by dictionary. Word in this context means it's in our dictionary.", Settings.ShowUnderlines, ParentPage, new System.Action<bool>(val => { Settings.ShowUnderlines = val; })));
            slMain.AddChild(new PELMETRACheckBox("Try to guess words with multiple pronunciations & mark with a colored underline", "This only affects texts you loaded into the app - in our integrated texts Pinyin has been manually corrected. In other texts, it may at times be wrong for words with multiple pronunciations. If you turn this off Pinyin and tone colors will not be displayed for these words.", Settings.AnnotateDuoYinCi, ParentPage, new System.Action<bool>(val => { Settings.AnnotateDuoYinCi = val; })));
            slMain.AddChild(new PELMETRACheckBox("Show both traditional & simplified in dictionary", "Recommended if you're trying to learn both simplified and traditional characters", Settings.ShowSimplAndTradInDictionary, ParentPage, new System.Action<bool>(val => { Settings.ShowSimplAndTradInDictionary = val; })));
            slMain.AddChild(new PELMETRACheckBox("Flip pages on tap on empty space in the text area", "Tap on the left side for going back, right side for going forward (if enabled).", Settings.FlipPagesOnTap, ParentPage, new System.Action<bool>(val => { Settings.FlipPagesOnTap = val; })));
            slMain.AddChild(new PELMETRACheckBox("Flip toolbar controls (buttons right, slider left)", "If you find the controls (e.g. for flipping pages), turn this on to flip them to the right side.", Settings.FlipToolbarControls, ParentPage, new System.Action<bool>(val => { Settings.FlipToolbarControls = val; })));
            slMain.AddChild(new PELMETRACheckBox("Show sentence/page number (instead of percent)", "", Settings.ShowSentenceNumber, ParentPage, new System.Action<bool>(val => { Settings.ShowSentenceNumber = val; })));
            slMain.AddChild(new PELMETRACheckBox("Show stroke order", "Stroke order for characters will be shown where available in the dictionary and in the flashcards (available for >1000 characters with Stroke Order Premium Module; sample stroke orders for 100 characters in free version)", Settings.ShowStrokeOrder, ParentPage, new System.Action<bool>(val => { Settings.ShowStrokeOrder = val; })));
            slMain.AddChild(new PELMETRACheckBox("Automatically save texts from clipboard before closing", "If checked any unsaved text will be saved with the current date and time as title. If unchecked unsaved texts from the clipboard will simply be discarded", Settings.AutoSaveTexts, ParentPage, new System.Action<bool>(val => { Settings.AutoSaveTexts = val; })));
            slMain.AddChild(new PELMETRACheckBox("Allow sending anonymous usage data", "Usage statistics help us improve the app. We're not sending any personal data and it's all competely anonymous.", Settings.LogUsageDataSetting, ParentPage, new System.Action<bool>(val => { Settings.LogUsageDataSetting = val; })));

            // Seven items, indices 0 to 6, cast directly to TutorialMessages. Inserting or
            // reordering an item shifts the stored meaning.
            Grid gTutorial = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, PELMETRAGridLength.Star);
            gTutorial.Children.Add(
                new PELMETRASettingsLabel()
                {
                    Text = "Show tutorial toasts",
                    VerticalOptions = LayoutOptions.Center
                });

            pTutorial.Items.Add("Never");
            pTutorial.Items.Add("1 time per message");
            pTutorial.Items.Add("2 times per message");
            pTutorial.Items.Add("3 times per message");
            pTutorial.Items.Add("4 times per message");
            pTutorial.Items.Add("5 times per message");
            pTutorial.Items.Add("Always");
            pTutorial.SelectedIndex = (int)Settings.ShowTutorialMessages;
            pTutorial.SelectedIndexChanged += PTutorial_SelectedIndexChanged;

            gTutorial.Children.Add(pTutorial, 1, 0);
            slMain.Children.Add(gTutorial);

            // Columns: label, entry, unit label, info button.
            Grid g21 = PELMETRAGrid.GetColumnsGrid(PELMETRAGridLength.Star, GridLength.Auto, PELMETRAGridLength.Auto, GridLength.Auto);
            g21.AddChild(new PELMETRASettingsLabel() { Text = "Split large texts into chunks of ", VerticalOptions = LayoutOptions.Center });
            g21.AddChild(txtSplit, 1);
            g21.AddChild(new PELMETRASettingsLabel() { Text = "sentences", VerticalOptions = LayoutOptions.Center }, 2);
            g21.AddChild(new PELMETRAInfoButton("Info", "Default value: 3000. Reduce value for better performance. Higher values will slow down the app and may cause crashes.", parentPage), 3);
            // The text is assigned before TextChanged is subscribed, so the stored value is not
            // re-validated on load.
            txtSplit.Text = Settings.MaxSentencesPerText.ToString();
            txtSplit.TextChanged += TxtSplit_TextChanged;

            slMain.Children.Add(g21);

            Grid gCode = PELMETRAGrid.GetColumnsGrid(PELMETRAGridLength.Auto, GridLength.Star, GridLength.Auto);
            gCode.AddChild(new PELMETRASettingsLabel() { Text = "Code", VerticalOptions = LayoutOptions.Center });
            gCode.AddChild(txtCode, 1);
            gCode.AddChild(new PELMETRAInfoButton("Info", "For internal use by the developers. Just ignore this.", parentPage), 2);
            // txtCode starts empty and the handler runs on every keystroke, so each prefix of a
            // typed code is tested too.
            txtCode.TextChanged += TxtCode_TextChanged;
            slMain.Children.Add(gCode);

            // The clear-pinned button exists only when pinning is allowed.
            if (Settings.AllowPinningMenuItems)
            {
                Grid gPinning = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto);
                PELMETRAButton btnClearPinned = new PELMETRAButton("Clear Pinned Menu Items", false);
                gPinning.AddChild(btnClearPinned);
                gPinning.AddChild(new PELMETRAInfoButton("Info", "If you've pinned too many menu items, clear them here.", parentPage), 1);
                btnClearPinned.Clicked += BtnClearPinned_Clicked;
                slMain.Children.Add(gPinning);
            }
            #endregion

            // Runs after ShowSampleText has filled lblHanzi and lblPinyin, which this method
            // recolours.
            SetColorSchemeGrid();

            // Cleared only now, so every SelectedIndex, Value and Text assignment above happens
            // while handlers treat changes as setup.
            initalising = false;

            Content = new ScrollView()
            {
                Content = slMain
            };
        }
        void PShowTransDetails_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Settings.TransDetail = (TransDetails)pShowTransDetails.SelectedIndex;
        }

        void PShowTrans_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var newVal = (TransTypes)pShowTransType.SelectedIndex;
            Settings.TransType = newVal;

            ResetTransDetailsVisibility();
        }

        void ResetTransDetailsVisibility()
        {
            bool visibility = Settings.TransType != TransTypes.None && Globals.MiniDict.TransURLs.ContainsKey(Settings.SystemLanguage);
            lblTransDetails.IsVisible = visibility;
            pShowTransDetails.IsVisible = visibility;
        }
        Dictionary<string, string> GTLanguagesByName = new Dictionary<string, string>();

        void PSysLang_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                string lang = pSysLang.SelectedItem.ToString();
                if (lang.Contains("("))
                    lang = lang.Substring(0, lang.IndexOf("(") - 1);
                Settings.SystemLanguage = GTLanguagesByName[lang];

                ResetTransDetailsVisibility();
                Globals.MiniDict.ReadTransDict();
                Globals.MiniDict.DownloadDictAsyncIfNecessary();

            }
            catch (System.Exception exc)
            {
                Logger.LogException(exc, Logger.LogType.Error, nameof(PSysLang_SelectedIndexChanged));
                PELMETRAToast.Show("An error occurred", false);
            }
        }

        /// <summary>
        /// Index 3 only switches ToneColor off and leaves ToneColorHanzi and ToneColorPinyin as
        /// they were. Other indices set both flags, e.g. 2 gives Hanzi false and Pinyin true. This
        /// handler does not check initalising.
        /// </summary>
        private void PToneColor_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var p = sender as Picker;
            if (p.SelectedIndex == 3)
            {
                Settings.ToneColor = false;
                return;
            }
            else
            {
                Settings.ToneColor = true;
                Settings.ToneColorHanzi = p.SelectedIndex == 0 || p.SelectedIndex == 1;
                Settings.ToneColorPinyin = p.SelectedIndex == 0 || p.SelectedIndex == 2;
            }
        }

        /// <summary>
        /// Creates a new TextPage only to get its menu item list. It then sets each item's
        /// ShowIconInHeader back to its ShowIconInHeaderDefaultVal.
        /// </summary>
        private void BtnClearPinned_Clicked(object sender, System.EventArgs e)
        {
            TextPageAndHelpers.TextPage page = new TextPageAndHelpers.TextPage();
            foreach (var v in page.GetMenuItems(true))
            {
                v.ShowIconInHeader = v.ShowIconInHeaderDefaultVal;
            }
            PELMETRAToast.Show("Pinned menu items cleared", false);
        }

        /// <summary>
        /// Outside setup it stores the picked mode, sets ValueChanged, then awaits
        /// SavedText.ResetSavedPages. Because the handler is async void, a failure there is not
        /// returned to the picker.
        /// </summary>
        private async void PShowPinyin_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!initalising)
            {
                Settings.ShowPinyin = (ShowPinyinOptions)pShowPinyin.SelectedIndex;
                ValueChanged = true;
                await Model.SavedText.ResetSavedPages();
            }
        }

        /// <summary>
        /// Rebuilds the whole scheme block on each call. radioButtons is cleared alongside, so
        /// button i always belongs to the i-th entry of Hanzi.ColorSchemes, which
        /// RadioButton_CheckedChanged relies on.
        /// </summary>
        void SetColorSchemeGrid()
        {
            slColorScheme.Children.Clear();
            slColorScheme.Children.Add(new PELMETRASettingsLabel() { Text = "Tone Color Scheme" });
            Grid tmpGrid = new Grid();
            tmpGrid.ColumnDefinitions.Clear();
            tmpGrid.RowDefinitions.Clear();
            radioButtons.Clear();

            tmpGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            tmpGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = PELMETRAGridLength.Star });
            tmpGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            tmpGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = PELMETRAGridLength.Star });
            // After a row definition is added this gives the index of that new row, i.e. the
            // zero-based position of the current scheme.
            Func<int> getCurRow = () => tmpGrid.RowDefinitions.Count - 1;
            foreach (var kvp in Hanzi.ColorSchemes)
            {
                tmpGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                var v = new XLabs.Forms.Controls.CustomRadioButton();
                // Checked is set before CheckedChanged is subscribed, so marking the stored scheme
                // does not call the handler.
                v.Checked = kvp.Key == Settings.ColorScheme;
                radioButtons.Add(v);

                // Two schemes share each visual row. Example: scheme index 3 goes to row 1 with
                // xOffset 2, the right pair of columns. Index 4 goes to row 2 with xOffset 0. One
                // row definition is added per scheme, so definitions outnumber the rows used.
                int curRow = (int)System.Math.Floor(((float)getCurRow()) / 2);
                int xOffset = getCurRow() % 2 == 1 ? 2 : 0;
                tmpGrid.Children.Add(
                    v,
                    xOffset, curRow
                    );
                tmpGrid.Children.Add(
                    new Label() { FormattedText = kvp.Value.Current.GetTextRepresenation(kvp.Key), BackgroundColor = Settings.BackgroundColor },
                    1 + xOffset, curRow
                    );
                v.CheckedChanged += RadioButton_CheckedChanged;
                v.CheckedChanged += delegate { };
            }

            slColorScheme.Children.Add(tmpGrid);
            // Brings the preview into line with the current background and text colours, e.g.
            // after a dark mode switch.
            gSampleText.BackgroundColor = Settings.BackgroundColor;
            foreach (var v in lblHanzi)
            {
                v.TextColor = Settings.TextColor;
                v.BackgroundColor = Settings.BackgroundColor;
            }
            foreach (var v in lblPinyin)
            {
                v.TextColor = Settings.TextColor;
                v.BackgroundColor = Settings.BackgroundColor;
            }

        }

        /// <summary>
        /// Set while other buttons are being unchecked, so any CheckedChanged events this raises
        /// return at once.
        /// </summary>
        bool inCheckedChanged = false;
        List<XLabs.Forms.Controls.CustomRadioButton> radioButtons = new List<XLabs.Forms.Controls.CustomRadioButton>();
        /// <summary>
        /// Acts only when a button becomes checked. It unchecks every other button and stores the
        /// scheme key at the same index.
        /// </summary>
        void RadioButton_CheckedChanged(object sender, XLabs.EventArgs<bool> e)
        {
            if (!e.Value || inCheckedChanged)
                return;
            inCheckedChanged = true;
            for (int i = 0; i < radioButtons.Count; i++)
            {
                if (radioButtons[i] != sender)
                    radioButtons[i].Checked = false;
                else
                {
                    // ElementAt(i) assumes ColorSchemes enumerates in the same order as the
                    // foreach that built radioButtons.
                    Settings.ColorScheme = Hanzi.ColorSchemes.Keys.ElementAt(i);
                }
            }
            inCheckedChanged = false;
        }

        private void CheckBox_CheckedChanged(object sender, XLabs.EventArgs<bool> e)
        {
            if (!initalising)
                ValueChanged = true;
        }

        /// <summary>
        /// Shared by both sliders. It returns early unless a rounded value differs from its
        /// setting. Example: stored 30 and slider 30.4 round to 30 and nothing happens, while 30.6
        /// stores 31. The preview is rebuilt even during setup, but the flags and page reset wait
        /// until initialisation is over.
        /// </summary>
        async void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (Settings.HanziFontSize == (int)System.Math.Round(sdHanzi.Value) && Settings.PinyinFontSize == (int)System.Math.Round(sdPinyin.Value))
                return;
            Settings.HanziFontSize = (int)System.Math.Round(sdHanzi.Value);
            Settings.PinyinFontSize = (int)System.Math.Round(sdPinyin.Value);
            ShowSampleText();
            if (!initalising)
            {
                ValueChanged = true;
                TextSizeChanged = true;
                await Model.SavedText.ResetSavedPages();
            }
        }

        void ChangeSampleTextSize()
        {
            for (int i = 0; i < SampleText.Length; i++)
            {
                lblHanzi[i].FontSize = (int)sdHanzi.Value;
                lblPinyin[i].FontSize = (int)sdPinyin.Value;
            }
        }

        /// <summary>
        /// Recreates both label arrays and repopulates gSampleText from scratch. Pinyin comes from
        /// numbered syllables through Pinyin.GetPrettyPinyin and is split on spaces. Exceptions are
        /// logged, not rethrown.
        /// </summary>
        void ShowSampleText()
        {
            try
            {
                lblHanzi = new Label[SampleText.Length];
                char[] hanzi = SampleText.ToCharArray();
                for (int i = 0; i < SampleText.Length; i++)
                    lblHanzi[i] = new Label() { FontSize = (int)sdHanzi.Value, Text = hanzi[i].ToString(), TextColor = Settings.TextColor, BackgroundColor = Settings.BackgroundColor };

                var pinyin = Pinyin.GetPrettyPinyin("wo3 xi3 huan5 du2 shu1", false).Split(' ');
                lblPinyin = new Label[pinyin.Length];
                for (int i = 0; i < pinyin.Length; i++)
                    lblPinyin[i] = new Label() { FontSize = (int)sdPinyin.Value, Text = pinyin[i], HorizontalTextAlignment = TextAlignment.Center, TextColor = Settings.TextColor, BackgroundColor = Settings.BackgroundColor };

                gSampleText.RowSpacing = 0;
                gSampleText.ColumnDefinitions.Clear();
                gSampleText.RowDefinitions.Clear();
                gSampleText.Children.Clear();
                gSampleText.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                gSampleText.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                // One auto-width column per character: pinyin in row 0, the character in row 1.
                // lblPinyin is indexed by SampleText.Length, so the syllable count must not be
                // smaller.
                for (int i = 0; i < SampleText.Length; i++)
                {
                    gSampleText.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                    gSampleText.Children.Add(lblPinyin[i], i, 0);
                    gSampleText.Children.Add(lblHanzi[i], i, 1);
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, nameof(ShowSampleText));
            }
        }

        async void BtnDownloadDict_Clicked(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Checks run in order and the first match wins. First, text that decrypts to the device
        /// ID, when it is not the ID itself, saves the premium bundle. Next comes Licensing's code
        /// for today. Then two fixed codes are tested before the general 83 prefix, so they are
        /// never read as flag codes.
        /// </summary>
        async void TxtCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SimpleEncryption.Decrypt(txtCode.Text) == Settings.DeviceID && txtCode.Text != Settings.DeviceID)
            {
                Licensing.SavePurchase(Modules.PremiumBundle);
                PELMETRAToast.Show("Premium Bundle activated", false);
            }
            else if (txtCode.Text == Licensing.GetTodaysCode().ToString())
            {
                Licensing.ExtendFreePeriod = true;
                PELMETRAToast.Show("Free period extended to end of May 2018", false);
            }
            else if (txtCode.Text == "8333")
            {
                await Navigation.PushAsync(new RateMePage(true));
            }
            else if (txtCode.Text == "8322")
            {
                Licensing.SetLastUsedDateToYesterday();
                await ParentPage.DisplayAlert("", "LastUsedDate set to" + Licensing.LastUsedDateString, "OK");
            }
            else if (txtCode.Text.Length == 4 && txtCode.Text.StartsWith("83"))
            {
                Licensing.ExtendFreePeriod = false;
                Settings.DeveloperMode = txtCode.Text[2] == '1';
                Licensing.DisablePremium = txtCode.Text[3] == '1';
                if (Licensing.DisablePremium)
                    Licensing.ResetAllModules();
                await ParentPage.DisplayAlert("", "DeveloperMode " + (Settings.DeveloperMode ? "On" : "Off") + "\r\nDisablePremium " + (Licensing.DisablePremium ? "On" : "Off"), "OK");
            }
        }

        void PAudioMode_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!initalising)
                Settings.AudioMode = (AudioModes)pAudioMode.SelectedIndex;
        }

        /// <summary>
        /// Positive integers above 3000 are stored only with the file reader module; otherwise the
        /// premium prompt is shown and nothing is stored. Empty text is ignored, so the field can
        /// be cleared while typing. Other text, or 0 or below, shows an error alert, e.g. 0 or abc.
        /// </summary>
        async void TxtSplit_TextChanged(object sender, TextChangedEventArgs e)
        {
            int newVal;
            if (int.TryParse(txtSplit.Text, out newVal) && newVal > 0)
            {
                if (newVal > 3000 && !Licensing.HasFileReaderModule)
                    await ParentPage.ShowPremiumMsg(Modules.FileReader, "Premium feature", "You need to get the Premium Version to set this to values above 3000");
                else
                    Settings.MaxSentencesPerText = newVal;
            }
            else if (!string.IsNullOrEmpty(txtSplit.Text))
                await ParentPage.DisplayAlert("Error", "Please enter a number (an integer above 0)", "OK");
        }

        /// <summary>
        /// Ignored during setup. Otherwise the index becomes TutorialMessages directly, from 0
        /// Never to 6 Always.
        /// </summary>
        void PTutorial_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!initalising)
                Settings.ShowTutorialMessages = (TutorialMessages)pTutorial.SelectedIndex;
        }

        /// <summary>
        /// Stores the pick outside setup. This picker path does not call SetColorSchemeGrid, unlike
        /// the checkbox used on older Android.
        /// </summary>
        void PDarkMode_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!initalising)
            {
                Settings.DarkModeSetting = (DarkModes)pDarkMode.SelectedIndex;
            }
        }
    }
}
