/*
 * Runs an exercise session over a set of sentence indexes, either drawn at random from the
 * sentences read so far or passed in by the caller. Init resets the counters, picks the sentences
 * and may cap them, and builds a shuffled rotation queue of the enabled exercise types. Start then
 * walks SentencesToDo one index per call, trying the queued types until one can be built for that
 * sentence, and places it in gMain. Each exercise's OnContinue event leads back into Start, and
 * once the index passes the end, ShowOverview replaces the content with a result summary. From
 * there the user can start another round through Init and Start, re-read the covered text, or pop
 * the parent page.
 */
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.MainMenuPages;
using Xamarin.Forms;


using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static TorlaDex.UI.Exercises.ExercisesMainView;


namespace TorlaDex.UI.Exercises
{
    public class ExercisesMainView : PELMETRAContentView
    {
        /// <summary>
        /// Callback run by the re-read button after the reading position has been moved back and
        /// just before the page is closed.
        /// </summary>
        private Action OnReread
        {
            get;
            set;
        }
        /// <summary>
        /// Exercises the user completed rather than skipped; ShowOverview uses it as the
        /// denominator of the result.
        /// </summary>
        public int FinishedCnt
        {
            get;
            set;
        }
        /// <summary>
        /// Exercises the user left by skipping; the overview reports this count only when it is
        /// above zero.
        /// </summary>
        public int SkippedCnt
        {
            get;
            set;
        }
        /// <summary>
        /// Completed exercises with an ErrCnt of zero; ShowOverview compares it with FinishedCnt to
        /// colour the result green or red.
        /// </summary>
        public int FinishedWithoutErrorCnt
        {
            get;
            set;
        }
        /// <summary>
        /// True only when the view is built by the constructor without a sentence list; then every
        /// Init draws a fresh random set, and the overview offers no re-read button.
        /// </summary>
        private bool RandomExercises
        {
            get;
            set;
        }
        /// <summary>
        /// Sentences for which no exercise type could be built, counted in Start and reported by
        /// ShowOverview.
        /// </summary>
        private int CouldNotGenerateExCnt
        {
            get;
            set;
        }
        /// <summary>
        /// Enabled exercise types after shuffling; Init shows the all-disabled message when this is
        /// empty, and VExc_OnContinue goes to the overview when it is empty.
        /// </summary>
        public List<Exercises> ExercisesToDo;

        /// <summary>
        /// Number of sentences kept from the front of the list when the exercises module is not
        /// licensed.
        /// </summary>
        private const int MAX_FREE_SENTS_COUNT = 10;
        /// <summary>
        /// Sentences that Start actually walks through: a prefix of OriginalSentencesToDo when the
        /// free cap applies, otherwise a copy of it.
        /// </summary>
        private List<int> SentencesToDo;
        /// <summary>
        /// Full sentence set before capping; it serves as the pool for the matching and
        /// missing-word exercises and sets the step size for re-reading sentences.
        /// </summary>
        private List<int> OriginalSentencesToDo;
        public enum Exercises { MatchSent, MissingWordView, AssembleSentenceView, HanziTyping, PinyinTyping}

        /// <summary>
        /// Root grid whose children are swapped for each exercise and for the overview;
        /// ShowNoPremiumView replaces the grid itself.
        /// </summary>
        public Grid gMain = new Grid();
        private PELMETRAButton btnStartContinue = new PELMETRAMainMenuButton("Start", true);

        /// <summary>
        /// Position within SentencesToDo; it is -1 before the first Start, which increments it
        /// before use.
        /// </summary>
        private int ExSentIdx { get; set; } = -1;
        /// <summary>
        /// Rotation of exercise types: Start dequeues a type, tries it and enqueues it again at the
        /// back, so the queue length stays constant.
        /// </summary>
        private Queue<Exercises> qExercises = new Queue<Exercises>();

        /// <summary>
        /// Positions in SentencesToDo already used by GetMatchView; Init does not clear this list,
        /// so it grows across rounds.
        /// </summary>
        private List<int> matchSentenceDoneIndexes = new List<int>();

        /// <summary>
        /// Random session: Init chooses the sentence indexes from the sentences read so far.
        /// </summary>
        public ExercisesMainView(PELMETRAContentPage parent, Action onReread)
        {
            this.ParentPage = parent;
            Margin = PELMETRAContentPage.DEFAULT_PAGE_MARGIN;
            this.OnReread = onReread;
            RandomExercises = true;
            Init();
        }
        /// <summary>
        /// Fixed session over the given sentence indexes; the caller's list reference is kept as
        /// OriginalSentencesToDo, and RandomExercises stays false.
        /// </summary>
        public ExercisesMainView(PELMETRAContentPage parent, Action onReread, List<int> sentencesToDo)
        {
            this.ParentPage = parent;
            Margin = PELMETRAContentPage.DEFAULT_PAGE_MARGIN;
            this.OnReread = onReread;
            OriginalSentencesToDo = sentencesToDo;
            Init();
        }

        /// <summary>
        /// Draws ExerciseIntervalSent indexes, passing the indexes chosen so far to the random
        /// helper as its second argument.
        /// </summary>
        private List<int> GetRandomSentences()
        {
            List<int> lRet = new List<int>();
            // The upper bound is the current reading position clamped to the last sentence; for
            // example, CurrSentenceIdx 50 with 30 sentences gives 29.
            int endIdx = Math.Min(Annotation.CurrSentenceIdx, Annotation.Sentences.Length - 1);
            for (int i = 0; i < ExerciseSettings.ExerciseIntervalSent; i++)
            {
                lRet.Add(Globals.GetRandomInt(endIdx, lRet));
            }
            return lRet;
        }

        /// <summary>
        /// Prepares a new round and returns false when exercises are not allowed or setup throws;
        /// passing selectionShown as true suppresses the tutorial toast.
        /// </summary>
        public bool Init(bool selectionShown = false)
        {
            try
            {
                FinishedCnt = 0;
                SkippedCnt = 0;
                FinishedWithoutErrorCnt = 0;
                CouldNotGenerateExCnt = 0;
                // Reset to -1 so that the next Start lands on the first sentence.
                ExSentIdx = -1;
                StackLayout stkCenter = new StackLayout();
                stkCenter.VerticalOptions = LayoutOptions.Center;
                stkCenter.HorizontalOptions = LayoutOptions.Center;

                PELMETRAButton btnSkip = new PELMETRAMainMenuButton("Cancel", true);
                btnSkip.Clicked += BtnSkip_Clicked;

                // The licence check comes before any sentence selection; on failure the premium
                // view replaces the content and no exercise list is built.
                if (!Licensing.CanDoExercises)
                {
                    ShowNoPremiumView();
                    return false;
                }
                
                SentencesToDo = new List<int>();
                if (RandomExercises)
                {
                    // Regenerated on every Init, so another round of a random session covers a new
                    // set of sentences.
                    OriginalSentencesToDo = GetRandomSentences();
                }
                // Example: 25 sentences without the exercises module keep only the first 10, while
                // OriginalSentencesToDo still holds all 25.
                if (!Licensing.HasExercisesModule && OriginalSentencesToDo.Count > MAX_FREE_SENTS_COUNT)
                {
                    SentencesToDo = OriginalSentencesToDo.Take(MAX_FREE_SENTS_COUNT).ToList();
                }
                else
                {
                    SentencesToDo.AddRange(OriginalSentencesToDo);
                }
                
                //make sure the annsentences are there too
                foreach (int i in SentencesToDo)
                {
                    // Start later reads Annotation.AnnSentences directly by these indexes, so this
                    // call runs for each one before any exercise is built.
                    Annotation.GetAnnSentence(i);
                }
                
                // Each toast is keyed by its tutorial keyword; page mode describes the page
                // interval, while sentence mode gives the number of sentences.
                if (!selectionShown)
                {
                    if (Settings.FullPageMode)
                    {
                        // An interval of 3 gives "last 3 pages"; an interval of 1 or less gives
                        // "current page".
                        string range = ExerciseSettings.ExerciseIntervalPage > 1 ? 
                            "last " + ExerciseSettings.ExerciseIntervalPage + " pages" : "current page";
                        string msg = "Showing you exercises for the " + range +" - you can configure this in the settings!";
                        PELMETRATutorialToast.Show("ExercisesPage", msg);
                    }
                    else
                    {
                        string tutorialKeyword = "ExercisesSent";
                        string msg = String.Format("Showing you exercises for the last {0} sentences - you can configure this in the settings!",
                            SentencesToDo.Count);
                        // With four or fewer sentences, a different keyword and a message
                        // suggesting more reading are used instead.
                        if (SentencesToDo.Count <= 4)
                        {
                            tutorialKeyword += "More";
                            msg = String.Format(
                            "Showing you exercises for the last {0} sentences\r\nYou'll have a better experience with exercises if you read some more sentences before doing them!",
                            SentencesToDo.Count);
                        }
                        PELMETRATutorialToast.Show(tutorialKeyword, msg);
                    }

                }
                // Reached only when setup got this far; on an exception the method returns false
                // before the emptiness check below.
                InitExcersisedToDo();
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "Init");
                return false;
            }
            // Content is set to gMain only if nothing is shown yet, so a later round keeps the
            // existing content.
            if (ExercisesToDo.Count == 0)
                ShowAllDisabledView();
            else if (Content == null)
                Content = gMain;
            return true;
        }

        /// <summary>
        /// Builds the enabled type list in a fixed order, shuffles it and copies it into a fresh
        /// queue, so each round starts the rotation in a random order.
        /// </summary>
        private void InitExcersisedToDo()
        {
            ExercisesToDo = new List<Exercises>();
            if (ExerciseSettings.DoSentenceMatchingExercises)
            {
                ExercisesToDo.Add(Exercises.MatchSent);
            }
            if (ExerciseSettings.DoAssembleSentenceExercises)
            {
                ExercisesToDo.Add(Exercises.AssembleSentenceView);
            }
            if (ExerciseSettings.DoMissingWordExercises)
            {
                ExercisesToDo.Add(Exercises.MissingWordView);                    
            }
            if (ExerciseSettings.DoHanziTypingExercises)
            {
                ExercisesToDo.Add(Exercises.HanziTyping);
            }
            if (ExerciseSettings.DoPinyinTypingExercises)
            {
                ExercisesToDo.Add(Exercises.PinyinTyping);
            }
            ExercisesToDo.Shuffle();

            qExercises = new Queue<Exercises>(ExercisesToDo);



        }

        /// <summary>
        /// Replaces the whole content with a centred message when no exercise type is enabled.
        /// </summary>
        private void ShowAllDisabledView()
        {
            string noEx = "You've disable all types of exercises. You'll have to enable at least one in the settings.";
            Content = new PELMETRALabel(noEx) { VerticalOptions = LayoutOptions.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            FontSize = 18};
        }

        /// <summary>
        /// Builds a new two-row gMain, with the message in the star row and, in the auto row, a
        /// purchase button that pushes PremiumVersionPage onto the parent page's navigation stack.
        /// </summary>
        public void ShowNoPremiumView()
        {
            string noPremium = "Sorry, you've used up all your free trial-exercises -\r\nplease purchase the Premium Version to do unlimited exercises!";
            
            gMain = PELMETRAGrid.GetRowsGrid(GridLength.Star, GridLength.Auto);
            gMain.AddChild(new PELMETRALabel(noPremium)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 18
            });
            PELMETRAButton btnPremium = new PELMETRAMainMenuButton("Purchase Premium Version", true);
            btnPremium.Clicked += (o, e) =>
            {
                ParentPage.Navigation.PushAsync(new PremiumVersionPage());
            };
            gMain.AddChild(btnPremium, 1);
            Content = gMain;
        }

        /// <summary>
        /// Adds the menu to gMain if it is absent and removes it if it is present.
        /// </summary>
        public void ToggleMenu(PELMETRAComboButton menu)
        {
            if (gMain.Children.Contains(menu))
            {
                gMain.Children.Remove(menu);
            }
            else
            {
                gMain.AddChild(menu);
            }
        }

        /// <summary>
        /// Removes the menu only if it is a child of gMain; otherwise nothing happens.
        /// </summary>
        public void RemoveMenu(PELMETRAComboButton menu)
        {
            if (gMain.Children.Contains(menu))
            {
                gMain.Children.Remove(menu);
            }

        }

        private void BtnSkip_Clicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Pops the parent page; as an async void method, its callers cannot await the pop.
        /// </summary>
        public async void Close()
        {
            await ParentPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Click handler that starts or continues the session by awaiting Start.
        /// </summary>
        private async void BtnStart_Clicked(object sender, EventArgs e)
        {
            await Start();
        }

        /// <summary>
        /// Advances to the next sentence and shows one exercise for it, or shows the overview once
        /// past the last sentence; when no exercise can be built, it counts the failure and
        /// recurses to the following sentence.
        /// </summary>
        public async Task Start(int attempts = 0)
        {
            IsVisible = true;
            // Checked before every exercise, because each shown exercise increments the licensed
            // total.
            if (!Licensing.CanDoExercises)
            {
                ShowOverview();
                return;
            }
            Logger.LogMessage("Exercises Start");
            try
            {
                ExerciseBaseView vExercise = null;
                ExSentIdx += 1;
                // Example: with 5 sentences, the sixth call makes ExSentIdx 5 and shows the
                // overview; any later call returns without changing the view.
                if (ExSentIdx == SentencesToDo.Count)
                {
                    ShowOverview();
                    return;
                }
                else if( ExSentIdx > SentencesToDo.Count)
                {
                    return;
                }
                // A failure to set the title is logged and does not stop the exercise.
                try
                {
                    // Shows a 1-based counter, for example 2/5 when ExSentIdx is 1 out of five
                    // sentences.
                    ParentPage.Title = String.Format("{0}/{1} {2} Exercises", ExSentIdx + 1, SentencesToDo.Count, Annotation.TextTitle);
                }
                catch (Exception e) { Logger.LogException(e, Logger.LogType.Error, "Start"); }

                int sentIdx = SentencesToDo[ExSentIdx];

                // Sentences without any Hanzi entry get no attempt at all, so vExercise stays null
                // and they count as could-not-generate.
                if (Annotation.AnnSentences[sentIdx].Any(n => n.IsHanziEntry))
                {
                    int numTries = 0;
                    // Each type is tried at most once per sentence, because every dequeued type is
                    // enqueued again.
                    while(numTries < qExercises.Count)
                    {
                        Exercises exc = qExercises.Dequeue();
                        
                        switch (exc)
                        {
                            case Exercises.MatchSent:
                                // Matching takes the full original set as its pool, not the capped
                                // list.
                                GuessTranslationsView mtv = new GuessTranslationsView( sentIdx, 
                                                                                            OriginalSentencesToDo,
                                                                                    ParentPage);
                                if (mtv.CanDo)
                                {
                                    vExercise = mtv;
                                }
                                break;
                            case Exercises.MissingWordView:
                                // Vocabulary is gathered from the annotated sentences of the whole
                                // original set before the missing-word view is built.
                                List<MiniDictEntry> annSents = new List<MiniDictEntry>();
                                foreach (int idx in OriginalSentencesToDo)
                                {
                                    annSents.AddRange(Annotation.GetAnnSentence(idx));
                                }
                                List<MiniDictEntry> vocab = await TorlaDex.UI.VocabListAndHelpers.VocabPageViewModel.GetVocabList(annSents, false);

                                MissingWordView mwv = new MissingWordView(false, sentIdx, vocab,
                                                                            ParentPage);
                                if (mwv.CanDo)
                                {
                                    vExercise = mwv;
                                }
                                break;
                            case Exercises.AssembleSentenceView:
                                // Randomly picks the Hanzi or the Pinyin variant; only the chosen
                                // one is tried, and it is initialised only when CanDo holds.
                                if (Globals.GetRandomBool())
                                {
                                    AssembleHanziSentView asv = new AssembleHanziSentView(  sentIdx,
                                                                                            ParentPage );
                                    if (asv.CanDo)
                                    {
                                        await asv.Init();
                                        vExercise = asv;
                                    }
                                }
                                else
                                {
                                    AssemblePinyinSentView asv = new AssemblePinyinSentView(sentIdx,
                                                                                            ParentPage);
                                    if (asv.CanDo)
                                    {
                                        await asv.Init();
                                        vExercise = asv;
                                    }
                                }
                                break;

                            case Exercises.HanziTyping:

                                // Typing exercises have no CanDo check, so one is accepted
                                // whenever it is dequeued.
                                TypeSentencePage.ToType tp = TypeSentencePage.ToType.CharsFromChars;

                                if (Globals.GetRandomBool())
                                {
                                    tp = TypeSentencePage.ToType.CharsFromPinyin;
                                }

                                vExercise = new TypeSentencePage(sentIdx, tp, ParentPage);
                                break;

                            case Exercises.PinyinTyping:

                                vExercise = new TypeSentencePage(   sentIdx, 
                                                                    TypeSentencePage.ToType.PinyinFromChars, 
                                                                    ParentPage);
                                break;

                        }

                        // Re-enqueued before the success check, so the used type moves to the
                        // back: with [A, B, C], if A fails and B succeeds the queue becomes [C, A,
                        // B], and the next sentence starts with C.
                        qExercises.Enqueue(exc);

                        if (vExercise != null)
                            break;

                        numTries += 1;
                    }                    
                }

                if(vExercise != null)
                {
                    // OnContinue hands control back to this view; VExc_OnContinue unsubscribes and
                    // calls Start again.
                    vExercise.OnContinue += VExc_OnContinue;
                    
                    vExercise.VerticalOptions = LayoutOptions.FillAndExpand;
                    vExercise.HorizontalOptions = LayoutOptions.FillAndExpand;
                    // Rows and children are cleared so that the exercise becomes the only child of
                    // the grid.
                    gMain.Children.Clear();
                    gMain.RowDefinitions.Clear();
                    gMain.AddChild(vExercise);
                    

                    // Counted when the exercise is shown, before it is finished or skipped.
                    Licensing.IncrementTotalExerciseCount();
                }
                else
                {
                    CouldNotGenerateExCnt += 1;
                    if (ExSentIdx >= SentencesToDo.Count)
                    {
                        ShowOverview();
                        return;
                    }
                    // The recursion moves on to the next sentence because Start increments
                    // ExSentIdx first; a run of failing sentences nests one call per sentence.
                    await Start();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "Start");
            }
        }

        /// <summary>
        /// Picks the sentence at exSentIdx plus three more positions of SentencesToDo and records
        /// all four in matchSentenceDoneIndexes; it returns an initialised MatchTranslationsView
        /// when that view can be done, and null otherwise or on an exception.
        /// </summary>
        private async Task<MatchTranslationsView> GetMatchView(int exSentIdx, MatchTranslationsView.TextType type)
        {
            // Requires at least four positions beyond those already recorded; for example, 10
            // sentences allow a new set only while at most 6 are recorded.
            if (SentencesToDo.Count >= matchSentenceDoneIndexes.Count + 4)
            {
                try
                {
                    List<int> interval = new List<int>();
                    matchSentenceDoneIndexes.Add(exSentIdx);
                    interval.Add(SentencesToDo[exSentIdx]);
                    //take 3 other random sentences from the last ones
                    for (int i = 0; i < 3; i++)
                    {
                        // Draws a position up to the last index of SentencesToDo, passing the
                        // recorded positions as the second argument.
                        int rInt = Globals.GetRandomInt(SentencesToDo.Count - 1, matchSentenceDoneIndexes);
                        matchSentenceDoneIndexes.Add(rInt);
                        interval.Add(SentencesToDo[rInt]);
                    }

                    MatchTranslationsView mtv = new MatchTranslationsView(ParentPage);
                    await mtv.Init(interval, type);
                    if (mtv.CanDo)
                    {
                        return mtv;
                    }
                }
                catch (Exception e) { Logger.LogException(e, Logger.LogType.Error, "GetMatchView"); }
            }
            return null;
        }

        /// <summary>
        /// Tallies the outcome of the exercise that ended, detaches the handler and clears the grid
        /// before moving on.
        /// </summary>
        private async void VExc_OnContinue(object sender, EventArgs e)
        {
            ExerciseBaseView vSender = sender as ExerciseBaseView;
            if (vSender != null)
            {
                // A completed exercise counts as finished, and also as error-free only when its
                // ErrCnt is zero; a skipped one counts only as skipped.
                if (!vSender.Skipped)
                {
                    FinishedCnt += 1;
                    if (vSender.ErrCnt == 0)
                        FinishedWithoutErrorCnt += 1;
                }
                else
                    SkippedCnt += 1;

                vSender.OnContinue -= VExc_OnContinue;
                gMain.Children.Clear();
                vSender = null;
            }
            // Continues while both lists are non-empty; Start itself shows the overview once the
            // sentences are used up.
            if (ExercisesToDo.Count > 0 && SentencesToDo.Count > 0)
                await Start();
            else
                ShowOverview();
        }

        /// <summary>
        /// Shows the round's summary with buttons for another round, optional re-reading and
        /// closing, replacing gMain's children.
        /// </summary>
        public void ShowOverview()
        {
            ParentPage.Title = "Finished " + Annotation.TextTitle + " Exercises";

            Grid g = PELMETRAGrid.GetRowsGrid(GridLength.Star, GridLength.Auto, GridLength.Auto);

            
            // Example: 3 error-free results out of 5 finished give Finished, 3/5 and without
            // mistakes on separate lines.
            string resultText = String.Format(
                "Finished\r\n{0}/{1}\r\nwithout mistakes!", FinishedWithoutErrorCnt, FinishedCnt);
            // If nothing was finished or skipped, no exercise could be created; if only skips
            // occurred, all were skipped; the skip and failure counts are appended afterwards.
            if (SkippedCnt == 0 && FinishedCnt == 0)
            {
                resultText = @"Sorry, no exercises could be created for these sentences. Try reading more sentences first or enabling more types of exercises.";
            }
            else if (FinishedCnt == 0)
                resultText = @"Skipped all exercises";
            if (SkippedCnt > 0)
                resultText += String.Format(
                    "\r\n{0} skipped", SkippedCnt);
            if (CouldNotGenerateExCnt == 1)
            {
                resultText += "\r\nCould not generate exercise for 1 sentence";
            }
            else if (CouldNotGenerateExCnt > 1)
            {
                resultText += String.Format(
    "\r\nCould not generate exercises for {0} sentences", CouldNotGenerateExCnt);
            }

            var resultSpan = new Span() { Text = resultText, FontSize = 30 };
            PELMETRALabel lblResults = new PELMETRALabel()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            // Green when every finished exercise was error-free and red when none was; mixed
            // results such as 3/5 keep the default colour.
            if (FinishedWithoutErrorCnt == FinishedCnt && FinishedCnt > 0)
            {
                resultSpan.ForegroundColor = Color.Green;
            }
            else if (FinishedCnt > 0 && FinishedWithoutErrorCnt == 0)
            {
                resultSpan.ForegroundColor = Color.Red;
            }
            lblResults.FormattedText = new FormattedString();
            lblResults.FormattedText.Spans.Add(resultSpan);
            // The free-version counter is appended only without the exercises module and outside
            // the free period.
            if (!Licensing.HasModule(Modules.Exercises) && !Licensing.IsInFreePeriod)
            {
                lblResults.FormattedText.Spans.Add(
                    new Span() { Text= FreeItemsLeftText()});
            }
            
            g.AddChild(lblResults);

            PELMETRAButton btnMore = new PELMETRAMainMenuButton("More exercises", true);
            btnMore.Clicked += BtnMore_Clicked;
            g.AddChild(btnMore, 1);

            PELMETRAButton btnClose = new PELMETRAMainMenuButton("Continue reading", true);
            btnClose.Clicked += (o, e) =>
            {
                Close();
            };
            // Re-reading is offered only for a fixed sentence set, and in page mode only when the
            // interval spans more than one page; the re-read button then takes row 2, and an extra
            // auto row is added for the close button.
            if (!RandomExercises)
            {
                if (!Settings.FullPageMode || ExerciseSettings.ExerciseIntervalPage > 1)
                {
                    PELMETRAButton btnReRead = new PELMETRAMainMenuButton(Settings.FullPageMode ? "Re-read pages" : "Re-read sentences", true);
                    btnReRead.Clicked += BtnReRead_Clicked;
                    g.AddChild(btnReRead, 2);
                    g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    g.AddChild(btnClose, 3);
                }
                else
                {
                    g.AddChild(btnClose, 2);
                }
            }
            else
            {
                g.AddChild(btnClose, 2);
            }

            gMain.Children.Clear();
            gMain.AddChild(g); 
        }

        /// <summary>
        /// The remaining free count is TotalFreeExercises minus TotalExerciseCount; for example, 20
        /// and 15 give 5, preceded by two line breaks.
        /// </summary>
        public static string FreeItemsLeftText()
        {
            return String.Format("{0}{0}{1} exercises left in free version -{0}get the Exercises-Premium-Module for unlimited exercises", 
                "\r\n", (Licensing.TotalFreeExercises - Licensing.TotalExerciseCount));
        }

        /// <summary>
        /// Starts another round: Init(false) shows the tutorial toast again, and Start runs only if
        /// Init succeeded; without the licence, the premium message is shown instead.
        /// </summary>
        private async void BtnMore_Clicked(object sender, EventArgs e)
        {
            if (Licensing.CanDoExercises)
            {
                if (Init(false))
                {
                    await Start();
                }
            }
            else
            {
                await ParentPage.ShowPremiumMsg(Modules.Exercises, "Premium Feature");
            }
        }

        private void BtnReRead_Clicked(object sender, EventArgs e)
        {
            // Page mode moves back by the interval minus one page, clamped at 0; for example, page
            // 5 with an interval of 3 becomes page 3.
            if (Settings.FullPageMode)
            {
                Annotation.CurrPageIdx = Math.Max((Annotation.CurrPageIdx - ExerciseSettings.ExerciseIntervalPage) + 1, 0);
            }
            else
            {
                // Sentence mode steps back by the original set's size minus one; for example,
                // sentence 20 with 5 sentences becomes 16, and this value is not clamped.
                Annotation.CurrSentenceIdx = (Annotation.CurrSentenceIdx - OriginalSentencesToDo.Count) + 1;
            }
            // The position is moved first so that the callback sees it, and then the page is
            // closed.
            OnReread();
            Close();
        }
    }


}
