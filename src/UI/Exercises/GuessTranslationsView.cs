/*
 * Builds a four-option multiple-choice exercise that asks which pinyin, translation or sentence
 * text matches a shown sentence. The constructor picks a random GuessType, and InitSentences fills
 * SentsRes with one correct and three distractor texts in that form. Show lays the candidates out
 * as plain labels so their rendered heights can be measured. Once enough labels report a height,
 * Lbl_SizeChanged replaces them with answer buttons sized from those heights, plus the question
 * labels. A click on a button scores the answer against CorrBtnIdx and calls the base view's
 * Finished.
 */
using System;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;
using System.Collections.Generic;
using static TorlaDex.UI.Exercises.GuessTranslationsView;
using static TorlaDex.UI.CustomControls.PELMETRALabel;

namespace TorlaDex.UI.Exercises
{
    public class GuessTranslationsView : ExerciseBaseView
    {
        public enum GuessType { HanziSentToPinyin, PinyinToHanzi, HanziSentToTrans, TransToHanziSent, TransToPinyin}

        string SentSrc { get; set; }
        List<string> SentsRes { get; set; }
        /// <summary>
        /// Slot of the correct answer in SentsRes and ResButtons; stays -1 until InitSentences
        /// runs.
        /// </summary>
        int CorrBtnIdx { get; set; } = -1;
        List<PELMETRABlackWhiteButton> ResButtons = new List<PELMETRABlackWhiteButton>();
        List<PELMETRALabel> HeightLabelsRes = new List<PELMETRALabel>();
        GuessType MatchType { get; set; }
        /// <summary>
        /// False when fewer than four candidate indexes were given; Show is then skipped, so the
        /// view has no content and callers should check this flag.
        /// </summary>
        public bool CanDo { get; private set; }
        int CorrSentIdx { get; set; }
        string CorrSent { get; set; }

        ShowHideHanzi lblHanzi;
        ShowHidePinyin lblPinyin;
        ShowHideTranslation lblTrans;

        StackLayout slHeights = new StackLayout();
        enum SentType { None, Chinese, Trans }
        SentType LastSel;

        ScrollView sv;
        /// <summary>
        /// Counts SizeChanged events that report a positive label height, not distinct labels.
        /// </summary>
        int heightsSetCount;

        public GuessTranslationsView(int sentIdx, List<int> indexes, PELMETRAContentPage parentPage)
        {
            ParentPage = parentPage;

            int r = 4;
            Globals.GetRandomBool();
            // With no translation text for this sentence the bound drops from 4 to 1, so only the
            // lowest GuessType values can be drawn; the first two use pinyin and sentence text and
            // need no translation line.
            if (Annotation.DsText == null || !Annotation.DsText.HasTranslation[sentIdx])
                r = 1;
            MatchType = (GuessType)Globals.GetRandomInt(r);

            CorrSentIdx = sentIdx;
            InitSentences(indexes);
            lblHanzi = new ShowHideHanzi(sentIdx);
            lblPinyin = new ShowHidePinyin(sentIdx);
            lblTrans = new ShowHideTranslation(sentIdx);

            CanDo = true;
            if (indexes.Count < 4)
            {
                CanDo = false;
                return;
            }
            Show();
        }

        void InitSentences(List<int> indexes)
        {
            SentsRes = new List<string>();

            CorrBtnIdx = Globals.GetRandomInt(3);

            // used is seeded with the correct sentence's position in indexes and grows by one each
            // slot; it is passed to every distractor draw together with the upper bound
            // indexes.Count - 1.
            var used = new List<int> { indexes.IndexOf(CorrSentIdx) };
            for (int i = 0; i < 4; i++)
            {
                var r = i == CorrBtnIdx ? used[0] : Globals.GetRandomInt(indexes.Count - 1, used);
                used.Add(r);
                var si = indexes[r];
                // In slot CorrBtnIdx the text comes from CorrSentIdx directly; every other slot
                // maps the drawn position through indexes.
                if (i == CorrBtnIdx)
                    si = CorrSentIdx;
                // The answer form follows MatchType: pinyin for the two pinyin targets, the
                // translation line for HanziSentToTrans, and the sentence without line breaks for
                // PinyinToHanzi and TransToHanziSent.
                if (MatchType == GuessType.HanziSentToPinyin || MatchType == GuessType.TransToPinyin)
                    SentsRes.Add(Annotation.GetPrettyPinyin(si));
                else if (MatchType == GuessType.HanziSentToTrans)
                    SentsRes.Add(Annotation.DsText.TranslationLines[si]);
                else
                    SentsRes.Add(Annotation.GetSentenceNoNewLine(si));
            }
        }

        public void Show()
        {
            BackgroundColor = Settings.BackgroundColor;

            // These labels serve to measure how tall each candidate renders at its font size; the
            // buttons built later copy FontSize and Height from them in the same order.
            for (int i = 0; i < SentsRes.Count; i++)
            {
                var lbl = new PELMETRALabel(SentsRes[i]);
                lbl.FontSize = (ExerciseSettings.AlwaysShowPinyin && MatchType == GuessType.HanziSentToTrans) ? Settings.PinyinFontSize : Settings.HanziFontSize;
                if (MatchType == GuessType.HanziSentToPinyin || MatchType == GuessType.TransToPinyin)
                    lbl.FontSize = Settings.PinyinFontSize;
                else if (MatchType == GuessType.HanziSentToTrans)
                    lbl.FontSize = 18;
                else
                    lbl.FontSize = Settings.HanziFontSize;
                lbl.Margin = new Thickness(15, 0);
                lbl.VerticalOptions = LayoutOptions.Start;
                lbl.SizeChanged += Lbl_SizeChanged;
                slHeights.AddChild(lbl);
                HeightLabelsRes.Add(lbl);
            }
            sv = new ScrollView { Content = slHeights };
            SetContent(sv);
        }

        private void Lbl_SizeChanged(object sender, EventArgs e)
        {
            if ((sender as PELMETRALabel).Height > 0)
                heightsSetCount++;
            // When the count equals the number of candidates, the measured heights are taken as
            // ready and the real question-and-answer layout is built.
            if (heightsSetCount == SentsRes.Count)
            {
                var cc = new StackLayout();

                var slRes = new StackLayout();
                slRes.SetMargin(-1, 20, -1, -1);

                double btnOffset = 20;
                List<int> usedIdxs = new List<int>();
                for (int i = 0; i < SentsRes.Count; i++)
                {
                    var idx = Globals.GetRandomInt(SentsRes.Count - 1, usedIdxs);
                    usedIdxs.Add(idx);

                    // Button i shows SentsRes[i], so button order matches the candidate order and
                    // ResButtons[CorrBtnIdx] is the correct answer.
                    var btnRes = new PELMETRABlackWhiteButton(SentsRes[i]) { Large = true };
                    btnRes.FontSize = HeightLabelsRes[i].FontSize;
                    btnRes.DarkStyle = !Settings.DarkMode;
                    slRes.AddChild(btnRes);
                    ResButtons.Add(btnRes);
                    // Height is the measured label height plus a 20-unit offset; for example, a
                    // 48-unit label yields a 68-unit button.
                    btnRes.HeightRequest = HeightLabelsRes[i].Height + btnOffset;

                    btnRes.PELMETRAClicked += BtnCh_PELMETRAClicked;
                }                

                string answerKind = "";
                string questionKind = "sentence";
                switch (MatchType)
                {
                    case GuessType.HanziSentToPinyin:
                        answerKind = "Pinyin";
                        break;
                    case GuessType.PinyinToHanzi:
                        answerKind = "sentence";
                        questionKind = "Pinyin";
                        break;
                    case GuessType.HanziSentToTrans:
                        answerKind = "translation";
                        break;
                    case GuessType.TransToHanziSent:
                        answerKind = "sentence";
                        questionKind = "translation";
                        break;
                    case GuessType.TransToPinyin:
                        answerKind = "Pinyin";
                        break;
                }
                // For example, TransToHanziSent yields "Which sentence matches this translation?".
                var s = "Which " + answerKind + " matches this " + questionKind + "?";
                cc.AddChild(new PELMETRALabel(s) { CentralHorizontalAlignment = true });

                // The question text is added with ShowText(true); the other ShowHide labels for
                // this sentence are added without that call.
                if (MatchType == GuessType.HanziSentToPinyin || MatchType == GuessType.HanziSentToTrans)
                {
                    lblHanzi.ShowText(true);
                    cc.AddChild(lblHanzi);
                }

                if (MatchType == GuessType.TransToPinyin || MatchType == GuessType.TransToHanziSent)
                {
                    cc.AddChild(lblTrans);
                    lblTrans.ShowText(true);
                    lblTrans.FontSize = 18;
                }
                if (MatchType == GuessType.TransToHanziSent || MatchType == GuessType.HanziSentToTrans || MatchType == GuessType.PinyinToHanzi)
                {
                    cc.AddChild(lblPinyin);
                    if (MatchType == GuessType.PinyinToHanzi)
                        lblPinyin.ShowText(true);
                }
                if (MatchType == GuessType.PinyinToHanzi || MatchType == GuessType.HanziSentToPinyin)
                {
                    cc.AddChild(lblTrans);
                }
                if (MatchType == GuessType.TransToPinyin)
                {
                    cc.AddChild(lblHanzi);
                }
                cc.AddChild(slRes);
                cc.AddChild(lblResult);
            
                // The measurement scroll view is removed from gMain before the finished layout
                // replaces it.
                this.gMain.Children.Remove(sv);
                SetContent(new ScrollView { Content = cc });
            }
        }

        private void BtnCh_PELMETRAClicked(object sender, EventArgs e)
        {
            var btn = sender as PELMETRABlackWhiteButton;
            // A wrong pick turns red at once; after 500 ms the correct button is turned green on
            // the main thread, and ErrCnt rises by one.
            if (ResButtons[CorrBtnIdx] != btn)
            {
                (sender as PELMETRABlackWhiteButton).BackgroundColor = Color.Red;

                Globals.StartDelayed(() => { ThreadHelper.DoOnMainThread(() => { ResButtons[CorrBtnIdx].BackgroundColor = Color.Green; }); }, 500);
                ErrCnt++;
            }
            else
                btn.BackgroundColor = Color.Green;

            // All three ShowHide labels get ShowText(false) before Finished, whatever the outcome.
            lblHanzi.ShowText(false);
            lblPinyin.ShowText(false);
            lblTrans.ShowText(false);
            Finished();
        }
    }
}
