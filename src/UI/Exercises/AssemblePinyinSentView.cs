using TorlaDex.UI.CustomControls;
using Plugin.TextToSpeech;
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static TorlaDex.UI.CustomControls.PELMETRAToast;

namespace TorlaDex.UI.Exercises
{
    public class AssemblePinyinSentView : ExerciseBaseView
    {
        private ShowHideHanzi lblHanzi;
        private ShowHideTranslation lblTrans;
        private string PinyinSent;

        private PELMETRALabel lblAssembledText = new PELMETRALabel("") { CentralHorizontalAlignment = true, FontSize = Settings.PinyinFontSize };
        private List<PELMETRAButton> buttonsList = new List<PELMETRAButton>();
        public bool CanDo { get; }
        private int SentIdx { get; }

        private PELMETRAMainMenuButton btnShowHint = new PELMETRAMainMenuButton("Show Hint", true);

        public AssemblePinyinSentView(int sentIdx, PELMETRAContentPage parentPage)
        {
            SentIdx = sentIdx;
            ParentPage = parentPage;
            // Counts the raw space-separated tokens, before punctuation merging, so "wǒ shì
            // xuésheng ." counts as 4; only sentences of 2 to 12 tokens set CanDo.
            string[] arr = Annotation.GetPrettyPinyin(SentIdx).RemoveNewLine().Split(' ');
            if (arr.Length < 2 || arr.Length > 12)
            {
                CanDo = false;
            }
            else
            {
                CanDo = true;
            }
        }
        public async Task Init()
        {
            try
            {
                BackgroundColor = Settings.BackgroundColor;

                var mainStackLayout = new StackLayout();

                btnShowHint.Clicked += BtnShowHint_Clicked;

                var titleGrid = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Auto);
                titleGrid.HorizontalOptions = LayoutOptions.Center;
                titleGrid.AddChild(new PELMETRAInfoButton("We're looking for exactly the sentence you read before (even though it may be possible to form other correct sentences with these words).", ParentPage), 1);
                titleGrid.AddChild(new PELMETRALabel("Tap the words in the right order\r\nto assemble the sentence")
                {
                    CentralHorizontalAlignment = true,
                    VerticalOptions = LayoutOptions.Center,
                }, 0);
                mainStackLayout.AddChild(titleGrid);

                lblTrans = new ShowHideTranslation(SentIdx);
                mainStackLayout.AddChild(lblTrans);

                lblHanzi = new ShowHideHanzi(SentIdx);
                mainStackLayout.AddChild(lblHanzi);

                mainStackLayout.AddChild(lblAssembledText);
                PinyinSent = Annotation.GetPrettyPinyin(SentIdx).RemoveNewLine();

                // Punctuation-only tokens are folded into a neighbouring word, so each button
                // carries a real word, possibly with attached punctuation.
                string[] arr = MergePunctuationTokens(PinyinSent.Split(' '));
                // Rows are filled left to right with colAmount buttons each, and a new row starts
                // whenever i reaches a multiple of colAmount.
                int colAmount = ExerciseSettings.AlwaysShowPinyin ? 2 : 3;

                int currRow = 0;
                var grid = new Grid() { HorizontalOptions = LayoutOptions.Center };
                for (int i = 0; i < colAmount; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                }

                List<int> rndList = new List<int>();
                for (int i = 0; i < arr.Length; i++)
                {
                    if (i % colAmount == 0 && i > 0)
                    {
                        grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        currRow++;
                    }

                    // rndList collects the indices already drawn and is passed back on each call,
                    // so the button order comes from Globals.GetRandomInt rather than the sentence
                    // order.
                    int rnd = Globals.GetRandomInt(arr.Length-1, rndList);
                    rndList.Add(rnd);
                    // The button shows the token lowercased and stripped of punctuation, while Tag
                    // keeps the raw token, which is what IsCorrect compares against the sentence.
                    var nextWord = arr[rnd].ToLowerInvariant().Trim(",;.:?!\"'\r\n\t ".ToCharArray());
                    if (string.IsNullOrEmpty(nextWord))
                    {
                        // A token that strips to nothing is appended to the previous button's Tag
                        // instead of getting its own button; this reads the last list entry, so a
                        // button must already exist.
                        var prevButton = buttonsList[buttonsList.Count - 1];
                        prevButton.Tag = prevButton.Tag?.ToString() + arr[rnd];
                        continue;
                    }
                    var btn = new PELMETRABlackWhiteButton(nextWord, true)
                    {
                        Padding = new Thickness(7, 0),
                        Tag = arr[rnd],
                        FontSize = Settings.PinyinFontSize,
                    };
                    btn.HeightRequest = btn.FontSize + 30;

                    buttonsList.Add(btn);

                    btn.Clicked += (object o, EventArgs e) =>
                    {
                        // A null result means the button is disabled or a longer token fits
                        // better; nothing happens then and no mistake is counted.
                        var coor = IsCorrect(btn, true);
                        if (coor != null)
                        {
                            ProcessClick(btn, coor.Value);
                        }
                    };

                    grid.AddChild(btn, i % colAmount, currRow);
                }

                // When two buttons would show the same stripped text, both show their raw Tag
                // instead so they can be told apart, e.g. "shì," next to "shì".
                foreach (var btn in buttonsList)
                {
                    if (buttonsList.Count(n => n.Text == btn.Text) > 1)
                    {
                        btn.Text = btn.Tag.ToString();
                    }
                }

                mainStackLayout.AddChild(grid);

                mainStackLayout.AddChild(lblResult);

                SetContent(new ScrollView() { Content = mainStackLayout }, btnShowHint);
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error);
            }
        }
        private void ProcessClick(PELMETRAButton btn, bool corr)
        {
            if (corr)
            {
                // A correct button is disabled and coloured like the background, which hides it
                // while keeping its grid cell; IsCorrect has already appended its token to
                // lblAssembledText.
                btn.IsEnabled = false;
                btn.TextColor = btn.BackgroundColor = Settings.BackgroundColor;
                btn.BorderColor = btn.BackgroundColor;
                // The exercise ends only when every button is disabled, and ErrCnt decides which
                // result message is shown.
                if (buttonsList.All(n => !n.IsEnabled))
                {
                    if (ErrCnt == 0)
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

                    lblHanzi.ShowText(false);

                    Finished();

                }
            }
            else
            {
                // The original colour is captured first so that the delayed callback, run through
                // the main thread, can restore it after the red flash.
                var color = btn.BackgroundColor;
                btn.BackgroundColor = Color.Red;
                Globals.StartDelayed(() =>
                {
                    ThreadHelper.DoOnMainThread(() => btn.BackgroundColor = color);
                }, 600);
                // Only wrong clicks increase ErrCnt; hints and "better fit" rejections leave it
                // unchanged.
                ErrCnt++;
            }
        }
        private void BtnShowHint_Clicked(object sender, EventArgs e)
        {
            // Solves one step: the first enabled button that correctly extends the assembled text
            // is processed as a correct click, with showMsg false so no toast is shown.
            foreach (var btn in buttonsList)
            {
                var cor = IsCorrect(btn, false);
                if ((cor != null) && (cor.Value == true))
                {
                    ProcessClick(btn, cor.Value);
                    break;
                }
            }
        }
        private bool? IsCorrect(PELMETRAButton btn, bool showMsg)
        {
            if (!btn.IsEnabled)
            {
                return null;
            }
            // TrimStart removes the leading space added when lblAssembledText is still empty.
            var assembled = (lblAssembledText.Text + " " + btn.Tag.ToString()).TrimStart();
            // The prefix test is case-insensitive and works on characters, not on word boundaries,
            // so "tā" also matches a sentence starting "tāmen".
            if (PinyinSent.ToLowerInvariant().StartsWith(assembled.ToLowerInvariant()))
            {
                // Because of that, each button's token, disabled ones included, is tried as the
                // next token, and if one gives a longer matching prefix the shorter choice is
                // refused; with "tā" and "tāmen" against "tāmen qù", tapping "tā" returns null.
                foreach (var b in buttonsList)
                {
                    var bss = (lblAssembledText.Text + " " + b.Tag.ToString()).ToLowerInvariant().TrimStart();

                    if (PinyinSent.ToLowerInvariant().StartsWith(bss) && bss.Length > assembled.Length)
                    {
                        if (showMsg)
                        {
                            PELMETRAToast.Show("While this word does fit, there's one that fits even better!", true);

                        }
                        return null;
                    }
                }

                // The assembled text advances only here, so a false or null result leaves it
                // unchanged.
                lblAssembledText.Text = assembled;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Attaches each punctuation-only token to the word before it, or to the next word when it
        /// comes first: ["\"", "nǐ", "hǎo", "!"] becomes ["\" nǐ", "hǎo !"]. If every token is
        /// punctuation, the result is empty.
        /// </summary>
        private static string[] MergePunctuationTokens(string[] words)
        {
            var tokens = new List<string>();
            string pending = null;
            foreach (var w in words)
            {
                if (string.IsNullOrEmpty(w.Trim(",;.:?!\"'\r\n\t ".ToCharArray())))
                {
                    if (tokens.Count > 0)
                        tokens[tokens.Count - 1] += " " + w;
                    else
                        pending = pending == null ? w : pending + " " + w;
                    continue;
                }
                tokens.Add(pending == null ? w : pending + " " + w);
                pending = null;
            }
            return tokens.ToArray();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // lblTrans is assigned only in Init, so the null check covers a size change that
            // arrives before Init has run.
            lblTrans?.ShowText(false);
        }
    }
}
