using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using FFImageLoading.Forms;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.VocabListAndHelpers;
using TorlaDex.Model;

namespace TorlaDex.UI.TextPageAndHelpers
{
    /// <summary>
    /// One instance shows one page; the owning TextPage passes its callbacks in the constructor and
    /// receives tap and progress notifications through them.
    /// </summary>
    public class PageView : PELMETRAContentView
    {
        // UI
        private Grid gMain;
        /// <summary>
        /// Holds every hanzi label, pinyin label, underline and the two page-flip tap zones; it is
        /// the Content directly in full-page mode and one cell of gMain otherwise.
        /// </summary>
        private AbsoluteLayout alText;
        private StackLayout slText = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.Start };
        /// <summary>
        /// Filled in drawing order by DrawPinyinLabel; ResetView and the pinyin tap handler walk it
        /// to update every label of the page.
        /// </summary>
        private List<PinyinFramedLabel> _pinyinLabels = new List<PinyinFramedLabel>();
        /// <summary>
        /// Filled by DrawHanziLabel; the highlighting methods match against each label's word key,
        /// character and sentence index.
        /// </summary>
        private List<HanziFramedLabel> _hanziLabels = new List<HanziFramedLabel>();
        /// <summary>
        /// Receives the index after the drawn one (_currIndex + 1) when the last line has been
        /// drawn.
        /// </summary>
        private Func<int, Task> _onFinished;
        private Func<int, Task> _onShown;
        private Action<int, int, int, Point> _onCharTapped;
        private Func<Task> _onStartedShowing;
        /// <summary>
        /// Backing field for FinishedDrawingPage; write it through the property so the onShown
        /// check runs.
        /// </summary>
        private bool _finishedDrawingPage;
        /// <summary>
        /// Replaced by a fresh list each time DrawVocabPart runs, so references to an older list
        /// are not updated.
        /// </summary>
        private ListView lvVocab = new PELMETRAListView();
        private VocabPageViewModel vmVocab;
        private ReviewReminderView vExerciseReminder;
        /// <summary>
        /// Resolved through Parent on every access rather than stored.
        /// </summary>
        private TextPageToolbar vToolbar => Parent.vToolbar;
        private TextPage Parent { get; }
        public PageFromTo Page { get; set; }
        public bool Drawn { get; set; }
        /// <summary>
        /// Counts distinct traditional keys, so repeated entries count once: keys 好, 好, 人 give 2;
        /// it is 0 before a vocab view model exists, as in full-page mode.
        /// </summary>
        public int DictEntriesCount => vmVocab?.Entries?.Select(n => n.KeyTrad).Distinct().Count() ?? 0;

        /// <summary>
        /// DrawLine takes this lock for the whole of a line.
        /// </summary>
        private object _drawLineLocker = new object();
        /// <summary>
        /// Set in DrawTextPart and used later for the finished/shown callbacks, vocab rebuilds and
        /// pinyin toggles.
        /// </summary>
        private int _currIndex;
        /// <summary>
        /// Parallel to UnderlineGridColors: the grid at index i was drawn with the colour at index
        /// i, which ResetView relies on to restore colours.
        /// </summary>
        private List<Grid> UnderlineGrids = new List<Grid>();
        private List<Color> UnderlineGridColors = new List<Color>();
        /// <summary>
        /// Stays -1 until DrawPage or DrawVocabPart sets it; AddNavigationALs uses it as the height
        /// of the tap zones.
        /// </summary>
        private double alTextEstimatedHeight = -1;
        private TranslationView vTrans;
        /// <summary>
        /// Transparent tap zones on the page's right and left edges that flip pages when
        /// Settings.FlipPagesOnTap is on.
        /// </summary>
        private AbsoluteLayout alRight = new AbsoluteLayout();
        private AbsoluteLayout alLeft = new AbsoluteLayout();
        /// <summary>
        /// Per instance, so the formatting toast appears at most once per page view.
        /// </summary>
        private bool ResetToastShown;
        /// <summary>
        /// One of the three conditions for onShown; set by the first SizeChanged and never cleared.
        /// </summary>
        private bool sizeChangedCalled = false;
        /// <summary>
        /// Handle from the "play" timing started in PlayCurrSentenceAudio and ended in
        /// OnPlaybackFinished.
        /// </summary>
        private Guid g;

        /// <summary>
        /// Only wiring happens here: alText becomes the initial content, and the size and
        /// dictionary-closed handlers are attached; drawing starts with DrawPage.
        /// </summary>
        public PageView(TextPage parent, 
            Func<int, Task> onFinishedLoading, 
            Func<Task> onStartedShowing, 
            Func<int, Task> onShown, 
            Action<int, int, int, Point> onCharTapped)
        {
            var pl = PerformanceTools.LogStart("ReaderMainPage");
            // ParentPage is used for alerts and info buttons, the typed Parent for toolbar, paging
            // and exercises; both refer to the same page.
            this.ParentPage = parent;
            this.Parent = parent;

            this._onFinished = onFinishedLoading;
            this._onStartedShowing = onStartedShowing;
            this._onShown = onShown;
            this._onCharTapped = onCharTapped;
            alText = new AbsoluteLayout();
            alText.VerticalOptions = LayoutOptions.FillAndExpand;
            alText.HorizontalOptions = LayoutOptions.FillAndExpand;
            Content = alText;
            this.SizeChanged += PageView_SizeChanged;
            // This subscription is removed in CleanUp, so the parent keeps no reference to this
            // view afterwards.
            Parent.OnDictClosed += Parent_OnDictClosed;
            PerformanceTools.LogEnd(pl);
        }

        /// <summary>
        /// Releases the page: unsubscribes first, empties the layouts, calls CleanUp on every label
        /// and drops the lists; afterwards both label lists are null. Any exception along the way
        /// is logged and ends the release at that point.
        /// </summary>
        public void CleanUp()
        {
            Parent.OnDictClosed -= Parent_OnDictClosed;
            try
            {
                alText.Children.Clear();
                gMain?.Children.Clear();
                slText.Children.Clear();

                for (int i = 0; i < _pinyinLabels.Count; i++)
                {
                    _pinyinLabels[i].CleanUp();
                    _pinyinLabels[i] = null;
                }

                _pinyinLabels.Clear();
                _pinyinLabels = null;

                for (int i = 0; i < _hanziLabels.Count; i++)
                {
                    _hanziLabels[i].CleanUp();
                    _hanziLabels[i] = null;
                }

                _hanziLabels.Clear();
                _hanziLabels = null;

                // In full-page mode no vocab view model is created, so this block is skipped and
                // lvVocab is left as it is.
                if (this.vmVocab != null)
                {
                    for (int i = 0; i < vmVocab.Entries.Count; i++)
                    {
                        vmVocab.Entries[i] = null;
                    }
                    vmVocab.Entries.Clear();
                    vmVocab.Entries = null;
                    vmVocab = null;
                    lvVocab.ItemsSource = null;
                    lvVocab = null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }
        }

        /// <summary>
        /// The setter is private; setting it runs CallOnShownIfConditionsMet, so setting true can
        /// fire onShown immediately.
        /// </summary>
        public bool FinishedDrawingPage
        {
            get
            {
                return _finishedDrawingPage;
            }
            private set
            {
                _finishedDrawingPage = value;
                CallOnShownIfConditionsMet();
            }
        }

        /// <summary>
        /// Besides visibility, re-registers AdjustPinyinLabelsOnSetKnown with the vocab view model
        /// so known-state changes made in the list update this page's labels.
        /// </summary>
        public void SetVisible(bool value)
        {
            try
            {
                IsVisible = value;
                vmVocab?.SetAsSentencePageViewModel(AdjustPinyinLabelsOnSetKnown);
                // Visibility is one of the onShown conditions, so showing an already drawn and
                // sized page fires onShown here.
                CallOnShownIfConditionsMet();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }
        }

        /// <summary>
        /// The page size is taken from settings before anything is drawn; the vocab part is awaited
        /// before the text part in sentence mode.
        /// </summary>
        public async Task DrawPage(int index)
        {
            this.HeightRequest = Settings.PageHeight;
            this.WidthRequest = Settings.PageWidth;

            bool finishedReading = false;
            // && binds tighter than ||, so the sentence-count test applies in both modes: with 10
            // sentences, index 10 finishes reading even in full-page mode.
            if (Settings.FullPageMode && index >= Annotation.Pages.Count ||
                index >= Annotation.Sentences.Length)
            {
                finishedReading = true;
            }

            if (finishedReading)
            {
                // The finished view replaces all content and the method returns without drawing,
                // so FinishedDrawingPage, Drawn and the callbacks are untouched.
                this.Content = new ScrollView { Content = new FinishedReadingView(Parent) };
                return;
            }

            if (Settings.FullPageMode)
            {
                // Display full page, so no vocab
                Page = Annotation.Pages[index];
                // Sentences are annotated lazily; the loop covers FromSentenceIndex to
                // ToSentenceIndex inclusive so every sentence on the page has annotations before
                // drawing.
                for (int i = Page.FromSentenceIndex; i <= Page.ToSentenceIndex; i++)
                {
                    if (Annotation.AnnSentences[i] == null)
                    {
                        Annotation.AnnotateSentence(i);
                    }
                }
                //height is null here, but set it to the maximum, because in full page mode the text always extends the ScrollView
                alTextEstimatedHeight = Settings.PageHeight;
            }
            else
            {
                // The sentence must be annotated before GetSentencePage builds the page and before
                // DrawVocabPart reads its annotation.
                if (Annotation.AnnSentences[index] == null)
                {
                    Annotation.AnnotateSentence(index);
                }
                Page = PageFromTo.GetSentencePage(index);
                // Awaited first because it sets alTextEstimatedHeight and builds gMain, which
                // AddNavigationALs and the layout of the text part depend on.
                await DrawVocabPart(index);
            }
            DrawTextPart(index);
        }

        /// <summary>
        /// Does nothing until DrawVocabPart has created the translation view, so it is a no-op in
        /// full-page mode.
        /// </summary>
        public async Task ResetTranslationView()
        {
            if (vTrans != null)
            {
                await vTrans.ReInit();
            }
        }

        /// <summary>
        /// Rebuilds the whole vocab side from scratch: a new view model, list, translation view and
        /// grid; alText is placed into the new grid with its existing labels, so the text itself is
        /// not redrawn.
        /// </summary>
        public async Task DrawVocabPart(int sentIdx, bool showAll = false)
        {
            if (Settings.FullPageMode)
            {
                return;
            }

            vmVocab = new VocabPageViewModel();
            // The vocabulary sort order is switched to Text only for the Init call and the user's
            // setting is restored right after it.
            var origSO = Settings.VocabOptions.SortOrder;
            Settings.VocabOptions.SortOrder = SortOrder.Text;
            // Entries are hidden only when the setting is on, the text has a pinyin line for this
            // sentence and the caller did not ask to show everything.
            var hideUseless = Settings.HideUselessDictEntries & (Annotation.DsText != null && Annotation.DsText.PinyinLines[sentIdx] != null) && !showAll;
            await vmVocab.Init(Annotation.GetAnnSentence(sentIdx),
                                    true,
                                    Annotation.GetSentenceFullLine(sentIdx),
                                    hideUseless,
                                    showAll,
                                    null);
            Settings.VocabOptions.SortOrder = origSO;
            lvVocab = new PELMETRAListView();

            vTrans = new TranslationView(Parent, this);
            await vTrans.Init(sentIdx, false);
            // The translation view sits in a rounded frame whose background depends on dark mode.
            var overview = new Frame { CornerRadius = 10, OutlineColor = Settings.TextColor, BackgroundColor = Settings.DarkMode ? new Color(0, 0, 0.15) : Color.AliceBlue, Content = this.vTrans, Padding = 5 };

            var slHeader = new StackLayout() { Spacing = 0 };
            var sents = Parent.GetExercisesSentsIfAppropriate();
            // The exercise reminder goes above the translation only when the parent returns
            // exercise sentences and the licence allows reading this sentence.
            if (sents != null && Licensing.CanReadSentence(Annotation.SavedText, sentIdx))
            {
                vExerciseReminder = new ReviewReminderView(Parent, async () => await Parent.ShowExercises(sents, false), sents);
                slHeader.Children.Add(vExerciseReminder);
                slHeader.Children.Add(overview);
            }
            else
            {
                slHeader.Children.Add(overview);
            }

            AddAllLineToLvHeader(slHeader, sentIdx, showAll);
            // The translation marker footer appears only if the list has entries and non-English
            // dictionary translations are enabled.
            if (vmVocab.Entries.Count > 0 && Settings.ShowNonEngDictTrans) //only show marker if something is translated
            {
                var slTrans = new StackLayout(); slTrans.HorizontalOptions = LayoutOptions.Center; slTrans.Orientation = StackOrientation.Horizontal;
                var imgTrans = new Image { Source = Settings.DarkMode ? "gtwhite.png" : "gtgrey.png", HeightRequest = 32 };
                var infoText = $"{Settings.SystemLanguageEnName} dictionary entries based on Google translation of English dictionary entries and the Chinese term (post-processed). Translations may contain errors. For infrequent words/characters translations may not be available.";

                imgTrans.SetTapRecognizer(async () =>
                {
                    // DisplayAlert returns false for the second button, so choosing "Hide
                    // Translations" switches TransDetail to Sent and rebuilds the list without
                    // them.
                    var infoResult = await ParentPage.DisplayAlert("Info", infoText, "OK", $"Hide Translations to {Settings.SystemLanguageEnName}");
                    if (!infoResult)
                    {
                        Settings.TransDetail = TransDetails.Sent;
                        await ResetVocabList();
                    }
                });

                slTrans.AddChild(imgTrans);
                slTrans.AddChild(new PELMETRAInfoButton(infoText, ParentPage) { WidthRequest = 16, HeightRequest = 16, Opacity = 0.5 });
                slTrans.SetMargin(-5, -1);
                lvVocab.Footer = slTrans;
            }
            // Each entry is rendered by CustomCellVocabSentencePage with uneven row heights, and
            // the buttons and translation become the list header.
            lvVocab.ItemsSource = vmVocab.Entries;
            lvVocab.HasUnevenRows = true;
            lvVocab.ItemTemplate = new DataTemplate(typeof(CustomCellVocabSentencePage));
            lvVocab.BackgroundColor = Color.Transparent;
            lvVocab.Header = slHeader;

            //this is the grid containing the entire vocab listview and header and footer
            var slPinyinList = new StackLayout { Orientation = StackOrientation.Vertical };
            slPinyinList.Children.Add(lvVocab);

            // Portrait stacks text over list; landscape places them side by side.
            if (Globals.InPortraitMode)
            {
                // Estimated text height is lines × LineHeight: with 3 lines at 60 and
                // HeightRequest 800, 180 < 400 gives two equal rows and half the page height for
                // the tap zones; 8 lines give 480, so the text row is Auto and alText requests
                // 480.
                double height = Page.Lines.Count * Settings.LineHeight;
                if (height < HeightRequest / 2)
                {
                    gMain = PELMETRAGrid.GetRowsGrid(new[] { PELMETRAGridLength.Star, PELMETRAGridLength.Star });
                    alTextEstimatedHeight = Settings.PageHeight / 2;
                }
                else
                {
                    alTextEstimatedHeight = height;
                    alText.HeightRequest = height;
                    gMain = PELMETRAGrid.GetRowsGrid(new[] { GridLength.Auto, PELMETRAGridLength.Star });
                }
                gMain.Children.Add(alText, 0, 0);
                gMain.Children.Add(slPinyinList, 0, 1);
                lvVocab.VerticalOptions = LayoutOptions.Start;
            }
            else //landscape
            {
                // In landscape the text fills the left column at full page height and the list the
                // right column.
                alTextEstimatedHeight = Settings.PageHeight;
                gMain = PELMETRAGrid.GetColumnsGrid(new[] { PELMETRAGridLength.Star, PELMETRAGridLength.Star });
                gMain.Children.Add(alText, 0, 0);
                gMain.Children.Add(slPinyinList, 1, 0);
            }
            Content = gMain;
        }

        private void AddLvFooter(bool hasHiddenEntries, bool showAllEntries, int sentIdx)
        {
        }

        /// <summary>
        /// Adds a three-column row to the list header: mark all known, mark all unknown, and show
        /// all or show less.
        /// </summary>
        private void AddAllLineToLvHeader(StackLayout slHeader, int sentIdx, bool showingAll)
        {
            // Paging is disabled while known states change one by one and re-enabled after the
            // labels are refreshed.
            Func<bool, Task> setAllKnown = async (setKnown) =>
            {
                try
                {
                    vToolbar.DisablePaging();
                    //word entries of the sentencelist
                    if (setKnown)
                    {
                        for (int i = 0; i < vmVocab.Entries.Count; i++)
                        {
                            var currKey = vmVocab.Entries[i].DictEntry.IsGrammarPoint ? vmVocab.Entries[i].DictEntry.GrammarPointName : vmVocab.Entries[i].KeyTrad;
                            var currKey2 = vmVocab.Entries[i].DictEntry.IsGrammarPoint ? vmVocab.Entries[i].DictEntry.GrammarPointName : vmVocab.Entries[i].KeySimpl;

                            await vmVocab.ToggleKnown(currKey, currKey2, vmVocab.Entries[i].Sentence, setKnown ? PELMETRAKnownIcon.KnownStates.Known : PELMETRAKnownIcon.KnownStates.NotKnown, true);
                        }
                    }

                    //individual chars + also set extra chars known if sth is a long word
                    foreach (var key in Annotation.AnnSentences[sentIdx].Where(n => n.IsHanziEntry))
                    {
                        if (setKnown)
                        {
                            await KnownWord.AddToList(key, Annotation.Sentences[sentIdx]);//already adds to known char set
                        }
                        else
                        {
                            await KnownWord.RemoveFromList(key);
                        }
                        var ts = Settings.Traditional ? key.KeyTrad : key.KeySimpl;
                        // Each character of a multi-character word is also changed on its own:
                        // marking 中国 known also marks 中 and 国.
                        if (ts.Length > 1) //multi char str are special code
                        {
                            for (int i = 0; i < ts.Length; i++)
                            {
                                if (setKnown)
                                {
                                    await Settings.AddKnownChar(ts[i], true);//already adds to known char set
                                }
                                else
                                {
                                    await Settings.RemoveKnownChar(ts[i], true);
                                }
                            }
                        }
                    }
                    // The list is rebuilt only after marking unknown, since those entries were not
                    // toggled individually.
                    if (!setKnown)
                    {
                        await ResetVocabList();
                    }
                    // Refreshes the pinyin visibility, tone colours and underlines of this page to
                    // match the new known states.
                    ResetView();
                    vToolbar.SetPagingXAbled();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error);
                }
            };

            var switchOutImgDone = new CachedImage { Source = "check_all_green.png", HeightRequest = 32, WidthRequest = 32 };
            var switchOutImgDone2 = new CachedImage { Source = "check_all_grey.png", HeightRequest = 32, WidthRequest = 32 };

            var lblKnown = new PELMETRALabel("All Known") { LineBreakMode = LineBreakMode.TailTruncation, VerticalOptions = LayoutOptions.Center };
            var lblUnknown = new PELMETRALabel("All Unknown") { LineBreakMode = LineBreakMode.TailTruncation, VerticalOptions = LayoutOptions.Center };

            // Only one of the show-all/show-less buttons is added, chosen by showingAll; the
            // rebuilt header then offers the opposite one.
            var lblShowAll = new PELMETRALabel("Show all") { LineBreakMode = LineBreakMode.TailTruncation, IsVisible = !showingAll, VerticalOptions = LayoutOptions.Center };
            var lblShowLess = new PELMETRALabel("Show less") { LineBreakMode = LineBreakMode.TailTruncation, IsVisible = showingAll, VerticalOptions = LayoutOptions.Center };

            var arrowdown = new CachedImage { Source = Settings.DarkMode ? "accordiondown.png" : "accordiondown_dark.png", WidthRequest = 32, HeightRequest = 32 };
            var arrowup = new CachedImage { Source = Settings.DarkMode ? "accordionup.png" : "accordionup_dark.png", WidthRequest = 32, HeightRequest = 32 };

            // Rebuilds the vocab list with or without the hidden entries; this replaces the header
            // holding this button.
            Func<bool, Task> showHide = async (showAll) =>
            {
                await ResetVocabList(showAll);
            };

            var slGrid = PELMETRAGrid.GetColumnsGrid(new[] { GridLength.Star, GridLength.Star, GridLength.Star });
            slGrid.ColumnSpacing = 1;

            slGrid.AddChild(PELMETRAFrame.GetImgButton(switchOutImgDone, lblKnown, async () => { await setAllKnown(true); }), 0);
            slGrid.AddChild(PELMETRAFrame.GetImgButton(switchOutImgDone2, lblUnknown, async () => { await setAllKnown(false); }), 1);
   
            if (!showingAll)
            { slGrid.AddChild(PELMETRAFrame.GetImgButton(arrowdown, lblShowAll, async () => { await showHide(true); }), 2); }
            else
            { slGrid.AddChild(PELMETRAFrame.GetImgButton(arrowup, lblShowLess, async () => { await showHide(false); }), 2); }
            slHeader.AddChild(slGrid);
        }
            
        private void DrawTextPart(int index)
        {
            this._currIndex = index;
            var pl = PerformanceTools.LogStart("DrawPage");
            try
            {
                // Reset before drawing so FinishDrawingPage, which returns early when the flag is
                // already true, runs again for this drawing.
                FinishedDrawingPage = false;
                UnderlineGrids.Clear();
                UnderlineGridColors.Clear();

                // The tap zones are added before any label, so labels added later lie on top of
                // them.
                AddNavigationALs();
                this.DrawLine(0);
                Drawn = true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
                Drawn = false;
            }
            PerformanceTools.LogEnd(pl);
        }

        /// <summary>
        /// Runs its body only while alLeft is not yet a child, so zone sizes and positions are
        /// fixed by the first call's alTextEstimatedHeight and Parent.Width.
        /// </summary>
        private void AddNavigationALs()
        {
            if (!alText.Children.Contains(alLeft))
            {
                var tempColor = Color.Transparent;
                alLeft.WidthRequest = 100;//separate widthrequest and width... Width needs to be set at runtime or the AAS somewhat behaves wrong
                alLeft.HorizontalOptions = LayoutOptions.FillAndExpand;
                alLeft.VerticalOptions = LayoutOptions.FillAndExpand;
                alLeft.BackgroundColor = tempColor;
                alLeft.SetTapRecognizer(async () =>
                {
                    if (Settings.FlipPagesOnTap)
                    {
                        await Parent.PrevPage(true);
                    }
                });
                // Left zone: 100 wide at x = 0, as tall as the estimated text height.
                alText.Children.Add(alLeft, new Rectangle(new Point(0, 0), new Size(100, alTextEstimatedHeight)));
                alRight.WidthRequest = 100;
                alRight.HorizontalOptions = LayoutOptions.FillAndExpand;
                alRight.VerticalOptions = LayoutOptions.FillAndExpand;
                alRight.BackgroundColor = tempColor;
                alRight.SetTapRecognizer(async () =>
                {
                    if (Settings.FlipPagesOnTap)
                    {
                        await Parent.NextPage(true);
                    }
                });

                // The right zone sits at the parent's right edge in full-page or portrait mode; in
                // landscape sentence mode the text has only the left half, so with Parent.Width
                // 1000 it is placed at 400 instead of 900.
                if (Settings.FullPageMode || !Globals.InLandscapeMode)
                    alText.Children.Add(alRight, new Rectangle(new Point(Parent.Width - 100, 0), new Size(100, alTextEstimatedHeight)));
                else
                    alText.Children.Add(alRight, new Rectangle(new Point(Parent.Width / 2 - 100, 0), new Size(100, alTextEstimatedHeight)));
            }
        }

        /// <summary>
        /// this method calculates the distance between the left edge of the label and the hanzi length
        /// background: if the hanzi is wider than the label, the label x offset must be moved to the left to display it centered
        /// this is also true for the pinyin label, but then the hanzi label must be moved back to the right by that distance
        /// </summary>
        private double GetXOffset(int lineIndex)
        {
            // Full-page mode uses the fixed offset without centring.
            if (Settings.FullPageMode)
            {
                return Settings.XOffset;
            }
            // The line length is the sum, over every character, of the larger of its label width
            // and hanzi width, with the last word's width adapted by PageFromTo.
            var length = 0d;
            for (int i = 0; i < Page.Lines[lineIndex].Count; i++)
            {
                var word = Page.GetAnnWord(lineIndex, i);
                for (int jk = 0; jk < word.Key.Length; jk++)
                {
                    var labelwidth = word.GetCharLabelWidth(jk);
                    var charWidth = Hanzi.GetCharWidth(word.GetKeyChar(jk));
                    if (i == Page.Lines[lineIndex].Count - 1) //if this is the last word in the line
                    {
                        charWidth = PageFromTo.AdaptLineFinalWordWidth(word.Key, charWidth);
                    }
                    length += Math.Max(labelwidth, charWidth);
                }
            }
            // The remaining width is split equally to centre the line: text part width 600 and
            // length 400 give 100, plus Settings.XOffset.
            var offset = (Settings.GetPageTextPartWidth() - length) / 2;
            if (offset < 0)
            {
                // A line wider than the text part is left-aligned at the base offset and logged,
                // and a one-time toast suggests a reset.
                offset = 0;
                //show the toast only once ber session
                if (!ResetToastShown)
                {
                    PELMETRATutorialToast.Show("reset", "If you're experiencing any issues with the formatting (e.g. characters not fully visible), try doing a \"Reset\" via the menu");
                    ResetToastShown = true;
                }
                
                try
                {
                    Logger.LogError("Offest < 0 in PageView.GetXOffset Page:" + Page.GetText());
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error);
                }
            }
            return offset + Settings.XOffset;
        }

        /// <summary>
        /// Picks the top of the first line from three cases: dictionary always visible in portrait,
        /// full-page or landscape, or portrait sentence mode.
        /// </summary>
        private double GetYInitialOffset()
        {
            if (Settings.DictAlwaysVisibleMode && Globals.InPortraitMode)
            {
                //at half screen height let the pinyin start, twice that with the padding between
                return Settings.YOffsetPortraitMode + Settings.LineHeight;
            }
            else if (Settings.FullPageMode || !Globals.InPortraitMode)
            {
                return Settings.YOffsetPortraitMode;
            }
            else
            {
                // Centres the lines within the top quarter of the page: PageHeight 800 and 3 lines
                // at 60 give 200 − 90 = 110, but never less than YOffsetPortraitMode.
                var pageLinesHeight = Page.Lines.Count * Settings.LineHeight;
                return Math.Max(Settings.PageHeight / 4 - pageLinesHeight / 2, Settings.YOffsetPortraitMode);
            }
        }

        /// <summary>
        /// Draws one line and then queues the next, forming a chain that ends with
        /// FinishDrawingPage; any exception is logged and stops the chain there, for example on an
        /// empty page where Page.Lines[0] fails.
        /// </summary>
        private void DrawLine(int lineIndex)
        {
            try
            {
                lock (_drawLineLocker)
                {
                    // Each line is LineHeight below the previous one, starting at the initial
                    // offset.
                    double lineYOffset = lineIndex * Settings.LineHeight + GetYInitialOffset();
                    var left = GetXOffset(lineIndex);
                    for (var j = 0; j < Page.Lines[lineIndex].Count; j++)
                    {
                        var annWord = Page.GetAnnWord(lineIndex, j);

                        double underlineStart = 0, underlineEnd = 0;
                        for (int k = 0; k < annWord.Key.Length; k++)
                        {
                            var str = (annWord.GetKeyChar(k)).ToString();
                            //textsize: get label width, if bigger than char width, move char layout more to the center by half the difference
                            var textWidth = annWord.GetCharLabelWidth(k);
                            var width = Hanzi.GetCharWidth(str);
                            var leftHanzi = left;
                            var leftPinyin = left;
                            if (textWidth > width)
                            {
                                    leftHanzi = left + Math.Max((textWidth - width) / 2, 0);
                            }
                            else if (width > textWidth)
                            {
                                    leftPinyin = left + Math.Max((width - textWidth) / 2, 0);
                            }
                            // One of leftHanzi and leftPinyin always equals left and the other is
                            // not smaller, so charOffset equals left; both labels get the same box
                            // of width charWidth, and leftHanzi only feeds the underline bounds.
                            var charWidth = Math.Max(textWidth, width);
                            var charOffset = Math.Min(leftHanzi, leftPinyin);

                            // Maps the word's position on the page back to its sentence and word
                            // index so tapped labels can report them.
                            var sentIdx = Page.SentenceIndexes[lineIndex][j];
                            var wordIdx = Page.WordIndexes[lineIndex][j];

                            DrawHanziLabel(sentIdx, wordIdx, k, charWidth, width, charOffset, lineYOffset);
                            // Pinyin labels are created only for hanzi entries and not at all when
                            // pinyin display is Never.
                            if (annWord.IsHanziEntry && Settings.ShowPinyin != ShowPinyinOptions.Never)
                            {
                                //draw pinyin label
                                DrawPinyinLabel(annWord, k, charWidth, textWidth, charOffset, lineYOffset);
                            }
                            // The underline runs from the first character's hanzi left edge to the
                            // last character's hanzi right edge.
                            if (k == 0) underlineStart = leftHanzi;
                            if (k == annWord.Key.Length - 1) underlineEnd = leftHanzi + width;
                            left += Math.Max(textWidth, width);//move on to next char in the word
                        }
                        //blue/yellow markers
                        DrawUnderline(annWord, Settings.LineHeight, underlineStart, underlineEnd, lineYOffset);
                    }

                    // The last line ends the page; any other line queues the next one on the main
                    // thread with a delay argument of 10 instead of drawing it here.
                    if (lineIndex == 0)
                        FinishedDrawingFirstLine();
                    if (lineIndex == Page.Lines.Count - 1)
                        FinishDrawingPage();
                    else
                        Globals.StartAsyncOnMainThread(() => DrawLine(lineIndex + 1), 10);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Message, "DrawLine");
            }
        }

        public void FinishedDrawingFirstLine()
        {
        }

        /// <summary>
        /// The pinyin label sits at the top of the line, with the character's full width and the
        /// configured pinyin height.
        /// </summary>
        private void DrawPinyinLabel(MiniDictEntry annWord, int j, double width, double textWidth, double left, double lineYOffset)
        {
            var pl = PerformanceTools.LogStart("DrawPinyinLabel");
            PinyinFramedLabel annCharPinyin;
            //fixing a bug in xamarin forms where the char size is not correct, must provide the correct width for the label
            Point labelPosition = new Point(left, lineYOffset);
            Size labelSize = new Size(width, Settings.PinyinHeight);
            annCharPinyin = new PinyinFramedLabel(annWord, j, false, OnPinyinFramedLabelClicked);
            _pinyinLabels.Add(annCharPinyin);
            annCharPinyin.Init(annWord, j, false);
            alText.Children.Add(annCharPinyin, new Rectangle(labelPosition, labelSize));
            PerformanceTools.LogEnd(pl);
        }

        private void DrawHanziLabel(int sentIdx, int wordIdx, int charInWordIdx, double width, double textWidth, double left, double lineYOffset)
        {
            // The hanzi label starts just below the pinyin row, overlapping it by 4, in the same
            // horizontal box as the pinyin.
            Point labelPosition2 = new Point(left, lineYOffset + Settings.PinyinHeight- 4);
            Size labelSize2 = new Size(width, Settings.HanziHeight);
            HanziFramedLabel annChar = new HanziFramedLabel(sentIdx, wordIdx, charInWordIdx, CharLabelClicked);
            _hanziLabels.Add(annChar);
            alText.Children.Add(annChar, new Rectangle(labelPosition2, labelSize2));
        }

        /// <summary>
        /// Underlines are drawn only for hanzi entries; the chosen colour is stored alongside the
        /// grid so it can be restored when underlines are toggled.
        /// </summary>
        private void DrawUnderline(MiniDictEntry currWord, double lineHeight, double underlineStart, double underlineEnd, double lineYOffset)
        {
            if (currWord.IsHanziEntry)
            {
                var plul = PerformanceTools.LogStart("DrawUnderline");

                // Polyphonic words get the DuoYin colour when their annotation is enabled; 的 and 了
                // always get the default colour, and words with alternates always get the DuoYin
                // colour, which overrides both.
                var underlineColor = currWord.IsDuoYin && Settings.AnnotateDuoYinCi ? Hanzi.UnderlineColorDuoYin : Hanzi.UnderlineColorDefault;
                if (currWord.Key == "的" || currWord.Key == "了") 
                    underlineColor = Hanzi.UnderlineColorDefault;
                if (currWord.HasAlternateWords)
                    underlineColor = Hanzi.UnderlineColorDuoYin;
                
                // Default underlines are 2 high and DuoYin ones 3, placed 5 above the line's
                // bottom and inset by the 5-wide side margins.
                var height = underlineColor == Hanzi.UnderlineColorDefault ? 2 : 3;
                Point labelPosition3 = new Point(underlineStart, lineYOffset + lineHeight - 5 );
                var labelSize3 = new Size(underlineEnd - underlineStart, height);
                Grid ul = new Grid()
                {
                    BackgroundColor = Settings.ShowUnderlines ? underlineColor : Settings.BackgroundColor,
                    Margin = new Thickness(5, 0)
                };
                var g = ul;
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(height)});
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                g.Children.Add(new Label() { Text = "." });
                g.SetTapRecognizer(() =>
                {
                    PELMETRAToast.ShowShort("Tapped", true);
                });
                alText.Children.Add(g, new Rectangle(labelPosition3, labelSize3));
                UnderlineGrids.Add(g);
                UnderlineGridColors.Add(underlineColor);
                PerformanceTools.LogEnd(plul);
            }
        }

        /// <summary>
        /// Runs at most once per drawing because of the flag; setting it true may fire onShown,
        /// then the finished callback gets the next index.
        /// </summary>
        private void FinishDrawingPage()
        {
            if (FinishedDrawingPage)
            {
                return;
            }
            FinishedDrawingPage = true;
            _onFinished?.Invoke(this._currIndex + 1);
            // Dictionary entries for every word on the page are preloaded in a background task
            // that is started but not awaited.
            Task.Factory.StartNew(async () =>
            {
                foreach (var line in Page.Lines)
                {
                    foreach (var charPos in line)
                    {
                        await Page.GetAnnWord(charPos.Item1, charPos.Item2).PreloadEntriesFromDB();
                    }
                }
            });
        }

        /// <summary>
        /// Re-applies settings to existing labels and underlines without relayout, for example
        /// after known states or the underline setting change.
        /// </summary>
        public void ResetView()
        {
            foreach (var item in _pinyinLabels)
            {
                item.CorrectVisibility();
                item.SetToneColor();
            }
            foreach (var item in _hanziLabels)
            {
                item.SetToneColor();
            }
            for (int i = 0; i < UnderlineGrids.Count; i++)
            {
                UnderlineGrids[i].BackgroundColor = Settings.ShowUnderlines ? UnderlineGridColors[i] : Settings.BackgroundColor;
            }
        }

        /// <summary>
        /// Rebuilds only the vocab side for the current sentence.
        /// </summary>
        public async Task ResetVocabList(bool showAll = false)
        {
            await DrawVocabPart(_currIndex, showAll);
        }

        /// <summary>
        /// A label is highlighted when its whole word key matches; in Char mode a label whose own
        /// character equals the key is highlighted too, so 中 highlights the 中 inside 中国; every
        /// other label is un-highlighted.
        /// </summary>
        public void SetWordHighlighting(string key, DictView.DictModes mode = DictView.DictModes.Word)
        {
            //highlight the whole string if it's not the first string, otherwise can't see that we're dealing with the second dict entry
            if (_hanziLabels != null)
            {
                try
                {
                    foreach (var hanziLabel in _hanziLabels)
                    {
                        if (hanziLabel.AnnWord.Key == key)
                        {
                            hanziLabel.SetHighlighted(true);
                        }
                        else
                        {
                            if (mode == DictView.DictModes.Char)
                            {
                                if (hanziLabel.HanziChar.ToString() == key)
                                {
                                    hanziLabel.SetHighlighted(true);
                                    continue;
                                }
                            }
                            hanziLabel.SetHighlighted(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error);
                }
            }
        }

        /// <summary>
        /// Only adds highlighting for the sentence's labels; labels of other sentences keep their
        /// state.
        /// </summary>
        public void SetSentenceHighlighted(int sentenceIdx)
        {
            foreach (var hanziLabel in _hanziLabels)
            {
                if (hanziLabel.SentenceIndex == sentenceIdx)
                {
                    hanziLabel.SetHighlighted(true);
                }
            }
        }

        /// <summary>
        /// Every size change while visible reports that showing has started, and records the size
        /// change for the onShown condition.
        /// </summary>
        private void PageView_SizeChanged(object sender, EventArgs e)
        {
            if (IsVisible) _onStartedShowing?.Invoke();
            sizeChangedCalled = true;
            CallOnShownIfConditionsMet();

        }
        /// <summary>
        /// Can run many times, from the flag setter, SetVisible and every size change, and fires
        /// onShown each time all conditions hold.
        /// </summary>
        private async void CallOnShownIfConditionsMet()
        {
            if (this.FinishedDrawingPage && this.IsVisible && this.sizeChangedCalled && this._onShown != null)
            {
                // In auto-play or continue mode with audio already playing, the page audio is
                // scheduled after 1000 and played only if audio is still playing then.
                if (Settings.AutoPlayMode || Settings.ContinueMode)
                {
                    if (Audio.IsPlaying)
                    {
                        Globals.StartDelayed(() => { if (Audio.IsPlaying) PlayPageAudio(); }, 1000);//wait until the size has been changed for most reliable results
                    }
                }
                await this._onShown?.Invoke(_currIndex);
            }
        }

        #region Audio

        /// <summary>
        /// Tapping pinyin toggles the character's known state, but only when pinyin is shown for
        /// unknown characters; otherwise a toast explains that mode.
        /// </summary>
        public async void OnPinyinFramedLabelClicked(MiniDictEntry annWord, int posInWord)
        {
            //...update the UI
            try
            {
                if (Settings.ShowPinyin != ShowPinyinOptions.UnkownChars)
                {
                    PELMETRAToast.Show("You need to set Pinyin display to \"For unknown chars\" to toggle Pinyin by tapping");
                    return;
                }
                    
                var hanzi = annWord.GetKeyChar(posInWord);

                await Settings.ToggleKnownChar(hanzi);

                //toggle pinyin visibility
                var vis = Settings.KnownChars.Contains(hanzi);
                foreach (var label in _pinyinLabels)
                {
                    if (label.HanziChar == hanzi)
                    {
                        if (vis)
                        {
                            label.SetInvisible();
                        }
                        else
                        {
                            label.SetVisible();
                        }
                    }
                }
                if (vis)
                {
                    PELMETRATutorialToast.Show("PinyinTapped", "The pinyin for this character will not be shown again. Tap the same spot above the character to turn it on again");
                }
                else
                {
                    PELMETRATutorialToast.Show("PinyinTapped2", "The pinyin for this character be shown from now on. Tap the pinyin to turn it off again");
                }
                
                //...update the dict VM
                if (vmVocab != null)
                {
                    // Keeps the vocab list's known icon for the single character in step with the
                    // label change.
                    await vmVocab.ToggleKnown(hanzi.ToString(), hanzi.ToString(), Annotation.Sentences[_currIndex], vis ? PELMETRAKnownIcon.KnownStates.Known : PELMETRAKnownIcon.KnownStates.NotKnown, true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }
        }

        /// <summary>
        /// Called by the vocab view model when a word's known state changes, and only acts when
        /// word changes should also change character states.
        /// </summary>
        public async void AdjustPinyinLabelsOnSetKnown(bool known, string removedWord)
        {
            if (Settings.SetCharsKnownAtSetWordKnown)
            {
                //adjust all pinyin labels for chars in this word
                foreach (var ch in removedWord.ToCharArray())
                {
                    // Marking known adds every character; marking unknown removes a
                    // single-character word's character directly.
                    if (known)
                    {
                        await Settings.AddKnownChar(ch, true);
                    }
                    else if (removedWord.Length == 1)
                    {
                        await Settings.RemoveKnownChar(ch, true);
                    }
                    else
                    {
                        // For longer words, a character is removed only if it was learned within
                        // the last minute, so characters that were already known stay known;
                        // lookup failures are ignored.
                        try
                        {
                            KnownWord kw = await KnownWordsList.DefInst.GetIfInList(ch.ToString());
                            if (DateTime.Now.Subtract(TimeSpan.FromMinutes(1)) < kw.LearnedAt)
                            {
                                await Settings.RemoveKnownChar(ch, true);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                //refresh all labels in the article. Don't just change these 2
                this.ResetView();
            }
        }

        /// <summary>
        /// Taps on non-hanzi labels are ignored; the tap point handed on is the label's bottom-left
        /// corner in absolute coordinates.
        /// </summary>
        private void CharLabelClicked(HanziFramedLabel lblHanzi)
        {
            if (!lblHanzi.AnnWord.IsHanziEntry)
            {
                return;
            }
            var startPoint = new Point(lblHanzi.AbsoluteX(), lblHanzi.AbsoluteY() + lblHanzi.Height);
            _onCharTapped.Invoke(lblHanzi.SentenceIndex, lblHanzi.WordIndex, lblHanzi.PositionInWord, startPoint);
        }

        /// <summary>
        /// Marks audio as playing before starting the current sentence, which runs without being
        /// awaited.
        /// </summary>
        public void PlayPageAudio()
        {
            Audio.IsPlaying = true;
            PlayCurrSentenceAudio();         
        }

        /// <summary>
        /// In continue mode playback moves on; otherwise the play button returns unless auto-play
        /// mode is on.
        /// </summary>
        private async void OnPlaybackFinished()
        {
            PerformanceTools.LogEnd(g, 99);
            if (Settings.ContinueMode)
            {
                await ResumePlayback();
            }
            else if (!Settings.AutoPlayMode)
            {
                vToolbar.ShowPlayButton();
            }
        }

        /// <summary>
        /// Playback stops when audio is off, the current sentence is last, or the dictionary paused
        /// it; in the paused case IsPlaying stays true so closing the dictionary can resume.
        /// </summary>
        private async Task ResumePlayback()
        {
            if (!Audio.IsPlaying || Annotation.CurrSentenceIsLast || Audio.PausedByDict)
            {
                Audio.Finished = true;
                if (!Audio.IsPlaying || Annotation.CurrSentenceIsLast)
                {
                    Audio.IsPlaying = false;
                    vToolbar.ShowPlayButton();
                }
                return;
            }

            // Continuing means moving to the next sentence page, which presumably starts its audio
            // through the onShown path.
            if (Settings.ContinueMode)
            {
                Parent.GoToNextSentencePageIfPossible();//actually go the next counts
            }
        }

        /// <summary>
        /// Does nothing when the current sentence index is past the last sentence; the sentence's
        /// link is used when the text supplies one, otherwise an empty string is passed.
        /// </summary>
        private async Task PlayCurrSentenceAudio()
        {
            try
            {
                if (Annotation.CurrSentenceIdx < Annotation.Sentences.Length)
                {
                    g = PerformanceTools.LogStart("play", 99);

                    var link = "";
                    if (Annotation.DsText != null && Annotation.DsText.Links != null && Annotation.DsText.Links.Count > Annotation.CurrSentenceIdx)
                    {
                        link = Annotation.DsText.Links[Annotation.CurrSentenceIdx];
                    }
                    await Audio.PlaySentence(Annotation.CurrSentenceIdx, link, vToolbar, OnPlaybackFinished, this.ParentPage);
                }
            }
            catch (OperationCanceledException)
            {
                //Don't show messages if the user pausef the audio
            }
            catch (Exception ex)
            {
                // On Android the error message also points to the text-to-speech FAQ.
                if (Globals.OnAndriod)
                {
                    await Parent.ShowErrorMessage("There seems to be a problem with Google text-to-speech. Please check the FAQ for information on how to fix this.", ex);
                }
                else
                {
                    await Parent.ShowErrorMessage(ex);
                }
            }
        }

        /// <summary>
        /// Resumes only if playback finished while the dictionary had paused it; otherwise just
        /// clears the paused flag.
        /// </summary>
        private void Parent_OnDictClosed(object sender, EventArgs e)
        {
            if (Audio.Finished && Audio.PausedByDict)
            {
                Audio.PausedByDict = false;
                // In continue mode resuming waits 2000 and happens only if audio is still on and
                // the dictionary has not paused it again.
                if (Settings.ContinueMode)
                {
                    Globals.StartDelayed(() =>
                    {
                        if (Audio.IsPlaying && !Audio.PausedByDict)
                        {
                            Audio.PausedByDict = false;
                            Audio.IsPlaying = true;
                            ResumePlayback();
                        }
                    }, 2000);
                }
                else
                {
                    Audio.IsPlaying = true;
                    ResumePlayback();
                }
            }
            else
            {
                Audio.PausedByDict = false;
            }
        }

        #endregion
    }
}
