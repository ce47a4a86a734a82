/*
 * Shows one annotated sentence with a randomly chosen word replaced by a placeholder, along with
 * four word buttons: the correct word and three others drawn from the remaining vocabulary. The
 * constructor checks the sentence and the word list and sets CanDo, and DrawGui has built the
 * layout only when CanDo is true. Btn_Clicked colours the answer, fills the gap, reveals the
 * Pinyin and translation labels and calls Finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.VocabListAndHelpers;


namespace TorlaDex.UI.Exercises
{
	public class MissingWordView : ExerciseBaseView
	{
		int SentIdx { get; set; }
		FromType From { get; }
		MiniDictEntry CorrWord { get; set; }
		List<MiniDictEntry> Words { get; set; }

		PELMETRABlackWhiteButton btnCorr;
		PELMETRALabel lblSent;

		const string PLACEHOLDER = "___";

		List<PELMETRABlackWhiteButton> WordButtons = new List<PELMETRABlackWhiteButton> ();

		ScrollView svMain = new ScrollView ();
		StackLayout slMain = new StackLayout ();

		ShowHidePinyin lblPinyin;
		ShowHideTranslation lblTrans;

		public bool CanDo { get; }


		public MissingWordView (bool showPinyin, int sentIdx, List<MiniDictEntry> words, PELMETRAContentPage parentPage)
		{
			ParentPage = parentPage;
			BackgroundColor = Settings.BackgroundColor;

			if (Annotation.AnnSentences [ sentIdx ].Where (n => n.IsHanziEntry ).Count () < 2)
			{
				// if not enough candidates don't show this exercise
				CanDo = false;
				return;
			}
			CanDo = true;
			SentIdx = sentIdx;

			var sent = Annotation.AnnSentences [SentIdx];
			// Walking backwards keeps the earliest entry of each OriginalKey, since every removal
			// lowers the count for the earlier duplicates.
			for (int i = words.Count - 1; i >= 0; i--)
			{
				// remove double entries
				if (words.Where (n => n.OriginalKey == words [ i ].OriginalKey ).Count () > 1)
					words.RemoveAt (i);
			}
			Words = words;

			List<MiniDictEntry> possCorrWrd = new List<MiniDictEntry> ();
			for (int i = 0; i < words.Count; i++)
			{
				// only add those word that are exactly in the sentence. Otherwise word may be in wrong grammatical form
				if (sent.Any (n => n.OriginalKey == words [ i ].OriginalKey ))
					possCorrWrd.Add (words [ i ]);
			}

			// The four buttons need four distinct words, and at least one of them must occur in
			// the sentence so it can be blanked out.
			if (possCorrWrd.Count > 0 && Words.Count >= 4)
			{
				CorrWord = possCorrWrd [ Globals.GetRandomInt ((possCorrWrd.Count - 1)) ];
				DrawGui ();
				CanDo = true;
			}
			else
				CanDo = false;
		}



		void DrawGui ()
		{
			Grid gr = CustomControls.PELMETRAGrid.GetColumnsGrid (GridLength.Auto, GridLength.Auto);
			gr.HorizontalOptions = LayoutOptions.Center;

			gr.AddChild (new PELMETRALabel ("Which word is missing in this sentence?")
			{
				CentralHorizontalAlignment = true,
				VerticalOptions = LayoutOptions.Center,
			});

			gr.AddChild (new PELMETRAInfoButton ("We're looking for exactly the sentence you read before (if multiple options make sense check the translation).", ParentPage), 1);

			slMain.AddChild (gr);

			// Replace blanks every occurrence of the chosen word's Key in the sentence text.
			var sent = Annotation.Sentences [SentIdx].RemoveNewLine ().Replace (CorrWord.Key, PLACEHOLDER);
			lblSent = new PELMETRALabel (sent)
			{
				CentralHorizontalAlignment = true,
				FontSize = Settings.HanziFontSize,
			};
			slMain.AddChild (lblSent);

			// The correct word's index starts the exclusion list so no distractor repeats it, and
			// each distractor's index is added once it is used.
			int iCorr = Words.IndexOf (CorrWord);
			List<int> alreadyUsedIdxs = new List<int> () { iCorr };
			// The slot of the correct answer among the four buttons is drawn at random.
			int corrIdx = Globals.GetRandomInt (3);

			for (int i = 0; i < 4; i++)
			{
				PELMETRABlackWhiteButton btn = new PELMETRABlackWhiteButton ("", true);
				btn.HeightRequest = Settings.HanziFontSize + 30;
				btn.FontSize = Settings.HanziFontSize;
				if (i == corrIdx)
				{
					btn.Text = CorrWord.Key;
					// With AlwaysShowPinyin the button text becomes the word, a space and its
					// Pinyin; Btn_Clicked relies on that space.
					if (ExerciseSettings.AlwaysShowPinyin)
						btn.Text += " " + Pinyin.GetPrettyPinyin (CorrWord.AnnotationPinyin, CorrWord.AnnotationTones);
					btnCorr = btn;
				}
				else
				{
					int idx = Globals.GetRandomInt (Words.Count - 1, alreadyUsedIdxs);
					btn.Text = Words [ idx ].Key;
					if (ExerciseSettings.AlwaysShowPinyin)
						btn.Text += " " + Pinyin.GetPrettyPinyin (Words [ idx ].AnnotationPinyin, Words [ idx ].AnnotationTones);
					alreadyUsedIdxs.Add (idx);
				}
				btn.Clicked += Btn_Clicked;
				WordButtons.Add (btn);
				slMain.AddChild (btn);
			}

			lblPinyin = new ShowHidePinyin (SentIdx);
			slMain.AddChild (lblPinyin);

			lblTrans = new ShowHideTranslation (SentIdx);
			slMain.AddChild (lblTrans);

			svMain.Content = slMain;
			SetContent (svMain);
		}


		async void Btn_Clicked (object sender, EventArgs e)
		{
			// A wrong tap turns that button red, shows the correct one in green half a second
			// later on the main thread, and counts one error.
			if (sender != btnCorr)
			{
				// wrong answer
				(sender as PELMETRABlackWhiteButton).BackgroundColor = Color.Red;
				Globals.StartDelayed (() =>
				{
					ThreadHelper.DoOnMainThread (() =>
					{
						btnCorr.BackgroundColor = Color.Green;
					});
				}, 500);
				ErrCnt++;
			}
			else
				// right answer
				btnCorr.BackgroundColor = Color.Green;

			// Only the part before the first space is the word itself, so the Pinyin suffix is not
			// written into the sentence.
			lblSent.Text = lblSent.Text.Replace (PLACEHOLDER, btnCorr.Text.Split (' ') [ 0 ]);

			// Any answer, right or wrong, reveals the Pinyin and the translation and ends the
			// exercise.
			lblPinyin.ShowText ();
			lblTrans.ShowText ();

			Finished ();
		}
	}
}
