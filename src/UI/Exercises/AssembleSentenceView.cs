/*
 * An exercise that shows a sentence's words as shuffled buttons. The learner taps them in sentence
 * order. The constructor only decides CanDo, and Init builds the UI. Each tap goes through
 * IsCorrect, which compares the button with the word at CurrWordIdx. On a match it appends that
 * word to the assembled label and advances the index, then ProcessClick hides the button or
 * flashes it red. The hint button feeds the same path with the next correct button. ErrCnt,
 * lblResult and Finished come from the base view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.Exercises
{
	public class AssembleSentenceView : ExerciseBaseView
	{
		public override int AdIcnrement => 2;

		public bool CanDo { get; }

		private int SentIdx { get; }

		private string ExcludedChars { get; set; }

		private PELMETRAMainMenuButton btnShowHint = new PELMETRAMainMenuButton("Show Hint", true);
		private List<PELMETRAButton> buttonsList = new List<PELMETRAButton>();
		private PELMETRALabel lblAssembledText = new PELMETRALabel("") { CentralHorizontalAlignment = true, FontSize = ExSettings.SentFontSize };
		private ShowHideTranslation lblTrans;
		private string skippedEndChar = "";

		public AssembleSentenceView(int sentIdx, PELMETRAContentPage parentPage) : base(parentPage)
		{
			SentIdx = sentIdx;
			ParentPage = parentPage;
			// The word count comes from splitting on single spaces. Only sentences of 3 to 10
			// words qualify, and never in Russian mode.
			int sentLen = Annotation.Sentences[sentIdx].Split(' ').Length;

			if ((sentLen <= 2) || (sentLen > 10) || Settings.IsRussian)
				CanDo = false;
			else
				CanDo = true;
		}

		public async Task Init()
		{
			try
			{
				BackgroundColor = Settings.BackgroundColor;
				StackLayout stackL = new StackLayout();
				btnShowHint.Clicked += BtnShowHint_Clicked;
				Grid grd = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Auto);
				grd.HorizontalOptions = LayoutOptions.Center;
				grd.AddChild(new PELMETRAInfoButton("We're looking for exactly the sentence you read before (even though it may be possible to form other correct sentences with these words).", ParentPage), 1);
				string instruction = "Tap the words in the right order\r\nto assemble the sentence";
				string fullLine = Annotation.GetSentenceFullLine(SentIdx);
				// A line holding both "si§" and "sf§" markers turns "sentence" into "sentences".
				// Whichever marker comes first decides whether the formal or informal variant is
				// entered first.
				if (fullLine.Contains("si§") && fullLine.Contains("sf§"))
				{
					instruction += "s. ";
					if (fullLine.IndexOf("sf§") < fullLine.IndexOf("si§"))
						instruction += "\r\nEnter first the formal, then the informal variant.";
					else
						instruction += "\r\nEnter first the informal, then the formal variant.";
				}
				grd.AddChild(new PELMETRALabel() { CentralHorizontalAlignment = true, VerticalOptions = LayoutOptions.Center, Text = instruction }, 0);
				stackL.AddChild(grd);

				lblTrans = new ShowHideTranslation(SentIdx);
				stackL.AddChild(lblTrans);
				stackL.AddChild(lblAssembledText);

				// Max length of a row of words
				int maxRowLen = 40;
				int actRowLen = 0;

				StackLayout slRow = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };

				List<DictEntry> randomizedWords = Annotation.GetAnnSentence(SentIdx).GetRandomizedList();
				for (int i = 0; i < randomizedWords.Count; i++)
				{
					bool corr;
					// Each word costs its length plus 10. With a limit of 40, words of 5, 5 and 5
					// letters cost 15, 30 and then 45, so the third starts a new row. The
					// actRowLen > 0 test still lets an over-long first word sit alone in a row.
					int wordLen = randomizedWords[i].Key.Length + 10;
					if ((actRowLen > 0) && (actRowLen + wordLen > maxRowLen))
					{
						actRowLen = 0;
						stackL.AddChild(slRow);
						slRow = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
					}
					actRowLen += wordLen;

					PELMETRABlackWhiteButton btn = new PELMETRABlackWhiteButton(randomizedWords[i].Key, true);
					btn.FontSize = ExSettings.SentFontSize;
					btn.HeightRequest = btn.FontSize + 30;
					if (Globals.OnIOS)
						btn.SetMargin(10, -1);
					buttonsList.Add(btn);

					// IsCorrect advances CurrWordIdx as a side effect, so it must run exactly once
					// per click before ProcessClick.
					btn.Clicked += (sender, e) =>
					{
						if (btn.IsEnabled)
						{
							bool? result = IsCorrect(btn, true);
							if (result.HasValue)
							{
								corr = result.Value;
								ProcessClick(btn, corr);
							}
						}
					};
					slRow.AddChild(btn);
				}
				stackL.AddChild(slRow);

				stackL.AddChild(lblResult);

				SetContent(new ScrollView { Content = stackL }, btnShowHint);
			}
			catch (Exception x)
			{
				Logger.LogException(x, Logger.LogType.Error, nameof(Init));
			}
		}

		private int CurrWordIdx { get; set; }

		/// <summary>
		/// Returns null for a disabled button, true when its trimmed text matches the next expected
		/// key, and false otherwise. Only the true case changes state.
		/// </summary>
		private bool? IsCorrect(PELMETRAButton btn, bool showMsg)
		{
			if (!btn.IsEnabled)
				return null;
			if (Annotation.AnnSentences[SentIdx][CurrWordIdx].Key == btn.Text.Trim())
			{
				// The label shows the punctuated form without a leading asterisk, while the match
				// uses the bare key.
				lblAssembledText.Text += Annotation.AnnSentences[SentIdx][CurrWordIdx].KeyWithPM.RemoveLeadingAsterisk() + " ";
				CurrWordIdx++;
				return true;
			}
			else
				return false;
		}

		private void ProcessClick(PELMETRAButton btn, bool corr)
		{
			if (corr)
			{
				btn.IsEnabled = false;
				// A correct button is disabled and painted in the background colour, so it
				// disappears without shifting the layout.
				btn.TextColor = btn.BackgroundColor = btn.BorderColor = Settings.BackgroundColor;
				// Completion is reached when the index has passed the sentence's last word. One
				// error gives "1 mistake", and three give "3 mistakes".
				if (CurrWordIdx == Annotation.AnnSentences[SentIdx].Count)
				{
					if (ErrCnt == 0)
					{
						lblResult.Text = "Congratulations! Finished without mistakes";
						lblResult.TextColor = Color.Green;
					}
					else
						lblResult.Text = string.Format("Finished with {0} mistake{1}", ErrCnt, ErrCnt > 1 ? "s" : "");
					Finished();
				}
			}
			else
			{
				Color origColor = btn.BackgroundColor;
				btn.BackgroundColor = Color.Red;
				// The red flash lasts 600 ms. The colour is restored on the main thread because
				// the delay callback may run elsewhere.
				Globals.StartDelayed(() =>
				{
					ThreadHelper.DoOnMainThread(() =>
					{
						btn.BackgroundColor = origColor;
					});
				}, 600);
				ErrCnt++;
			}
		}

		private void BtnShowHint_Clicked(object sender, EventArgs e)
		{
			// A hint processes the first still-enabled button that matches the next word, and it
			// does not add to ErrCnt.
			foreach (var btn in buttonsList)
			{
				bool? corr = IsCorrect(btn, false);
				if (corr == true)
				{
					ProcessClick(btn, true);
					return;
				}
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// Translation display is reset with ShowText(false) on every size change. The null
			// check covers resizes that happen before Init.
			lblTrans?.ShowText(false);
		}
	}
}
