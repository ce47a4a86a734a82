/*
 * Builds the flashcard faces and multiple-choice options for a radical, which is given as a tuple
 * whose Item1 is shown as the key, Item2 as the definition and Item3 as the pinyin source.
 * GetContent shows only the definition on the back. The other face shows the radical with its
 * definition, pinyin and the studied characters that contain it, which GetCharsWithRadical
 * assembles. InitMultipleChoiceOptions draws answer options from
 * Globals.CharAnalysis.Radicals4Display in a grid layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Flashcards.Config;
using Xamarin.Forms;

namespace TorlaDex.UI.Flashcards
{
    public class RadicalFlashcardViewModel : FlashcardViewModel
    {
        /// <summary>
        /// Only its initializer sets this field, so options are always the radicals' Item1 strings
        /// rather than their definitions.
        /// </summary>
        private bool askFromDef = true;

        public RadicalFlashcardViewModel(Tuple<string, string, string> radical, FCItem fcItem, PELMETRAContentPage parent)
        {
            Definition = radical.Item2;
            Pinyin = TorlaDex.Model.Pinyin.GetPrettyPinyin(radical.Item3, false);
            FCItem = fcItem;
            Parent = parent;

            MultipleChoiceOptions = new List<string>();
        }

        public override async Task<View> GetContent(FCPage.Sides side)
        {
            StackLayout slContent = new StackLayout() { VerticalOptions = LayoutOptions.Center };

            try
            {
                if (side == FCPage.Sides.Back)
                {
                    PELMETRALabel lblDef = new PELMETRALabel(Definition) { FontSize = HEADWORD_FONT_SIZE, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center,};
                    slContent.AddChild(lblDef);
                }
                else
                {
                    // New cards get an extra heading and, next to the pinyin, an info button.
                    // Known cards show the pinyin alone.
                    if (FCItem.IsNewItem)
                    {
                        PELMETRALabel lblRadical = new PELMETRALabel("Radical (Basic Component)") { FontSize = 15, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, };
                        slContent.AddChild(lblRadical);
                    }

                    PELMETRALabel lblKey = new PELMETRALabel(Key) { FontSize = HEADWORD_FONT_SIZE, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                    slContent.AddChild(lblKey);

                    if (Globals.InDebugMode)
                    {
                        AddCtnCorrect(slContent);
                    }

                    PELMETRALabel lblDef = new PELMETRALabel(Definition) { FontSize = 20, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                    slContent.AddChild(lblDef);

                    Grid grid = PELMETRAGrid.GetColumnsGrid(new GridLength[] { GridLength.Auto, GridLength.Auto });
                    grid.HorizontalOptions = LayoutOptions.Center;

                    PELMETRALabel lblPinyin = new PELMETRALabel(Pinyin) { FontSize = 20, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                    if (FCItem.IsNewItem)
                    {
                        grid.AddChild(lblPinyin);
                        PELMETRAInfoButton btnInfo = new PELMETRAInfoButton("Radicals are rarely used as phonetic components, therefore the Pinyin is not very important here. We give it for completeness, but the important thing is to memorize the name and character.", Parent);
                        grid.AddChild(btnInfo, 1);
                        slContent.AddChild(grid);
                    }
                    else
                    {
                        slContent.AddChild(lblPinyin);
                    }

                    PELMETRALabel lblSummary = new PELMETRALabel("(variations)") { FontSize = 15, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, };
                    // A trimmed key longer than one character holds several forms of the radical,
                    // so it is labelled as variations.
                    if (Key.Trim().Length > 1)
                        slContent.AddChild(lblSummary);

                    PELMETRALabel lblFooter = new PELMETRALabel() { FontSize = 15, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FormattedText = new FormattedString() };
                    if (FCItem.IsNewItem)
                    {
                        lblFooter.FormattedText.Spans.Add(new Span() { Text = $"Part of the following characters you're studying:" });
                    }
                    lblFooter.FormattedText.Spans.Add(new Span() { Text = $"\n\r{await GetCharsWithRadical(Key)}", FontSize = Settings.HanziFontSize });
                    slContent.AddChild(lblFooter);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }

            return slContent;
        }

        public override async Task InitMultipleChoiceOptions(FCPage.Sides side)
        {
            // One random slot out of four is correct. Each slot first draws a random radical, and
            // the correct slot replaces it with the first radical whose Item1 contains Key; if
            // none matches, the error is logged and the random draw stays.
            this.MCGridMode = true;

            int correctIdx = new Random().Next(0, 4);
            this.MCCorrectIndex = correctIdx;

            for (int i = 0; i < 4; i++)
            {
                Tuple<string, string, string> rdm = Globals.CharAnalysis.Radicals4Display[new Random().Next(0, Globals.CharAnalysis.Radicals4Display.Count)];
                if (i == correctIdx)
                {
                    try
                    {
                        rdm = Globals.CharAnalysis.Radicals4Display.First(n => n.Item1.Contains(this.Key));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, Logger.LogType.Error);
                    }

                    MultipleChoiceOptions.Add(this.askFromDef ? rdm.Item1 : rdm.Item2);
                }
                else
                {
                    // Rejected draws, such as repeats, Key itself or the listed excluded Item1
                    // values, decrement i so that the same slot is drawn again.
                    if (this.MultipleChoiceOptions.Contains(this.askFromDef ? rdm.Item1 : rdm.Item2) || this.Key == rdm.Item1 || rdm.Item1 == "\uE81C" || rdm.Item1 == "" || rdm.Item1 == "")
                    {
                        i--;
                        continue;
                    }
                    this.MultipleChoiceOptions.Add(this.askFromDef ? rdm.Item1 : rdm.Item2);
                }
            }
        }

        /// <summary>
        /// Builds one "char pinyins" line for each candidate character whose CharAnalysisNew entry
        /// passes ContainsAny with the space-free radical string. Errors are logged, and whatever
        /// lines are already built are returned.
        /// </summary>
        public async Task<string> GetCharsWithRadical(string radical)
        {
            string res = "";
            try
            {
                radical = radical.Replace(" ", "");
                List<char> lst1 = await FlashcardItemsCollection.GetAllChars(); // the items from the Flashcards db
                string s1 = string.Join("", lst1);

                string s2 = "";
                // add starred chars
                foreach (string w in StarredWordsList.DefInst.KeyList.Where(n => n.Length == 1))
                {
                    if (!s1.Contains(w[0]))
                    {
                        s1 += w;
                    }
                }
                string knownChars = Settings.KnownChars;
                // add known chars that are not in our ordinary lists either (created by Graded Reader).
                for (int i = 0; i < knownChars.Length; i++)
                {
                    char c = knownChars[i];
                    if (!s1.Contains(c))
                    {
                        s2 += c;
                    }
                }
                // Known characters missing from the flashcard and starred set come first, followed
                // by that set, so the order of the output lines follows this order.
                s2 += s1;   // we want the known characters to be at the start of the chars string

                string chars = s2;
                for (int i = 0; i < chars.Length; i++)
                {
                    string sC = chars[i].ToString();
                    // Characters with no analysis entry are skipped silently.
                    if (Globals.CharAnalysis.CharAnalysisNew.ContainsKey(sC))
                    {
                        if (Globals.CharAnalysis.CharAnalysisNew[sC].ContainsAny(radical))
                        {
                            MiniDictEntry mde = Globals.MiniDict.GetEntry(sC, true);
                            List<string> pinyins = await mde.GetAllPrettyPinyins();
                            res += $"{sC} {string.Join(" ", pinyins)}\r\n";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }

            return res;
        }
    }
}
