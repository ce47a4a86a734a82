/*
 * Builds a pairing exercise from two equal-length lists of Chinese text and the matching
 * translation or Pinyin, taken either from annotated sentences or from four random vocabulary
 * words. Show first lays every text out as a plain label in a temporary ScrollView. Once every
 * label reports a positive height, Lbl_SizeChanged replaces the labels with two columns of buttons
 * sized from those heights, with the second column shuffled. Button taps go through the click
 * handlers into SentSelected, which keeps the pending tap in selIndex and LastSel, counts wrong
 * pairs in ErrCnt and calls Finished once every pair is matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.VocabListAndHelpers;

using Xamarin.Forms;

namespace TorlaDex.UI.Exercises
{
	public class MatchTranslationsView : ExerciseBaseView
	{
		public enum TextType
		{
			HanziSentToTrans,
			HanziSentToPinyin,
			HanziWordToPinyin,
		}

		/// <summary>
		/// Parallel lists: SentsCh[i] and SentsTrans[i] form a matching pair.
		/// </summary>
		List<string> SentsCh { get; set; }
		List<string> SentsTrans { get; set; }
		TextType MatchType { get; set; }
		public bool CanDo { get; private set; }

		/// <summary>
		/// Each button's CorrectIndex is the position of its partner in the other list.
		/// </summary>
		List<PELMETRAMatchButton> ChineseButtons = new List<PELMETRAMatchButton> ();
		List<PELMETRAMatchButton> TransButtons = new List<PELMETRAMatchButton> ();

		enum SentType { None, Chinese, Trans }
		SentType LastSel;
		/// <summary>
		/// Holds the index of the first tapped button within its own column, or -1 when no pair is
		/// in progress; LastSel records which column that was.
		/// </summary>
		int selIndex = -1;

		List<PELMETRALabel> HeightLabelsCh = new List<PELMETRALabel> ();
		List<PELMETRALabel> HeightLabelsTrans = new List<PELMETRALabel> ();
		StackLayout slHeights = new StackLayout ();
		ScrollView sv;
		/// <summary>
		/// Counts labels that have reported a positive height; the buttons are built when it
		/// reaches twice the pair count.
		/// </summary>
		int heightsSetCount;



		public MatchTranslationsView (PELMETRAContentPage parentPage)
		{
			ParentPage = parentPage;
		}


		/// <summary>
		/// Shows at once without Init, so MatchType keeps its default HanziSentToTrans, which
		/// decides the font sizes in Show.
		/// </summary>
		public MatchTranslationsView (List<string> sents1, List<string> sents2)
		{
			SentsCh = sents1;
			SentsTrans = sents2;
			Show ();
		}


		public async Task Init (List<int> indexes, TextType matchType)
		{
			MatchType = matchType;
			SentsCh = new List<string> ();
			SentsTrans = new List<string> ();

			if (matchType == TextType.HanziWordToPinyin)
				CanDo = await InitWords (indexes);
			else
				CanDo = await InitSentences (indexes, matchType);

			if (CanDo)
				Show ();
		}


		async Task<bool> InitSentences (List<int> indexes, TextType matchType)
		{
			foreach (int i in indexes)
			{
				if (matchType == TextType.HanziSentToTrans)
				{
					// Any sentence without a translation cancels the whole exercise; the lists may
					// already hold earlier sentences, but Init does not call Show then.
					if ( Annotation.DsText == null || !Annotation.DsText.HasTranslation [ i ] )
						return false;
					if ( ExerciseSettings.AlwaysShowPinyin )
						SentsCh.Add( Annotation.GetSentenceNoNewLine( i )+ "\r\n" + Annotation.GetPrettyPinyin( i ));
					else
						SentsCh.Add (Annotation.GetSentenceNoNewLine (i));
				}
				else if (matchType == TextType.HanziSentToPinyin)
				{
					SentsCh.Add (Annotation.GetSentenceNoNewLine (i));
				}
				if (matchType == TextType.HanziSentToPinyin)
					SentsTrans.Add( Annotation.GetPrettyPinyin( i ));
				else
					SentsTrans.Add( await Annotation.GetTranslation( i ));
			}
			return true;
		}


		public async Task<bool> InitWords (List<int> indexes)
		{
			List<MiniDictEntry> alleWoerter = new List<MiniDictEntry>();
			foreach (int i in indexes)
				alleWoerter.AddRange (Annotation.GetAnnSentence (i));

			List<MiniDictEntry> words = await VocabPageViewModel.GetVocabList (alleWoerter, false);
			

			// Walking backwards, an entry is dropped while another one shares its Pinyin and
			// tones, so the earliest of each sound survives: with matches at positions 1, 4 and 7,
			// entries 7 and 4 are removed and 1 stays.
			for (int i = words.Count - 1; i >= 0; i--)
			{
				if (words.Where (n => n.OriginalPinyin + n.OriginalTones == words [ i ].OriginalPinyin + words [ i ].OriginalTones ).Count () > 1)
					words.RemoveAt (i);
			}
			if (words.Count < 4)
				return false;

			List<int> alreadyUsedIdxs = new List<int> ();
			for (int i = 0; i < 4; i++)
			{
				// The indexes already drawn are passed with each draw so the same word is not
				// picked twice.
				int idx = Globals.GetRandomInt (words.Count - 1, alreadyUsedIdxs);
				alreadyUsedIdxs.Add (idx);

				SentsCh.Add (words [ idx ].OriginalKey);
				SentsTrans.Add (Pinyin.GetPrettyPinyin(words [ idx ].OriginalPinyin, words [ idx ].OriginalTones));
			}

			return true;
		}


		public void Show ()
		{
			BackgroundColor = Settings.BackgroundColor;

			// A mismatch is only logged; the loop below still indexes both lists with the same i.
			if (SentsCh.Count != SentsTrans.Count)
				Logger.LogError ("Sents1.Count != Sents2.Count");

			for (int i = 0; i < SentsCh.Count; i++)
			{
				PELMETRALabel lblCh = new PELMETRALabel (SentsCh [ i ]);
				lblCh.FontSize = ExerciseSettings.AlwaysShowPinyin && MatchType == TextType.HanziSentToTrans ? Settings.PinyinFontSize : Settings.HanziFontSize;
				lblCh.Margin = new Thickness (15, 0);
				lblCh.VerticalOptions = LayoutOptions.Start;
				lblCh.SizeChanged += Lbl_SizeChanged;
				slHeights.AddChild (lblCh);
				HeightLabelsCh.Add (lblCh);



				PELMETRALabel lblTrans = new PELMETRALabel (SentsTrans [ i ]);
				if (MatchType == TextType.HanziSentToTrans)
					lblTrans.FontSize = 18;
				else
					lblTrans.FontSize = Settings.PinyinFontSize;
				lblTrans.Margin = new Thickness (15, 0);
				lblTrans.VerticalOptions = LayoutOptions.Start;
				lblTrans.SizeChanged += Lbl_SizeChanged;
				slHeights.AddChild (lblTrans);
				HeightLabelsTrans.Add (lblTrans);
			}

			sv = new ScrollView () { Content = slHeights };
			SetContent (sv);
		}


		void Lbl_SizeChanged (object sender, EventArgs e)
		{
			// SizeChanged can fire before layout gives a real height, so only a positive height
			// counts, and the handler is removed so each label counts once.
			if ((sender as PELMETRALabel).Height > 0)
			{
				(sender as PELMETRALabel).SizeChanged -= Lbl_SizeChanged;
				heightsSetCount++;
			}
			if (heightsSetCount == 2 * SentsCh.Count)
			{
				StackLayout sl = new StackLayout ();
				StackLayout slCh = new StackLayout ();
				StackLayout slTrans = new StackLayout ();

				const int PADDING = 20;

				List<int> alreadyUsedIdxs = new List<int> ();
				for (int i = 0; i < SentsCh.Count; i++)
				{
					// The Chinese column keeps its original order while the translation column is
					// shuffled: button i shows text idxTrans and stores idxTrans as its
					// CorrectIndex.
					int idxTrans = Globals.GetRandomInt (SentsCh.Count - 1, alreadyUsedIdxs);
					alreadyUsedIdxs.Add (idxTrans);


					PELMETRAMatchButton btnCh = new PELMETRAMatchButton (SentsCh [ i ]) { Large = true };
					btnCh.FontSize = HeightLabelsCh [ i ].FontSize;
					btnCh.DarkStyle = !Settings.DarkMode;
					slCh.AddChild (btnCh);
					ChineseButtons.Add (btnCh);
					btnCh.HeightRequest = HeightLabelsCh [ i ].Height + PADDING;
					btnCh.PELMETRAClicked += BtnCh_PELMETRAClicked;


					PELMETRAMatchButton btnTrans = new PELMETRAMatchButton (SentsTrans [ idxTrans ]) { Large = true };
					btnTrans.DarkStyle = !Settings.DarkMode;
					btnTrans.CorrectIndex = idxTrans;
					btnTrans.FontSize = HeightLabelsTrans [ i ].FontSize;
					slTrans.AddChild (btnTrans);
					TransButtons.Add (btnTrans);
					// Uses the measuring label of the text this button actually shows, hence
					// idxTrans rather than i.
					btnTrans.HeightRequest = HeightLabelsTrans [ idxTrans ].Height + PADDING;
					btnTrans.PELMETRAClicked += BtnTrans_PELMETRAClicked;
				}

				// Maps each Chinese index to a position in the shuffled column. With three pairs
				// and draws 2, 0, 1, the translation CorrectIndex values are 2, 0, 1, so Chinese 0
				// gets 1, Chinese 1 gets 2 and Chinese 2 gets 0.
				for (int i = 0; i < ChineseButtons.Count; i++)
				{
					ChineseButtons [ i ].CorrectIndex = TransButtons.IndexOf (TransButtons.First (n => n.CorrectIndex == i ));
				}

				
				string topLabelText = "";
				switch (MatchType)
				{
					case TextType.HanziSentToTrans:
						topLabelText = "Can you match the sentences with their translation?";
						break;
					case TextType.HanziSentToPinyin:
						topLabelText = "Can you match the sentences with their Pinyin?";
						break;
					case TextType.HanziWordToPinyin:
						topLabelText = "Can you match the words with their Pinyin?";
						break;
				}
				sl.AddChild (new PELMETRALabel (topLabelText) { CentralHorizontalAlignment = true });

				sl.AddChild (slCh);
				sl.AddChild (slTrans);
				sl.AddChild (lblResult);

				// The measuring ScrollView is taken out of gMain before the button layout is set.
				gMain.Children.Remove (sv);

				SetContent (new ScrollView () { Content = sl });
			}
		}


		/// <summary>
		/// idx is the button's position in its column. The first tap of a pair marks which button
		/// in the other column is correct, and the second tap checks the pair.
		/// </summary>
		void SentSelected (int idx, bool isTrans)
		{
			ThreadHelper.DoOnMainThread (() =>
			{
				if (selIndex == -1)
				{
					if (isTrans)
						ResetNotCorrectlyAnsweredButtons (idx, -1);
					else
						ResetNotCorrectlyAnsweredButtons (-1, idx);
					selIndex = idx;

					// IsCorrect is cleared on the tapped column and set true only on the partner:
					// in the three-pair example, tapping translation 1 sets it only on Chinese 0.
					for (int i = 0; i < TransButtons.Count; i++)
					{
						if (isTrans)
						{
							TransButtons [ i ].IsCorrect = null;
							ChineseButtons [ i ].IsCorrect = ChineseButtons [ i ].CorrectIndex == idx;
						}
						else
						{
							ChineseButtons [ i ].IsCorrect = null;
							TransButtons [ i ].IsCorrect = TransButtons [ i ].CorrectIndex == idx;
						}
					}
				}
				else
				{
					// selIndex comes from the other column here, because the click handlers clear
					// it when the same column is tapped twice.
					if (isTrans && TransButtons [ idx ].CorrectIndex == selIndex)
					{
						TransButtons [ idx ].AnsweredCorrectly = true;
						ChineseButtons [ TransButtons [ idx ].CorrectIndex ].AnsweredCorrectly = true;
					}
					else if (!isTrans && ChineseButtons [ idx ].CorrectIndex == selIndex)
					{
						ChineseButtons [ idx ].AnsweredCorrectly = true;
						TransButtons [ ChineseButtons [ idx ].CorrectIndex ].AnsweredCorrectly = true;
					}
					else
						ErrCnt++;
					selIndex = -1;

					if (isTrans)
						ResetNotCorrectlyAnsweredButtons (idx, -1);
					else
						ResetNotCorrectlyAnsweredButtons (-1, idx);

					// Leaves the result look visible for half a second, then resets every
					// unmatched button.
					Globals.StartDelayed (() =>
					{
						ResetNotCorrectlyAnsweredButtons (-1, -1);
					}, 500);
				}

				// A match always marks buttons in both columns, so checking one column is enough.
				if (TransButtons.All (n => n.AnsweredCorrectly ))
				{
					if (ErrCnt == 0)
					{
						lblResult.Text = "Congratulations! Finished without errors.";
						lblResult.TextColor = Color.Green;
					}
					else
						lblResult.Text = string.Format ("Finished with {0} error{1}.", ErrCnt, ErrCnt > 1 ? "s" : "");

					Finished ();
				}
			});
		}


		/// <summary>
		/// An index of -1 spares no button in that column. Both lists are walked with one index, so
		/// they must be the same length.
		/// </summary>
		void ResetNotCorrectlyAnsweredButtons (int exceptTransIdx, int exceptChinIdx)
		{
			for (int i = 0; i < TransButtons.Count; i++)
			{
				if (!TransButtons [ i ].AnsweredCorrectly && i != exceptTransIdx)
					TransButtons [ i ].Reset ();
				if (!ChineseButtons [ i ].AnsweredCorrectly && i != exceptChinIdx)
					ChineseButtons [ i ].Reset ();
			}
		}


		void BtnTrans_PELMETRAClicked (object sender, EventArgs e)
		{
			var btn = sender as PELMETRAMatchButton;
			int idx = TransButtons.IndexOf (btn);
			// A second tap in the same column starts a new pair instead of being checked against
			// its own column.
			if (LastSel == SentType.Trans)
				selIndex = -1;
			SentSelected (idx, true);
			LastSel = SentType.Trans;
		}


		void BtnCh_PELMETRAClicked (object sender, EventArgs e)
		{
			var btn = sender as PELMETRAMatchButton;
			int idx = ChineseButtons.IndexOf (btn);
			if (LastSel == SentType.Chinese)
				selIndex = -1;
			SentSelected (idx, false);
			LastSel = SentType.Chinese;
		}
	}
}
