/*
 * Hosts the reading screen: a two-row grid whose star row holds an absolute layout of page views
 * plus the dictionary overlay, and whose auto row holds the toolbar. Toolbar, search and menu
 * events change the current index, which is a page index or a sentence index depending on
 * FullPageMode. FlipPage then saves the reading position, and DrawPage/DrawPageHelper build a
 * PageView, slide it in and prune distant cached views. Tapping a character places a DictView over
 * part of the layout, and closing it clears the word highlight. Size and orientation changes
 * record page dimensions in Settings and start annotation, and AnnotationFinished restores the
 * saved character position before drawing.
 */
using TorlaDex.UI.Exercises;
using TorlaDex.UI.TextPageAndHelpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TorlaDex.UI.Flashcards;
using TorlaDex.Model;
using Xamarin.Forms;
using TextPageToolbar = TorlaDex.UI.TextPageAndHelpers.TextPageToolbar;
using TorlaDex.UI.MainMenuPages;
using System.Threading;
using TorlaDex.UI.CustomControls;
using static TorlaDex.UI.TextPageAndHelpers.TextPageToolbar;
using Plugin.Settings;
using System.Linq;
using System.Runtime.InteropServices;

namespace TorlaDex.UI.TextPageAndHelpers
{
	/// <summary>
	/// Reading page. Annotation holds the text and the position state that every method here reads
	/// and writes, while PageViews caches drawn page views by index.
	/// </summary>
	public class TextPage : PELMETRAContentPage
	{
		/// <summary>
		/// Absolute layout that holds the page views and the dictionary overlay. Its size changes
		/// record page dimensions and start annotation.
		/// </summary>
		PELMETRAAbsoluteLayout alMain;
		/// <summary>
		/// Page view currently shown, replaced on every DrawPageHelper call. Many handlers
		/// dereference it directly, so they expect a page to have been drawn already.
		/// </summary>
		PageView vCurrPage;
		/// <summary>
		/// Sparse cache indexed by CurrIndex. Slots can be null and are filled through SetPageView,
		/// which pads the list as needed.
		/// </summary>
		ObservableCollection<PageView> PageViews { get; set; }

		//Views
		DictView vDictView;
		Grid gMain;
		StackLayout slText;
		public TextPageToolbar vToolbar;
		SaveTextView vSaveText;

		//Methods
		VocabPage _vocabPage;
		/// <summary>
		/// Raised when the dictionary closes, before the word highlight and vocab list are reset.
		/// </summary>
		public event EventHandler OnDictClosed;

		//Variables
		const uint PAGE_TRANSLATION_MS = 200;
		/// <summary>
		/// Becomes true at the end of the first AlMain_SizeChanged. After that, InitMainGrid adds
		/// the layout and toolbar to the grid itself.
		/// </summary>
		bool Initialised { get; set; }
		/// <summary>
		/// The setter copies the old value into PrevPageIdx before storing the new one.
		/// DrawPageHelper compares the two through PrevIndex to pick the slide direction.
		/// </summary>
		int CurrPageIdx
		{
			get { return Annotation.CurrPageIdx; }
			set
			{
				PrevPageIdx = Annotation.CurrPageIdx;
				Annotation.CurrPageIdx = value;
			}
		}
		int PrevPageIdx { get; set; }
		/// <summary>
		/// Same pattern as CurrPageIdx: the previous sentence index is kept so the slide direction
		/// can be derived.
		/// </summary>
		int CurrSentenceIdx
		{
			get { return Annotation.CurrSentenceIdx; }
			set
			{
				PrevSentenceIdx = Annotation.CurrSentenceIdx;
				Annotation.CurrSentenceIdx = value;
			}
		}
		int PrevSentenceIdx { get; set; }
		/// <summary>
		/// Resolves to the sentence index unless FullPageMode is on. Paging and the PageViews cache
		/// therefore use whichever unit the current mode reads by.
		/// </summary>
		int CurrIndex
		{
			get
			{
				if (!Settings.FullPageMode) return CurrSentenceIdx;
				return CurrPageIdx;
			}
			set
			{
				if (Settings.FullPageMode) CurrPageIdx = value;
				else CurrSentenceIdx = value;
			}
		}

		/// <summary>
		/// Previous value of whichever index CurrIndex currently resolves to.
		/// </summary>
		int PrevIndex
		{
			get
			{
				if (!Settings.FullPageMode) return PrevSentenceIdx;
				return PrevPageIdx;
			}
		}

		/// <summary>
		/// Builds the grid with the toolbar in its last row, the dictionary and the other views,
		/// and attaches the handlers. The toolbar's size change then adds alMain, whose first size
		/// change annotates Annotation's current text; AnnotationFinished draws it at the saved
		/// position.
		/// </summary>
		public TextPage() : base(true)
		{
			PageViews = new ObservableCollection<PageView>();
			vToolbar = new TextPageToolbar();
			vSaveText = new SaveTextView();
			_vocabPage = new VocabPage();

			InitMainGrid();
			gMain.Children.Add(vToolbar, 0, gMain.RowDefinitions.Count - 1);
			InitDict();

			vToolbar.PrevClicked += VToolbar_PrevClicked;
			vToolbar.NextClicked += VToolbar_NextClicked;
			vToolbar.PlayClicked += VToolbar_PlayClicked;
			vToolbar.StopClicked += VToolbar_PauseClicked;
			vToolbar.PercentClicked += VToolbar_PercentClicked;
			vToolbar.ModeSwitched += VToolbar_ModeSwitched;
			vToolbar.ModeComboButtonOpened += VToolbar_ModeComboButtonOpened;
			vToolbar.SelectedPageChanged += VToolbar_SelectedPageChanged;
			vToolbar.SelectedSentenceChanged += VToolbar_SelectedSentenceChanged;
			vToolbar.SizeChanged += VToolbar_SizeChanged;

			Appearing += TextPage_Appearing;
			Disappearing += TextPage_Disappearing;
			OrientationChanged += TextPage_OrientationChanged;
			SizeChanged += InputPage_SizeChanged;
			App.AppGoingToSleep += App_AppGoingToSleep;
			Annotation.FirstPageFinishedEvent += Annotation_FirstPageFinishedEvent;
			Annotation.OnAnnotationFinishedTextPage = AnnotationFinished;

			doStartAlMainSizeChangedAction = true;
		}

		/// <summary>
		/// Going through the setters also overwrites the Prev values. In either mode, the active
		/// Prev index ends up 0, so the first draw after a reset compares 0 with 0 and shows the
		/// page without sliding.
		/// </summary>
		public void Reset()
		{
			//Reset everything needed, when loading a new text
			currDictSentenceIdx = 0;
			currDictWordIdx = 0;
			CurrIndex = 0;
			CurrPageIdx = 0;
			CurrSentenceIdx = 0;
			// vCurrPage must be non-null here; it is hidden before the reference is dropped.
			vCurrPage.IsVisible = false;
			vCurrPage = null;

			CleanUp();
			vToolbar.SetPageNumber();
			vToolbar.ResetPageSliders();
			PageViews = new ObservableCollection<PageView>();
		}

		/// <summary>
		/// Toggles the mode combo. The first open adds it to the grid and makes a click on it close
		/// the menu, and opening it again while present removes it through RemoveMenu.
		/// </summary>
		private void VToolbar_ModeComboButtonOpened(object sender, EventArgs e)
		{
			if (!gMain.Children.Contains(vToolbar.cbModes))
			{
				gMain.Children.Add(vToolbar.cbModes);
				vToolbar.cbModes.OnClicked = () =>
				{
					RemoveMenu();
				};
			}
			else RemoveMenu();
		}

		/// <summary>
		/// Removing and re-adding the toolbar in the last row places it after the other grid
		/// children.
		/// </summary>
		private async void VToolbar_PercentClicked(object sender, EventArgs e)
		{
			gMain.Children.Remove(vToolbar);
			gMain.Children.Add(vToolbar, 0, gMain.RowDefinitions.Count - 1);
		}

		/// <summary>
		/// Auto-save gives the text an empty ID and a timestamp title before SaveNew. A failure is
		/// only logged, so leaving the page still proceeds.
		/// </summary>
		protected override async void OnDisappearing()
		{
			//Automatically save text-page if not already done
			if (!Annotation.SavedText.IsSaved && Settings.AutoSaveTexts)
			{
				try
				{
					Annotation.SavedText.ID = Guid.Empty;
					Annotation.SavedText.Title = DateTime.Now.ToString();
					await Annotation.SavedText.SaveNew(Annotation.Text);
				}
				catch (Exception ex)
				{
					Logger.LogException("Text not automatically saved!", ex, Logger.LogType.Error, "OnDisappearing");
				}
			}

			base.OnDisappearing();
		}

		/// <summary>
		/// Row 0 (star) is the reading area and row 1 (auto) is the toolbar, which is why toolbar
		/// adds use RowDefinitions.Count - 1. Before Initialised, VToolbar_SizeChanged and
		/// TextPage_Appearing add the layout and toolbar instead of this method.
		/// </summary>
		void InitMainGrid()
		{
			gMain = new Grid();
			gMain.VerticalOptions = LayoutOptions.FillAndExpand;
			gMain.HorizontalOptions = LayoutOptions.FillAndExpand;
			gMain.RowSpacing = 0;
			gMain.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			gMain.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			Content = gMain;

			//Main Layout
			alMain = new PELMETRAAbsoluteLayout();
			alMain.BackgroundColor = Settings.BackgroundColor;
			alMain.VerticalOptions = LayoutOptions.FillAndExpand;
			alMain.HorizontalOptions = LayoutOptions.FillAndExpand;

			alMain.SizeChanged += AlMain_SizeChanged;

			if (Initialised)
			{
				gMain.Children.Add(alMain);
				gMain.Children.Add(vToolbar, 0, gMain.RowDefinitions.Count - 1);
			}
		}

		/// <summary>
		/// Exceptions are swallowed so that a failure in the reminder or the title does not break
		/// page appearance.
		/// </summary>
		async void TextPage_Appearing(object sender, EventArgs e)
		{
			try
			{
				await ShowRateMeReminder();
				SetTitle();

				//Keep awake
				DependencyService.Get<IOsDepHelpers>().SetKeepAwake(Settings.ContinueMode);

				// Width is still non-positive before the first layout pass. The toolbar is added
				// here only until the first size change has set Initialised.
				if (Width > 0)
				{
					if (!Initialised)
					{
						// A square size counts as portrait here, whereas AlMain_SizeChanged treats
						// equal sides as landscape.
						Globals.InPortraitMode = Width <= Height;
						gMain.Children.Add(vToolbar, 0, gMain.RowDefinitions.Count - 1);
					}
				}
			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// The dictionary starts hidden. SetDictionaryPosition is passed as its callback, so it is
		/// shown only once ShouldBeVisible is set by a tap.
		/// </summary>
		void InitDict()
		{
			vDictView = new DictView(this, SetDictionaryPosition);
			vDictView.IsVisible = false;
			vDictView.DictClosed += VDictView_DictClosed;
		}

		/// <summary>
		/// Adding alMain without a row or column puts it into row 0, column 0, above the toolbar
		/// row.
		/// </summary>
		void VToolbar_SizeChanged(object sender, EventArgs e)
		{
			Globals.StartAsyncOnMainThread(() =>
			{
				gMain.Children.Add(alMain);
			}, 10);
		}

		/// <summary>
		/// Clears the highlight by passing an empty key, then rebuilds the vocab list of the
		/// visible page.
		/// </summary>
		async void VDictView_DictClosed(object sender, EventArgs e)
		{
			OnDictClosed?.Invoke(sender, e);
			vCurrPage.SetWordHighlighting("", DictView.DictModes.Word);
			await vCurrPage.ResetVocabList(false);
		}

		/// <summary>
		/// IsPlaying is cleared as well as stopping audio, so playback does not carry on after
		/// leaving the page.
		/// </summary>
		void TextPage_Disappearing(object sender, EventArgs e)
		{
			try
			{
				Audio.StopPlaying();
				Audio.IsPlaying = false;
				CleanUp();
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "TextPage_Disappearing");
			}
		}

		void CleanUp()
		{
			try
			{
				for (int i = 0; i < PageViews.Count - 1; i++)
				{
					var pv = PageViews[i];
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "CleanUp");
			}
		}

		/// <summary>
		/// Stops immediately and disallows continuing to the next page while the app sleeps.
		/// </summary>
		void App_AppGoingToSleep(object sender, EventArgs e)
		{
			StopPlaying(true, false);
		}

		async void Annotation_FirstPageFinishedEvent(object sender, EventArgs e)
		{
			await ShowNewText();
		}

		/// <summary>
		/// Static, so the reminder is shown at most once per process across all TextPage instances.
		/// </summary>
		private static bool _rateMeReminderShown;
		async Task ShowRateMeReminder()
		{
			// Triggers on every 20th annotation count. For example, a count of 40 shows it (40 %
			// 20 == 0), 41 does not, and 0 is excluded explicitly.
			if (!_rateMeReminderShown 
				&& !Settings.DeveloperMode 
				&& !Globals.InDebugMode 
				&& Settings.AnnotationCount > 0
				&& Settings.AnnotationCount % 20 == 0 
				&& Settings.ShowRateReminder)
			{
				_rateMeReminderShown = true;
				var answer = await DisplayAlert("", "Do you enjoy using DuShu?", "Yes", "No");
                Logger.LogWarning($"RateMeReminder answer: {(answer ? "Yes" : "No")}");
				// Only a "Yes" answer leads to RateMePage; "No" is just logged.
				if (answer) await Navigation.PushAsync(new RateMePage(answer));
			}
		}

		/// <summary>
		/// Starts at page 0 because PrepareForNewText is called with resetPageNr true.
		/// </summary>
		public async Task ShowNewText()
		{
			PrepareForNewText(true);
			await DrawPage();
		}

		/// <summary>
		/// Picks the position to restore. A pending traditional/simplified switch index (&gt;= 0)
		/// wins and is consumed by resetting it to -1. Otherwise the saved text's character index
		/// and finished flag are used, and with no saved text it falls back to index 0, not
		/// finished.
		/// </summary>
		async Task AnnotationFinished(Guid textID)
		{
			int idx = 0;
			bool finishedReading = false;
			if (charIdxTradSimplSwitch >= 0)
			{
				idx = charIdxTradSimplSwitch;
				charIdxTradSimplSwitch = -1;
			}
			else
			{
				var savedText = await SavedText.GetSavedText(textID);
				if (savedText != null)
				{
					idx = savedText.CurrPosCharIdx;
					finishedReading = savedText.FinishedReading;
				}
			}
			Annotation.SetCurrPositionViaCharIndex(idx, finishedReading);

			await DrawPage();
		}


		/// <summary>
		/// -1 means no pending position. The pinyin and traditional/simplified menu items set it
		/// before re-annotating so that AnnotationFinished returns to the same character.
		/// </summary>
		int charIdxTradSimplSwitch = -1;

		void InputPage_SizeChanged(object sender, EventArgs e)
		{
		}


		public Size currSize;

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
		}

		/// <summary>
		/// Set once a portrait or landscape page size has been recorded.
		/// </summary>
		bool heightPortraitSet;
		bool heightLandscapeSet;

		/// <summary>
		/// Control page height at runtime
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void AlMain_SizeChanged(object sender, EventArgs e)
		{
			// Records the page area for the current orientation as the page height minus the
			// toolbar height. For example, 480x800 with a 60-high toolbar stores portrait height
			// 740 and width 480. needToGetPages is captured before those values are written.
			try
			{
				// A negative width means the layout has not been measured yet.
				if (alMain.Width < 0) return;

				var needToGetPages = Settings.PageHeight <= 0;

				var mainHeight = Height;
				var toolbarHeight = vToolbar.Height;
				// Height greater than width counts as portrait. Equal sides fall into the
				// landscape branch.
				if (Height > Width)
				{
					Settings.PageHeightPortrait = Height - vToolbar.Height;
                    Settings.PageWidthPortrait = Width;

					heightPortraitSet = true;
				}
				else if (Height <= Width)
				{
					Settings.PageHeightLandscape = Height - vToolbar.Height;
                    Settings.PageWidthLandscape = Width;
                    heightLandscapeSet = true; 
				}

				// One-shot flag, cleared before scheduling so that later size events do not
				// schedule the work again.
				if (doStartAlMainSizeChangedAction)
				{
					doStartAlMainSizeChangedAction = false;

					// After a 300 delay, pages are recomputed only when no page height was known
					// and there is text; annotation starts only if it has not finished.
					Globals.StartDelayed(async () => {
						if (needToGetPages && !string.IsNullOrEmpty(Annotation.Text))
						{
							await Annotation.GetPages(true);
						}
						if (!Annotation.AnnotationFinished)
						{
							await AnnotateText();
						}
                    }, 300);
							
				}
			}
			catch (Exception ex)
			{
				await ShowErrorMessage(ex);
			}
			// Set even when an error was shown, so later size changes are not treated as the first
			// one.
			Initialised = true;
		}
		bool doStartAlMainSizeChangedAction = false;

		/// <summary>
		/// The character index is captured before the layout is rebuilt, so the reading position
		/// survives repagination for the new page size.
		/// </summary>
		async void TextPage_OrientationChanged(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(Annotation.Text))
			{
				StopPlaying(true, false);
				var currCharIdx = Annotation.CurrCharIndex;
                Globals.InPortraitMode = Orientation == ScreenOrientation.Portrait;
                var mainHeight = Height;
				var toolbarHeight = vToolbar.Height;
				Settings.PageHeight = alMain.Height;
				Settings.PageWidth = alMain.Width;

				// resetPageNr false keeps the page index. InitMainGrid then builds a fresh grid,
				// and because Initialised is true it re-adds the layout and toolbar itself.
				PrepareForNewText(false);
				InitMainGrid();
				if (Annotation.Pages == null || Annotation.Pages.Count == 0)
				{
					await AnnotateText();
				}
				// The text counts as finished when the sentence index is at or past the end of the
				// sentences.
				Annotation.SetCurrPositionViaCharIndex(currCharIdx, Annotation.CurrSentenceIdx >= Annotation.Sentences.Length);

				vToolbar.OrientationSwitched();
			}
		}
		/// <summary>
		/// In traditional mode, an editable text that does not look traditional prompts a switch to
		/// simplified. Accepting changes the setting and the dictionary before annotation runs. The
		/// busy indicator shown here is hidden by DrawPage once annotation has finished.
		/// </summary>
		async Task AnnotateText()
		{
			//If text is editable but in simplified characters, we need to 
			//ask the user if we should switch to simplified
			var askForSimplified = Settings.Traditional && Annotation.SavedText.CanBeEdited;

			if (askForSimplified)
				askForSimplified = !Hanzi.IsTextTrad(await Annotation.SavedText.GetText());


			if (askForSimplified)
			{
				var userSelected = await DisplayAlert("Switch to Simplified?", "The text you're opening seems to be written in simplified characters. We cannot convert simplified to traditional characters automatically. Do you want to switch to reading simplified characters?", "Yes", "No");
				if (userSelected)
				{
					Settings.Traditional = false;
					await SwitchDictionary(true);
				}
			}

			BusyIndicator.Show("Loading...");
			await Annotation.AnnotateText(true, true, Annotation.SavedText, false);
		}
		/// <summary>
		/// Index for which OnPageShown last ran, so that repeated callbacks for the same page do
		/// nothing.
		/// </summary>
		int onShowCalledForIdx = -1;
		private async Task OnPageShown(int pNr)
		{
			// Ignores calls for pages that are no longer current and repeated calls for the same
			// index. For example, a second "shown" callback for page 3 returns at once, as does a
			// late callback for page 2 after moving to 3.
			if (pNr != CurrIndex || onShowCalledForIdx == pNr) return;
			onShowCalledForIdx = pNr;
			await PreloadNextPage(CurrIndex);
			vToolbar.SetPagingXAbled();
		}
		private async Task OnStartedShowingPage()
		{
		}

		/// <summary>
		/// Clears every layout child, including the dictionary view, stops audio and drops all
		/// cached page views. resetPageNr false keeps the current page index, as the orientation
		/// change needs.
		/// </summary>
		void PrepareForNewText(bool resetPageNr = true)
		{
			if (resetPageNr)
			{
				CurrPageIdx = 0;
			}
			alMain.Children.Clear();
			Audio.StopPlaying();
			for (int i = 0; i < PageViews.Count; i++)
			{
				PageViews[i] = null;
			}
			PageViews = new ObservableCollection<PageView>();
		}

		/// <summary>
		/// Pads the list with nulls up to the index. For example, with Count 2 and index 4, nulls
		/// are added at 2, 3 and 4, and then slot 4 is set.
		/// </summary>
		void SetPageView(PageView value, int index)
		{
			if (PageViews == null) PageViews = new ObservableCollection<PageView>();
			if (PageViews.Count <= index)
			{
				for (int i = PageViews.Count; i <= index; i++)
				{
					PageViews.Add(null);
				}
			}
			PageViews[index] = value;
		}

		/// <summary>
		/// An out-of-range index returns null instead of throwing.
		/// </summary>
		PageView GetPageView(int index)
		{
			if (PageViews == null) PageViews = new ObservableCollection<PageView>();
			if (PageViews.Count <= index) return null;
			return PageViews[index];
		}

		/// <summary>
		/// The toolbar is made visible even when there is no text. Drawing happens only after
		/// annotation has finished, and StopAnnotating is reset afterwards because FlipPage sets it
		/// to true.
		/// </summary>
		public async Task DrawPage()
		{
			try
			{
				vToolbar.MakeVisible();
				if (string.IsNullOrWhiteSpace(Annotation.Text))
				{
					await ShowErrorMessage("No text found", null);
					return;
				}
				if (Annotation.AnnotationFinished)
				{
					InitMenu();
					BusyIndicator.Hide();
					SetTitle();
					await DrawPageHelper();
					Annotation.StopAnnotating = false;
				}

			}
			catch (Exception ex)
			{
				await ShowErrorMessage(ex);
			}
		}

		void SetTitle()
		{
            if (string.IsNullOrEmpty(Annotation.TextTitle))
			{
				Title = "Clipboard text";
			}
			else
			{
				Title = Annotation.TextTitle;
			}
		}

		/// <summary>
		/// Builds fresh menu items on each call, each closing over this page. When getAll is false,
		/// the list is trimmed for the current text.
		/// </summary>
		public List<PELMETRAMenuItem> GetMenuItems(bool getAll)
		{
			var copy = new PELMETRAMenuItem("copy", "Copy Sentence", () =>
			{
				// Copies the sentence at Annotation.CurrSentenceIdx, even in full-page mode.
				ClipboardService.SetClipboard(Annotation.GetSentenceNoNewLine(Annotation.CurrSentenceIdx));
				PELMETRAToast.Show("The sentence was copied to the clipboard", false);
			}, "");
			var search = new PELMETRAMenuItem("search", "Search & Navigation", async () =>
			{
				await ShowSearchPage();
			}, "");
			var report = new PELMETRAMenuItem("report", "Feedback", async () =>
			{
				var fepage = new FeedbackEmailPage(FeedbackType.Text);
				await Navigation.PushAsync(fepage);
			}, "");
			var flashcards = new PELMETRAMenuItem("flashcards_darkmode", "Flashcards", async () =>
			{
				try
				{
					if (await FCPage.CheckIfCanDoAndShowMsgIfNot(this, Annotation.SavedText))
					{
						var fc = new FCPage(Annotation.SavedText);
						await Navigation.PushAsync(fc);
					}
				}
				catch (Exception ex)
				{
					Logger.LogException("Error opening FC-Page", ex, Logger.LogType.Error, "GetMenuItems");
					await ShowErrorMessage(ex);
				}
			}, "");

			var exercises = new PELMETRAMenuItem("exercise", "Exercises", async () =>
			{
				await ShowExercises(true);
			}, "");

			var save = new PELMETRAMenuItem("save", "Save Text", async () =>
			{
				Audio.StopPlaying(false, vToolbar);
				vSaveText.TextSaved -= Stv_TextSaved;
				vSaveText.TextSaved += Stv_TextSaved;
				await vSaveText.ShowSaveDialog(this, alMain);
			}, "");
			// The save icon is forced into the header whenever the current text is unsaved and
			// only the trimmed menu is requested.
			save.ShowIconInHeaderDefaultVal = Globals.OnAndriod;
			if (!getAll && Annotation.SavedText.IsUnsaved) save.ForceShowIconInHeader = true;

			var textInfo = new PELMETRAMenuItem("info", "Text Info", async () =>
			{
				await Navigation.PushAsync(new TextInfoPage());
			}, "");

			var vocabList = new PELMETRAMenuItem("vocabulary", "Vocab List", async () =>
			{
				await ShowVocabPage();
			}, "");

			// Maps the three pinyin options to their icons: Always, unknown characters only, and
			// everything else.
			Func<string> getPinyinIcon = () => Settings.ShowPinyin == ShowPinyinOptions.Always ?
				"pinyin_on.png" :
				(Settings.ShowPinyin == ShowPinyinOptions.UnkownChars ?
				"pinyin_pt.png" : "pinyin_off.png");
            var pinyin = new PELMETRAMenuItem("pinyin", "Toggle Pinyin", async (mnu) =>
            {
                var oldPinyin = Settings.ShowPinyin;
                var res = await DisplayActionSheet("Display Pinyin", "Cancel", null, "Always", "For unknown chars", "Never");
                if (res == "Always") Settings.ShowPinyin = ShowPinyinOptions.Always;
                else if (res == "For unknown chars") Settings.ShowPinyin = ShowPinyinOptions.UnkownChars;
                else if (res == "Never") Settings.ShowPinyin = ShowPinyinOptions.Never;

                // Only a change to or from Never re-annotates; switching between Always and
                // unknown characters only redraws through ResetView. Cancel leaves the setting
                // unchanged, so nothing is re-annotated.
                if (oldPinyin == ShowPinyinOptions.Never && Settings.ShowPinyin != ShowPinyinOptions.Never
                    || (oldPinyin != ShowPinyinOptions.Never && Settings.ShowPinyin == ShowPinyinOptions.Never))
                {
                    // Saved pages are cleared and the visible view is removed before
                    // re-annotating. charIdxTradSimplSwitch is set so that AnnotationFinished
                    // returns to the same character.
                    await SavedText.ResetSavedPages();
                    Annotation.SavedText.ClearPages();
                    var currPgIdx = CurrPageIdx;
                    var currSentIdx = CurrSentenceIdx;
                    BusyIndicator.Show("Loading...");

					//Make sure vCurrPage is removed from view
					vCurrPage.IsVisible = false;
					if (alMain.Children.Contains(vCurrPage)) alMain.Children.Remove(vCurrPage);

					PageViews.Clear();
					charIdxTradSimplSwitch = Annotation.SavedText.CurrPosCharIdx;
                    await AnnotateText();
                    // Restoring through the setters also overwrites the Prev values with the
                    // pre-switch indexes.
                    CurrPageIdx = currPgIdx;
                    CurrSentenceIdx = currSentIdx;
                }

                vCurrPage.ResetView();
                //Make sure only this menu-item gets updated
                mnu.Icon = getPinyinIcon.Invoke();
                RefreshMenuItem(mnu);
			}, getPinyinIcon.Invoke());

			var colors = new PELMETRAMenuItem("tonecolors", "Toggle Tone Colors", async (mnu) =>
			{
				Settings.ToneColor = !Settings.ToneColor;
				vCurrPage.ResetView();
				//Make sure only this menu-item gets updated
				mnu.Icon = Settings.ToneColor ? "tonecolors_on.png" : "tonecolors_off.png";
				RefreshMenuItem(mnu);
			}, Settings.ToneColor ? "tonecolors_on.png" : "tonecolors_off.png");

			// Refuses while Settings.Traditional is on for an editable text that is not
			// traditional, and sets the setting back to simplified. Otherwise it follows the same
			// rebuild sequence as the pinyin item, after switching the dictionary.
			var tradSimplMenuItem = new PELMETRATradSimplMenuItem(this, async () =>
			{
				//If text is editable but in simplified characters, 
				//we need to eventually refuse to switch to traditional
				var askForSimplified = Settings.Traditional && Annotation.SavedText.CanBeEdited;

				if (askForSimplified) askForSimplified = !Hanzi.IsTextTrad(await Annotation.SavedText.GetText());


				if (askForSimplified)
				{
					await DisplayAlert("Not available", "This text is only available in simplified characters. The app can convert texts written in traditional characters to simplified, but not texts written in simplified characters to traditional.", "OK");
					Settings.Traditional = false;
					return;
				}

				var currPgIdx = CurrPageIdx;
				var currSentIdx = CurrSentenceIdx;
				BusyIndicator.Show("Loading...");
				await SwitchDictionary(false);

				//Make sure vCurrPage is removed from view
				vCurrPage.IsVisible = false;
				if (alMain.Children.Contains(vCurrPage)) alMain.Children.Remove(vCurrPage);

				PageViews.Clear();
				charIdxTradSimplSwitch = Annotation.SavedText.CurrPosCharIdx;
				await AnnotateText();
				CurrPageIdx = currPgIdx;
				CurrSentenceIdx = currSentIdx;
			});

			// Only redraws the current view; no re-annotation is needed.
			var showUnderlines = new PELMETRAMenuItem("underlines", "Toggle Underlines", (mnu) =>
			{
				Settings.ShowUnderlines = !Settings.ShowUnderlines;
				PELMETRAToast.Show("Underlines turned " + (Settings.ShowUnderlines ? "on" : "off"), false);
				vCurrPage.ResetView();

				//Make sure only this menu-item gets updated
				mnu.Icon = Settings.ShowUnderlines ? "underlines_on.png" : "underlines_off.png";
				RefreshMenuItem(mnu);
			}, Settings.ShowUnderlines ? "underlines_on.png" : "underlines_off.png");


			// The list order defines the menu order.
			var menuItems = new List<PELMETRAMenuItem> { vocabList, tradSimplMenuItem, showUnderlines, colors, pinyin, textInfo, 
				search, save, report, flashcards, exercises, copy };

			// A text that cannot be edited loses the save entry. An editable text titled anything
			// but "LastText" offers renaming instead.
			if (!getAll)
			{
				if (!Annotation.SavedText.CanBeEdited)
					menuItems.Remove(save);
				else if (Annotation.SavedText.Title != "LastText")
					save.Text = "Rename Text";
			}
			return menuItems;
		}

		void InitMenu()
		{
			try
			{
				// Menu build failures are logged rather than thrown, so drawing continues without
				// a rebuilt menu.
				var menuItems = GetMenuItems(false);
				InitMenu(menuItems.ToArray());
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "InitMenu");
			}
		}

		/// <summary>
		/// The search page reuses the toolbar's selection handlers, so a chosen sentence or page
		/// jumps through FlipPage.
		/// </summary>
		async Task ShowSearchPage()
		{
			var sp = new SearchPage(this);
			sp.SelectedSentenceChanged += VToolbar_SelectedSentenceChanged;
			sp.SelectedPageChanged += VToolbar_SelectedPageChanged;
			await Navigation.PushAsync(sp);
		}

		/// <summary>
		/// Besides the base menu, this also hides the save dialog and removes the mode combo if it
		/// is in the grid.
		/// </summary>
		protected override void RemoveMenu()
		{
			try
			{
				base.RemoveMenu();
				if (vSaveText != null) vSaveText.HideSaveDialog();
				if (gMain.Children.Contains(vToolbar.cbModes)) gMain.Children.Remove(vToolbar.cbModes);
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "RemoveMenu");
			}
		}

		/// <summary>
		/// In full-page mode the vocab page receives the current page's words, or the entire text's
		/// on the end page. In sentence mode, declining the long-text warning returns
		/// without navigating.
		/// </summary>
		public async Task ShowVocabPage()
		{
			await _vocabPage.Init();

			//Get Vocab From given page
			if (Settings.FullPageMode)
			{
				_vocabPage.WordsPage = CurrPageIdx < Annotation.Pages.Count ? Annotation.CurrPage.GetAnnWords(false) : Annotation.GetAnnWords(true);
			}
			else
			{
				//Give a length warning
				if (!await Annotation.ShowLongTextWarningIfNecessary(this)) return;
			}
			await Navigation.PushAsync(_vocabPage);
		}

		void Stv_TextSaved(object sender, EventArgs e)
		{
			Title = Annotation.SavedText.Title;
		}

		/// <summary>
		/// While this is false, DrawPageHelper always builds a new PageView and PreloadNextPage
		/// returns at once.
		/// </summary>
		bool CanOptimizePaging => false;

		/// <summary>
		/// Draws the page at CurrIndex: it logs today's translations, hides every cached view,
		/// builds or reuses the view, prunes far views, slides the view in and re-enables paging.
		/// </summary>
		public async Task DrawPageHelper()
		{
			try
			{
				vToolbar.SetPageNumber();

				//Make sure todays translations are properly saved
				if (Settings.FullPageMode)
				{
					if (CurrPageIdx < Annotation.Pages.Count)
					{
						for (int i = Annotation.CurrPage.FromSentenceIndex; i <= Annotation.CurrPage.ToSentenceIndex; i++)
						{
							Licensing.AddToTodaysTranslationList(Annotation.SavedText.ID, i);
						}
					}
				}
				else
				{
					if (CurrSentenceIdx < Annotation.Sentences.Length)
						Licensing.AddToTodaysTranslationList(Annotation.SavedText.ID, CurrSentenceIdx);
				}

				//Make sure any page (especially pages looked at already) is hidden if it should be
				foreach (var item in PageViews)
				{
					if (item != null)
						item.IsVisible = false;
				}

				bool newPage = false;
				// A new view is built whenever optimisation is off, the slot is missing or empty,
				// or the cached view was not fully drawn.
				if (!CanOptimizePaging || CurrIndex >= PageViews.Count || PageViews[CurrIndex] == null || !PageViews[CurrIndex].Drawn)
				{
					newPage = true;
					vCurrPage = new PageView(this, PreloadNextPage, OnStartedShowingPage, OnPageShown, OnCharTapped)
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand
					};
					// The view is drawn and hidden before it is added, so it does not appear until
					// the slide below.
					await vCurrPage.DrawPage(CurrIndex);
					SetPageView(vCurrPage, CurrIndex);
					vCurrPage.IsVisible = false;
					alMain.AddFillingChild(vCurrPage);

				}
				else
				{
					vCurrPage = PageViews[CurrIndex];
					vCurrPage.ResetView();
					await vCurrPage.ResetVocabList();
					await vCurrPage.ResetTranslationView();
				}

				//Remove all but last two and next pageViews
				for (int i = 0; i < PageViews.Count - 1; i++)
				{
					if (PageViews[i] != null &&
						i != CurrIndex &&
						i != CurrIndex + 1 &&
						i != CurrIndex + 2 &&
						PageViews[i] != null)
					{
						alMain.Children.Remove(PageViews[i]);
						PageViews[i].CleanUp();
						PageViews[i] = null;
					}

				}

				// Moving forward slides in from the right and moving back slides in from the left.
				// An unchanged index, as after a reset, shows the view without animation.
				if (PrevIndex >= 0 && PrevIndex < CurrIndex)
				{
					await SlidePageViewInRightToLeft(vCurrPage);
				}
				else if (PrevIndex > CurrIndex)
				{
					await SlidePageViewInLeftToRight(vCurrPage);
				}
				else
				{
					vCurrPage.SetVisible(true);
				}

				// Only a reused view that has finished drawing is announced here. New views report
				// through the callbacks given to their constructor.
				if (!newPage && vCurrPage.FinishedDrawingPage)
				{
					await OnPageShown(CurrIndex);
					vCurrPage.FinishedDrawingFirstLine();
					await OnStartedShowingPage();
				}

				// Paging was disabled by NextPage and is re-enabled once the page is in place.
				vToolbar.SetPagingXAbled();
			    
				// Runs at sentence index 10, 20, 30 and so on.
				if (Annotation.CurrSentenceIdx > 0 && Annotation.CurrSentenceIdx % 10 == 0)
				{
					CollectGarbage();
				}
			}
			catch (InvalidOperationException ex)
			{
				//IsDisposed error? Ignore for now?
				Logger.LogException(ex, Logger.LogType.Message, "DrawPageHelper");
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "DrawPageHelper");
				await DisplayAlert("Error", "Sorry, something went wrong.\r\n If this happens repeatedly please restart the app.\r\nIf that doesn't help please delete and re-install or contact us at support@readerapp.example.", "OK");
			}
		}

		/// <summary>
		/// Collects on a separate below-normal-priority thread, so the UI thread does not run the
		/// collection.
		/// </summary>
		static void CollectGarbage()
		{
			new Thread(() =>
			{
				try
				{
					GC.Collect();
				}
				catch (Exception ex)
				{
					Logger.LogException(ex, Logger.LogType.Error, "CollectGarbage");
				}
			})
			{
				Priority = ThreadPriority.BelowNormal
			}.Start();
		}

		/// <summary>
		/// Returns at once in debug mode or while CanOptimizePaging is false. Otherwise, after a
		/// 1000 delay, it draws a neighbouring view and fetches translations as long as the reader
		/// is still on pageNr.
		/// </summary>
		public async Task PreloadNextPage(int pageNr)
		{
			if (Globals.InDebugMode || !CanOptimizePaging) return;
			Globals.StartDelayed(async () =>
			{
				try
				{
					if (Settings.FullPageMode)
					{
						if ((Settings.FullPageMode && (pageNr >= Annotation.NumberOfPages - 1 || pageNr != CurrPageIdx))
						  || (CurrSentenceIdx >= Annotation.Sentences.Length - 1 || CurrSentenceIdx != pageNr)) return;
						// Prefers the next index, and uses the previous one when the next slot is
						// already cached. For example, with pageNr 4 and slot 5 filled, it
						// preloads 3; with pageNr 0 it would get -1, which is skipped.
						var preloadIdx = pageNr + 1;
						if (PageViews.Count > preloadIdx && PageViews[preloadIdx] != null) preloadIdx = pageNr - 1;

						if (preloadIdx >= 0)
						{

							if (PageViews.Count <= preloadIdx || PageViews[preloadIdx] == null)
							{
								var pv = new PageView(this, null, OnStartedShowingPage, OnPageShown, OnCharTapped)
								{
									HorizontalOptions = LayoutOptions.FillAndExpand,
									VerticalOptions = LayoutOptions.FillAndExpand
								};
								await pv.DrawPage(preloadIdx);
								pv.IsVisible = false;
								SetPageView(pv, preloadIdx);

								// The view is added to the layout on the main thread because this
								// runs inside a delayed callback.
								ThreadHelper.DoOnMainThread(() =>
								{
									alMain.Children.Add(pv);
								});
							}
						}
						// Translations are fetched only with the translations module or while
						// today's list is below the free daily count.
						if (Licensing.HasTranslationsModule
							 || Licensing.TodaysTranslationList.Count < Licensing.FreeDialyTranslation)
						{
							//Preload translations                        
							if (Settings.FullPageMode)
							{
								for (int i = Annotation.CurrPage.FromSentenceIndex; i <= Annotation.CurrPage.ToSentenceIndex; i++)
								{
									//Don't preload if not still on that page
									if (CurrPageIdx != pageNr) return;
									await Annotation.GetTranslation(i);
								}
							}
							else
							{
								// Sentence mode fetches up to five sentences starting at the
								// current one, capped at the sentence count.
								for (int i = CurrSentenceIdx; i < Math.Min(CurrSentenceIdx + 5, Annotation.Sentences.Length); i++)
								{
									//Don't preload if not still on that sentence
									if (CurrSentenceIdx != pageNr) return;
									await Annotation.GetTranslation(i);
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Logger.LogException(ex, Logger.LogType.Message, "PreloadNextPage");
				}
			}, 1000);
		}

		/// <summary>
		/// Navigation failures are logged only.
		/// </summary>
		public async Task NavigateToPremiumPage()
		{
			try
			{
				var pp = new PremiumVersionPage();
				await Navigation.PushAsync(pp);
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "NavigateToPremiumPage");
			}
		}

		/// <summary>
		/// Jumps the view to 0.66 of the width (duration 0), shows it, then moves it to 0.33 and to
		/// 0 in two linear steps of PAGE_TRANSLATION_MS / 2 = 100 each, 200 in total. On iOS, or
		/// when animations are off, it just shows the view.
		/// </summary>
		async Task SlidePageViewInRightToLeft(PageView pv)
		{
			if (Globals.OnIOS || Settings.NoAnimations)
			{
				pv.SetVisible(true);
			}
			else
			{
				try
				{
					await pv.TranslateTo(Width * 0.66, 0, 0);
					pv.SetVisible(true);
					await pv.TranslateTo(Width * 0.33, 0, PAGE_TRANSLATION_MS / 2, Easing.Linear);
					await pv.TranslateTo(0, 0, PAGE_TRANSLATION_MS / 2, Easing.Linear);
				}
				catch (Exception)
				{
					//Something seems to be wrong here with some Android phones - deactivate
					Settings.NoAnimations = true;
					pv.SetVisible(true);
					return;
				}
			}
		}

		/// <summary>
		/// Moves to -0.33 and then -0.66 of the width, hides the view, then parks it at -Width
		/// instantly so it rests off screen.
		/// </summary>
		async Task SlidePageViewOutRightToLeft(PageView pv)
		{
			if (Globals.OnIOS || Settings.NoAnimations)
			{
				pv.IsVisible = false;
			}
			else
			{
				try
				{
					await pv.TranslateTo(-Width * 0.33, 0, PAGE_TRANSLATION_MS / 2, Easing.Linear);
					await pv.TranslateTo(-Width * 0.66, 0, PAGE_TRANSLATION_MS / 2, Easing.Linear);
					pv.IsVisible = false;
					await pv.TranslateTo(-Width, 0, 0);
				}
				catch (Exception)
				{
					//Something seems to be wrong here with some Android phones - deactivate
					Settings.NoAnimations = true;
					pv.IsVisible = false;
					return;
				}
			}
		}

		/// <summary>
		/// Mirror of SlidePageViewInRightToLeft, entering from the left side for backward paging.
		/// </summary>
		async Task SlidePageViewInLeftToRight(PageView pv)
		{
			if (Globals.OnIOS || Settings.NoAnimations)
			{
				pv.IsVisible = true;
			}
			else
			{
				try
				{

					await pv.TranslateTo(-Width * 0.66, 0, 0);
					pv.SetVisible(true);
					await pv.TranslateTo(-Width * 0.33, 0, PAGE_TRANSLATION_MS / 2, Easing.Linear);
					await pv.TranslateTo(0, 0, PAGE_TRANSLATION_MS / 2, Easing.Linear);
				}
				catch (Exception)
				{
					//Something seems to be wrong here with some Android phones - deactivate
					Settings.NoAnimations = true;
					pv.SetVisible(true);
					return;
				}
			}
		}

		/// <summary>
		/// Mirror of SlidePageViewOutRightToLeft: the view leaves to the right and is parked at
		/// +Width.
		/// </summary>
		async Task SlidePageViewOutLeftToRight(PageView pv)
		{
			if (Globals.OnIOS || Settings.NoAnimations)
			{
				pv.IsVisible = false;
			}
			else
			{
				try
				{
					await pv.TranslateTo(Width * 0.33, 0, PAGE_TRANSLATION_MS / 2, Easing.Linear);
					await pv.TranslateTo(Width * 0.66, 0, PAGE_TRANSLATION_MS / 2, Easing.Linear);
					pv.IsVisible = false;
					await pv.TranslateTo(Width, 0, 0);
				}
				catch (Exception)
				{
					//Something seems to be wrong here with some Android phones - deactivate
					Settings.NoAnimations = true;
					pv.IsVisible = false;
					return;
				}
			}
		}

		/// <summary>
		/// The size arguments are ignored; the dictionary is only shown again when a tap has marked
		/// it as meant to be visible.
		/// </summary>
		void SetDictionaryPosition(double width, double height)
		{
			if (vDictView != null && vDictView.ShouldBeVisible)
				vDictView.IsVisible = true;
		}

		/// <summary>
		/// Sentence and word of the last tapped word, used to detect a second tap on the same word.
		/// </summary>
		int currDictSentenceIdx;
		int currDictWordIdx;
		Point dictLocation;
		/// <summary>
		/// Tapping while the dictionary is open removes it. A second tap on the same word closes it
		/// and clears the highlight, and a tap on another word moves it. On the first tap the
		/// dictionary is not in the layout, so the initial 0/0 values cannot trigger the toggle.
		/// </summary>
		async void OnCharTapped(int sentenceIdx, int wordIdx, int posInWord, Point location)
		{
			if (alMain.Children.Contains(vDictView))
			{
				alMain.Children.Remove(vDictView);
				//If same character clicked, don't show again
				if (sentenceIdx == currDictSentenceIdx && wordIdx == currDictWordIdx)
				{
					vCurrPage.SetWordHighlighting("");
					return;
				}
			}
			currDictSentenceIdx = sentenceIdx;
			currDictWordIdx = wordIdx;
			vCurrPage.SetWordHighlighting(Annotation.AnnSentences[currDictSentenceIdx][currDictWordIdx].Key);

			// Marks audio as paused by the dictionary before it is shown.
			Audio.PausedByDict = true;
			dictLocation = location;
			vDictView.ShouldBeVisible = true;
			vDictView.IsVisible = true;
			vDictView.MaxHeight = alMain.Height;

			double yPos = 0;
			double xPos = 0;
			// Vertical position for an 800-high layout in portrait: always-visible mode puts it at
			// y 600 with height 200, and sentence mode at y 400 with height 400. In page mode, a
			// tap at y 500 puts it at y 0 so it covers the half that was not tapped. Landscape
			// uses y 0.
			if (Settings.DictAlwaysVisibleMode)
			{
				if (IsHorizontal())
				{ //Tablet in Landscape - show in top half of window
					yPos = 0;
				}
				else
				{ //Phone - lower part of the window
					yPos = alMain.Height * 0.75;
				}
			}
			else if (Settings.SentencePageMode)
			{
				if (Globals.InLandscapeMode)
				{
					yPos = 0;
				}
				else
				{
					yPos = alMain.Height / 2;
				}
			}
			else
			{

				if (Globals.InLandscapeMode)
				{
					yPos = 0;
				}
				else
				{
					if (location.Y > alMain.Height / 2)
					{
						yPos = 0;
					}
					else
					{
						yPos = alMain.Height / 2;
					}
				}
			}

			// Height is half the layout in portrait and the full layout in landscape, or a quarter
			// of it in always-visible portrait mode.
			var slHeight = alMain.Height;
			if (!Settings.DictAlwaysVisibleMode)
			{
				if (Globals.InLandscapeMode)
				{
					slHeight *= 1;
				}
				else
				{
					slHeight /= 2;
				}
			}
			else
			{
				if (Settings.DictAlwaysVisibleMode && Globals.InPortraitMode)
					slHeight /= 4d;
				else
					slHeight /= 1d;
			}

			// In landscape, always-visible mode takes the right 40%, so a 1000-wide layout gives
			// width 400 at x 600. Otherwise it takes the half opposite the tap, so a tap at x 300
			// places it at x 500.
			var slWidth = alMain.Width;
			if (Globals.InLandscapeMode)
			{
				if (Settings.DictAlwaysVisibleMode)
				{
					var dictWidthFactor = 0.4;
					var charInfoWidthFactor = 1 - dictWidthFactor;
					slWidth = slWidth * dictWidthFactor;
					xPos = alMain.Width * charInfoWidthFactor;
				}
				else
				{
					slWidth /= 2;
					//If we are tapping the left side, display the dictionary on the right side and vice versa
					if (location.X < slWidth)
						xPos = slWidth;
					else xPos = 0d;
				}
			}
			var rect = new Rectangle(
				new Point(xPos, yPos),
					new Size(slWidth, slHeight));

			// Absolute coordinates, with no proportional flags.
			alMain.Children.Add(vDictView,
				rect,
				AbsoluteLayoutFlags.None);
			// Marking a word as known updates the pinyin labels on the visible page.
			vDictView.OnSetKnown = vCurrPage.AdjustPinyinLabelsOnSetKnown;
			await vDictView.ShowDefinition(sentenceIdx, wordIdx, posInWord, vCurrPage.OnPinyinFramedLabelClicked, false, vCurrPage.SetWordHighlighting);
		}
		/// <summary>
		/// Stops immediately and disallows continuing to the next page.
		/// </summary>
		private void VToolbar_PauseClicked(object sender, EventArgs e)
		{
			StopPlaying(true, false);
		}

		private void VToolbar_PlayClicked(object sender, EventArgs e)
		{
			vCurrPage.PlayPageAudio();
		}

		/// <summary>
		/// Stops without forcing immediacy and without continue, then goes back a page.
		/// </summary>
		private async void VToolbar_PrevClicked(object sender, EventArgs e)
		{
			StopPlaying(false, false);
			RemoveMenu();
			await PrevPage(true);
		}

		/// <summary>
		/// Allows continuing to the next page, so continuous playback can carry on after a manual
		/// flip. The tutorial toast appears only beyond index 5.
		/// </summary>
		private async void VToolbar_NextClicked(object sender, EventArgs e)
		{
			StopPlaying(false, true);
			RemoveMenu();
			if (CurrIndex > 5) { PELMETRATutorialToast.Show("FlipPages", "You can also flip pages by tapping on the right or left side of the screen (on an empty space in the text-area)", false); }
			await NextPage(true);
		}

		/// <summary>
		/// Stops audio unless auto-play or continue mode is active, and rebuilds the menu for the
		/// new mode. Entering full-page mode repaginates, restores the sentence index that
		/// GetPages may have changed, and clamps the page index to 0.
		/// </summary>
		private async void VToolbar_ModeSwitched(object sender, ModeSwitchedEventArgs e)
		{
			if (!(Settings.AutoPlayMode || Settings.ContinueMode))
			{
				StopPlaying(true, false);
			}
			InitMenu();

			if (Settings.PageMode == PageModes.FullPage)
			{
				BusyIndicator.Show("Loading...");
				var si = CurrSentenceIdx;
				await Annotation.GetPages(false);
				CurrSentenceIdx = si;

				if (CurrPageIdx < 0) CurrPageIdx = 0;
			}

			// Switching into or out of full-page mode redraws from scratch. Otherwise, in
			// auto-play or continue mode, audio starts only when the user made the switch.
			if (e.PrevMode == PageModes.FullPage || Settings.PageMode == PageModes.FullPage)
			{
				PageViews.Clear();
				alMain.Children.Clear();
				await DrawPage();
			}
			else if (Settings.AutoPlayMode || Settings.ContinueMode)
			{
				//Important: Don't start continue-play automatically
				if (e.UserInitiated)
				{
					vCurrPage.PlayPageAudio();
				}
			}
			// Keep-awake here follows AutoPlayMode, while appearing uses ContinueMode.
			DependencyService.Get<IOsDepHelpers>().SetKeepAwake(Settings.AutoPlayMode);
		}

		/// <summary>
		/// The index is increased before the old view slides out, so the following draw renders the
		/// new index. Paging stays disabled until DrawPageHelper re-enables it.
		/// </summary>
		public async Task NextPage(bool stopAudio)
		{
			if (!vToolbar.CanGoToNextPage) return;

			vToolbar.RemoveNavigationRows();
			CurrIndex++;
			vToolbar.DisablePaging();
			await SlidePageViewOutRightToLeft(vCurrPage);
			await FlipPage(stopAudio, true);
		}

		/// <summary>
		/// Unlike NextPage, paging is not disabled while going back.
		/// </summary>
		public async Task PrevPage(bool stopAudio)
		{
			if (!vToolbar.CanGoToPreviousPage) return;

			vToolbar.RemoveNavigationRows();
			CurrIndex--;
			await SlidePageViewOutLeftToRight(vCurrPage);
			await FlipPage(stopAudio, false);
		}

		/// <summary>
		/// Sets the index on Annotation directly, bypassing the Prev bookkeeping, so the slide
		/// direction compares against the older previous value.
		/// </summary>
		private async void VToolbar_SelectedPageChanged(int pageIndex)
		{
			Annotation.CurrPageIdx = pageIndex;
			await FlipPage(true, false, true);
		}

		private async void VToolbar_SelectedSentenceChanged(int sentenceIndex)
		{
			Annotation.CurrSentenceIdx = sentenceIndex;
			await FlipPage(true, false, true);
		}

		/// <summary>
		/// Common path for every page change: stop audio and menus, halt annotation, save the
		/// position and finished flag, hide the dictionary, then draw. The text is finished on the
		/// last page index (9 of 10 pages) or when the sentence index equals the sentence count.
		/// </summary>
		public async Task FlipPage(bool stopAudio, bool allowContinueToNext, bool noExercises = false)
		{
			if (stopAudio) StopPlaying(true, allowContinueToNext);
			RemoveMenu();
			Annotation.StopAnnotating = true;

			Annotation.SavedText.CurrPosCharIdx = Annotation.CurrCharIndex;
			if ((Settings.FullPageMode && CurrPageIdx == Annotation.NumberOfPages - 1)
			  || (Settings.SentencePageMode && CurrSentenceIdx == Annotation.NumberOfSentences))
			{
				Annotation.SavedText.FinishedReading = true;
			}
			else
			{
				Annotation.SavedText.FinishedReading = false;
			}
			// The save is awaited before drawing, so the stored position matches the page about to
			// be shown.
			await Annotation.SavedText.Save();

			vDictView.IsVisible = false;

			await DrawPage();
		}

		public bool ActuallyRead { get; set; }
		/// <summary>
		/// After 1000 the flag becomes true only if the reader is still on the same sentence.
		/// Returning false makes the timer run once.
		/// </summary>
		void SetActuallyRead()
		{ 
			ActuallyRead = false;
			var curIdx = CurrSentenceIdx;
			Device.StartTimer(TimeSpan.FromMilliseconds(1000), () => 
			{
				if (curIdx == CurrSentenceIdx) ActuallyRead = true;
				else ActuallyRead = false;
				return false;
			});
		}

		/// <summary>
		/// Returns null when exercise prompts are off or no interval boundary has been reached. In
		/// full-page mode, with an interval of 3, pages 2, 5, 8 and so on trigger, as does an index
		/// equal to the page count. In sentence mode, with an interval of 10, indexes 9, 19 and so
		/// on trigger while more than five sentences remain.
		/// </summary>
		public List<int> GetExercisesSentsIfAppropriate()
		{
			if (!ExerciseSettings.DoPromtForExercises) return null;

			List<int> sentsForExercises = null;
			try
			{
                if (Settings.FullPageMode)
				{
					if ((CurrPageIdx + 1) % ExerciseSettings.ExerciseIntervalPage == 0
                        && CurrPageIdx > 0
                        || CurrPageIdx == Annotation.Pages.Count)
					{
						sentsForExercises = GetExercisesSentsFullPageMode();
					}
				}
				else
				{
					if ((CurrSentenceIdx + 1) % ExerciseSettings.ExerciseIntervalSent == 0
						&& CurrSentenceIdx > 0
						&& Annotation.Sentences.Length - CurrSentenceIdx > 5)
					{
						sentsForExercises = GetExercisesSentsSentenceMode(ExerciseSettings.ExerciseIntervalSent);
					}
					else if (CurrSentenceIdx == Annotation.Sentences.Length - 1
                        && Annotation.Sentences.Length >= 4)
					{
						//If last sentence just add the sentences from after the last exercise interval until now
						int cnt = 10;
						if (CurrSentenceIdx % 10 < 5)
						{
							cnt = ExerciseSettings.ExerciseIntervalSent + (CurrSentenceIdx % 10);
						}
						else
						{
							cnt = CurrSentenceIdx % ExerciseSettings.ExerciseIntervalSent;
						}
						cnt = Math.Min(cnt, CurrSentenceIdx + 1);
						sentsForExercises = GetExercisesSentsSentenceMode(cnt);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "GetExercisesSentsIfAppropriate");
			}
		
			return sentsForExercises;
		}

        /// <summary>
        /// Covers the last interval of pages, ending at the current page. For example, interval 3
        /// at page 5 covers pages 3 to 5. A sentence that ends one page and starts the next is left
        /// to the next page, except on the last page; the short-circuit keeps Pages[j + 1] from
        /// being read there.
        /// </summary>
        public List<int> GetExercisesSentsFullPageMode()
        {
            var currPageExistsIndex = Annotation.CurrPageIdx < Annotation.Pages.Count ? 1 : 0;
            var startIdx = Math.Max(CurrPageIdx - ExerciseSettings.ExerciseIntervalPage + currPageExistsIndex, 0);
            var endIdx = CurrPageIdx - 1 + currPageExistsIndex;
            var sentsForEx = new List<int>(); //may contain doublettes
            for (int j = startIdx; j <= endIdx; j++)
            {
                for (int i = Annotation.Pages[j].FromSentenceIndex; i <= Annotation.Pages[j].ToSentenceIndex; i++)
                {
                    if (!sentsForEx.Contains(i))
                    {
                        //If last page, include the last sentence
                        //If To- and From-Index are the same, and are also in the next sentence,
                        //skip this sentence
                        if (j == Annotation.Pages.Count - 1
                            || !(Annotation.Pages[j].ToSentenceIndex == i
                                && Annotation.Pages[j].ToSentenceIndex == Annotation.Pages[j + 1].FromSentenceIndex))
                        {
                            sentsForEx.Add(i);
                        }
                    }
                }
            }

            return sentsForEx;
        }

        /// <summary>
        /// Returns cnt consecutive sentences ending at the current one; for example, index 9 with
        /// cnt 10 gives 0 to 9. When the index is past the end, the range ends one sentence
        /// earlier. A non-positive cnt uses the interval, capped at the sentences read so far.
        /// </summary>
        public List<int> GetExercisesSentsSentenceMode(int cntSentences = -1)
        {
            var currPageExistsIndex = Annotation.CurrSentenceIdx < Annotation.Sentences.Length ? 1 : 0;
            if (cntSentences <= 0)
                cntSentences = Math.Min(ExerciseSettings.ExerciseIntervalSent, Annotation.CurrSentenceIdx + 1);
            var startIdx = Annotation.CurrSentenceIdx - cntSentences + currPageExistsIndex;
            var sentsForEx = new List<int>(); //may contain doublettes
            for (int i = startIdx; i < Annotation.CurrSentenceIdx + currPageExistsIndex; i++)
            {
                sentsForEx.Add(i);
            }

            return sentsForEx;
        }

        /// <summary>
        /// Callback for the exercises page to redraw the current position through FlipPage.
        /// </summary>
        async void OnExercisesReReadSentences()
		{
			await FlipPage(true, false, true);
		}

        /// <summary>
        /// Chooses the sentences of the most recent interval for the current mode.
        /// </summary>
        public async Task ShowExercises(bool showSelection = false)
        {
            List<int> sents;
            if (Settings.FullPageMode)
            {
                sents = GetExercisesSentsFullPageMode();
            }
            else
            {
                sents = GetExercisesSentsSentenceMode(-1);
            }

            await ShowExercises(sents, showSelection);
        }

        public async Task ShowExercises(List<int> sentenceIndexes, bool showSelection = false)
        {
			// Without the exercises licence, a premium message is shown instead.
			if (Licensing.CanDoExercises)
			{
				var tp = new TorlaDex.UI.Exercises.ExercisesPage(OnExercisesReReadSentences, sentenceIndexes, showSelection);
				await Navigation.PushAsync(tp);
			}
			else
			{
				await ShowPremiumMsg(Modules.Exercises, "Premium Feature", "");
			}
		}

		/// <summary>
		/// allowContinueToNext keeps IsPlaying set so playback can move on to the next page. On
		/// Android, a failure is shown with a text-to-speech hint.
		/// </summary>
		async void StopPlaying(bool stopImmediately, bool allowContinueToNext)
		{
			try
			{
				Audio.StopPlaying(stopImmediately, vToolbar);
				if (!allowContinueToNext)
				{
					Audio.IsPlaying = false;
				}
			}
			catch (Exception ex)
			{
				if (Globals.OnAndriod)
				{
					await ShowErrorMessage("There seems to be a problem with Google text-to-speech. Please check the FAQ for information on how to fix this.", ex);
				}
				else
				{
					await ShowErrorMessage(ex);
				}
			}
		}

		/// <summary>
		/// Runs NextPage on the main thread without awaiting it, and NextPage still applies the
		/// toolbar's can-go-next check.
		/// </summary>
		public void GoToNextSentencePageIfPossible()
		{
			if (CurrSentenceIdx < Annotation.NumberOfSentences)
			{
				ThreadHelper.DoOnMainThread(() =>
				{
					NextPage(false);
				});
			}
		}
	}
}
