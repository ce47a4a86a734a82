/*
 * Runs a sentence-assembly exercise in which the learner taps shuffled word or character buttons
 * to rebuild the sentence at SentIdx. The constructor only decides, through CanDo, whether the
 * sentence is suitable, and Init must then be awaited to build the page. Init turns the annotated
 * entries into button texts, lays them out in a grid in an order drawn through
 * Globals.GetRandomInt, and wires each button to IsCorrect and then ProcessClick. IsCorrect
 * extends lblAssembledText when a button fits, while ProcessClick hides placed buttons, counts
 * mistakes in ErrCnt and calls Finished once every button is disabled.
 */
using Plugin.TextToSpeech;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using TorlaDex.UI.CustomControls;
using TorlaDex.Model;
using Xamarin.Forms;

namespace TorlaDex.UI.Exercises
{
    public class AssembleHanziSentView : ExerciseBaseView
    {
        private ShowHidePinyin lblPinyin;
        /// <summary>
        /// Both show/hide labels are created in Init and stay null until then, which is why
        /// OnSizeAllocated uses a null-conditional call.
        /// </summary>
        private ShowHideTranslation lblTrans;
        private PELMETRAMainMenuButton btnShowHint = new PELMETRAMainMenuButton("Show Hint");
        /// <summary>
        /// Holds every answer button in creation order; a disabled button counts as already placed,
        /// and both completion and the hint scan this list.
        /// </summary>
        private List<PELMETRAButton> buttonsList = new List<PELMETRAButton>();
        /// <summary>
        /// Holds the correctly placed text so far, without ExcludedChars; IsCorrect requires it to
        /// stay a prefix of the cleaned sentence.
        /// </summary>
        private PELMETRALabel lblAssembledText = new PELMETRALabel("") { CentralHorizontalAlignment = true, FontSize = Settings.HanziFontSize };
        int SentIdx { get; }
        string ExcludedChars { get; set; }
        /// <summary>
        /// Trailing punctuation that Init took off the buttons; ProcessClick appends it once it is
        /// the only text still missing.
        /// </summary>
        string skippedEndChar = "";
        /// <summary>
        /// Read once at construction; when true, IsCorrect compares only the part of a button's
        /// text before the first space, dropping the pinyin.
        /// </summary>
        bool withPinyin = ExerciseSettings.AlwaysShowPinyin;

        public bool CanDo { get; }

        public AssembleHanziSentView(int sentIdx, PELMETRAContentPage parentPage)
        {
            SentIdx = sentIdx;
            ParentPage = parentPage;

            int entryCnt = Annotation.AnnSentences[sentIdx].Where((n) => n.IsHanziEntry).Count();

            var firstHanziEntry = Annotation.AnnSentences[sentIdx].Where((n) => n.IsHanziEntry).FirstOrDefault();
            
            // Because && binds tighter than ||, the sentence is rejected when it has no Hanzi
            // entry, or when it has exactly one Hanzi entry of a single character (e.g. one entry
            // "好"); one entry "你好" still passes.
            if (firstHanziEntry == null || entryCnt < 2 && firstHanziEntry?.Key.Length < 2)
            {
                CanDo = false;
                return;
            }

            // More than 12 Hanzi entries is also rejected.
            if (entryCnt > 12)
            {
                CanDo = false;
                return;
            }

            CanDo = true;
        }

        public async Task Init()
        {
            try
            {
                BackgroundColor = Settings.BackgroundColor;

                StackLayout slMain = new StackLayout();

                btnShowHint.Clicked += BtnShowHint_Clicked;

                Grid gIntro = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Auto);
                gIntro.HorizontalOptions = LayoutOptions.Center;
                
                gIntro.AddChild(new PELMETRAInfoButton("We're looking for exactly the sentence you read before (even though it may be possible to form other correct sentences with these words).", ParentPage), 1);
                gIntro.AddChild(new PELMETRALabel("Tap the words in the right order\r\nto assemble the sentence")
                {
                    CentralHorizontalAlignment = true,
                    VerticalOptions = LayoutOptions.Center
                }, 0);

                slMain.AddChild(gIntro);

                lblTrans = new ShowHideTranslation(SentIdx);
                slMain.AddChild(lblTrans);

                lblPinyin = new ShowHidePinyin(SentIdx);
                slMain.AddChild(lblPinyin);
                
                slMain.AddChild(lblAssembledText);

                // IsCorrect and ProcessClick strip these characters from the sentence, so they
                // depend on Init having set this first.
                ExcludedChars = "\r\n\t \"'”“" + '\u200b' + '\u3000';

                // Entries made only of whitespace, quotes or zero-width spaces are dropped, so no
                // empty button is created.
                var annEntries = Annotation.AnnSentences[SentIdx].Where(n => n.Key.ReplaceAll(ExcludedChars,"") != "").ToList();

                // This is a substring test against the punctuation list: a final "。" entry becomes
                // skippedEndChar instead of a button. An empty entry list makes Last throw, which
                // the catch below logs.
                if ("。，、：？！:!?\n、 .,-".Contains(annEntries.Last().Key.RemoveNewLine()))
                {
                    skippedEndChar = annEntries.Last().Key.RemoveNewLine();
                    annEntries.RemoveAt(annEntries.Count - 1);
                }

                List<string> btnStrs = new List<string>();

                // With more than five entries there is one button per entry; otherwise each Hanzi
                // entry is split into one button per character, and non-Hanzi entries stay whole.
                if (annEntries.Count > 5)
                {
                    if (ExerciseSettings.AlwaysShowPinyin)
                    {
                        // The pinyin follows a single space, so the text before the first space is
                        // still the Hanzi that IsCorrect checks.
                        btnStrs = annEntries.Select(n => n.Key + (!n.IsHanziEntry ? "" : " " + Pinyin.GetPrettyPinyin(n.AnnotationPinyin, n.AnnotationTones))).ToList();
                    }
                    else
                    {
                        btnStrs = annEntries.Select(n => n.Key).ToList();
                    }
                }
                else//Create ButtonStrings list
                {
                    foreach (MiniDictEntry e in annEntries)
                    {
                        if (!e.IsHanziEntry)
                        {
                            btnStrs.Add(e.Key);
                            continue;
                        }

                        for (int i = 0; i < e.Key.Length; i++)
                        {

                            string hanzi = e.Key.Substring(i, 1);

                            if (ExerciseSettings.AlwaysShowPinyin && e.IsHanziEntry)
                            {
                                // Each character gets its own syllable from GetPinyinChar(i) and
                                // the tone at the same position i.
                                btnStrs.Add(hanzi + " " + Pinyin.GetPrettyPinyin(e.GetPinyinChar(i, false), e.AnnotationTones.Substring(i, 1)));
                            }
                            else
                            {
                                btnStrs.Add(hanzi);
                            }

                        }
                    }

                }

                // Pinyin buttons are wider, so only two fit per row. Any text longer than three
                // characters also forces two.
                int btnPerRow = ExerciseSettings.AlwaysShowPinyin ? 2 : 3;

                if (btnStrs.Any(n => n.Length > 3))
                    btnPerRow = 2;


                int rIdx = 0;
                Grid gSentButtons = new Grid();
                gSentButtons.HorizontalOptions = LayoutOptions.Center;

                for (int i = 0; i < btnPerRow; i++)
                {
                    gSentButtons.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                }

                List<int> alreadyChosenIdces = new List<int>();
                
                for (int i = 0; i < btnStrs.Count; i++)
                {
                    // Starts a new row every btnPerRow buttons: with 7 buttons and 3 per row, i =
                    // 3 and i = 6 move to rows 1 and 2.
                    if (i % btnPerRow == 0 && i > 0)
                    {
                        gSentButtons.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        rIdx++;
                    }

                    // Each drawn index is recorded and passed back on the next call, so the grid
                    // position i and the text btnStrs[newIdx] can differ.
                    int newIdx = Globals.GetRandomInt(btnStrs.Count - 1, alreadyChosenIdces);
                    alreadyChosenIdces.Add(newIdx);

                    PELMETRAButton btn = new PELMETRABlackWhiteButton(btnStrs[newIdx], true);
                    btn.FontSize = ExerciseSettings.AlwaysShowPinyin ? Settings.PinyinFontSize : Settings.HanziFontSize ;
                    btn.HeightRequest = btn.FontSize + 30;
                    buttonsList.Add(btn);

                    btn.Padding = new Thickness(7, 0);

                    btn.Clicked += (o, e) =>
                    {
                        if (btn.IsEnabled)
                        {
                            // Null means the tap is ignored: either the button is already placed,
                            // or a longer button fits here too.
                            var correct = IsCorrect(btn, true);
                            if (correct != null)
                            {
                                ProcessClick(btn, correct == true);
                            }

                        }
                    };

                    gSentButtons.AddChild(btn, i % btnPerRow, rIdx);
                }

                slMain.AddChild(gSentButtons);

                slMain.AddChild(lblResult);

                // The hint button is passed along so that it sits between the scrolling content
                // and Skip.
                SetContent(new ScrollView() { Content = slMain }, btnShowHint);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "Init");
            }
        }
        

        /// <summary>
        /// A correct tap hides the button and can end the exercise. A wrong tap flashes the button
        /// red and adds one to ErrCnt.
        /// </summary>
        private void ProcessClick(PELMETRAButton btn, bool corr)
        {
            if (corr)
            {
                string sentenceCleaned = Annotation.Sentences[SentIdx].ReplaceAll(ExcludedChars, "");

                btn.IsEnabled = false;
                // The button becomes invisible by taking the background colour but keeps its grid
                // cell, so the layout does not shift.
                btn.TextColor = btn.BackgroundColor = (btn as PELMETRAButton).BorderColor = Settings.BackgroundColor;

                // If the cleaned sentence is "你好。" with "。" skipped, the final tap that gives "你好"
                // also appends "。".
                if (skippedEndChar != "" && sentenceCleaned == lblAssembledText.Text + skippedEndChar)
                {
                    lblAssembledText.Text += skippedEndChar;
                }

                // The exercise is complete only when no enabled button is left, whether placed by
                // taps or by hints.
                if (buttonsList.All(n => !n.IsEnabled))
                {
                    if(ErrCnt == 0)
                    {
                        lblResult.Text = "Congratulations! Finished without mistakes";
                        lblResult.TextColor = Color.Green;
                    }
                    else if (ErrCnt == 1)
                    {
                        lblResult.Text = "Finished with 1 mistake";
                    }
                    else
                    {
                        lblResult.SetText("Finished with {ErrCnt} mistakes", ErrCnt.ToString());
                    }

                    lblPinyin.ShowText(false);


                    // Finished replaces the Skip button with Continue and marks the exercise as
                    // not skipped.
                    Finished();
                }
            }
            else
            {
                // The original colour is captured first, so the main-thread callback can restore
                // it after 600 ms.
                var col = btn.BackgroundColor;
                btn.BackgroundColor = Color.Red;

                Globals.StartDelayed(() => ThreadHelper.DoOnMainThread(() => btn.BackgroundColor = col), 600);

                ErrCnt++;
            }
        }

        /// <summary>
        /// Places the next correct button for the learner without adding to ErrCnt.
        /// </summary>
        private void BtnShowHint_Clicked(object sender, EventArgs e)
        {
            foreach (PELMETRAButton item in buttonsList)
            {
                var corr = IsCorrect(item);
                if (corr != null && corr == true)
                {
                    ProcessClick(item, true);
                    // IsCorrect appends to lblAssembledText when it returns true, so the loop must
                    // stop after the first match or it would place more than one button.
                    break;
                }
            }

        }

        /// <summary>
        /// Returns null for a disabled button, or when another enabled button with longer text also
        /// fits. Returns true after appending this button's Hanzi, and false otherwise.
        /// </summary>
        private bool? IsCorrect(PELMETRAButton btn, bool showMsg = false)
        {
            if (!btn.IsEnabled)
                return null;

            string btnCleanTxt = withPinyin ? btn.Text.Split(' ')[0] : btn.Text;

            string sentCleanTxt = Annotation.Sentences[SentIdx].ReplaceAll(ExcludedChars, "");

            // The button fits when the assembled text plus its Hanzi, both cleaned, is still a
            // prefix of the cleaned sentence.
            if (sentCleanTxt.StartsWith(lblAssembledText.Text + btnCleanTxt.ReplaceAll(ExcludedChars, "")))
            {
                foreach (var item in buttonsList)
                {
                    string txt = item.Text.Split(' ')[0];

                    string assembleTxt = lblAssembledText.Text + txt;

                    // Prefers the longest fit: if the sentence continues "我们", tapping "我" returns
                    // null while an enabled "我们" button remains.
                    if (item.IsEnabled && sentCleanTxt.StartsWith(assembleTxt.ReplaceAll(ExcludedChars, "")) && txt.Length > btnCleanTxt.Length)
                    {
                        if (showMsg)
                        {
                            PELMETRAToast.Show("While this word does fit, there's one that fits even better!");
                        }
                        return null;
                    }
                }
                // The caller relies on this side effect, because true means the text has already
                // been added.
                lblAssembledText.Text += btnCleanTxt;

                return true;
            }

            return false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Runs on each layout pass and hides the translation again.
            lblTrans?.ShowText(false);
        }
    }
}
