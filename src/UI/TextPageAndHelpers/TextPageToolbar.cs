/*
 * Builds the bottom toolbar of the text reading page. It has one row of previous/next, mode and
 * play/stop buttons, a percent indicator and a progress label, plus two optional rows: a sentence
 * preview, and an index label with a sentence slider. Tapping the label, or tapping or swiping the
 * indicator, shows or hides those two rows. Button clicks are passed outward as events. Callers
 * push state back in through SetPageNumber, SetPagingXAbled, ShowPlayButton, ShowStopButton and
 * ResetPageSliders, which read progress from the static Annotation state and the user Settings.
 * Most visible updates are wrapped in ThreadHelper.DoOnMainThread, and the slider's handlers are
 * detached around programmatic value changes so those changes don't trigger navigation.
 */
using Plugin.Settings;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TorlaDex.UI.TextPageAndHelpers
{
	public class TextPageToolbar : PELMETRAGrid
	{

		/// <summary>
		/// The order matters: every control is created first, then gMain's columns are picked from
		/// FlipToolbarControls, then children are placed left to right, and handlers are wired last
		/// so nothing fires during setup.
		/// </summary>
		public TextPageToolbar() : base()
		{


			sSentences = new PELMETRADelayedSlider()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(-5, 0, 0, 0),
				VerticalOptions = LayoutOptions.Center,
			};

			// A fixed 36-unit column holds the sentence index label and the slider fills the rest;
			// this grid is attached only while the navigation rows are shown.
			gNavigation = PELMETRAGrid.GetColumnsGrid(new GridLength(36), GridLength.Star);
			lblPageNr = new Label()
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				FontSize = 18,
				Text = "",
				HorizontalTextAlignment = TextAlignment.Center
			};

			btnContinue = new PELMETRABorderlessImageButton("continuetonext.png");
			btnNoContinueManual = new PELMETRABorderlessImageButton("nocontinuemanual.png");
			btnNoContinueAuto = new PELMETRABorderlessImageButton("nocontinueauto.png");

			btnPrev = new PELMETRAImageButton(false)
			{
				Image = "previous.png",
				IsEnabled = false
			};

			btnNext = new PELMETRAImageButton(true)
			{
				Image = "next.png",
				IsEnabled = false
			};


			btnPlay = new PELMETRAImageButton(true)
			{
				Image = "play.png"
			};

			btnStop = new PELMETRAImageButton(true)
			{
				Image = "stop.png",
				IsVisible = false
			};

			lblPreview = new PELMETRAWhiteLabel()
			{
				Margin = new Thickness(43, 0, 0, 0),
				LineBreakMode = LineBreakMode.TailTruncation
			};
			lblIndexPreview = new PELMETRAWhiteLabel()
			{
				Margin = new Thickness(0, 4, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.End
			};


			alSpacing = new AbsoluteLayout()
			{
				HeightRequest = 50,
				WidthRequest = 1,
				BackgroundColor = Settings.BackgroundColor
			};


			BackgroundColor = Color.Black;
			VerticalOptions = LayoutOptions.End;

			// Row 0 holds gMain; rows 1 and 2 are appended and removed later by OnPageNrClicked
			// and RemoveNavigationRows.
			AddRows(GridLength.Auto);

			// Both layouts have six columns, and the percent indicator always lands in the Star
			// column: column 0 when flipped, column 4 otherwise.
			if (Settings.FlipToolbarControls)
			{
				gMain = PELMETRAGrid.GetColumnsGrid(GridLength.Star,
											   GridLength.Auto,
											   GridLength.Auto,
											   GridLength.Auto,
											   PELMETRAGridLength.Auto,
											   GridLength.Auto);
			}
			else
			{
				gMain = PELMETRAGrid.GetColumnsGrid(GridLength.Auto,
											   GridLength.Auto,
											   GridLength.Auto,
											   GridLength.Auto,
											   PELMETRAGridLength.Star,
											   GridLength.Auto);
			}

			sSentences.IsVisible = true;
			sSentences.IsEnabled = !Settings.DisableSlider;
			gNavigation.ColumnSpacing = 0;
			gNavigation.AddChild(lblIndexPreview, 0);
			gNavigation.AddChild(sSentences, 1);

			if (Globals.OnIOS)
			{
				sSentences.SetMargin(left: 5);
			}

			// Starts hidden with AutoRedraw off; it becomes visible and is drawn once lblPageNr
			// reports a size in LblPageNr_SizeChanged.
			vPercentIndicator = new PELMETRAPercentIndicatorSwipeable(Annotation.CurrSentenceIdx, Annotation.NumberOfSentences)
			{
				IsVisible = false,
				AutoRedraw = false,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Swipes in either direction and taps all toggle the navigation rows, the same as
			// tapping the page label.
			vPercentIndicator.OnRightSwipe = OnPageNrClicked;
			vPercentIndicator.OnLeftSwipe = OnPageNrClicked;
			vPercentIndicator.SetTapRecognizer(OnPageNrClicked);
			vPercentIndicator.AutoRedraw = false;

			btnPrev.AutoDisableReEnableIntervalMS = 1000;
			btnNext.AutoDisableReEnableIntervalMS = 1000;


			// Running column index: each Add takes the next column, so the order of the Add calls
			// below sets the column order on screen.
			int flipCount = 0;

			if (Settings.FlipToolbarControls)
			{
				gMain.Children.Add(vPercentIndicator, flipCount++, 0);
			}

			gMain.Children.Add(GetSpacingGrid(btnPrev), flipCount++, 0);
			gMain.Children.Add(btnNext, flipCount++, 0);

			// Its image reflects Settings.PageMode at construction time; SwitchToMode replaces it
			// later.
			btnMode = new PELMETRAImageButton(GetModeButtonImage(), false, true);
			gMain.Children.Add(GetSpacingGrid(btnMode), flipCount++, 0);

			// Play and stop share the middle row of a single cell, so at most one should be
			// visible at a time; stop starts hidden.
			gMain.Children.Add(GetSpacingGrid(btnPlay, btnStop), flipCount++, 0);

			if (!Settings.FlipToolbarControls)
			{
				gMain.Children.Add(vPercentIndicator, flipCount++, 0);
			}
			gMain.Children.Add(lblPageNr, flipCount++, 0);

			this.AddChild(gMain);

			btnPrev.PELMETRAClicked += (o, e) =>
				PrevClicked?.Invoke(o, e);
			btnNext.PELMETRAClicked += (o, e) =>
				NextClicked?.Invoke(o, e);
			btnPlay.PELMETRAClicked += (o, e) =>
				PlayClicked?.Invoke(o, e);
			// Second handler on btnPlay. Handlers run in subscription order, so PlayClicked
			// listeners still see play enabled. Full page mode leaves both buttons' enabled state
			// unchanged.
			btnPlay.PELMETRAClicked += (o, e) =>
			{
				if (!Settings.FullPageMode)
				{
					btnPlay.IsEnabled = false;
					btnStop.IsEnabled = true;
				}
			};
			btnStop.PELMETRAClicked += (o, e) =>
				StopClicked?.Invoke(o, e);
			btnStop.PELMETRAClicked += (o, e) =>
			{
				btnPlay.IsEnabled = BtnPlayEnabled;
				btnStop.IsEnabled = false;
			};
			btnMode.Clicked += BtnMode_Clicked;
			App.AppGoingToSleep += App_AppGoingToSleep;
			lblPageNr.SetTapRecognizer(OnPageNrClicked);

			InitModesComboButton();

			lblPageNr.SizeChanged += LblPageNr_SizeChanged;
			// Annotation calls back into ResetPageSliders through this hook when it finishes.
			Annotation.OnAnnotationFinishedToolbar = ResetPageSliders;
		}


		/// <summary>
		/// The first size change reveals the indicator; every later one redraws it to match the new
		/// layout.
		/// </summary>
		private void LblPageNr_SizeChanged(object sender, EventArgs e)
		{
			vPercentIndicator.IsVisible = true;
			vPercentIndicator.Redraw();

		}

		#region fields

		PELMETRADelayedSlider sSentences;
		Grid gNavigation;
		Label lblPageNr;
		PELMETRABorderlessImageButton btnContinue,
					 btnNoContinueManual,
					 btnNoContinueAuto;
		PELMETRAImageButton btnPrev,
					   btnNext,
					   btnPlay,
					   btnStop,
					   btnMode;
		PELMETRAWhiteLabel lblPreview,
					  lblIndexPreview;

		PELMETRAPercentIndicatorSwipeable vPercentIndicator;
		AbsoluteLayout alSpacing;
		Grid gMain;
		#endregion


		#region events handling
		public event EventHandler PrevClicked;
		public event EventHandler NextClicked;
		public event EventHandler PlayClicked;
		public event EventHandler StopClicked;
		public event EventHandler PercentClicked;

		public class ModeSwitchedEventArgs : EventArgs
		{
			public bool UserInitiated { get; set; }
			/// <summary>
			/// Holds the mode in effect before the switch, captured before Settings.PageMode is
			/// overwritten.
			/// </summary>
			public PageModes PrevMode { get; set; }
		}

		/// <summary>
		/// occurs when mode was switched
		/// </summary>
		public event EventHandler<ModeSwitchedEventArgs> ModeSwitched;

		/// <summary>
		/// occurs when combo botton for mode selection is clicked and 
		/// expanded
		/// </summary>
		public event EventHandler ModeComboButtonOpened;

		/// <summary>
		/// Carries a zero-based index; SelectedSentenceChanged passes the slider value.
		/// </summary>
		public delegate void SelectedIndexChangedEventHandler(int pageIndex);
		public event SelectedIndexChangedEventHandler SelectedPageChanged;

		public event SelectedIndexChangedEventHandler SelectedSentenceChanged;

		#endregion

		#region public properties

		/// <summary>
		/// provides public ability to check whether can go to 
		/// next page or not
		/// </summary>
		public bool CanGoToNextPage
		{
			get
			{
				// Mirrors btnNext's enabled state, which SetPagingXAbled and DisablePaging set.
				return btnNext.IsEnabled;
			}
		}

		/// <summary>
		/// provides public ability to check whether can go to 
		/// previous page or not
		/// </summary>
		public bool CanGoToPreviousPage
		{
			get
			{
				return btnPrev.IsEnabled;
			}
		}

		#endregion

		/// <summary>
		/// remove two fields that inform on current page/sentence and prediction
		/// </summary>
		public void RemoveNavigationRows()
		{
			// The guard makes repeated calls harmless. Rows are removed from the highest index
			// down: with three rows, RemoveAt(2) then RemoveAt(1) leaves row 0. The reverse order
			// would shift row 2 into index 1, and RemoveAt(2) would then be out of range.
			if (Children.Contains(gNavigation))
			{
				Children.Remove(gNavigation);
				Children.Remove(lblPreview);
				RowDefinitions.RemoveAt(2);
				RowDefinitions.RemoveAt(1);
			}
		}

		private void OnPageNrClicked()
		{
			// PercentClicked is raised with a null sender before the rows toggle.
			PercentClicked?.Invoke(null, new EventArgs());

			if (Children.Contains(gNavigation))
			{
				RemoveNavigationRows();
			}
			else
			{

				// Two Auto rows follow row 0, so lblPreview lands in row 1 and gNavigation in row
				// 2, matching the indices RemoveNavigationRows removes.
				AddRows(GridLength.Auto);
				AddRows(GridLength.Auto);
				this.AddChild(lblPreview, 1);
				this.AddChild(gNavigation, 2);
			}
		}

		private void BtnMode_Clicked(object sender, EventArgs e)
		{
			ModeComboButtonOpened?.Invoke(this, new EventArgs());
		}

		public string GetModeButtonImage()
		{

			// Any PageModes value not listed falls back to the sentence image.
			switch (Settings.PageMode)
			{
				case PageModes.FullPage:
					return "pagemode.png";
				case PageModes.Sentence:
					return "sentencemode.png";
				case PageModes.AutoPlay:
					return "autoplaymode.png";
				case PageModes.Continue:
					return "continuemode.png";
				default:
					return "sentencemode.png";

			}
		}

		/// <summary>
		/// Always true; every place that re-enables play reads it.
		/// </summary>
		private bool BtnPlayEnabled => true;


		/// <summary>
		/// switch to different mode
		/// </summary>
		private void SwitchToMode(PageModes mode, bool userClick = false)
		{
			// Selecting the current mode does nothing and raises no ModeSwitched.
			if (Settings.PageMode == mode)
				return;

			// Runs when FullPage is either the old or the new mode, e.g. FullPage to Sentence or
			// Continue to FullPage, but not Sentence to AutoPlay.
			if (Settings.PageMode == PageModes.FullPage ||
				mode == PageModes.FullPage)
				ResetPageSliders();

			var args = new ModeSwitchedEventArgs()
			{
				UserInitiated = userClick,
				PrevMode = Settings.PageMode
			};
			Settings.PageMode = mode;
			btnMode.Image = GetModeButtonImage();
			btnPlay.IsEnabled = BtnPlayEnabled;

			Logger.LogMessage("Switched to " + Settings.PageMode.ToString());
			// Raised last, so handlers see the new Settings.PageMode, the updated mode image and
			// play re-enabled.
			ModeSwitched?.Invoke(this, args);
		}

		/// <summary>
		/// initialises the combo button with diferrent possible modes
		/// </summary>
		public void InitModesComboButton()
		{

			var btnSentenceMode = new PELMETRAImageButton("sentencemode.png", false, true);
			var btnPageMode = new PELMETRAImageButton("pagemode.png", false, true);
			var btnAutoPlayMode = new PELMETRAImageButton("autoplaymode.png", false, true);
			var btnContinueMode = new PELMETRAImageButton("continuemode.png", false, true);

			// Maps a button by reference to its mode; any button other than the first three ends
			// in Continue.
			Action<Button> clicked = (Button btn) =>
			{
				if (btn == btnPageMode)
					SwitchToMode(PageModes.FullPage, true);
				else if (btn == btnSentenceMode)
					SwitchToMode(PageModes.Sentence, true);
				else if (btn == btnAutoPlayMode)
					SwitchToMode(PageModes.AutoPlay, true);
				else
					SwitchToMode(PageModes.Continue, true);
			};

			// Buttons and captions are matched by position: page, sentence, autoplay, continue.
			cbModes = new PELMETRAComboButton(
										new Button[] {
										btnPageMode,
										btnSentenceMode,
										btnAutoPlayMode,
										btnContinueMode },

										new string[] {
										"Full Page Mode",
										"Sentence Mode",
										"Sentence Mode with Autoplay",
										"Autoplay & continue to next sentence" },

										clicked, false);

			cbModes.VerticalOptions = LayoutOptions.FillAndExpand;
			cbModes.HorizontalOptions = LayoutOptions.FillAndExpand;
			// Only btnSentenceMode gets a direct Clicked handler here; it goes through the same
			// mapping.
			btnSentenceMode.Clicked += (o, e) => clicked(o as Button);

		}


		/// <summary>
		/// contains mode selection button
		/// </summary>
		public PELMETRAComboButton cbModes;

		/// <summary>
		/// returns spacing grid between play/stop and other buttons
		/// </summary>
		/// <param name="btn"></param>
		/// <param name="btn2"></param>
		/// <returns></returns>
		private Grid GetSpacingGrid(Button btn, Button btn2 = null)
		{
			// Star, Auto, Star rows center the button vertically; a second button goes in the same
			// middle row, stacked over the first.
			var grid = PELMETRAGrid.GetRowsGrid(PELMETRAGridLength.Star, GridLength.Auto, PELMETRAGridLength.Star);
			grid.RowSpacing = 0;
			grid.AddChildInRow(btn, 1);
			if (btn2 != null)
				grid.AddChildInRow(btn2, 1);
			return grid;
		}

		/// <summary>
		/// shows the play button again when the app goes to sleep.
		/// </summary>
		private void App_AppGoingToSleep(object sender, EventArgs e)
		{
			// Resets visibility only; enabled states are left as they were.
			btnPlay.IsVisible = true;
			btnStop.IsVisible = false;

		}

		public void SetPageNumber()
		{
			// Both slider handlers are detached so assigning Value neither refreshes the preview
			// nor raises SelectedSentenceChanged. They are reattached afterwards, and the label is
			// then updated from the committed index.
			sSentences.DelayedValueChanged -= SSentences_DelayedValueChanged;
			sSentences.ValueChanged -= SSentences_ValueChanged;


			sSentences.Value = Annotation.CurrSentenceIdx;

			sSentences.ValueChanged += SSentences_ValueChanged;
			sSentences.DelayedValueChanged += SSentences_DelayedValueChanged;

			SetLblPageNr();
		}

		/// <summary>
		/// update lblPageNr.Text to show a percentage based on the current page/sentence idx
		/// </summary>
		private void SetLblPageNr(int sentNr = -1)
		{
			// sentNr below zero means use Annotation.CurrSentenceIdx. The slider passes its live
			// value, so the preview follows the thumb before navigation is committed. Progress
			// counts pages in full page mode and sentences otherwise.
			ThreadHelper.DoOnMainThread(() =>
			{
				double current = Settings.FullPageMode
								? Annotation.CurrPageIdx
								: Annotation.CurrSentenceIdx;
				double max = Settings.FullPageMode
								? Annotation.NumberOfPages
								: Annotation.NumberOfSentences;

				// An index at or past the count means the final page is open.
				if (current >= max)
				{
					lblPageNr.Text = "End";
					Logger.LogMessage($"Last page opened");
				}
				else
				{
					if (Settings.ShowSentenceNumber)
					{
						lblPageNr.Text = (current + 1).ToString();
					}
					else
					{
						//-1 because we don't count the headline (so we would've never 100%)
						if (current == max - 1)
						{
							lblPageNr.Text = "100%";

						}
						else
						{
							// With max 100 or less, the value is rounded to a whole percent:
							// current 3 of 8 gives 37.5, shown as "38%". Larger counts keep one
							// decimal: current 50 of 200 gives "25.0%".
							var perc = current / max * 100.0;
							if (max <= 100 || perc == 100)
							{
								lblPageNr.Text = ((int)Math.Round(perc)).ToString() + "%";
							}
							else
							{
								lblPageNr.Text = perc.ToString("##0.0") + "%";
							}
						}
					}
				}

				sentNr = sentNr >= 0 ? sentNr : Annotation.CurrSentenceIdx;
				string preview = "Final page";
				// An index past the last sentence shows the "Final page" text instead.
				if (sentNr < Annotation.Sentences.Length)
				{
					preview = Annotation.Sentences[sentNr];
				}

				string pinyinPreview = "";
				// Pinyin is added after a space only when DsText exists and has a line at this
				// index.
				if (Annotation.DsText != null && sentNr < Annotation.DsText.PinyinLines.Count)
				{
					pinyinPreview = " " + Pinyin.GetSentencePrettyPinyin(Annotation.DsText.PinyinLines[sentNr], true, true);
				}
				lblPreview.Text = preview.RemoveNewLine() + pinyinPreview.RemoveNewLine();
				lblIndexPreview.Text = sentNr.ToString();

				// CurrIdx is clamped to the last sentence once current reaches it. With 10
				// sentences, MaxIdx is 9, and current 10 still gives CurrIdx 9.
				vPercentIndicator.MaxIdx = Annotation.NumberOfSentences - 1;
				vPercentIndicator.CurrIdx = (current >= vPercentIndicator.MaxIdx) ? vPercentIndicator.MaxIdx : sentNr;
			});
		}

		/// <summary>
		/// reset slider and page values if(!) our page doesn't match
		/// the maximum of the slider.
		/// This is necessary, because otherwise it will fire 
		/// ValueChanged and thus lead to accidentially having opened the new page
		/// </summary>
		public void ResetPageSliders()
		{
			// The slider is usable only with at least two sentences and when the setting doesn't
			// disable it.
			sSentences.IsEnabled = MoreThanOneSentence() && !Settings.DisableSlider;

			if (sSentences.Maximum != Annotation.NumberOfSentences ||
				Annotation.NumberOfSentences == 1)
			{
				sSentences.DelayedValueChanged -= SSentences_DelayedValueChanged;
				// Math.Max keeps the range non-empty: with one sentence, Maximum is 1 rather than
				// 0. Only DelayedValueChanged is detached, so ValueChanged still refreshes the
				// preview when Value is assigned.
				sSentences.Maximum = Math.Max(Annotation.NumberOfSentences - 1, 1);
				sSentences.Minimum = 0;
				sSentences.Value = Annotation.CurrSentenceIdx;
				sSentences.DelayedValueChanged += SSentences_DelayedValueChanged;
			}
		}

		private void SSentences_ValueChanged(object sender, EventArgs e)
		{
			SetLblPageNr(sSentences.Value);
		}

		private void SSentences_DelayedValueChanged(object sender, EventArgs e)
		{
			// Raises only when the slider differs from the current sentence, so a settled value
			// equal to the current index doesn't navigate.
			if (Annotation.CurrSentenceIdx != sSentences.Value)
			{
				var idx = sSentences.Value;
				SelectedSentenceChanged?.Invoke(idx);
			}
		}

		private void SPages_ValueChanged(object sender, EventArgs e)
		{
			SetLblPageNr();
		}


		/// <summary>
		/// reset the sliders and page set, if we are in full page mode
		/// </summary>
		public void OrientationSwitched()
		{
			// Outside full page mode, an orientation change leaves the sliders and label
			// untouched.
			if (Settings.FullPageMode)
			{
				ResetPageSliders();
				SetPageNumber();
			}
		}

		public void ShowPlayButton()
		{
			// Returns the toolbar to its idle state, with play shown and enabled, stop hidden,
			// mode selectable and the slider re-evaluated.
			ThreadHelper.DoOnMainThread(
				() =>
				{
					btnPlay.IsVisible = true;
					btnStop.IsVisible = false;

					btnPlay.IsEnabled = true;
					btnStop.IsEnabled = false;
					btnMode.IsEnabled = true;
					sSentences.IsEnabled = MoreThanOneSentence() && !Settings.DisableSlider;
				});
		}

		bool MoreThanOnePage()
		{
			return Annotation.NumberOfPages > 1;
		}

		bool MoreThanOneSentence()
		{
			return Annotation.NumberOfSentences > 1;
		}

		/// <summary>
		/// The slider is disabled during playback; btnMode is left as it was.
		/// </summary>
		public void ShowStopButton()
		{
			ThreadHelper.DoOnMainThread(
				() =>
				{
					btnPlay.IsVisible = false;
					btnStop.IsVisible = true;

					btnPlay.IsEnabled = false;
					btnStop.IsEnabled = true;
					sSentences.IsEnabled = false;
				});

		}

		/// <summary>
		/// Flips both buttons' visibility without touching their enabled state.
		/// </summary>
		private void SwitchPlayPauseVisibility()
		{
			ThreadHelper.DoOnMainThread(
				() =>
				{
					btnPlay.IsVisible = !btnPlay.IsVisible;
					btnStop.IsVisible = !btnStop.IsVisible;
				});
		}

		public void DisablePaging()
		{
			btnNext.IsEnabled = false;
			btnPrev.IsEnabled = false;
			sSentences.IsEnabled = false;
		}

		/// <summary>
		/// The toolbar becomes a 50-high strip in the page background colour, with its controls
		/// hidden; MakeVisible undoes this.
		/// </summary>
		public void MakeInvisible()
		{
			this.AddChild(this.alSpacing);
			gMain.IsVisible = false;
			BackgroundColor = Settings.BackgroundColor;
		}

		public void MakeVisible()
		{

			if (this.Children.Contains(alSpacing))
			{
				this.Children.Remove(alSpacing);
			}
			gMain.IsVisible = true;
			BackgroundColor = Color.Black;

		}

		/// <summary>
		/// Next stays enabled on the last item so the user can reach the final page. With 5
		/// sentences, index 4 enables next and index 5 disables it. btnMode follows btnNext, so the
		/// mode can't change on the final page.
		/// </summary>
		public void SetPagingXAbled()
		{
			ThreadHelper.DoOnMainThread(() =>
			{
				int current = Settings.FullPageMode
					? Annotation.CurrPageIdx
					: Annotation.CurrSentenceIdx;

				//if this is the last page, we still have to allow paging.
				//It's going to take us to a "final page"
				if (Settings.FullPageMode)
				{
					btnNext.IsEnabled = current < Annotation.NumberOfPages;
				}
				else
				{
					btnNext.IsEnabled = current < Annotation.Sentences.Length;
				}

				btnMode.IsEnabled = btnNext.IsEnabled;

				btnPrev.IsEnabled = current > 0;
				sSentences.IsEnabled = MoreThanOneSentence() && !Settings.DisableSlider;
				btnPlay.IsEnabled = BtnPlayEnabled;
				btnStop.IsEnabled = true;
			});
		}

		public void SwitchToSentenceMode()
		{
			// Called with userClick false, so ModeSwitched reports the switch as not user
			// initiated.
			SwitchToMode(PageModes.Sentence);
		}
	}
}
