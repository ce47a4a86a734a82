/*
 * Sets up a pinyin exercise view for one sentence. The constructor accepts only sentences with at
 * least two Hanzi entries, stores SentIdx and hands an empty scroll view to the base class. The
 * view therefore shows only Skip below that content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaDex.UI.CustomControls;
using TorlaDex.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorlaDex.UI.Exercises
{
    public class FindCorrPinyinView : ExerciseBaseView
    {
        List<PELMETRABlackWhiteButton> SentButtons = new List<PELMETRABlackWhiteButton>();
        ScrollView svMain = new ScrollView();
        StackLayout slMain = new StackLayout();
        PELMETRABlackWhiteButton btnCorr;
        PELMETRALabel lblSent;
        ShowHideTranslation lblTrans;

        int SentIdx { get; set; } = 0;
        FromType From { get; }
        List<MiniDictEntry> Words { get; set; }
        public bool CanDo { get; }

        public FindCorrPinyinView(int sentIdx, PELMETRAContentPage parentPage)
        {
            ParentPage = parentPage;

            BackgroundColor = Settings.BackgroundColor;

            // Fewer than two Hanzi entries sets CanDo to false, and no GUI is built.
            int entryCnt = Annotation.AnnSentences[sentIdx].Where((n) => n.IsHanziEntry).Count();

            if (entryCnt < 2)
            {
                CanDo = false;
                return;
            }

            CanDo = true;

            SentIdx = sentIdx;

            if (Annotation.AnnSentences[SentIdx].Where((n) => n.IsHanziEntry).Count() >= 2)
            {
                DrawGui();
                CanDo = true;
            }
            else
            {
                CanDo = false;
                return;
            }
        }

        private void DrawGui()
        {
            // Passes no extra button, so Skip lands directly in row 1 of the base grid.
            SetContent(svMain);
        }

        private async void Btn_Clicked(object sender, EventArgs e)
        {
        }
    }
}
