/*
 * Main screen for listing saved texts and opening new ones from a file, the clipboard or flashcard
 * review. The screen is rebuilt by ShowPage, which runs when the database-initialized event fires,
 * on size changes and on appearing. If stored character widths are missing or the text size
 * changed, ShowPage swaps in an InitializationView, and its completion event triggers ShowPage
 * again. InReInit blocks rebuilding and dictionary switching while that view is active.
 * NavigationDisabled debounces navigation so that rapid taps cannot push several pages.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using FFImageLoading.Forms;

using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.MainPageAndHelpers;
using TorlaDex.UI.SettingsPages;
using TorlaDex.UI.TextPageAndHelpers;
using TorlaDex.UI.Flashcards;

using FilePicker = Plugin.FilePicker.CrossFilePicker;
using TorlaDex.UI.MainMenuPages;
using Plugin.FilePicker.Abstractions;

using Plugin.InAppBilling;
using TorlaDex.UI.MainMenuPages.Tutorial;

namespace TorlaDex.UI
{
	public class LocalTextsPage : PELMETRAContentPage
	{
		/// <summary>
		/// Created by DoReInit; its completion handler clears InReInit and rebuilds the page.
		/// </summary>
		InitializationView vInit { get; set; }
		private StoriesListView vStories;
		PELMETRAMenuImageButton btnClipboard { get; set; }
		PELMETRAMenuImageButton btnResume { get; set; }
		PELMETRAMenuImageButton btnReview { get; set; }
		PELMETRAMenuImageButton btnFile { get; set; }
		SavedFilesListView lvFiles { get; set; }
		Grid gListView { get; set; }
		Grid gMain { get; set; }
		/// <summary>
		/// When true, the page shows the stories view instead of the saved-files list, skips
		/// re-initialization and skips the background HSK load.
		/// </summary>
		bool Stories { get; } // extra story page only
		/// <summary>
		/// Keeps a second ShowPage call from starting the traditional-characters database update
		/// while one is already awaiting.
		/// </summary>
		bool updatingToTradVersion;

		bool _navigationDisabled;
		/// <summary>
		/// Acts as a debounce flag: every read and every write schedules a reset to false after
		/// 2000 ms, so a tap blocked by it only stays blocked for about two seconds.
		/// </summary>
		public bool NavigationDisabled
		{
            get
            {
				Globals.StartDelayed(() => _navigationDisabled = false, 2000);
				return _navigationDisabled;
			}
			set	
			{
				_navigationDisabled = value;
				Globals.StartDelayed (() => _navigationDisabled = false, 2000);// in case err could not reset
			}
		}
		bool InReInit { get; set; }
		readonly CachedImage imgIcon = new CachedImage { Source = "intro.png" };

		/// <summary>
		/// Passes false to the base page constructor. Subscribes to the static database-initialized
		/// and re-init events, so this instance reacts to them for as long as those subscriptions
		/// exist.
		/// </summary>
		public LocalTextsPage(bool stories = false) : base(false)
		{
			Stories = stories;
			vStories = new StoriesListView(this);
			NavigationPage.SetBackButtonTitle(this, "Main");
            SavedText.DBInitialized += SavedText_DBInitialized;

			if (stories) Title = "Texts neu";
			else if (Globals.UseTabbedMainPage) Title = "My Texts";
			else Title = "DuShu - Read & Learn Chinese";

            Icon = "home.png";
            BackgroundColor = Globals.DS_BLUE;
			App.NeedToReInit += App_NeedToReInit;
			InitAudio();
		}
        
		static void InitAudio()
        {
		}

        private void App_NeedToReInit(object sender, EventArgs e)
        {
			DoReInit("Updating...");
        }

        void ShowUpdateMsg()
		{
			string upd = "This update introduces traditional characters, " +
                    "switch to them via the top-right menu button. " +
                    "Some UI-improvements are also introduced. If you " +
                    "encounter any issues please let us know at feedback@mail.example";
			DisplayAlert ("Update", upd, "OK");
		}
        
		/// <summary>
		/// Only builds the page once it has a width; otherwise the SizeChanged handler builds it
		/// later.
		/// </summary>
		private async void SavedText_DBInitialized(object sender, EventArgs e)
        {
			if(Width > 0) await ShowPage();
        }

		/// <summary>
		/// Static, so the purchase restart prompt appears at most once per process, not once per
		/// page instance.
		/// </summary>
		static bool RestartInfoShown;
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// Removes setup and tutorial pages left below this one, so Back does not return to
			// them.
			ClearBackStack();
			NavigationDisabled = false; // set here too just to be sure
			// Every size change rebuilds the whole layout through ShowPage.
			SizeChanged += DSMainPage_SizeChanged;
			if (Width > 0) await ShowPage();
			if (PremiumVersionPage.PurchaseAttemptsCount > 0 && !Licensing.HasPremiumBundle && !RestartInfoShown)
            {
				RestartInfoShown = true;
				bool r = await DisplayAlert("Purchase Info", "If you've made a purchase, it may be necessary to close the app and wait a minute for the changes to take effect.", "Close App", "Cancel");
				if ( r ) DependencyService.Get<IOsDepHelpers> ().CloseApp();
            }
			await Globals.RestorePurchases();
			InitMenu();
			Globals.MiniDict.DownloadDictAsyncIfNecessary();
		}
		/// <summary>
		/// The two checks run in order. For a stack [Setup, Tutorial, this], Tutorial is removed
		/// first, which exposes Setup, and the second check removes it. For [Tutorial, Setup,
		/// this], only Setup is removed. Navigation errors are swallowed.
		/// </summary>
		protected void ClearBackStack()
		{
			try
			{
				if (Navigation.NavigationStack.Count >= 2 && Navigation.NavigationStack[Navigation.NavigationStack.Count - 2].GetType() == typeof(TutorialPage))
				{
					Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
				}
				if (Navigation.NavigationStack.Count >= 2 && Navigation.NavigationStack[Navigation.NavigationStack.Count - 2].GetType() == typeof(SetupPage))
				{
					Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
				}
			}
			catch (Exception) { }
		}

		void InitMenu()
		{
			// The callback refuses to switch the dictionary during re-initialization. Otherwise it
			// switches and then reloads the list so entries show the new script.
			var menuItem = new PELMETRATradSimplMenuItem(this, async () =>
			{
				if (InReInit) PELMETRAToast.Show("Please wait until initialization is complete", true);
				else
				{
					await SwitchDictionary(false);
					await InitTextsList();
				}
			});
			InitMenu(menuItem);
		}

		private async void DSMainPage_SizeChanged(object sender, EventArgs e)
		{
			await ShowPage();
		}

		/// <summary>
		/// Returns at once during re-initialization. Otherwise it may first run the one-time
		/// traditional update, then either starts a re-init or builds a new grid: list or stories
		/// in the star row, three buttons in the auto row.
		/// </summary>
		public async Task ShowPage()
		{
            try
			{

				if (InReInit) return;

				if (!Settings.UpdatedToTraditionalVersion && !updatingToTradVersion)
				{
					updatingToTradVersion = true;
					// Setting InReInit makes concurrent ShowPage calls return early until the
					// update finishes.
					InReInit = true;
					BusyIndicator.Show("Updating database...");
					await App.UpdateToTradVersion(this);
					BusyIndicator.Hide();
					InReInit = false;
					// After the update, the app starts in simplified mode and shows only one
					// script in the dictionary.
					Settings.Traditional = false;
					Settings.ShowSimplAndTradInDictionary = false;
					InitMenu();
					updatingToTradVersion = false;
				}

				// A re-init is needed when char widths cannot be read or the text size setting
				// changed. Iv_InitialisationCompleted clears TextSizeChanged, which stops this
				// branch from repeating.
				if (!Settings.ReadCharWidths() || GeneralSettingsView.TextSizeChanged)
				{
					DoReInit("Applying settings");
				}
				else
				{
					App.DSMasterPg.IsNewInstallation = false;
					App.DSMasterPg.MasterPageInitialized = true;

					gMain = PELMETRAGrid.GetRowsGrid(new GridLength[] { GridLength.Star, GridLength.Auto });
					gMain.Padding = 5;
					gMain.HorizontalOptions = gMain.VerticalOptions = LayoutOptions.FillAndExpand;
					Grid gButtons = PELMETRAGrid.GetColumnsGrid(new GridLength[] { GridLength.Star, GridLength.Star, GridLength.Star });
					gButtons.BackgroundColor = Globals.DS_BLUE;

					btnFile = new PELMETRAMenuImageButton("Open file", "plus.png");
					btnFile.SetTapRecognizer(OpenFile);
					gButtons.AddChild(btnFile);
					await SavedText.GetLastReadText();

					btnClipboard = new PELMETRAMenuImageButton("Read text from clipboard", "clipboard.png");
					btnClipboard.SetTapRecognizer(OpenClipboard);
					gButtons.AddChild(btnClipboard, 1);

					btnReview = new PELMETRAMenuImageButton("Review Flashcards", "flashcards_darkmode.png");
					btnReview.SetTapRecognizer(ReviewFlashcards);
					gButtons.AddChild(btnReview, 2);

					if (Settings.ShowStories && Stories)
					{
						gMain.AddChildInRow(vStories);
						gMain.AddChildInRow(gButtons, 1);
					}
					else
					{
						lvFiles = new SavedFilesListView(this, false, SetBusy) { Margin = new Thickness(2), VerticalOptions = LayoutOptions.Fill };
						gMain.AddChildInRow(lvFiles);
						gMain.AddChildInRow(gButtons, 1);
					}
					// Loads the list before it is shown by assigning Content.
					await InitTextsList();
					Content = gMain;
				}
				// Fire-and-forget, so the HSK load does not delay the page.
				if (!Stories) Task.Run(async () => await DoFurtherAsyncInitialisations());

			}
			catch (Exception ex)
			{
				await ShowErrorMessage(ex);
			}
		}
		private async Task InitTextsList()
		{
			if (Stories) await vStories.Init();
			else await lvFiles.Load(Stories);
		}

		/// <summary>
		/// Does nothing in stories mode, so there InReInit never becomes true through this path.
		/// </summary>
		private void DoReInit(string text)
		{
			if (!Stories)
			{
				App.DSMasterPg.MasterPageInitialized = false;
				vInit = new InitializationView(false, text);
				InReInit = true;
				vInit.InitializationCompleted += Iv_InitialisationCompleted;
				Content = vInit;
			}
		}

		private async Task DoFurtherAsyncInitialisations()
		{
			await HSK.LoadDefInst(true);
		}
		
		

        private async void ReviewFlashcards()
		{
			await NavigateToFCPage();
		}
		public async Task NavigateToFCPage()
		{
			// Reading the flag also schedules its reset, so a blocked call is allowed again after
			// about two seconds.
			if (NavigationDisabled) return;
			try
			{
				if (await FCPage.CheckIfCanDoAndShowMsgIfNot(this, null))
				{
					NavigationDisabled = true;

					await Navigation.PushAsync(new FCPage());
				}
			}
			catch (Exception e)
			{
				Logger.LogException("Error opening FCs (LocalTextPage)", e, Logger.LogType.Error, "NavigateToFCPage");
				await ShowErrorMessage(e);
			}
		}

		private async Task<Tuple<string, byte[]>> OpenFileHelperLeoJHarris()
        {
			var f = await LeoJHarris.FilePicker.CrossFilePicker.Current.PickFileAsync();

			if (f == null)
			{
				PELMETRAToast.Show("No file selected (or could not open selected file)", true);
				// A (null, null) tuple stands for "nothing picked", which callers test through the
				// file name.
				return new Tuple<string, byte[]>(null, null);
			}
			return new Tuple<string, byte[]>(f.FileName, f.DataArray);
		}

		private async Task<Tuple<string, byte[]>> OpenFileHelper()
		{
			FileData fileData = null;
			fileData = await FilePicker.Current.PickFile(OsDepHelpers.GetValidFileType());
			if (fileData == null) return new Tuple<string, byte[]>(null, null);// user canceled file picking
			return new Tuple<string, byte[]>(fileData.FileName, fileData.DataArray);
		}

		/// <summary>
		/// Sets the debounce flag before any await, so a second tap during permission or picker
		/// dialogs returns early.
		/// </summary>
		async void OpenFile()
		{
			if (NavigationDisabled) return;
			NavigationDisabled = true;
			Logger.LogMessage("Open File Clicked");
			try
			{
				if (!(await PELMETRAPermissions.AssertStoragePermissions(this))) return;

				PELMETRAToast.Show("Allowed file types: *.txt, *.html, *.epub.\nOpening large files may take a while", false);
				var t = await OpenFileHelper();
				string fileName = t.Item1;
				byte[] fileData = t.Item2;
				if (string.IsNullOrEmpty(fileName))
				{
					await ShowErrorMessage("No file selected. If a file was selected it could not be opened. \"Download\"-folder is not working on some devices, try copying your file to a different location on your local device.");
					return;
				}
				if (fileData == null)
				{
					await ShowErrorMessage("File could not be read or is empty.");
					return;
				}
				string text = "";
				string title = Path.GetFileNameWithoutExtension(fileName);
				string ext = Path.GetExtension(fileName).ToLowerInvariant();
				// An epub with exactly one chapter is read directly, and several chapters open a
				// chapter chooser. With zero chapters, text stays empty and reaches the Hanzi
				// check.
				if (ext == ".epub")
				{
					var chapters = E2KEPubReader.ReadChapters(fileName, fileData);// fileData is necessary on Android
					if (chapters.Count == 1) text = chapters[0].Item2;
					else if (chapters.Count > 0)
					{
						await Navigation.PushAsync(new ChaptersPage(title, chapters));
						return;
					}
				}
				else if (".html".Contains(ext) || ext == ".txt")
				{
					text = TxtHtmlFileReader.ReadFromByteArray(fileData, ext);

				}
				else
				{
					BusyIndicator.Hide();
					await DisplayAlert("Unknown file type", "Sorry, DuShu cannot read this kind of file. Please choose a file with the ending .txt, .html or .epub", "OK");
					return;
				}

				if (Hanzi.ContainsHanzi(text))
				{
					// For texts over 50000 characters, the split is stored in the static
					// Annotation.Sentences. When it has more sentences than allowed,
					// TextSplitterPage is opened instead of the text.
					if (text.Length > 50000)
					{
						Annotation.Sentences = SentenceSplitter.SplitSentences(text, Annotation.GetMaxCharsPerSentencePage(), false);
						if (Annotation.Sentences.Length > Settings.MaxSentencesPerText)
						{
							await Navigation.PushAsync(new TextSplitterPage(title));
							return;
						}
					}
					var toOpen = await SavedText.GetExistingOrCreateNew(title, text);
					// Must be cleared here, because NavigateToTextPage returns immediately while
					// the flag is still set from the start of OpenFile.
					NavigationDisabled = false;
					NavigateToTextPage(toOpen);
				}
				else
				{
					Logger.LogMessage("No Hanzi found in file");
					await DisplayAlert("No Hanzi found", "No Chinese text was found in this file.", "OK");
				}
			}
			catch (Exception ex)
			{
				await ShowErrorMessage(ex);
			}
		}

		void SetButtonStyle(PELMETRAButton btn, double marginTop = 5, double marginBottom = 5)
		{
			btn.BorderColor = Color.White;
			btn.Margin = new Thickness(0, marginTop, 0, marginBottom);
		}

		/// <summary>
		/// Unlike OpenFile, this does not set the flag itself; NavigateToTextPage sets it. A result
		/// with Error set leads to no navigation.
		/// </summary>
		async void OpenClipboard()
		{
			if (NavigationDisabled) return;

			Logger.LogMessage("Clipboard Button Clicked");
			var cs = DependencyService.Get<IClipboardService>();
			cs.GetClipboard();
			var t = await SavedText.GetTextFromClipboard(this);
			if(!t.Error) NavigateToTextPage(t);
		}

		private async void BtnResume_PELMETRAClicked(object sender, EventArgs e)
		{
			Logger.LogMessage("Resume Button Clicked");
			var t = await SavedText.GetLastReadText();
			NavigateToTextPage(t);
		}

		/// <summary>
		/// Hands the text over through the static Annotation.SavedText before pushing, because
		/// TextPage is constructed with no arguments.
		/// </summary>
		public async void NavigateToTextPage(SavedText text)
		{
			if (NavigationDisabled) return;
			NavigationDisabled = true;

			SetBusy();
			Annotation.SavedText = text;
			await Navigation.PushAsync(new TextPage());
		}

		void SetBusy()
		{
		}

		/// <summary>
		/// Clears both re-init triggers before rebuilding: TextSizeChanged directly, and InReInit
		/// so that ShowPage does not return early.
		/// </summary>
		private async void Iv_InitialisationCompleted(object sender, EventArgs e)
		{
			GeneralSettingsView.TextSizeChanged = false;
			InReInit = false;
			await ShowPage();
		}
	}
}
