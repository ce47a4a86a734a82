/*
 * A multiple-choice exercise that blanks one inflected word in a sentence and asks for its form.
 * The constructor picks the word and collects candidate forms from MiniDict.Declensions. It then
 * calls DrawGui and sets CanDo only when at least two forms exist. Otherwise nothing is built.
 * DrawGui shows up to four buttons with the correct one at a random position. Btn_Clicked marks
 * the answer, reveals the full sentence and calls Finished from the base view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaDex.Model;
using TorlaDex.Model.Declensions;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.Exercises
{
	public class WordDeclensionView : ExerciseBaseView
	{
		private PELMETRABlackWhiteButton btnCorr;
		private PELMETRALabel lblSent;
		private const string PLACEHOLDER = "___";
		private ShowHideTranslation lblTrans;

		public override int AdIcnrement => 1;

		private int SentIdx { get; set; }

		private FromType From { get; }

		private DictEntry CorrWord { get; set; }

		private List<string> Words { get; set; }

		public bool CanDo { get; }

		private List<PELMETRABlackWhiteButton> WordButtons = new List<PELMETRABlackWhiteButton>();
		private ScrollView svMain = new ScrollView();
		private StackLayout slMain = new StackLayout();

		#region Public methods and constructors

		public WordDeclensionView(int sentIdx, List<DictEntry> words, PELMETRAContentPage parentPage) : base(parentPage)
		{
			ParentPage = parentPage;
			BackgroundColor = Settings.BackgroundColor;
			CanDo = false;
			// At least two words of the sentence must be in the dictionary.
			if (Annotation.AnnSentences[sentIdx].Where(n => n.IsInDict).Count() < 2)
				return;

			SentIdx = sentIdx;
			List<DictEntry> annSentWords = Annotation.AnnSentences[SentIdx];
			// Walking backwards keeps indices valid and keeps only the first copy of each
			// OriginalKey. For example, [A, B, A] becomes [A, B]. This edits the caller's list.
			for (int i = words.Count - 1; i >= 0; i--)
				if (words.Where(n => n.OriginalKey == words[i].OriginalKey).Count() > 1)
					words.RemoveAt(i);
			List<DictEntry> canDoWords = new List<DictEntry>();
			for (int i = 0; i < words.Count; i++)
				if (annSentWords.Any(n => n.OriginalKey == words[i].OriginalKey &&
					n.NominativeKey != n.AccentedKey && n.NominativeKeys.Count == 1))
					canDoWords.Add(words[i]);

			if (canDoWords.Count > 0)
			{
				CorrWord = canDoWords[Globals.GetRandomInt(canDoWords.Count - 1)];

				Words = new List<string>();
				Words.Add(CorrWord.Key);
				if (CorrWord.NominativeKey.RemoveAccent() != CorrWord.Key)
					Words.Add(CorrWord.NominativeKey.RemoveAccent());
				// Candidate forms share the correct word's nominative and the case of its first
				// letter, and none is added twice. An entry that throws is skipped.
				foreach (var decl in Globals.MiniDict.Declensions)
				{
					try
					{
						if (!Words.Contains(decl.Key))
							if (decl.Value.NominativeKeys.Contains(CorrWord.NominativeKey))
								if (decl.Value.AccentedKey.Length > 0)
									if (char.IsUpper(decl.Value.AccentedKey[0]) == char.IsUpper(CorrWord.Key[0]))
										Words.Add(decl.Key);
					}
					catch (Exception)
					{ }
				}
				if (Words.Count >= 2)
				{
					DrawGui();
					CanDo = true;
				}
			}
		}

		#endregion Public methods and constructors

		#region Private methods

		private void DrawGui()
		{
			Grid grdLabel = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto);
			grdLabel.HorizontalOptions = LayoutOptions.Center;
			grdLabel.AddChild(new PELMETRALabel($"Which form of {CorrWord.NominativeKey} is missing in in this sentence?") { CentralHorizontalAlignment = true, VerticalOptions = LayoutOptions.Center });
			grdLabel.AddChild(new PELMETRAInfoButton("We're looking for exactly the sentence you read before (if multiple options make sense, check the translation).", ParentPage), 1);
			slMain.AddChild(grdLabel);

			// Quotes, punctuation, brackets and whitespace are stripped from both ends so the word
			// matches its spelling in the sentence before it is replaced by the placeholder.
			string origWord = CorrWord.KeyWithPM.Trim("\"',;.:?!„“\n()[]{}\r\t".ToCharArray());
			string sentWithoutWord = Annotation.Sentences[SentIdx].TrimNewLine().ReplaceWord(origWord, PLACEHOLDER);
			lblSent = new PELMETRALabel(sentWithoutWord) { CentralHorizontalAlignment = true, FontSize = ExSettings.SentFontSize };
			slMain.AddChild(lblSent);

			int corrIdx = Words.IndexOf(CorrWord.Key);
			// Seeding used with the correct index stops a distractor from repeating the correct
			// form. With six forms, the view gets four buttons: one correct and three distinct
			// distractors.
			List<int> used = new List<int> { corrIdx };
			int btnCnt = Math.Min(Words.Count, 4);
			int corrBtn = Globals.GetRandomInt(btnCnt - 1);

			for (int i = 0; i < btnCnt; i++)
			{
				PELMETRABlackWhiteButton btn = new PELMETRABlackWhiteButton("", true);
				btn.HeightRequest = ExSettings.SentFontSize + 30;
				btn.FontSize = ExSettings.SentFontSize;

				if (i == corrBtn)
				{
					btn.Text = CorrWord.Key;
					btnCorr = btn;
				}
				else
				{
					int rand = Globals.GetRandomInt(Words.Count - 1, used);
					btn.Text = Words[rand];
					used.Add(rand);
				}
				btn.Clicked += Btn_Clicked;
				WordButtons.Add(btn);
				slMain.AddChild(btn);
			}

			lblTrans = new ShowHideTranslation(SentIdx);

			slMain.AddChild(lblTrans);
			svMain.Content = slMain;
			SetContent(svMain);
		}

		private void Btn_Clicked(object sender, System.EventArgs e)
		{
			// A wrong tap turns that button red and marks the correct one green after 500 ms.
			// Either way, the full sentence is restored and the exercise finishes.
			if (sender != btnCorr)
			{
				(sender as PELMETRABlackWhiteButton).BackgroundColor = Color.Red;
				Globals.StartDelayed(() =>
				{
					ThreadHelper.DoOnMainThread(() =>
					{
						btnCorr.BackgroundColor = Color.Green;
					});
				}, 500);
				ErrCnt++;
			}
			else
				btnCorr.BackgroundColor = Color.Green;
			lblSent.Text = Annotation.Sentences[SentIdx];
			lblTrans.ShowText(false);
			Finished();
		}

		#endregion Private methods
	}
}
