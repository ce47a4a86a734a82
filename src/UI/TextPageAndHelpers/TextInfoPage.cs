/*
 * Shows statistics for the text currently open in Annotation. These are a note on whether
 * translations and Pinyin are manual or automatic, character counts, the known-character share, a
 * difficulty rating and word counts per HSK level. Loading starts once, 500 ms after the first
 * appearance. TextInfo is built from the annotated words, then the layout is built on the main
 * thread, with each figure added as a grid row through AddLine. The busy indicator shown in the
 * constructor is hidden when that block ends.
 */
using TorlaDex.UI.CustomControls;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.TextPageAndHelpers
{
    public class TextInfoPage : PELMETRAContentPage
    {
        Model.Annotator.TextInfo info;
        /// <summary>
        /// Makes sure the content is built only once. Without it, every reappearance would add
        /// another set of rows to gInfo.
        /// </summary>
        bool initStarted;
        Grid gInfo = CustomControls.PELMETRAGrid.GetColumnsGrid(new GridLength[] { GridLength.Auto, GridLength.Star });

        public TextInfoPage() : base(true)
        {
            Title = "Text Info";
            BackgroundColor = Settings.BackgroundColor;
            BusyIndicator.Show("Loading...");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (initStarted) return;
            initStarted = true;
            Globals.StartDelayed(async () => { await Init(); }, 500);
        }

        public async Task Init()
        {
            var allAnnWords = Annotation.GetAnnWords(false);
            info = new Model.Annotator.TextInfo(allAnnWords);
            // The views are created and assigned inside a main-thread block because Content is set
            // there.
            ThreadHelper.DoOnMainThread(async () =>
            {
                try
                {
                    StackLayout sl = new StackLayout();
                    sl.AddChild(new PELMETRALabel(Annotation.TextTitle));
                    if (Annotation.DsText == null) sl.AddChild(new PELMETRALabel("Pinyin and translations for this text are automatic and may contain errors!"));
                    else
                    {
                        // Counts sentences that have a manual translation and sentences that have
                        // a non-empty Pinyin line. Both use the length of HasTranslation.
                        int nManuallyTranslated = 0;
                        int nManualPinyinCorected = 0;
                        for (int i = 0; i < Annotation.DsText.HasTranslation.Count; i++)
                        {
                            if (Annotation.DsText.HasTranslation[i]) nManuallyTranslated++;
                            if (!string.IsNullOrEmpty(Annotation.DsText.PinyinLines[i])) nManualPinyinCorected++;
                        }
                        // The "entire text" message needs every sentence to have both. If any
                        // sentence has either, the partial message says whether the current
                        // sentence (CurrSentenceIdx) has a manual translation. Otherwise the
                        // automatic warning is shown.
                        if ((nManuallyTranslated == Annotation.DsText.HasTranslation.Count) &&
                            (nManualPinyinCorected == Annotation.DsText.HasTranslation.Count))
                            sl.AddChild(new PELMETRALabel("Manual translations and manually corrected Pinyin are available for this entire text."));
                        else if (nManualPinyinCorected > 0 || nManuallyTranslated > 0)
                        {
                            string isOrIsnt = Annotation.DsText.HasTranslation[Annotation.CurrSentenceIdx] ? "also" : "not";
                            sl.AddChild(new PELMETRALabel($"Manual translations and manually corrected Pinyin are available for parts of this text. They are {isOrIsnt} available for this sentence."));
                        }
                        else sl.AddChild(new PELMETRALabel("Pinyin and translations for this text are automatic and may contain errors!"));
                    }
                    AddLine(info.CharCnt.ToString(), "Chinese characters");
                    AddLine(info.UniqueCharCnt.ToString(), "Unique characters");
                    AddLine(info.UniqueKnownCharCnt.ToString() + "/" + info.KnownCharsPercent.ToString("#0") + "%", "known characters");
                    // The unknown figures are the complement of the known ones. For example, 200
                    // unique characters with 150 known at 75% gives "50/25%".
                    AddLine($"{info.UniqueCharCnt - info.UniqueKnownCharCnt}/{(100 - info.KnownCharsPercent).ToString("#0")}%", "unknown characters");
                    AddLine(info.DifficultyText + "\r\n" + info.Difficulty.ToString("#0.0") + "/10", "Difficulty rating\n\r(based on the word frequency)");
                    await info.LoadHskLevels(allAnnWords);
                    // Gives HSK level i as a share of all annotated words. Math.Max(1, ...) avoids
                    // dividing by zero for a text with no words. For example, 30 of 120 words
                    // gives "/25%".
                    Func<int, string> f = (int i) => { return "/" + ((double)info.HSKWordsCnt[i] / Math.Max(1, allAnnWords.Count) * 100).ToString("#0") + "%"; };
                    for (int i = 1; i <= 6; i++)
                    {
                        AddLine(info.HSKWordsCnt[i] + f(i), $"Words in HSK{i}");
                    }
                    // Index 0 holds words with no known HSK level and is listed after levels 1 to
                    // 6.
                    AddLine(info.HSKWordsCnt[0] + f(0), "Words not in HSK/HSK level unknown");
                    gInfo.Margin = DEFAULT_PAGE_MARGIN;
                    sl.AddChild(gInfo);
                    Content = sl;

                }
                catch (Exception excp)
                {

                }
                // Placed after the try/catch, so the indicator is hidden even when building the
                // layout throws.
                BusyIndicator.Hide();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Adds an Auto-height row and puts left in column 0 and right in column 1 of that new last
        /// row. Rows therefore appear in the order of the calls.
        /// </summary>
        void AddLine(string left, string right)
        {
            gInfo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var l = new PELMETRALabel(left);
            gInfo.AddChild(l, 0, gInfo.RowDefinitions.Count - 1);
            gInfo.AddChild(new PELMETRALabel(right), 1, gInfo.RowDefinitions.Count - 1);
        }
    }
}
