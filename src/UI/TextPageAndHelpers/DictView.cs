/*
 * Shows a pop-up dictionary for a word in an annotated text, with three tabs: a sentence
 * translation, a word definition, or one character of that word. A caller starts it through the
 * public ShowDefinition overloads, which set the position (sentence, word, character) and the
 * selected tab. LoadDBDefs then fetches the dictionary entries into DBDefs, and ShowDefinitionSync
 * rebuilds the content grid from them. The Prev and Next buttons move that position through the
 * shared Annotation state. They stay inside the current page in full-page mode, or inside the
 * current sentence otherwise, and then run the same load-and-render path. The static helpers
 * (GetFormattedEntry, AddCharAnalysis, HasMultiplePronunciations, HasExtensions) format entries
 * from a list of DictEntry and are public where other views can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using System.Windows.Input;

namespace TorlaDex.UI.TextPageAndHelpers
{
    /// <summary>
    /// A framed view with three rows: a tab bar with Prev/Next buttons, a scrolling content grid
    /// (gMain) rebuilt for each tab, and a footer of alternate-word links. Its position in the text
    /// is held in SentenceIdx, WordIdx and CharIndex, and the entry shown is AnnWord.
    /// </summary>
    public class DictView : ContentView
    {
        /// <summary>
        /// Carries the dictionary key now shown and the tab it is shown under; raised through
        /// SelectedKeyChanged each time a word or character definition is rendered.
        /// </summary>
        public class SelectedKeyEventArgs : EventArgs
        {
            public string Key { get; set; }
            public DictModes Mode { get; set; }

            public SelectedKeyEventArgs(string key, DictModes mode)
            {
                Key = key;
                Mode = mode;
            }
        }

        /// <summary>
        /// The three tabs of the view; GetMode maps the header buttons' selection onto these
        /// values, with Word as the fallback.
        /// </summary>
        public enum DictModes
        {
            Sentence, Word, Char
        }
        /// <summary>
        /// Raised after the view hides itself because the user tapped it.
        /// </summary>
        public event EventHandler DictClosed;
        public event EventHandler<SelectedKeyEventArgs> SelectedKeyChanged;

        /// <summary>
        /// The tab headers; their IsSelected flags are the only record of the active tab, and every
        /// navigation and rendering method reads them.
        /// </summary>
        private PELMETRAHeaderButton btnWordHeader;
        private PELMETRAHeaderButton btnCharHeader;
        private PELMETRAHeaderButton btnSentenceHeader;
        /// <summary>
        /// Shared known and starred icons that are moved into each new word or character headline;
        /// they are linked through Compliment so each can see the other.
        /// </summary>
        private PELMETRAKnownIcon vKnown;
        private PELMETRAStarIcon vStar;
        private PELMETRAImageButton btnNext, btnPrev;

        /// <summary>
        /// The segmented entry at SentenceIdx/WordIdx, or an alternate word chosen from the footer;
        /// every rendering method reads its Key.
        /// </summary>
        private MiniDictEntry AnnWord { get; set; }
        /// <summary>
        /// Zero-based position of the shown character inside AnnWord.Key; only meaningful on the
        /// Character tab and reset to 0 when a new word is set.
        /// </summary>
        private int CharIndex { get; set; } = 0;
        private string SentenceTranslation { get; set; }
        public bool ShouldBeVisible { get; internal set; } = true;
        public int SentenceIdx { get; private set; }
        public int WordIdx { get; private set; }
        /// <summary>
        /// The raw text of the sentence at SentenceIdx, passed to the known and star icons as
        /// context for the word.
        /// </summary>
        private string Sentence { get { return Annotation.Sentences[SentenceIdx]; } }
        /// <summary>
        /// Set to true whenever the known or starred list is toggled from this view, so a caller
        /// can tell that list state changed.
        /// </summary>
        public bool StarredChanged { get; private set; } = false;
        public TextPage ParentPage { get; }
        public double MaxHeight { get; set; } = 100;
        public double MaxWidth { get; } = 500;
        /// <summary>
        /// Called with the new known state and the list key after the known icon toggles, and with
        /// false after a word is starred.
        /// </summary>
        public Action<bool, string> OnSetKnown { get; set; }

        /// <summary>
        /// Footer row for alternate-word links; hidden when there are none, so it takes no space.
        /// </summary>
        StackLayout slFooter;
        /// <summary>
        /// Content area below the tabs; cleared and given new rows and columns by each tab's
        /// rendering method.
        /// </summary>
        private Grid gMain = new Grid();
        Color GrayText = Color.FromRgb(130, 130, 130);
        private Label lblAnnotate = new Label { Text = "Annotate X with pinyin", VerticalOptions = LayoutOptions.Center, FontSize = TOGGLE_LABEL_FONT_SIZE, FontAttributes = Settings.DarkMode? FontAttributes.Bold : FontAttributes.None, TextColor = Color.White };
        private Switch swAnnotate = new Switch() ;
        /// <summary>
        /// Translation label; ShowSentence passes it to TranslationView.GetTranslation to be
        /// filled.
        /// </summary>
        PELMETRALabel lblTrans = new PELMETRALabel() { Text = "Loading..." };
        CachedImage imgGT = new CachedImage() { Source = Settings.DarkMode ? "gtwhite.png": "gtgrey.png" };
        PELMETRALabel lblSent = new PELMETRALabel();

        const int HANZI_FONT_SIZE = 25;
        const int PINYIN_FONT_SIZE = 18;
        const int ENTRY_FONT_SIZE = 18;
        private const int TOGGLE_LABEL_FONT_SIZE = 17;
        private const int FREQUENCY_FONT_SIZE = 13;
        private Action<MiniDictEntry, int> _togglePinyin;
        private Action<double, double> _setPosition;
        /// <summary>
        /// Optional callback that marks the shown word or character in the page text; kept across
        /// calls when a later ShowDefinition passes null.
        /// </summary>
        private Action<string, DictModes> HighlightInText;

        /// <summary>
        /// Dictionary entries for the current word, or for the current character on the Character
        /// tab; filled by LoadDBDefs and read by all the rendering methods, so it must be loaded
        /// before ShowDefinitionSync.
        /// </summary>
        private List<DictEntry> DBDefs { get; set; }

        /// <summary>
        /// Enables or disables Prev and Next for the current position. In full-page mode the limits
        /// are the first and last word of the current page. Otherwise they are the first and last
        /// word of the current sentence, and both buttons are disabled if the view shows a
        /// different sentence.
        /// </summary>
        private void SetPrevNextXabled()
        {
            bool isNextXabled = true, isPrevXabled = true;
            if (Settings.FullPageMode)
            {
                // Next is blocked when the position already sits at the page's end at the
                // granularity of the active tab. For characters, this also needs the last
                // character, for example CharIndex 1 for a two-letter key.
                if (btnSentenceHeader.IsSelected && Annotation.CurrPage.ToSentenceIndex == SentenceIdx)
                    isNextXabled = false;
                else if (btnWordHeader.IsSelected && Annotation.CurrPage.ToSentenceIndex == SentenceIdx && Annotation.CurrPage.ToWordIndex == WordIdx)
                    isNextXabled = false;
                else if (btnCharHeader.IsSelected && Annotation.CurrPage.ToSentenceIndex == SentenceIdx && Annotation.CurrPage.ToWordIndex == WordIdx && CharIndex == AnnWord.Key.Length - 1)
                    isNextXabled = false;

                // Sentence mode compares with >=, so a sentence index at or before the page's
                // first sentence blocks Prev.
                if (btnSentenceHeader.IsSelected && Annotation.CurrPage.FromSentenceIndex >= SentenceIdx)
                    isPrevXabled = false;
                else if (btnWordHeader.IsSelected && Annotation.CurrPage.FromWordIndex == WordIdx && Annotation.CurrPage.FromSentenceIndex == SentenceIdx)
                    isPrevXabled = false;
                else if (btnCharHeader.IsSelected && Annotation.CurrPage.FromWordIndex == WordIdx && Annotation.CurrPage.FromSentenceIndex == SentenceIdx && CharIndex == 0)
                    isPrevXabled = false;
            }
            else
            {
                // Outside full-page mode, navigation works only within the current sentence of the
                // annotation.
                if(Annotation.CurrSentenceIdx != SentenceIdx)
                {
                    isNextXabled = false;
                    isPrevXabled = false;
                }
                else
                {
                    // At the first word, Prev is blocked on the Word tab or when already at the
                    // first character.
                    if (WordIdx == 0 && (btnWordHeader.IsSelected || CharIndex == 0))
                    {
                        isPrevXabled = false;
                    }
                    else if (WordIdx == Annotation.AnnSentences[Annotation.CurrSentenceIdx].Count - 1 || (WordIdx == Annotation.AnnSentences[Annotation.CurrSentenceIdx].Count - 2 && !Annotation.AnnSentences[Annotation.CurrSentenceIdx].Last().IsHanziEntry))
                    {
                        if (btnWordHeader.IsSelected || Annotation.AnnSentences[Annotation.CurrSentenceIdx][WordIdx].Key.Length - 1 == CharIndex)
                        {
                            isNextXabled = false;
                        }
                    }
                }
            }
            this.btnNext.IsEnabled = isNextXabled;
            this.btnPrev.IsEnabled = isPrevXabled;
        }

        /// <summary>
        /// Moves one step back at the active tab's granularity, then reloads and renders. Leaving
        /// the allowed range is signalled by throwing, and the outer catch then disables Prev
        /// without changing the indices it had not yet set.
        /// </summary>
        private async Task OnPrevClicked()
        {
            try
            {
                if (btnSentenceHeader.IsSelected)
                {
                    // Sentence mode: step back one sentence, and disable Prev once the first
                    // sentence is reached.
                    if (SentenceIdx > 0)
                        SentenceIdx--;
                    if (SentenceIdx == 0)
                        this.btnPrev.IsEnabled = false;
                    // Jumps to the first Hanzi entry of the sentence; FindIndex returns -1 when
                    // there is none, and Math.Max turns that into word 0.
                    WordIdx = Math.Max(0, Annotation.GetAnnSentence(SentenceIdx).FindIndex(w => w.IsHanziEntry));
                    CharIndex = 0;
                    AnnWord = Annotation.GetAnnSentence(SentenceIdx)[WordIdx];
                }
                else
                {
                    bool shouldSkipToNextWord = true;
                    if (btnCharHeader.IsSelected)
                        shouldSkipToNextWord = --CharIndex < 0;
                    else
                        CharIndex = 0;

                    if (shouldSkipToNextWord)
                    {
                        var (sentenceIndex, wordIndex) = Annotation.GetPreviousSentenceAndWordIndex(SentenceIdx, WordIdx);

                        if (Settings.FullPageMode)
                        {
                            // In full-page mode, a target earlier than the page's first sentence
                            // or first word is off the page; the throw goes to the outer catch.
                            if (Annotation.CurrPage.FromSentenceIndex > sentenceIndex || (Annotation.CurrPage.FromSentenceIndex == sentenceIndex && Annotation.CurrPage.FromWordIndex > wordIndex))
                            {
                                throw new Exception("Andere Seite");
                            }
                        }
                        else
                        {
                            if(Annotation.CurrSentenceIdx != sentenceIndex)
                                throw new Exception("Andere Seite");
                        }

                        SentenceIdx = sentenceIndex;
                        WordIdx = wordIndex;
                        AnnWord = Annotation.GetAnnSentence(SentenceIdx)[WordIdx];
                        if (btnCharHeader.IsSelected)
                            CharIndex = AnnWord.Key.Length - 1;
                    }

                    // After a successful move back, Next is re-enabled as long as there is more
                    // than one character of text to move through.
                    if (Settings.FullPageMode && Annotation.Text.Length > 1)
                        this.btnNext.IsEnabled = true;
                    else if (Annotation.Sentences[Annotation.CurrSentenceIdx].Length > 1)
                        this.btnNext.IsEnabled = true;
                    await LoadDBDefs();
                }
                // Rendering goes through ThreadHelper.DoOnMainThread with its own catch, so a
                // rendering failure is logged instead of reaching the outer catch and disabling
                // the button.
                ThreadHelper.DoOnMainThread(() =>
                {
                    try
                    {
                        ShowDefinitionSync();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, Logger.LogType.Error, "OnPrevClicked");
                    }
                });
            }
            catch (Exception)
            {
                this.btnPrev.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mirror of OnPrevClicked moving forward: same range checks against the page end or the
        /// current sentence, with the throw-and-catch ending that disables Next at the limit.
        /// </summary>
        private async Task OnNextClicked()
        {
            try
            {
                if (btnSentenceHeader.IsSelected)
                {
                    if (SentenceIdx < Annotation.Sentences.Length - 1)
                        SentenceIdx++;
                    if (SentenceIdx == Annotation.Sentences.Length - 1)
                        this.btnNext.IsEnabled = false;
                    WordIdx = Math.Max(0, Annotation.GetAnnSentence(SentenceIdx).FindIndex(w => w.IsHanziEntry));
                    CharIndex = 0;
                    AnnWord = Annotation.GetAnnSentence(SentenceIdx)[WordIdx];
                }
                else
                {
                    bool shouldSkipToNextWord = true;
                    if (btnCharHeader.IsSelected)
                        shouldSkipToNextWord = ++CharIndex >= this.AnnWord.Key.Length;
                    else
                        CharIndex = 0;

                    if (shouldSkipToNextWord)
                    {
                        var (sentenceIndex, wordIndex) = Annotation.GetNextSentenceAndWordIndex(SentenceIdx, WordIdx);

                        if (Settings.FullPageMode)
                        {
                            // In full-page mode, a target beyond the page's last sentence, or
                            // beyond its last word within that sentence, is off the page.
                            if (Annotation.CurrPage.ToSentenceIndex < sentenceIndex || (Annotation.CurrPage.ToSentenceIndex == sentenceIndex && Annotation.CurrPage.ToWordIndex < wordIndex))
                            {
                                throw new Exception("Andere Seite");
                            }
                        }
                        else
                        {
                            if(Annotation.CurrSentenceIdx != sentenceIndex)
                                throw new Exception("Andere Seite");
                        }

                        SentenceIdx = sentenceIndex;
                        WordIdx = wordIndex;
                        AnnWord = Annotation.GetAnnSentence(SentenceIdx)[WordIdx];
                        if (btnCharHeader.IsSelected)
                            CharIndex = 0;
                    }
                    if (Settings.FullPageMode && Annotation.Text.Length > 1)
                        this.btnPrev.IsEnabled = true;
                    else if (Annotation.Sentences[Annotation.CurrSentenceIdx].Length > 1)
                        this.btnPrev.IsEnabled = true;
                    await LoadDBDefs();
                }
                // Rendering is marshalled the same way as in OnPrevClicked, logging its own errors
                // under the OnNextClicked tag.
                ThreadHelper.DoOnMainThread(() =>
                {
                    try
                    {
                        ShowDefinitionSync();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, Logger.LogType.Error, "OnNextClicked");
                    }
                });
            }
            catch (Exception)
            {
                this.btnNext.IsEnabled = false;
            }
        }

        /// <summary>
        /// Builds the frame, tab bar, content area and footer. The parent page is used later for
        /// stroke-order sizing and audio playback, and setPosition is stored for placing the view.
        /// </summary>
        public DictView(TextPage parentPage, Action<double, double> setPosition)
        {
            this.ParentPage = parentPage;
            this._setPosition = setPosition;

            // Three rows: auto-sized tab bar, a star-sized scrolling content area, and an
            // auto-sized footer.
            Grid mainGrid = PELMETRAGrid.GetRowsGrid(GridLength.Auto, PELMETRAGridLength.Star, GridLength.Auto);
            mainGrid.BackgroundColor = Color.Black;
            mainGrid.Padding = new Thickness(5, 1, 5, 5);
            mainGrid.RowSpacing = 0;

            TapGestureRecognizer gestureClosed = new TapGestureRecognizer() { Command = new Command(()=>OnDictClicked()) };
            mainGrid.GestureRecognizers.Add(gestureClosed); // this is so the whole thing can be tapped to close the dictionary
            gMain.GestureRecognizers.Add(gestureClosed);    // this is so in caseof a message like "Definition couldn't be found" the user isn't stuck


            // Word and Character commands await a reload of dictionary entries; the Sentence
            // command renders at once because it needs no entries.
            btnSentenceHeader = new PELMETRAHeaderButton("Sentence") { PELMETRACommand = new Command(()=>OnSentenceClicked()) };
            btnWordHeader = new PELMETRAHeaderButton("Word") { PELMETRACommand = new Command(async ()=>await OnWordClicked()) };
            btnCharHeader = new PELMETRAHeaderButton("Character") { PELMETRACommand = new Command(async ()=>await OnCharClicked()) };

            // Known toggle: updates the known-words list, flags StarredChanged, and reports the
            // new state through OnSetKnown.
            vKnown = new PELMETRAKnownIcon(false,       async (isKnown, keyTrad, keySimpl, sent) =>
            {
                bool nowKnown = await new KnownWord(keyTrad, keySimpl, sent).ListToggle();
                StarredChanged = true;
                OnSetKnown(nowKnown, Globals.GetKeyForList(keyTrad, keySimpl));
            });
            // Star toggle: updates the starred-words list; when the icon reports starred, the word
            // is also reported as not known through OnSetKnown.
            vStar = new PELMETRAStarIcon(false, async (starred, keyTrad, keySimpl, sent) =>
            {
                await new StarredWord(keyTrad, keySimpl, sent).ListToggle();
                StarredChanged = true;
                if (starred)
                    OnSetKnown(false, Globals.GetKeyForList(keyTrad, keySimpl));
            });

            btnPrev = new PELMETRAImageButton("back.png",false) { TextColor = Color.White, PELMETRACommand = new Command(async ()=>await OnPrevClicked())};
            btnNext = new PELMETRAImageButton("forward.png", false) { TextColor = Color.White, PELMETRACommand = new Command(async () => await OnNextClicked()) };

            // Seven columns: Prev, a star spacer, the three tab headers, a second star spacer and
            // Next, so the headers sit centred between the arrows.
            Grid tabsGrid = PELMETRAGrid.GetColumnsGrid(new[] { GridLength.Auto, PELMETRAGridLength.Star, GridLength.Auto, GridLength.Auto, GridLength.Auto, PELMETRAGridLength.Star, GridLength.Auto });
            tabsGrid.Children.Add(btnPrev);
            tabsGrid.Children.Add(btnSentenceHeader, 2, 0);
            tabsGrid.Children.Add(btnWordHeader, 3, 0);
            tabsGrid.Children.Add(btnCharHeader, 4, 0);
            tabsGrid.Children.Add(btnNext, 6, 0);
            tabsGrid.RowSpacing = 0;
            tabsGrid.Margin = new Thickness(2, 0, 2, 4);

            mainGrid.Children.Add(tabsGrid);
            mainGrid.Children.Add(new ScrollView { Content = gMain }, 0, 1);

            // but the footer is separate, because when the alternate words buttons are hidden the footer shows empty space
            slFooter = new StackLayout { Orientation = StackOrientation.Horizontal };
            slFooter.Margin = 0;
            mainGrid.Children.Add(slFooter, 0, 2);

            // In dark mode the white frame padding draws a thin white border around the black
            // content.
            Frame frame = new Frame { Padding = Settings.DarkMode? 3: 0, OutlineColor = Color.White, BackgroundColor = Color.White, HasShadow = false, Content = mainGrid};

            this.Content = frame;
            this.SizeChanged += DictionaryView_SizeChanged;
        }

        private void DictionaryView_SizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Hides the view before raising DictClosed, so handlers see it already hidden.
        /// </summary>
        private void OnDictClicked()
        {
            this.IsVisible = false;
            DictClosed?.Invoke(this,new EventArgs());
        }

        /// <summary>
        /// Switches to the Sentence tab and builds its layout: translation, translation-source
        /// image and original text in three auto rows, with a sentence star icon in a right-hand
        /// auto column on the first row.
        /// </summary>
        private void OnSentenceClicked()
        {
            btnSentenceHeader.IsSelected = true;
            btnWordHeader.IsSelected = false;
            btnCharHeader.IsSelected = false;
            gMain.RowDefinitions.Clear();
            gMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gMain.ColumnDefinitions.Clear();
            gMain.ColumnDefinitions.Add(new ColumnDefinition { Width = PELMETRAGridLength.Star });
            gMain.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The translation-source image gets a fixed 122 by 16 size, so the row height does not
            // depend on image loading.
            imgGT.WidthRequest = 122;
            imgGT.HeightRequest = 16;
            gMain.Children.Clear();
            gMain.AddChild(lblTrans);
            gMain.AddChildInRow(imgGT, 1);
            gMain.AddChildInRow(lblSent, 2);
            // Fills the labels first; the sentence star is not yet in gMain, so ShowSentence finds
            // none and the star is set up just below.
            ShowSentence();

            // A separate star icon for the whole sentence, toggling the starred-sentence list
            // rather than the starred-words list held in the field of the same name.
            PELMETRAStarIcon vStar = new PELMETRAStarIcon(false, async (starred, keyTrad, keySimpl, sentFull) => 
            {
                StarredSent starredSent = new StarredSent(keyTrad, sentFull);
                await starredSent.ListToggle();
            });
            gMain.AddChild(vStar, gMain.ColumnDefinitions.Count - 1, 0);
            vStar.KeyTrad = vStar.KeySimpl = Annotation.Sentences[SentenceIdx];
            vStar.Sentence = Annotation.GetSentenceFullLine(SentenceIdx);
            vStar.IsStarred = StarredSentsList.DefInst.IsInListSync(Annotation.Sentences[SentenceIdx]);
        }
        /// <summary>
        /// Refreshes the Sentence tab for the current SentenceIdx: the translation, the original
        /// text, and the sentence star's keys and state if one is already in the grid. Navigation
        /// calls this to update the content without rebuilding the layout.
        /// </summary>
        private void ShowSentence()
        {
            TranslationView.GetTranslation(Annotation.SavedText.ID, SentenceIdx, lblTrans, imgGT);
            lblSent.Text = "Original:\r\n" + Annotation.Sentences[SentenceIdx];
            var sentStar = gMain.Children.OfType<PELMETRAStarIcon>().FirstOrDefault();
            if (sentStar != null)
            {
                sentStar.KeyTrad = sentStar.KeySimpl = Annotation.Sentences[SentenceIdx];
                sentStar.Sentence = Annotation.GetSentenceFullLine(SentenceIdx);
                sentStar.IsStarred = StarredSentsList.DefInst.IsInListSync(Annotation.Sentences[SentenceIdx]);
            }
        }

        /// <summary>
        /// Selects the Word tab and reloads, because the entries needed differ from those of the
        /// character view.
        /// </summary>
        private async Task OnWordClicked()
        {
            btnSentenceHeader.IsSelected = false;
            btnWordHeader.IsSelected = true;
            btnCharHeader.IsSelected = false;
            await ShowDefinition();
        }

        /// <summary>
        /// Reports the active tab; Sentence wins over Character, and Word is the fallback when
        /// neither is selected.
        /// </summary>
        private DictModes GetMode()
        {
            if (btnSentenceHeader.IsSelected)
                return DictModes.Sentence;
            if(btnCharHeader.IsSelected)
                return DictModes.Char;
            return DictModes.Word;
        }
        /// <summary>
        /// Renders the Word tab from DBDefs: a headline row with the characters, pinyin, play
        /// button and icons, and a star-sized row with the formatted entries.
        /// </summary>
        private void ShowWordDef()
        {
            // A one-character word has nothing beyond its character, so the character view is used
            // instead.
            if(this.AnnWord.Key.Length == 1)
            {
                ShowCharDef();
                return;
            }
            try
            {
                SelectedKeyChanged?.Invoke(this, new SelectedKeyEventArgs(AnnWord.Key, GetMode()));

                if (!Settings.DictAlwaysVisibleMode)
                {
                    // A height request of -1 clears any fixed height so the view sizes to its
                    // content, unless the dictionary is in always-visible mode.
                    this.HeightRequest = -1;
                }


                // Both flags are computed once and passed to the headline and entry builders, so
                // the two agree on whether pinyin appears in the headline or per entry.
                bool multiplePronunciations = HasMultiplePronunciations(DBDefs);
                bool hasExtensions = HasExtensions(DBDefs);
                gMain.Children.Clear();
                gMain.RowSpacing = 0;
                gMain.RowDefinitions.Clear();
                gMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                gMain.AddChildInRow(GetWordHeadline(AnnWord, DBDefs, multiplePronunciations, hasExtensions), 0);

                gMain.AddChildInRow(new Label
                {
                    FormattedText = GetFormattedEntry(AnnWord, DBDefs, multiplePronunciations, hasExtensions, false, false)
                }, 1);

                HighlightInText?.Invoke(AnnWord.Key, DictModes.Word);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "ShowWordDef");
            }

        }

        /// <summary>
        /// Fills the footer with links to alternate segmentations of the current word, shown only
        /// when there are alternates and the saved text can be edited.
        /// </summary>
        private void ShowAlternateWordsButtons()
        {
            try
            {
                if (AnnWord.AlternateWords.Count == 0 || !Annotation.SavedText.CanBeEdited)
                {
                    this.slFooter.IsVisible = false;
                    return;
                }
                else
                    this.slFooter.IsVisible = true;

                slFooter.Children.Clear();
                slFooter.Children.Add(new Label { Text = "Alternate words:", VerticalOptions = LayoutOptions.Center });
                // Adds the current key to the shared alternates list, so the user can return to
                // the original word; the list object is the AnnWord's own, so the addition
                // persists on it.
                if (!AnnWord.AlternateWords.Contains(AnnWord.Key))
                    AnnWord.AlternateWords.Add(AnnWord.Key);
                foreach (var alternate in AnnWord.AlternateWords)
                {
                    // Each alternate string is segmented on its own and its first entry used. That
                    // entry shares the same alternates list, so the footer stays the same after
                    // switching. Choosing one calls ShowDefinition(entry), which keeps SentenceIdx
                    // and WordIdx.
                    var entry = new Segmenter(false).Segment(alternate).First();
                    entry.AlternateWords = AnnWord.AlternateWords;
                    PELMETRASimpleLinkLabel tmp = new PELMETRASimpleLinkLabel(alternate, async () => await ShowDefinition(entry)) { FontSize = 20, TextColor = Hanzi.BlueDM };
                    slFooter.Children.Add(tmp);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "ShowAlternateWordsButtons");
            }
        }

        /// <summary>
        /// Selects the Character tab and reloads, since DBDefs must hold the entries for the single
        /// character at CharIndex.
        /// </summary>
        private async Task OnCharClicked()
        {
            btnCharHeader.IsSelected = true;
            btnWordHeader.IsSelected = false;
            btnSentenceHeader.IsSelected = false;
            await ShowDefinition();
        }

        /// <summary>
        /// Renders the Character tab. It shows a headline with component analysis, the entries with
        /// similar-looking characters, and, if enabled, a stroke-order diagram in a third row.
        /// </summary>
        private void ShowCharDef()
        {
            try
            {
                if (!Settings.DictAlwaysVisibleMode)
                {
                    this.HeightRequest = -1;
                }

                // For a one-character word, AnnWord already is the character entry; otherwise the
                // character is looked up on its own in MiniDict, matching what LoadDBDefs fetched.
                char chN = AnnWord.GetKeyChar(CharIndex);
                MiniDictEntry mde;
                if (AnnWord.Key.Length == 1)
                    mde = AnnWord;
                else
                    mde = Globals.MiniDict.GetEntry(chN.ToString(),true);

                SelectedKeyChanged?.Invoke(this, new SelectedKeyEventArgs(mde.Key, GetMode()));

                bool multiplePronunciations = HasMultiplePronunciations(DBDefs);
                bool hasExtensions = HasExtensions(DBDefs);

                gMain.RowDefinitions.Clear();
                gMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                gMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gMain.Children.Clear();
                gMain.AddChildInRow(GetCharacterHeadline(mde, DBDefs, multiplePronunciations), 0);
                gMain.AddChildInRow(new Label()
                {
                    FormattedText = GetFormattedEntry(mde, DBDefs, multiplePronunciations, hasExtensions, false, false, true)
                }, 1);
                if (Settings.ShowStrokeOrder)
                {

                    // The diagram is sized from the parent page's width; a null result leaves the
                    // third row empty.
                    var sod = Hanzi.GetStrokeOrderDiagram(mde.Key, ParentPage.Width, ParentPage, false);
                    if (sod != null)
                        gMain.AddChildInRow(sod, 2);
                }

                this.HighlightInText?.Invoke(chN.ToString(), DictModes.Char);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "ShowCharDef");
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// True when any two neighbouring entries have different keys, meaning the list mixes
        /// entries for more than one headword. For example, keys [A, A, B] give true at i = 2. An
        /// empty or one-item list gives false.
        /// </summary>
        private static bool HasExtensions(List<DictEntry> defs)
        {
            for (int i = 1; i < defs.Count; i++)
                if (defs[i - 1].Key != defs[i].Key)
                    return true;
            return false;
        }

        /// <summary>
        /// True when two neighbouring entries share a key but differ in pinyin or tones, meaning
        /// one headword has more than one reading. Only adjacent pairs are compared.
        /// </summary>
        private static bool HasMultiplePronunciations(List<DictEntry> defs)
        {
            for (int i = 1; i < defs.Count; i++)
            {
                if (defs[i-1].Key == defs[i].Key)
                {
                    if (defs[i - 1].Pinyin != defs[i].Pinyin || defs[i - 1].Tones != defs[i].Tones)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the renderer from the selected tab: the word view needs a key longer than one
        /// character, and the character view is the fallback. It then refreshes the footer and the
        /// Prev/Next states for the new position.
        /// </summary>
        private void ShowDefinitionSync()
        {
            gMain.BackgroundColor = Settings.BackgroundColor;
            if (this.AnnWord.Key.Length > 1 && btnWordHeader.IsSelected)
                ShowWordDef();
            else if (btnSentenceHeader.IsSelected)
                ShowSentence();
            else
                ShowCharDef();
            ShowAlternateWordsButtons();
            SetPrevNextXabled();
        }
        /// <summary>
        /// Reloads the entries for the current position and tab, then renders; used when only the
        /// tab changes.
        /// </summary>
        private async Task ShowDefinition()
        {
            await this.LoadDBDefs();
            ShowDefinitionSync();
        }

        /// <summary>
        /// Shows a given entry, such as an alternate word, from its first character, while keeping
        /// the sentence and word indices.
        /// </summary>
        public async Task ShowDefinition(MiniDictEntry annWord)
        {
            this.AnnWord = annWord;
            CharIndex = 0;
            await this.LoadDBDefs();
            ShowDefinitionSync();
        }
        /// <summary>
        /// Main entry point for a tap in the text. It sets the position and selects the Word or
        /// Character tab from showCharDef. The Sentence tab is made visible only in full-page mode.
        /// It then loads the entries and renders them.
        /// </summary>
        public async Task ShowDefinition(int sentenceIdx, int wordIdx,int charIndex, Action<MiniDictEntry,int> togglePinyin, bool showCharDef, Action<string,DictModes> highlightInText = null)
        {
            this.SentenceIdx = sentenceIdx;
            this.WordIdx = wordIdx;
            this.AnnWord = Annotation.AnnSentences[sentenceIdx][wordIdx];
            this.CharIndex = charIndex;
            this._togglePinyin = togglePinyin;
            btnSentenceHeader.IsVisible = Settings.FullPageMode;
            btnSentenceHeader.IsSelected = false;
            btnWordHeader.IsSelected = !showCharDef;
            btnCharHeader.IsSelected = showCharDef;
            if(highlightInText!=null)
                this.HighlightInText = highlightInText;

            await this.LoadDBDefs();
            ShowDefinitionSync();
        }

        /// <summary>
        /// Fetches the entries to display: the whole word's entries when the Word tab shows a
        /// multi-character key, or when the key is a single character; otherwise the entries for
        /// the character at CharIndex.
        /// </summary>
        public async Task LoadDBDefs()
        {
            // && binds tighter than ||, so this reads as (multi-character and Word tab) or single
            // character.
            bool showWordDef = AnnWord.Key.Length > 1 && btnWordHeader.IsSelected || AnnWord.Key.Length == 1;
            if (showWordDef)
            {
                this.DBDefs = await AnnWord.GetEntriesFromDB(true, false);
            }
            else
            {
                char chN = AnnWord.GetKeyChar(CharIndex);
                this.DBDefs = await Globals.MiniDict.GetEntry(chN.ToString(),true).GetEntriesFromDB( true, false);
            }
        }

        /// <summary>
        /// Builds the Word tab headline: tone-coloured characters, pinyin, an optional traditional
        /// form, a play button, and the shared known and star icons. Errors are logged and replaced
        /// by an error-text grid.
        /// </summary>
        private Grid GetWordHeadline(MiniDictEntry mde, List<DictEntry> defs, bool multiplePronunciations, bool hasExtensions)
        {
            try
            {
                // The script follows the SimplInDict setting, but grammar points always show their
                // Key.
                string key = Settings.SimplInDict ? mde.KeySimpl : mde.KeyTrad;
                if (mde.IsGrammarPoint)
                    key = mde.Key;

                Grid tmp;
                tmp = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Auto, PELMETRAGridLength.Star, GridLength.Auto, GridLength.Auto);
                tmp.RowSpacing = 0;

                FormattedString fs = new FormattedString();
                for (int i = 0; i < key.Length; i++)
                {
                    // With several readings the characters use plain text colour, since one tone
                    // per character cannot be chosen; otherwise each is coloured by its tone.
                    Color c = multiplePronunciations? Settings.TextColor : Hanzi.GetToneColor(mde.GetTone(i), "");
                    fs.Spans.Add(new Span() { Text = key.Substring(i, 1), FontSize = HANZI_FONT_SIZE, ForegroundColor = c });
                }
                // Pinyin goes in the headline only for a single reading of a single headword;
                // otherwise GetFormattedEntry prints pinyin per entry. This reads defs[0], so it
                // needs at least one entry.
                if (!multiplePronunciations && !hasExtensions)
                {
                    fs.Spans.Add(new Span() { Text = " " });
                    AddPinyinSpan(ref fs, defs[0], PINYIN_FONT_SIZE);
                }
                // SimplInDict is true here, so the first line was the simplified form and the
                // traditional one goes on a second line when the two differ.
                if (Settings.TradInDict && Settings.SimplInDict && mde.KeySimpl != mde.KeyTrad)
                {
                    fs.Spans.Add(new Span() { Text = "\n" });
                    string keyTrad = mde.KeyTrad;
                    for (int i = 0; i < keyTrad.Length; i++)
                    {
                        Color c = multiplePronunciations ? Settings.TextColor : Hanzi.GetToneColor(mde.GetTone(i), "");
                        fs.Spans.Add(new Span() { Text = keyTrad.Substring(i, 1), FontSize = HANZI_FONT_SIZE, ForegroundColor = c });
                    }
                }

                tmp.Children.Add(new Label { FormattedText = fs});
                // The play button is added only for a single reading, in column 1.
                if (!multiplePronunciations)
                {
                    StackLayout sl = new StackLayout() { Orientation = StackOrientation.Horizontal};
                    sl.Children.Add(GetPlayButton(mde, defs));
                    tmp.Children.Add(sl, 1, 0);
                }

                tmp.Children.Add(vKnown, 3, 0);

                // Icon keys come from AnnWord rather than the mde argument; grammar points use
                // their name for both the simplified and the traditional key.
                var tmpKey = AnnWord.IsGrammarPoint ? AnnWord.GrammarPointName : AnnWord.KeySimpl;
                var tmpKey2 = AnnWord.IsGrammarPoint ? AnnWord.GrammarPointName : AnnWord.KeyTrad;

                vKnown.KeyTrad = tmpKey2;
                vKnown.KeySimpl = tmpKey;
                vKnown.Sentence = Sentence;
                vKnown.IsKnown = KnownWordsList.DefInst.IsInListSync(AnnWord.KeyForList);

                // The two icons are linked both ways through Compliment.
                vKnown.Compliment = vStar;

                tmp.Children.Add(vStar, 4, 0);
                vStar.KeyTrad = tmpKey2;
                vStar.KeySimpl = tmpKey;
                vStar.Sentence = Sentence;
                vStar.IsStarred = StarredWordsList.DefInst.IsInListSync(AnnWord.KeyForList);
                vStar.Compliment = vKnown;
                return tmp;
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetWordHeadline");
                Grid tmp = new Grid();
                tmp.Children.Add(new Label { Text = "An error occured" });
                return tmp;
            }
        }

        //  characterHeadlineWithStarBehind
        public Grid GetCharacterHeadline(MiniDictEntry mde, List<DictEntry> defs, bool multiplePronunciations)
        {
            try
            {
                string key = Settings.SimplInDict ? mde.KeySimpl : mde.KeyTrad;
                Grid tmp = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Auto, PELMETRAGridLength.Star);
                tmp.ColumnSpacing = tmp.RowSpacing = 0;
                FormattedString fs = new FormattedString();
                Color c = multiplePronunciations ? Settings.TextColor : Hanzi.GetToneColor(defs[0].GetTone(0), "");
                fs.Spans.Add(new Span() { Text = key + " ", FontSize = HANZI_FONT_SIZE, ForegroundColor = c });

                if (Settings.TradInDict && Settings.SimplInDict && mde.KeySimpl != mde.KeyTrad)
                    fs.Spans.Add(new Span() { Text = mde.KeyTrad + " ", FontSize = HANZI_FONT_SIZE, ForegroundColor = c});

                tmp.Children.Add(new Label { FormattedText = fs}, 0, 0);
                // Pinyin is appended to the FormattedString already given to the label above, so
                // it follows the characters in that label.
                if (!multiplePronunciations)
                    AddPinyinSpan(ref fs, defs[0], PINYIN_FONT_SIZE);
                tmp.Children.Add(GetPlayButton(mde, defs), 1, 0);

                // Appends one column per component after the first three columns, or none if no
                // usable analysis exists.
                AddCharAnalysis(key, ref tmp);

                // A star spacer after the analysis columns pushes the known icon, and then the
                // star icon, to the right edge.
                tmp.ColumnDefinitions.Add(new ColumnDefinition { Width = PELMETRAGridLength.Star});
                tmp.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto});

                vKnown.IsKnown = KnownWordsList.DefInst.IsInListSync(mde.Key);
                tmp.Children.Add(vKnown, tmp.ColumnDefinitions.Count - 1, 0);

                vKnown.KeyTrad = mde.KeyTrad;
                vKnown.KeySimpl = mde.KeySimpl;
                vKnown.Sentence = Sentence;
                vKnown.IsKnown = KnownWordsList.DefInst.IsInListSync(mde.Key);
                vKnown.Compliment = vStar;

                tmp.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                tmp.AddChild(vStar, tmp.ColumnDefinitions.Count - 1, 0);
                vStar.KeyTrad = mde.KeyTrad;
                vStar.KeySimpl = mde.KeySimpl;
                vStar.Sentence = Sentence;
                vStar.IsStarred = StarredWordsList.DefInst.IsInListSync(mde.Key);
                vStar.Compliment = vKnown;
                 
                return tmp;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetCharacterHeadline");
                Grid tmp = new Grid();
                tmp.Children.Add(new Label { Text = "An error occured" });
                return tmp;
            }
        }

        /// <summary>
        /// Creates the speaker image for a headline. Tapping it reads the key aloud when there is
        /// one reading. For a single character with several readings it plays each reading through
        /// a representative character, 800 ms apart. A multi-character word with several readings
        /// gets no playback.
        /// </summary>
        private CachedImage GetPlayButton(MiniDictEntry mde, List<DictEntry> DBDefs)
        {
            var imgAudio = new CachedImage
            {
                BackgroundColor = Color.Transparent,
                WidthRequest = 32,
                HeightRequest = 32,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 3, 0, 0),
            };
            if (Settings.DarkMode)
                imgAudio.Source = "audio_white.png";
            else
                imgAudio.Source = "audio_dark.png";


            imgAudio.SetTapRecognizer(async () =>
            {
                if (!HasMultiplePronunciations(DBDefs)) // when it only has one pronunciation
                {
                    await Audio.PlayText(mde.Key, ParentPage);
                }
                else if (mde.Key.Length == 1)
                {
                    foreach (var DBDef in DBDefs)
                    {
                        await Audio.PlayText(Pinyin.GetCharForSound(DBDef.Pinyin, DBDef.Tones, true).ToString(), ParentPage);
                        await Task.Delay(800);
                    }
                }
            });
            return imgAudio;
        }
        /// <summary>
        /// Adds component columns for the first character of key from the CharAnalysis data and
        /// returns whether real analysis was added. With largeFont the sizes are 1.5 times larger,
        /// for example 37.5 and 13.5 instead of 25 and 9.
        /// </summary>
        public static bool AddCharAnalysis(string key, ref Grid grid, bool largeFont = false, bool addEmptyGrid = false, bool invisible = false)
        {
            var analysisEntries = Globals.CharAnalysis.GetEntry(key.Substring(0,1));
            double font = largeFont ? 1.5 : 1;

            // Data with no entry, or with component and name counts that differ, is treated as
            // unusable.
            if (analysisEntries.Length == 0 || analysisEntries[0].Components.Length != analysisEntries[0].Names.Length)
            {
                // With addEmptyGrid, a transparent placeholder of the same font sizes is added, so
                // the row keeps the height it would have with analysis.
                if (!addEmptyGrid)
                    return false;

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                FormattedString fs2 = new FormattedString();
                fs2.Spans.Add(new Span() { Text = "_ \r\n", FontSize = 25 * font, ForegroundColor = Color.Transparent});
                double spacing = 9 * font;
                fs2.Spans.Add(new Span() { Text = "_", FontSize = spacing, ForegroundColor = Color.Transparent, FontAttributes = FontAttributes.None });
                grid.AddChild(new Label { FormattedText = fs2, HorizontalTextAlignment = TextAlignment.Center});
                return false;
            }
            else
            {
                var analysisObject = analysisEntries[0];
                Color textColor = invisible? Color.Transparent : Settings.TextColor;
                for (int i = 0; i < analysisObject.Components.Length; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    FormattedString fs2 = new FormattedString();
                    fs2.Spans.Add(new Span() { Text = analysisObject.Components[i] + "\r\n", FontSize = 25 * font, ForegroundColor = textColor});
                    double spacing = 9 * font;

                    // A component with no phonetic pinyin shows only its name. Otherwise it shows
                    // its pinyin in bold with tone marks, and adds the name after it when the name
                    // differs from that pinyin.
                    if (analysisObject.PhoneticPinyin[i] == null)
                    {
                        fs2.Spans.Add(new Span() { Text = analysisObject.Names[i], FontSize = spacing, ForegroundColor = textColor, FontAttributes = FontAttributes.None });
                    }
                    else
                    {
                        bool hasNonPhoneticMeaning = analysisObject.PhoneticPinyin[i] != analysisObject.Names[i];
                        string first = Pinyin.GetPrettyPinyin(analysisObject.PhoneticPinyin[i]);
                        fs2.Spans.Add(new Span() { Text = first, FontSize = spacing, ForegroundColor = textColor, FontAttributes = FontAttributes.Bold });
                        if (hasNonPhoneticMeaning)
                            fs2.Spans.Add(new Span() { Text = " " + analysisObject.Names[i], FontSize = spacing, ForegroundColor = textColor });
                    }

                    // Each component goes into the column just added, so columns follow the
                    // component order.
                    grid.Children.Add(new Label { FormattedText = fs2, HorizontalTextAlignment = TextAlignment.Center}, grid.ColumnDefinitions.Count - 1, 0);
                }
            }
            

            return true;
        }

        /// <summary>
        /// Convenience overload that works out the reading and headword flags from defs itself, and
        /// never adds similar-looking characters.
        /// </summary>
        public static FormattedString GetFormattedEntry(MiniDictEntry mde, List<DictEntry> defs, bool noHSK = false, bool forQuestion = false)
        {
            return GetFormattedEntry(mde, defs, HasMultiplePronunciations(defs), HasExtensions(defs), noHSK, forQuestion, false);
        }

        /// <summary>
        /// Formats a list of entries as one FormattedString: an optional HSK and frequency line,
        /// then one line per entry, then optionally similar-looking characters. forQuestion masks
        /// the headword in each definition and drops the HSK line and per-entry prefixes. On an
        /// exception it returns an error text.
        /// </summary>
        public static FormattedString GetFormattedEntry(MiniDictEntry mde, List<DictEntry> defs, bool multiplePronunciations, bool hasExtensions, bool noHSK, bool forQuestion, bool showConfusingChars = false)
        {
            try
            {
                string key = mde.Key;
                FormattedString fs = new FormattedString();

                if (!forQuestion && !noHSK)
                    fs.Spans.Add(new Span() { Text = GetHskAndFreqString(defs) + "\r\n", FontSize = FREQUENCY_FONT_SIZE, FontAttributes = FontAttributes.Bold, ForegroundColor = Settings.TextColor });

                for (int i = 0; i < defs.Count; i++)
                {
                    var entry = defs[i];
                    // When entries differ in reading or headword, each line starts with that
                    // entry's own characters, coloured per character, and its pinyin, so the lines
                    // can be told apart.
                    if (!forQuestion && (multiplePronunciations | hasExtensions))
                    {
                        for (int j = 0; j < entry.KeyTS.Length; j++)
                        {
                            Color c = Hanzi.GetToneColor(entry.GetTone(j), entry.GetPinyinChar(j,false));
                            // Only the last character gets a trailing space, so the characters
                            // stay together and are set apart from the pinyin.
                            string extraSpace = j == entry.KeyTS.Length - 1 ? " " : "";
                            fs.Spans.Add(new Span() { Text = entry.KeyTS.Substring(j, 1) + extraSpace, FontSize = ENTRY_FONT_SIZE, ForegroundColor = c });
                        }
                        AddPinyinSpan(ref fs, entry, PINYIN_FONT_SIZE);
                        fs.Spans.Add(new Span() { Text = " ", FontSize = ENTRY_FONT_SIZE, ForegroundColor = Settings.TextColor });
                    }
                    string text = forQuestion ? FormatForQuestion(key, entry) : entry.GetDefTrans();
                    fs.Spans.Add(new Span() { Text = text, FontSize = ENTRY_FONT_SIZE, ForegroundColor = Settings.TextColor });
                    if (i < defs.Count - 1)
                        fs.Spans.Add(new Span() { Text = "\r\n" });
                }
                // Fallback when nothing was added above, so the label never ends up without any
                // text.
                if(fs.Spans.Count == 0)
                    fs.Spans.Add(new Span() { Text = defs[0].GetDefTrans(), FontSize = ENTRY_FONT_SIZE, ForegroundColor = Settings.TextColor });

                // Similar-looking characters are listed only on request and only for a
                // single-character original key, at a larger size of 22.
                if(showConfusingChars && mde.OriginalKey.Length == 1)
                {
                    List<char> confusing = TorlaDex.Model.Annotator.ConfusingHanzi.GetConfusingListSync(mde.OriginalKey[0]);
                    if(confusing != null && confusing.Count>0)
                    {
                        fs.Spans.Add(new Span { Text = "\nDon't confuse with: ", ForegroundColor = Settings.TextColor });
                        fs.Spans.Add(new Span { Text = string.Join(" ", confusing), FontSize = 22, ForegroundColor = Settings.TextColor});
                        fs.Spans.Add(new Span { Text = "\n",ForegroundColor = Settings.TextColor});
                    }
                }

                return fs;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetFormattedEntry");
                FormattedString fs = new FormattedString();
                fs.Spans.Add(new Span { Text = "An error occured" });
                return fs;
            }
        }


        /// <summary>
        /// Masks the answer in a definition for a quiz question. It replaces the headword, in its
        /// given and simplified forms, with X. It then replaces the capitalised pinyin at the
        /// start, at the end, between spaces and before a semicolon. Last, it replaces numbered
        /// pinyin with tones 1 to 4.
        /// </summary>
        private static string FormatForQuestion(string key, DictEntry def)
        {
            string ans = def.GetDefTrans();
            ans = ans.Replace(key, "X");
            ans = ans.Replace(key.ToSimpl(), "X");
            // Capitalises the first letter of the pinyin, so "hao" becomes "Hao" and "Hao good"
            // becomes "X good". Its length equals def.Pinyin.Length, which the cuts below use.
            string pinyin = def.Pinyin.Substring(0, 1).ToUpperInvariant() + def.Pinyin.Substring(1);
            if (ans.StartsWith(pinyin + " "))
            {
                ans = "X" + ans.Substring(def.Pinyin.Length);
            }
            if (ans.EndsWith(" " + pinyin))
            {
                ans = ans.Substring(0, ans.Length - def.Pinyin.Length) + "X";
            }
            ans = ans.Replace(" " + pinyin + " ", " X ");
            ans = ans.Replace(" " + pinyin + ";", " X;");
            // Numbered forms such as "hao3" or "Hao3" are replaced in both cases; plain lowercase
            // pinyin without a digit is left alone.
            for (int i = 1; i <= 4; i++)
            {
                ans = ans.Replace(def.Pinyin + i, "X");
                ans = ans.Replace(pinyin + i, "X");
            }
            return ans;
        }

        /// <summary>
        /// Right-aligned label with the same HSK and frequency text used in the entry header.
        /// </summary>
        private static TorlaDex.UI.CustomControls.PELMETRALabel GetFreqLabel(List<DictEntry> defs)
        {
            return new PELMETRALabel(GetHskAndFreqString(defs)) { FontSize = FREQUENCY_FONT_SIZE, FontAttributes = FontAttributes.Bold, TextColor = Settings.TextColor, HorizontalTextAlignment = TextAlignment.End };
        }

        /// <summary>
        /// Reads only the first entry. For example, Hsk 3 and FrequencyRating 7 give "HSK Level: 3
        /// Frequency:  7/100", and a zero rating gives "Frequency unknown".
        /// </summary>
        private static string GetHskAndFreqString(List<DictEntry> defs)
        {
            int hsk = defs[0].Hsk;
            string HSKtext = hsk > 0 ? "HSK Level: " + hsk : "Not in HSK";
            string Freq = "Frequency" + (defs[0].FrequencyRating > 0 ? ": " + defs[0].FrequencyRating.ToString().PadLeft(2) + "/100" : " unknown");
            return HSKtext + " " + Freq;
        }

        /// <summary>
        /// Appends tone-marked, tone-coloured pinyin per syllable, each followed by a space. It
        /// stops at the shorter of the tone and syllable lists, so a mismatch drops the extra
        /// syllables.
        /// </summary>
        private static void AddPinyinSpan(ref FormattedString fs, DictEntry mde, int fontSize)
        {
            string[] charPinyin = mde.GetCharPinyin();
            for (int i = 0; i < Math.Min(mde.Tones.Length, charPinyin.Length); i++)
            {
                var c = Hanzi.GetToneColor(mde.GetTone(i), charPinyin[i]);
                var pp = Pinyin.GetPrettyPinyin(charPinyin[i], mde.GetTone(i));
                fs.Spans.Add(new Span() { Text = pp + " ", FontSize = fontSize, ForegroundColor = c });
            }
        }
    }
}
