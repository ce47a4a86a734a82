/*
 * Runs a flashcard session page in two modes: Text mode studies items drawn from one SavedText,
 * and Review mode revisits learned items across texts. Start builds the matching item collection
 * off the UI thread. ShowFrontSide then repeatedly pulls the next item, wraps it in a view model
 * chosen by group (word, hanzi or radical) and renders it according to the Study, Test or
 * MultipleChoice setting. Answers flow through ProcessAnswer into the collection together with the
 * shared FCStats, and GoToNextWrapper then shows either the next card or the overview. The page
 * Title doubles as state: while it equals OVERVIEW_TITLE, the menu and back button behave as the
 * summary screen.
 */
using Xamarin.Forms;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Flashcards.Config;
using System.Threading.Tasks;
using System.Linq;
using TorlaDex.Model;
using TorlaDex.UI.Flashcards.Data;
using System;
using Plugin.Settings.Abstractions;
using TorlaDex.UI.SettingsPages;
using TorlaDex.UI.TextPageAndHelpers;
using TorlaDex.UI.MainMenuPages.Tutorial;

namespace TorlaDex.UI.Flashcards
{
    public class FCPage : PELMETRAContentPage
    {
        /// <summary>
        /// Backing field for VM. Each ShowFrontSide call replaces it, so every handler acts on the
        /// card currently shown.
        /// </summary>
        FlashcardViewModel _vm;

        /// <summary>
        /// Row 0 holds the card content (star height) and row 1 the footer with buttons or answer
        /// options. Each render step clears and refills this grid.
        /// </summary>
        protected PELMETRAGrid gMain = new PELMETRAGrid();
        /// <summary>
        /// Session counters, created in Init and created again in Start, so a restarted round (More
        /// or Review buttons) counts from zero. TotalCnt drives the title number and the
        /// session-length cutoff.
        /// </summary>
        private FCStats Stats { get; set; }
        /// <summary>
        /// Stays null in Review mode, because the parameterless constructor never sets it. It is
        /// read only where Mode is Text, or passed to CheckIfCanDoAndShowMsgIfNot, which skips its
        /// reading check for null.
        /// </summary>
        protected SavedText TheText { get; set; }
        private FCMode Mode { get; set; }
        /// <summary>
        /// Null until Start runs. OnAppearing relies on that, so coming back from the settings or
        /// feedback page does not restart the session.
        /// </summary>
        private FlashcardItemsCollection ItemColl { get; set; }
        /// <summary>
        /// Set the first time GetNext reports through its second tuple value that no new items
        /// remain.
        /// </summary>
        private bool _noMoreNewItemsMsgShown = false;

        /// <summary>
        /// Also a state marker: InitMenu and OnBackButtonPressed compare Title with it to tell the
        /// summary screen from an active card.
        /// </summary>
        private const string OVERVIEW_TITLE = "Finished Flashcard Session";

        #region Misc

        public FCPage(SavedText st) : base(true)
        {
            TheText = st;
            Mode = FCMode.Text;
            Init();
        }


        /// <summary>
        /// Review mode leaves TheText null, and text-specific paths check Mode before reading it.
        /// </summary>
        public FCPage() : base(true)
        {
            Mode = FCMode.Review;
            Init();
        }

        /// <summary>
        /// Shared setup for both constructors: a two-row grid, fresh stats, the busy indicator and
        /// the in-session menu. Items are not loaded here but in Start, triggered from OnAppearing.
        /// The busy indicator shown here stays up until Start's main-thread callback hides it.
        /// Failures are only logged.
        /// </summary>
        public void Init()
        {
            try
            {
                Title = "Flashcards";
                gMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                gMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Stats = new FCStats();
                Content = gMain;

                this.BackgroundColor = Settings.BackgroundColor;
                BusyIndicator.Show("Loading...");
                InitMenu(false);
            }
            catch(Exception e)
            {
                Logger.LogException(e,Logger.LogType.Error);
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected FlashcardViewModel VM
        {
            get
            {
                return _vm;
            }
            set
            {
                _vm = value;
            }
        }

        /// <summary>
        /// Pulls the next item from ItemColl and builds the view model for its group. Words whose
        /// key is longer than one character get WordFlashcardViewModel; single-character words and
        /// Hanzi both get HanziFlashcardViewModel. An exhausted collection, a group other than
        /// Hanzi, Words or Radicals, or an exception each yields null, and ShowFrontSide treats
        /// null as the end of the items.
        /// </summary>
        protected async Task<FlashcardViewModel> GetVM()
        {       
            FlashcardViewModel vm = null;

            try
            {
                // Item1 is the flashcard item, which is null once nothing is left; Item2 signals
                // that no new items remain.
                var nextItem = await ItemColl.GetNext();
                var flashcardItem = nextItem.Item1;

                if (nextItem.Item2 == true)
                {
                    if (_noMoreNewItemsMsgShown == false)
                    {
                        _noMoreNewItemsMsgShown = true;
                    }
                }

                if (flashcardItem == null)
                {
                    return null;
                }
               
                if (flashcardItem.Group == FlashcardGroups.Hanzi || flashcardItem.Group == FlashcardGroups.Words)
                {
                    var mde = Globals.MiniDict.GetEntry(flashcardItem.Key);
                    // The dictionary entry's data is loaded before a view model is built from it.
                    await mde.GetEntriesFromDB(true);

                    if (flashcardItem.Group == FlashcardGroups.Words && flashcardItem.Key.Length > 1)
                    {
                        vm = new WordFlashcardViewModel(mde, flashcardItem, this);
                    }
                    else
                    {
                        vm = new HanziFlashcardViewModel(mde, flashcardItem, this);
                    }
                   
                    // Multiple choice uses the grid layout and a three-step flow: the front
                    // question, then a center question after a correct answer, then the back.
                    if (FCSettings.FCType == FCSettings.FlashcardsType.MultipleChoice)
                    {
                        vm.MCGridMode = true; //easier and less error-prone 
                        vm.SidesType = FlashcardViewModel.SidesTypes.FrontCenterBack;
                    }
                }
                else if (flashcardItem.Group == FlashcardGroups.Radicals)
                {
                    // Takes the first radical display entry whose Item1 contains the key. First
                    // throws when nothing matches, and the catch below turns that into an error
                    // message and a null view model.
                    var radicalDef = Globals.CharAnalysis.Radicals4Display.First(n => n.Item1.Contains(flashcardItem.Key));
                    vm = new RadicalFlashcardViewModel(radicalDef, flashcardItem, this);
                    // Radicals in multiple choice skip the center step and go straight from front
                    // to back.
                    if (FCSettings.FCType == FCSettings.FlashcardsType.MultipleChoice)
                    {
                        vm.MCGridMode = true;
                        vm.SidesType = FlashcardViewModel.SidesTypes.FrontBack;
                    }
                }
            }
            catch (Exception ex)
            {
                await ShowErrorMessage(ex);
            }

            return vm;
        }
       
        protected async Task<View> GetFrontSide()
        {      
            return await GetContent(Sides.Front);
        }

        protected async Task<View> GetCenterSide()
        {
            return await GetContent(Sides.Center);
        }
       
        protected async Task<View> GetBackSide()
        {
            return await GetContent(Sides.Back);
        }

        /// <summary>
        /// Every side is rendered by the current VM. On failure the card shows a plain error label
        /// instead of passing the exception into the layout code.
        /// </summary>
        protected async Task<View> GetContent(Sides side)
        {
            try
            {
                return await VM.GetContent(side);
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error);
                return new PELMETRALabel("An error occurred");
            }
        }
      
        /// <summary>
        /// While a card is shown, leaving after at least one answered item shows a toast with the
        /// same summary the overview would show. On the overview screen nothing extra appears.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Title != OVERVIEW_TITLE)
            {
                if (Stats?.TotalCnt > 0)
                {
                    PELMETRAToast.Show($"{GetOverviewText(false)}");
                }
            }
            
            return base.OnBackButtonPressed();
        }

        #endregion

        #region Events and Options

        /// <summary>
        /// On first appearance with the tutorial flag set, the flag is cleared and the tutorial is
        /// pushed instead of starting. When the page appears again after the tutorial closes, the
        /// flag is false and ItemColl is still null, so the session starts then. Later appearances,
        /// such as returning from settings, find ItemColl set and do nothing.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Settings.ShowFCTutorial)
            {
                try
                {
                    Settings.ShowFCTutorial = false;
                    await Navigation.PushAsync(new TutorialPage(false, true, Tutorials.Flashcards, Tutorials.Undefined));
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error);
                }
            }
            else if (ItemColl == null)
            {
                await Start();
            }
        }

        /// <summary>
        /// Rebuilds the whole toolbar on each call. Title decides which set is used, so callers
        /// must set Title before calling. The overview gets the traditional/simplified switch,
        /// settings and feedback; a running session gets settings, feedback, end session, block and
        /// audio.
        /// </summary>
        private void InitMenu(bool isOverview = false)
        {
            try
            {
                // Opens the flashcard feedback page.
                var mResetStats = new PELMETRAMenuItem("report", "Feedback", async () =>
                  await Navigation.PushAsync(new FeedbackEmailPage (FeedbackType.Flashcards)), "");

                var mSettings = new PELMETRAMenuItem("mm_settings", "Settings",async () =>
                    await Navigation.PushAsync(new SettingsPage(false, false, false, true)));

                // Ends the session early by switching to the overview built from the current
                // stats.
                var mQuit = new PELMETRAMenuItem("exit", "End Session", async () =>
                    ShowOverview(false),
                "");


                // Marks the current item as blocked and saves it through the collection, then
                // moves on through GoToNextWrapper. That call shows the next card or the overview.
                var mBlock = new PELMETRAMenuItem("block", "Block Word", async () =>
                {
                    VM.FCItem.Blocked = true;

                    if (KnownWordsList.DefInst.IsInListSync(VM.FCItem.Key) == true)
                    {
                        // The user is asked only when the item is also in the known-words list.
                        // Declining keeps it in that list while still blocking it for flashcards.
                        var result = await DisplayAlert("Warning", "This item is in your known list. Do you want to remove it?", "OK", "Cancel");
                        if (result == true)
                        {
                            await KnownWord.RemoveFromList(VM.FCItem.KeyTrad, VM.FCItem.KeySimpl);
                        }
                    }

                    VM.FCItem.Blocked = true;
                    await ItemColl.Save(VM.FCItem);

                    PELMETRAToast.Show($"{VM.FCItem.Key} was removed from your study list");
                    await GoToNextWrapper();
                }, "")
                { ShowIconInHeaderDefaultVal = Globals.OnAndriod };

                // Toggles automatic audio, then rebuilds the menu so the icon, audio_white or
                // audio_white_off, matches the new state.
                var mSound = new PELMETRAMenuItem("autoplay", FCSettings.PlayAudio ? "Audio" : "Audio", () =>
                {
                    try
                    {
                        FCSettings.PlayAudio = !FCSettings.PlayAudio;

                        if (FCSettings.PlayAudio == true)
                        {
                            PELMETRAToast.Show("Audio will be played when showing solution\nTap word/character to play again");
                        }
                        else
                        {
                            PELMETRAToast.Show("Audio will not played automatically\nTap word/character to play audio when showing solution");
                        }
                        InitMenu();
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, Logger.LogType.Error);
                    }
                }, FCSettings.PlayAudio ? "audio_white.png" : "audio_white_off.png")
                { ShowIconInHeaderDefaultVal = Globals.OnAndriod };

                if (Title == OVERVIEW_TITLE)
                {
                    var mTradOrSimpl = new PELMETRATradSimplMenuItem(this, async () => await SwitchDictionary());

                    InitMenu(mTradOrSimpl, mSettings, mResetStats);
                }
                else
                {
                    InitMenu(mSettings, mResetStats, mQuit, mBlock, mSound);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error);
            }
        }

        #region Show & Start

        /// <summary>
        /// Builds a fresh item collection and fresh stats for the current Mode, then shows the
        /// first card. Annotation work runs on a background thread. Table creation and list loading
        /// are deferred through HSK.ExecuteOnFinishedLoading, and all UI changes go back through
        /// ThreadHelper.DoOnMainThread. The overview buttons also call this to begin another round.
        /// </summary>
        private async Task Start()
        {
            InitMenu(false);

            await Task.Run(async () =>
            {
                try
                {
                    if (Mode == FCMode.Text)
                    {
                        // Re-annotates only when the shared annotation holds a different text. It
                        // then moves the annotation to where the user stopped reading, because the
                        // overview text reads Annotation's current sentence index.
                        if (Annotation.SavedText == null || Annotation.SavedText.ID != TheText.ID)
                        {
                            await Annotation.AnnotateText(true, false, TheText, true);
                        }
                        Annotation.SetCurrPositionViaCharIndex(TheText.CurrPosCharIdx, TheText.FinishedReading);

                        ItemColl = new TextFlashcardItemsCollection(TheText);
                    }
                    else 
                    {
                        ItemColl = new ReviewFlashcardItemsCollection();
                    }

                    // Reset so that a restarted round counts from zero.
                    Stats = new FCStats();

                    HSK.ExecuteOnFinishedLoading(async () =>
                    {
                        // Order matters: the table must exist before InitList fills the item list.
                        await ItemColl.CreateTable();
                        await ItemColl.InitList();
     
                        ThreadHelper.DoOnMainThread(async () =>
                        {
                            BusyIndicator.Hide();

                            // Five or fewer review items count as too few to review. The overview
                            // then shows an explanation instead of cards, worded by whether all
                            // items or only starred ones are shown.
                            if (Mode == FCMode.Review && ItemColl.Items.Count <= 5)
                            {
                                string msg;
                                if (FCSettings.Review.ItemsToShow == FCSettings.ShowItemsMode.All)
                                {
                                    msg = "This is for reviewing words you've already learned. Please learn a few more words first. You can do this while reading (remove an items from the vocab list), or via flashcards for the text you're reading (tap the icon on the right side in the text-list)";
                                }
                                else
                                {
                                    msg = "You've chosen to review only starred words, but you starred very few words. Please either star more words or change your settings (in Flashcard Settings=>Review=>Items to show).";
                                }
                                ShowOverview(false, msg);

                            }
                            else
                            {
                                
                                if (Mode == FCMode.Review)
                                {
                                    PELMETRATutorialToast.ShowLong("FCIntroReview", "This is for reviewing all the words you've already learned - unlike the flashcards for each individual text, where you learn new words!");
                                }
                                else
                                {
                                    PELMETRATutorialToast.ShowLong("FCIntroText", "This is for learning the vocab from this text - for reviewing what you've already learned across all texts, use \"Review Flashcards\"!");
                                }
                                await ShowFrontSide();
                            }
                        });
                    });
                }
                catch (Exception e)
                {
                    await ShowErrorMessage(e);
                }
            });
        }

        /// <summary>
        /// Replaces the card with the summary screen. Title must be set first, because InitMenu and
        /// OnBackButtonPressed read it. allKnown is true when the collection ran out or the user
        /// may not continue, and it changes both the advice text and whether the "More flashcards
        /// for this text" button appears.
        /// </summary>
        protected void ShowOverview(bool allKnown, string msg = null)
        {
            try
            {
                Title = OVERVIEW_TITLE;
                InitMenu();

                gMain.Children.Clear();
                gMain.RowDefinitions.Clear();
                gMain.AddRows(GridLength.Star, GridLength.Auto, GridLength.Auto);

                var lOverview = new PELMETRALabel { TotallyCentered = true, FontSize = 20 };
                gMain.AddChild(lOverview);

                if (msg != null)
                {
                    lOverview.Text = msg;
                    // A message screen gets no stats and no buttons.
                    return;
                }
             
                lOverview.FormattedText = GetOverviewText(allKnown);

                var lReviewText = "More review flashcards";

                // The "More flashcards for this text" button goes in row 1, only in Text mode and
                // only when items remain. The review button always goes in row 2.
                if (!allKnown && Mode == FCMode.Text)
                {
                    var btnMore = new PELMETRAMainMenuButton("More flashcards for this text");
                    btnMore.Clicked += BtnMore_Clicked;
                    gMain.AddChild(btnMore,1);                    
                }

                // Review mode continues reviewing; Text mode offers to switch over to review.
                if (Mode == FCMode.Text)
                {
                    lReviewText = "Do review flashcards";
                }

                var btnReview = new PELMETRAMainMenuButton(lReviewText);
                btnReview.Clicked += BtnReview_Clicked;
                gMain.AddChild(btnReview, 2);
            }
            catch (Exception e)
            { 
                ShowErrorMessage(e);
            }
        }


        /// <summary>
        /// Switches the page to Review mode and starts a new round, which builds its own
        /// ReviewFlashcardItemsCollection. Without a flashcard licence the premium message is shown
        /// instead.
        /// </summary>
        private async void BtnReview_Clicked(object sender, EventArgs e)
        {
            if (Licensing.CanDoFlashcards == true)
            {
                ItemColl = new ReviewFlashcardItemsCollection();
                Mode = FCMode.Review;
                await Start();
            }
            else
            {
                await ShowPremiumMsg(Modules.Flashcards, "Premium Feature");
                return;
            }
        }

        /// <summary>
        /// Starts another round with the same Mode and text, after the same licence check.
        /// </summary>
        private async void BtnMore_Clicked(object sender, EventArgs e)
        {
            if (Licensing.CanDoFlashcards == true)
            {
                await Start();
            }
            else
            {
                await ShowPremiumMsg(Modules.Flashcards, "Premium Feature");
                return;
            }
        }

        /// <summary>
        /// Builds the summary as three spans: the score, a caption, then counts and advice. All
        /// correct in a non-empty session is green (10/10), none correct is red (0/10), and
        /// anything else (7/10) keeps the normal text colour. With no answered items the score span
        /// is left out and the caption reads "No more Flashcards". Exceptions are logged, and
        /// whatever spans were already added are returned.
        /// </summary>
        private FormattedString GetOverviewText(bool allKnown)
        {
            var fs = new FormattedString();
            try
            {
                var firstLineText = "";
                var color = Settings.TextColor;
                if (Stats.CorrectCnt == Stats.TotalCnt && Stats.TotalCnt > 0)
                {
                    color = Color.Green;
                }
                else if (Stats.CorrectCnt == 0 && Stats.TotalCnt > 0)
                {
                    color = Color.Red;
                }

                if (Stats.TotalCnt > 0)
                {
                    fs.Spans.Add(new Span
                    {
                        Text = $"{Stats.CorrectCnt}/{Stats.TotalCnt}",
                        FontSize = 50,
                        ForegroundColor = color
                    });
                    firstLineText = "\r\ncorrect answers\r\n";
                }
                else //means no words checked, i.e. didn't do anything in this session
                {
                    firstLineText = "No more Flashcards\r\n";
                }

                fs.Spans.Add(new Span
                {
                    Text = firstLineText,
                    FontSize = 30,
                    ForegroundColor = color
                });

                // Known-list changes, e.g. 3 set known and 1 set unknown reads "3 words and
                // characters were added to your known lists and 1 were removed.". Unknown changes
                // alone get a sentence of their own.
                var lineCount = "";
                if (Stats.CntSetKnown > 0)
                {
                    lineCount += $"\r\n{Stats.CntSetKnown} words and characters were added to your known lists";
                    if (Stats.CntSetUnknown > 0)
                    {
                        lineCount += $" and {Stats.CntSetUnknown} were removed.";
                    }
                    else
                    {
                        lineCount += ".";
                    }
                }
                else if (Stats.CntSetUnknown > 0)
                {
                    lineCount += $"\r\n{Stats.CntSetUnknown} words and characters were removed from your known lists.";
                }

                if(Mode == FCMode.Text)
                {
                    // Start always pairs Text mode with TextFlashcardItemsCollection, so the cast
                    // matches here. idx is compared below with the current reading sentence.
                    var idx = (ItemColl as TextFlashcardItemsCollection).AddedWordsUpToSentIdx;

                    // When everything is known, the advice depends on whether the reader is at or
                    // past the last sentence (the whole text is known) or earlier, and on whether
                    // only starred items are studied.
                    if (allKnown)
                    {
                        if (FCSettings.Text.ItemsToShow == FCSettings.ShowItemsMode.All)
                        {
                            if (Annotation.CurrSentenceIdx >= Annotation.Sentences.Length - 1)
                            {
                                lineCount += "\r\nCongratulations! You already know all items in this text. Use \"Review Flashcards\" to review what you've learned!";
                            }
                            else
                            {
                                lineCount += "\r\nYou now know all the items up to the current point! Please read some more before you do more flashcards for this text. For reviewing what you've already learned please do review-flashcards.";
                            }
                        }
                        else
                        {
                            if (Annotation.CurrSentenceIdx >= Annotation.Sentences.Length - 1)
                            {
                                lineCount += "\r\nCongratulations! You already know all starred items in this text. You're currently only studying starred items - you can change this in the settings.";
                            }
                            else
                            {
                                lineCount += "\r\nYou now know all starred items up to the current point! You're currently only studying starred items - you can change this in the settings.";
                            }
                        }
                    }
                    else if (idx >= Annotation.CurrSentenceIdx && FCSettings.Text.OnlyAddItemsUpToCurrPos == true)
                    {
                        lineCount += "\r\nYou've studied flashcards for all sentences up to your current reading position. We recommend reading some more before you do more flashcards for this text.";
                    }
                    else
                    {
                        // Indices are zero-based but shown one-based: idx 4 with CurrSentenceIdx 9
                        // reads "up to no. 5" and "sentence no. 10".
                        lineCount += $"\r\nYou've studied flashcards for sentences up to no. {idx + 1} - your current reading position is sentence no. {Annotation.CurrSentenceIdx + 1}.";
                    }
                }

                // Free-version users outside the free period also see how many free cards remain.
                if (Licensing.HasModule(Modules.Flashcards) == false && Licensing.IsInFreePeriod == false)
                {
                    lineCount += FreeItemsLeftText();
                }

                fs.Spans.Add(new Span
                {
                    Text = lineCount,
                    FontSize = 17,
                    ForegroundColor = Settings.TextColor
                });
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error);
            }

            return fs;
        }

        /// <summary>
        /// Remaining free cards are FreeFlashcards minus TotalFlashcardCount, e.g. 50 - 12 gives
        /// 38. GoToNextWrapper raises the count each time it moves on.
        /// </summary>
        private static string FreeItemsLeftText()
        {
            return "\r\n\r\n" +
                   $"{Licensing.FreeFlashcards - Licensing.TotalFlashcardCount} flashcards left in free version -" + "\r\n" +
                   $"get Flashcards-Premium-Module for unlimited flashcards";
        }

        /// <summary>
        /// Renders the next card. Because the title uses TotalCnt + 1, after 3 answered cards with
        /// SessionLength 20 it reads "4 of 20 Review", or "4 of 20 " followed by the text title. A
        /// null VM ends in ShowOverview(true), and reaching the session length ends in
        /// ShowOverview(false).
        /// </summary>
        protected async Task ShowFrontSide()
        {
            try
            {
                var title = $"{Stats.TotalCnt+1} of {FCSettings.SessionLength} ";
                if(Mode == FCMode.Review)
                {
                    title += "Review";
                }
                else
                {                    
                    title += TheText.Title;                        
                }
                Title = title;

                gMain.Children.Clear();
                // Columns and rows are cleared too, because the overview and earlier cards define
                // their own layouts.
                gMain.ColumnDefinitions.Clear();
                gMain.RowDefinitions.Clear();

                VM = await GetVM();

                if (VM == null)
                {
                    ShowOverview(true);
                    return;
                }
                else if (Stats.TotalCnt == Config.FCSettings.SessionLength)
                {
                    ShowOverview(false);
                    return;
                }

                gMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star});
                gMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var slFooter = new StackLayout();             

                // Parsed as Study || (IsNewItem && Mode != Review). In Study mode, and for new
                // items outside Review, the back side is shown at once, the item is recorded as
                // correctly answered, and only a Next button follows.
                if (FCSettings.FCType == FCSettings.FlashcardsType.Study || VM.FCItem.IsNewItem && Mode != FCMode.Review)
                {
                    gMain.AddChild(new ScrollView { Content = await GetBackSide() });
                    await ProcessNewItemAnswer();
                    await GetBackSideFooter(slFooter, false);
                    PlayIfAppropriate();
                   
                }
                else if (FCSettings.FCType == FCSettings.FlashcardsType.Test)
                {
                    slFooter.BackgroundColor = Globals.DS_BLUE;                    
                    gMain.AddChild(new ScrollView { Content = await GetFrontSide() });
                    slFooter.AddChild(new PELMETRALabel(" ") { TextColor = Color.White, HorizontalOptions = LayoutOptions.Center});
                    var footerGrid = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Star);
                    footerGrid.BackgroundColor = Globals.DS_BLUE;
                    var btnFlip = new PELMETRAButton { Text = "Show" };
                    SetButtonStyle(btnFlip);
                    btnFlip.Clicked += btnFlip_Clicked;
                    footerGrid.AddChildInCol(btnFlip, 1);
                    slFooter.AddChild(footerGrid);
                }
                else if (FCSettings.FCType == FCSettings.FlashcardsType.MultipleChoice)
                {
                    slFooter.BackgroundColor = Globals.DS_BLUE;
                    gMain.VerticalOptions = LayoutOptions.FillAndExpand;
                    gMain.AddChild(new ScrollView { Content = await GetFrontSide() });
                    slFooter.AddChild(await GetMCFooter(Sides.Front));    
                }

                gMain.AddChildInRow(slFooter, 1);
               
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error);
            }
            
        }

        /// <summary>
        /// Builds the footer for one step of the multiple-choice flow. Front and Center ask the
        /// view model for a fresh option set and lay the buttons out in a two-by-two grid. Back
        /// records the answer through ProcessAnswer and adds the result and the Next button. A
        /// failure is logged, and the partly filled layout is returned.
        /// </summary>
        private async Task<StackLayout> GetMCFooter(Sides side)
        {
            var slOptions = new StackLayout();
            try
            {
                if (side == Sides.Front || side == Sides.Center)
                {
                    await VM.InitMultipleChoiceOptions(side);
                    slOptions.Padding = new Thickness(2);
                    slOptions.BackgroundColor = Globals.DS_BLUE;

                    // With several correct options, the user is told how many to pick.
                    if (VM.MCCorrectIndices.Count > 1)
                    {
                        slOptions.AddChild(new Label { Text = $"Select {VM.MCCorrectIndices.Count} correct answers", TextColor = Color.White });
                    }

                    var width = GridLength.Star;
                    var grid = PELMETRAGrid.GetGrid(new GridLength[] {width, width }, new GridLength[] {GridLength.Star, GridLength.Star});
                    grid.BackgroundColor = Globals.DS_BLUE;
                    
                    var useGrid = true;
                    for (int i = 0; i < VM.MultipleChoiceOptions.Count; i++)
                    {
                        var btnOpt = new PELMETRAFlashcardButton(VM.MultipleChoiceOptions[i], VM.MCCorrectIndices.Contains(i));
                        SetButtonStyle(btnOpt);
                        // A C# for-loop variable is shared across iterations, so each handler
                        // captures this copy. Without it, every button would report the final
                        // value of i.
                        var idx = i;
                        btnOpt.PELMETRAClicked += async (o, e) =>
                        {
                            VM.SelectedAnswerIndex = idx;
                            // Once the count in SelectedAnswerIndices matches the number of
                            // correct options, the card moves on after the button's auto-disable
                            // interval. FrontBack cards, or a pick made on the center step, go to
                            // the back side; a FrontCenterBack front goes to the center step.
                            if(VM.SelectedAnswerIndices.Count == VM.MCCorrectIndices.Count)//also do this if selected only a part of the correct options
                            {
                                Globals.StartDelayed(async ()=> { 
                                    if (VM.SidesType == FlashcardViewModel.SidesTypes.FrontBack || side == Sides.Center)
                                    {
                                        await ShowBackSide();
                                    }
                                    else
                                    {
                                        await ShowCenterSide();
                                    }
                                },btnOpt.AutoDisableReEnableIntervalMS);
                                
                            }
                            else
                            {
                                // Until enough options are chosen, the tapped button turns green
                                // or red to show whether that pick was right.
                                var btn2 = (o as Button);
                                btn2.BackgroundColor = VM.MCCorrectIndices.Contains(idx) ? Color.Green : Color.Red;
                            }
                        };

                        // Font size follows key length: 1 character gives 40, 2 give 35, longer
                        // keys 30. The center step scales this by 0.7, so 40 becomes 28. On other
                        // steps, keys over 4 characters drop to 20.
                        if (VM.MCGridMode == true)
                        {
                            if (VM.Key.Length == 1)
                            {
                                btnOpt.FontSize = 40;
                            }
                            else if (VM.Key.Length == 2)
                            {
                                btnOpt.FontSize = 35;
                            }
                            else
                            {
                                btnOpt.FontSize = 30;
                            }

                            if(side == Sides.Center)
                            {
                                btnOpt.FontSize *= 0.7;
                            }
                            else if(VM.Key.Length > 4)
                            {
                                btnOpt.FontSize = 20;                                
                            }

                            btnOpt.HeightRequest = 75;
                        }

                        if (useGrid)
                        {
                            // Column is i % 2; row is 0 for the first two options and 1 after
                            // that. Indices 0, 1, 2, 3 land at (0,0), (1,0), (0,1), (1,1).
                            grid.AddChild(btnOpt, i % 2, i > 1 ? 1 : 0);
                        }
                        else
                        {
                            slOptions.AddChild(btnOpt);
                        }
                    }

                    if (useGrid)
                    {
                        slOptions.AddChild(grid);
                    }
                }
                else if (side == Sides.Back)
                {
                    // This is where a multiple-choice answer is recorded, using the view model's
                    // verdict.
                    await ProcessAnswer(VM.CorrectAnswer, Stats);
                    await GetBackSideFooter(slOptions, true);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error);
            }
           
            return slOptions;
        }

        /// <summary>
        /// Adds the optional result area and the Next button to sl. With showResult, the result
        /// label is stacked with an undo link whenever GetUndoOptions returns one.
        /// </summary>
        private async Task GetBackSideFooter(StackLayout sl, bool showResult)
        {
           try 
            { 
                var gResult = PELMETRAGrid.GetColumnsGrid(GridLength.Star);
                if (showResult)
                {
                    var ll = GetUndoOptions();
                    if (ll != null)
                    {
                        var slRes = new StackLayout();
                        slRes.AddChild(await GetResultLabel());
                        ll.HorizontalOptions = LayoutOptions.Center;
                        ll.HorizontalTextAlignment = TextAlignment.Center;
                        slRes.AddChild(ll);
                        gResult.AddChild(slRes);
                    }
                    else
                    {
                        gResult.AddChild(await GetResultLabel());
                    }
                   
                    sl.AddChild(gResult);
                }
                          
                var btnNext = new PELMETRAButton("Next", false);
                SetButtonStyle(btnNext);
                btnNext.Margin = new Thickness(0, 3, 0, 0);
                btnNext.Clicked += BtnNext_Clicked;
                var sl2 = new StackLayout { BackgroundColor= Globals.DS_BLUE, Margin= new Thickness(0) };
                sl2.AddChild(btnNext);
                sl.AddChild(sl2);
            }
            catch (Exception e)
            {
                ShowErrorMessage(e);
            }
        }
       
        /// <summary>
        /// Offers an undo link when this answer has just changed a known list. That is a correct
        /// answer whose key is the last word or character set known, or a wrong answer whose key is
        /// the last one set unknown. Undo reverses the list change and resets CorrectAnswersCount
        /// to 1 or to KnownTreshold. If both the word and the character checks match, the character
        /// link replaces the word link. Returns null when nothing applies.
        /// </summary>
        private PELMETRASimpleLinkLabel GetUndoOptions()
        {
            PELMETRASimpleLinkLabel ll = null;
            try
            {
                // The lambda captures the variable ll rather than its current null value. When an
                // undo later runs, it therefore hides the link label created below.
                var undoneMsg = new Action(() =>
                {
                    PELMETRAToast.Show("The changes were undone");
                    ll.IsVisible = false;
                });

                if (VM.CorrectAnswer)
                {
                    // LastOrDefault gives null on an empty list, which does not match a non-null
                    // key.
                    var lastWord = Stats.WordsSetKnown.LastOrDefault();
                    if (VM.Key ==  lastWord)
                    {
                        Func<Task> undoNewlyKnownWord = async () =>
                        {
                            try
                            {
                                await KnownWord.RemoveFromList(VM.Mde.KeyTrad, VM.Mde.KeySimpl);
                                VM.FCItem.CorrectAnswersCount = 1;
                                Stats.WordsSetKnown.Remove(VM.Key);
                                Stats.CntSetKnown--;
                                undoneMsg();
                            }
                            catch (Exception e)
                            {
                                Logger.LogException(e, Logger.LogType.Error);
                            }
                        };
                        ll = new PELMETRASimpleLinkLabel("Added to known list. Tap to undo.", undoNewlyKnownWord);
                    }

                    var lastChar = Stats.CharsSetKnown.LastOrDefault();
                    if (VM.Key == lastChar.ToString())
                    {
                        Func<Task> undoNewlyKnowChar = async () =>
                        {
                            try
                            {
                                await Settings.RemoveKnownChar(VM.Key);
                                VM.FCItem.CorrectAnswersCount = 1;
                                Stats.CharsSetKnown.Remove(lastChar);
                                Stats.CntSetKnown--;
                                undoneMsg();
                            }
                            catch (Exception e)
                            {
                                Logger.LogException(e, Logger.LogType.Error);
                            }
                        };
                        ll = new PELMETRASimpleLinkLabel("Added to known list. Tap to undo.", undoNewlyKnowChar);
                    }
                }
                else
                {
                    var lastWord = Stats.WordsSetUnknown.LastOrDefault();
                    if (VM.Key == lastWord)
                    {
                        // The item's source sentence is stored with the re-added known word. A
                        // negative SentIdx leaves it as an empty string.
                        var sent = "";
                        if (VM.FCItem.SentIdx >= 0)
                        {
                            sent = Annotation.Sentences[VM.FCItem.SentIdx];
                        }
                       
                        Func<Task> undoNewlyUnknownWord = async () =>
                        {
                            try
                            {
                                var kw = new KnownWord(VM.Mde.KeyTrad, VM.Mde.KeySimpl, sent);
                                await kw.AddToList(true);
                                VM.FCItem.CorrectAnswersCount = Config.FCSettings.KnownTreshold;
                                Stats.CntSetUnknown--;
                                undoneMsg();
                            }
                            catch (Exception e)
                            {
                                Logger.LogException(e, Logger.LogType.Error);
                            }
                        };
                        ll = new PELMETRASimpleLinkLabel("Removed from known list. Tap to undo.", undoNewlyUnknownWord);
                    }

                    var lastChar = Stats.CharsSetUnknown.LastOrDefault();
                    if (VM.Key == lastChar.ToString())
                    {
                        Func<Task> undoNewlyUnknownChar = async () =>
                        {
                            try
                            {
                                await Settings.AddKnownChar(VM.Key);
                                VM.FCItem.CorrectAnswersCount = Config.FCSettings.KnownTreshold;
                                Stats.CntSetUnknown--;
                                undoneMsg();
                            }
                            catch (Exception e)
                            {
                                Logger.LogException(e, Logger.LogType.Error);
                            }
                        };
                        ll = new PELMETRASimpleLinkLabel("Removed from known list. Tap to undo.", undoNewlyUnknownChar);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error);
            }
            
            return ll;
        }

        /// <summary>
        /// Speaks the entry only when automatic audio is on and the item is Hanzi or Words, the
        /// groups built from dictionary entries; radicals stay silent. Any audio already playing is
        /// stopped first.
        /// </summary>
        private void PlayIfAppropriate()
        {
            try
            {
                if (FCSettings.PlayAudio == true)
                {
                    if (VM.FCItem.Group == FlashcardGroups.Hanzi || VM.FCItem.Group == FlashcardGroups.Words)
                    {
                        Audio.StopPlaying();
                        VM.Mde.Speak(this);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error);
            }
        }

        /// <summary>
        /// Describes a multiple-choice result. A single wrong pick reads "Wrong. You answered X".
        /// With several picks, the selections are split into a correct list and a wrong list. It
        /// must run before ShowBackSide or ShowCenterSide clears SelectedAnswerIndices.
        /// </summary>
        private async Task<Label> GetResultLabel()
        {
            Label lblRes = new Label { FontSize = 20, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions=LayoutOptions.Center };
            try
            { 
                if (VM.CorrectAnswer == true)
                {
                    lblRes.TextColor = Color.Green;
                    lblRes.Text = "Correct!";
                }
                else
                {
                    if (VM.SelectedAnswerIndices.Count == 1)
                    {
                        lblRes.TextColor = Color.Red;
                        lblRes.Text = "Wrong. You answered " + VM.MultipleChoiceOptions[VM.SelectedAnswerIndices.Last()];
                    }
                    else
                    {
                        var correct = "";
                        var wrong = "";
                        foreach(var idx in VM.SelectedAnswerIndices)
                        {
                            if (VM.MCCorrectIndices.Contains(idx))
                            {
                                correct += VM.MultipleChoiceOptions[idx] + ", ";
                            }
                            else
                            {
                                wrong += VM.MultipleChoiceOptions[idx] + ", ";
                            }
                        }

                        // Trimming spaces and then commas turns "a, b, " into "a, b". A list with
                        // no ", " left gets the singular heading.
                        correct = correct.Trim(' ').Trim(',');
                        var fs = new FormattedString();
                        var correctAnswerText = "Correct answers: ";
                        if(!correct.Contains(", "))
                        {
                            correctAnswerText = "Correct answer: "; //not necessarily exactly one answer correct   
                        }
                        wrong = wrong.Trim(' ').Trim(',');
                        var wrongAnswerText = "Wrong answers: ";
                        if (!wrong.Contains(", "))
                        {
                            wrongAnswerText = "Wrong answer: ";
                        }
                        fs.Spans.Add(new Span { Text = correctAnswerText, ForegroundColor = Color.Green});
                        fs.Spans.Add(new Span { Text = correct + "\r\n", ForegroundColor = Settings.TextColor});
                        fs.Spans.Add(new Span { Text = wrongAnswerText, ForegroundColor = Color.Red });
                        fs.Spans.Add(new Span { Text = wrong, ForegroundColor = Settings.TextColor });
                        lblRes.FormattedText=fs;
                    }
                }
            }
            catch(Exception e)
            {
                await ShowErrorMessage(e);
            }
            
            return lblRes;
        }

        /// <summary>
        /// A new item shown for the first time counts as a correct answer. Its recent-answer
        /// history and dates are cleared before that answer is recorded.
        /// </summary>
        private async Task ProcessNewItemAnswer()
        {
            try
            {                
                if (ItemColl.CurrItem.IsNewItem == true)
                {
                    ItemColl.RecentAnswers.Clear();
                    ItemColl.RecentAnswerDates.Clear();

                    await ProcessAnswer(true, Stats);
                }
            }
            catch (Exception e)
            {
                await ShowErrorMessage(e);
            }
        }

        private async void BtnNext_Clicked(object sender, EventArgs e)
        {
            try
            {
                await GoToNextWrapper();
            }
            catch(Exception ex)
            {
                await ShowErrorMessage(ex);
            }
        }
        
        /// <summary>
        /// Second step of a FrontCenterBack card. A correct front answer shows the center side with
        /// a new option set. A wrong one jumps to the back side, where GetMCFooter(Back) records
        /// the wrong answer.
        /// </summary>
        protected async Task ShowCenterSide()
        {
            try
            {
                gMain.Children.Clear();
                
                if (VM.CorrectAnswer)
                {
                    gMain.AddChild(new ScrollView { Content = await GetCenterSide() });
                }
                else
                {
                    gMain.AddChild(new ScrollView { Content = await GetBackSide() });
                    PlayIfAppropriate();
                }
                
                if (FCSettings.FCType == FCSettings.FlashcardsType.MultipleChoice)
                {
                    gMain.AddChildInRow(await GetMCFooter(VM.CorrectAnswer ? Sides.Center : Sides.Back), 1);
                }

                // Cleared only after the footer has read the selections, so the next step counts
                // picks from zero.
                VM.SelectedAnswerIndices.Clear();
            }
            catch (Exception e)
            {
                await ShowErrorMessage(e);
            }
        }

        /// <summary>
        /// Final step of a card. Multiple choice records the answer and adds the result and Next
        /// button through GetMCFooter(Back). Test mode asks "Did you answer correctly?" with No in
        /// column 0 and Yes in column 1, and each button records the answer and moves on.
        /// </summary>
        protected async Task ShowBackSide()
        {
            try
            {
                gMain.Children.Clear();

                gMain.AddChild(new ScrollView { Content = await GetBackSide() });

                if (FCSettings.FCType == FCSettings.FlashcardsType.MultipleChoice)
                {
                    gMain.AddChildInRow(await GetMCFooter(Sides.Back), 1);
                }
                else
                {
                    var slFooter = new StackLayout();
                    slFooter.BackgroundColor = Globals.DS_BLUE;
                    slFooter.AddChild(new PELMETRALabel("Did you answer correctly?") { TextColor = Color.White, HorizontalOptions = LayoutOptions.Center });
                    var footerGrid = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Star);
                    var btnNo = new PELMETRAButton("No", false);
                    var btnYes = new PELMETRAButton("Yes", false);
                    
                    SetButtonStyle(btnNo);
                    SetButtonStyle(btnYes);

                    btnYes.Clicked += BtnYes_Clicked;
                    btnNo.Clicked += BtnNo_Clicked;
                  
                    footerGrid.AddChild(btnNo);
                    footerGrid.AddChildInCol(btnYes, 1);
                    slFooter.AddChild(footerGrid);


                    gMain.AddChildInRow(slFooter, 1);
                }

                VM.SelectedAnswerIndices.Clear();
                PlayIfAppropriate();

            }
            catch (Exception e)
            {
                await ShowErrorMessage(e);
            }
        }

        /// <summary>
        /// Multiplies the button's current height by 1.3 and font size by 1.5, so each further call
        /// on the same button enlarges it again. Margins are replaced, not added to.
        /// </summary>
        private void SetButtonStyle(PELMETRAButton btn, double marginTop = 0, double marginBottom = 0)
        {            
            btn.HeightRequest *= 1.3;
            btn.FontSize *= 1.5;
            btn.Margin = new Thickness(0, marginTop, 0, marginBottom);
        }
        
        #endregion

        #endregion

        #region Events and Processing

        private async void btnFlip_Clicked(object sender, EventArgs e)
        {
            await ShowBackSide();
        }

        private async void BtnNo_Clicked(object sender, EventArgs e)
        {
            await ProcessAnswer(false, Stats);
            await GoToNextWrapper();
        }

        private async void BtnYes_Clicked(object sender, EventArgs e)
        {
            await ProcessAnswer(true, Stats);
            await GoToNextWrapper();
        }

        /// <summary>
        /// Every answer goes through ItemColl.UpdateCurrItem, which receives the shared Stats.
        /// Failures are logged, and the session continues.
        /// </summary>
        protected async Task ProcessAnswer(bool correct, FCStats stats)
        {
            try
            {
               await ItemColl.UpdateCurrItem(correct, stats);                
            }
            catch(Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error);
            }
        }

        /// <summary>
        /// Advances after an answer or a block. A full session, where TotalCnt equals
        /// SessionLength, ends in the overview. Otherwise the reading and licence checks decide
        /// between the next card and the overview with allKnown set. On the full-session path and
        /// on the passing path, the free-card count is raised before the screen changes.
        /// </summary>
        private async Task GoToNextWrapper()
        {
            if (Stats.TotalCnt == Config.FCSettings.SessionLength)
            {
                Licensing.IncrementTotalFlashcardCount();
                ShowOverview(false);
            }
            else
            {
                // TheText is null in Review mode, so only the licence is checked there.
                var ok = await CheckIfCanDoAndShowMsgIfNot(this, TheText);
                if (ok)
                {
                    Licensing.IncrementTotalFlashcardCount();
                    await ShowFrontSide();                   
                }
                else
                {
                    ShowOverview(true);
                }                
            }
        }

      /// <summary>
      /// Shared gate before showing flashcards. When items are limited to the reading position and
      /// a text that was never started is given, an alert explains this and false is returned; a
      /// null text skips that check. After that the licence decides, and a refusal shows the
      /// premium message.
      /// </summary>
      public static async Task<bool> CheckIfCanDoAndShowMsgIfNot(PELMETRAContentPage p, SavedText st)
        {
            if (Config.FCSettings.Text.OnlyAddItemsUpToCurrPos == true && st != null && st.StartedReading == false)
            {
                await p.DisplayAlert("Not yet started reading", "This is intended for reviewing the vocab in the text you already read - but you haven't started reading this text yet (if you want to do flashcards before reading, turn off \"Only add items up to current position\" in Flashcard-Settings->Text).", "OK");
                return false;
            }

            if (Licensing.CanDoFlashcards == true)
            {
                return true;
            }
            else
            {
                await p.ShowPremiumMsg(Modules.Flashcards, "Premium Feature");                
                return false;
            }
        }

   
        #endregion

        #region Enums

        /// <summary>
        /// Center is reached only by multiple-choice cards whose SidesType is FrontCenterBack.
        /// </summary>
        public enum Sides { Front, Center, Back };

        #endregion
    }
}
