/*
 * Lays out one vocabulary list row and can expand its definition in place to list dictionary
 * entries for each character of the word. The row's binding context must expose the property names
 * bound in Init, as FormattedDictEntry does. Invisible labels hold the key forms, the
 * key+pinyin+tones string and the sentence, so Expand and derived cells can read them as text.
 * Tapping the definition calls Expand, which toggles the row. It expands by appending spans to the
 * definition label's FormattedString and collapses by trimming them back to the count recorded at
 * expansion. ShowCharEntries supplies the per-character entries, and word-level entries are added
 * after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;

namespace TorlaDex.UI.VocabListAndHelpers
{
    public abstract class CustomCellVocab : ViewCell
    {
        /// <summary>
        /// Four-column grid built in Init, with columns for the known icon, the key, the star-sized
        /// definition, and a last column shared by the star icon and the hidden value labels; it
        /// becomes the cell's View.
        /// </summary>
        protected Grid g;

        /// <summary>
        /// Both recognizers are attached to the icon images in Init; they are protected so derived
        /// cells can hook handlers to them.
        /// </summary>
        protected TapGestureRecognizer tgrStarred { get; set; } = new TapGestureRecognizer();
        protected TapGestureRecognizer tgrKnown { get; set; } = new TapGestureRecognizer();
        protected PELMETRAKnownIcon vKnown = new PELMETRAKnownIcon(false) { Margin = new Thickness(4, 0, 0, 0) };
        protected PELMETRAStarIcon vStar = new PELMETRAStarIcon(false) { Margin = new Thickness(0, 0, 4, 0) };

        private PELMETRALabel lblKey = new PELMETRALabel();
        private PELMETRALabel lblHsk = new PELMETRALabel() { HorizontalTextAlignment = TextAlignment.Center };
        private PELMETRALabel lblFreq = new PELMETRALabel() { HorizontalTextAlignment = TextAlignment.Center };
        private PELMETRALabel lblDef = new PELMETRALabel() { VerticalOptions = LayoutOptions.Center };
        /// <summary>
        /// Never shown; these labels only hold the current row's bound values so Expand and the
        /// protected getters can read them as plain text.
        /// </summary>
        private PELMETRALabel lblKeyTrad = new PELMETRALabel() { IsVisible = false };
        private PELMETRALabel lblKeySimpl = new PELMETRALabel() { IsVisible = false };
        private PELMETRALabel lblKeyPinyinTones = new PELMETRALabel() { IsVisible = false };
        private PELMETRALabel lblSentence = new PELMETRALabel() { IsVisible = false };

        /// <summary>
        /// True while extra entries are appended to lblDef; every Expand call that passes the
        /// marker check flips it.
        /// </summary>
        bool expanded = false;
        /// <summary>
        /// Number of lblDef spans present when the last expansion began; collapsing removes every
        /// span at or after this index.
        /// </summary>
        int lblDefOrigSpansCount = 0;

        public CustomCellVocab()
        {
            Init();
        }

        //==========================================================================================
        private void Init()
        {
            try
            {
                g = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Auto, PELMETRAGridLength.Star, GridLength.Auto);
                g.RowSpacing = 0;

                // Each icon is handed the other as its Compliment.
                vStar.Compliment = vKnown;
                vKnown.Compliment = vStar;

                // Binding BindingContextProperty makes each icon's context the row's state value
                // rather than the whole row.
                vStar.SetBinding(BindingContextProperty, "StarredState");
                vKnown.SetBinding(BindingContextProperty, "KnownState");
                vStar.IconImage.GestureRecognizers.Add(tgrStarred);
                vKnown.IconImage.GestureRecognizers.Add(tgrKnown);

                lblKeyTrad.SetBinding(Label.TextProperty, "KeyTrad");
                lblKeySimpl.SetBinding(Label.TextProperty, "KeySimpl");
                lblSentence.SetBinding(Label.TextProperty, "Sentence");
                lblKeyPinyinTones.SetBinding(Label.TextProperty, "KeyPinyinTones");
                lblKey.SetBinding(Label.FormattedTextProperty, "KeyAbovePinyin");
                lblHsk.SetBinding(Label.TextProperty, "Hsk");
                lblFreq.SetBinding(Label.TextProperty, "Freq");
                lblDef.SetBinding(Label.FormattedTextProperty, "DefinitionFormatted");

                var stkHF = new StackLayout() { Orientation = StackOrientation.Vertical };
                stkHF.Children.Add(lblHsk);
                stkHF.Children.Add(lblFreq);

                // Taps on the definition are the only path into Expand.
                lblDef.SetTapRecognizer(async () => await Expand());

                g.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                g.Children.Add(vKnown, 0, 0);
                g.Children.Add(lblKey, 1, 0);
                g.Children.Add(lblDef, 2, 0);
                g.Children.Add(lblKeyTrad, 3, 0);
                g.Children.Add(lblKeySimpl, 3, 0);
                g.Children.Add(lblKeyPinyinTones, 3, 0);
                g.Children.Add(lblSentence, 3, 0);
                // The star shares column 3 with the invisible labels, so it is the only visible
                // element there.
                g.Children.Add(vStar, 3, 0);

                View = g;
            }
            catch (Exception ex)
            {
                // A failure is only logged; View stays unset if it happened before the assignment.
                Logger.LogException(ex, Logger.LogType.Error);
            }
        }


        //==========================================================================================
        private async Task Expand()
        {
            try
            {
                // Rows without a ▲ or ▼ span ignore the tap; FormattedDictEntry adds that marker
                // only to expandable multi-character entries.
                if (!lblDef.FormattedText.Spans.Any(n => n.Text.Contains("▲") || n.Text.Contains("▼")))
                    return;


                if (expanded)
                {
                    vStar.VerticalOptions = LayoutOptions.Center;
                    vKnown.VerticalOptions = LayoutOptions.Center;

                    // Collapse trims from the end back to the recorded count. For example, with 3
                    // original spans and 10 after expansion, indexes 9 down to 3 are removed and
                    // the original 3 remain.
                    for (int i = lblDef.FormattedText.Spans.Count - 1; i >= lblDefOrigSpansCount; i--)
                    {
                        lblDef.FormattedText.Spans.RemoveAt(i);
                    }

                    // After trimming, the last span is the original marker span, so swapping ▲
                    // back to ▼ restores the collapsed look.
                    var lastSpan = lblDef.FormattedText.Spans.Count - 1;
                    lblDef.FormattedText.Spans[lastSpan].Text = lblDef.FormattedText.Spans[lastSpan].Text.Replace("▲", "▼");
                    expanded = false;
                    return;
                }
                else
                {
                    // The icons move to the top so they stay beside the first line once the label
                    // grows.
                    vStar.VerticalOptions = LayoutOptions.Start;
                    vKnown.VerticalOptions = LayoutOptions.Start;

                    expanded = true;
                    var lastSpan = lblDef.FormattedText.Spans.Count - 1;
                    // The swap changes text only, so the count recorded next still marks where
                    // appended spans begin.
                    lblDef.FormattedText.Spans[lastSpan].Text = lblDef.FormattedText.Spans[lastSpan].Text.Replace("▼", "▲");
                }


                // ft refers to the same FormattedString as the label, so spans added through
                // either name land in one collection.
                FormattedString ft = lblDef.FormattedText;
                lblDefOrigSpansCount = lblDef.FormattedText.Spans.Count;
                // The lookup key follows the user's character-set choice and is read from the
                // hidden label bound to KeyTrad or KeySimpl.
                string skey = Settings.Traditional ? lblKeyTrad.Text : lblKeySimpl.Text;

                // Shared with ShowCharEntries so a reading already listed for one character is not
                // listed again.
                var defsShown = new List<string>();


                //show word options
                List<DictEntry> wordLines = await Globals.MiniDict.GetEntry(skey, true).GetEntriesFromDB(true, false);
                var wordEntries = wordLines.Select(we => new FormattedDictEntry(we, 0));
                var entriesToShow = new List<FormattedDictEntry>();
                // Per-character entries are collected first, so they appear above any word-level
                // entries.
                await ShowCharEntries(skey, defsShown, entriesToShow);

                // Word-level entries are added only when this setting is on. Even then, only
                // entries whose key, pinyin and tones differ from this row's own entry are added.
                if (Settings.HideUselessDictEntries)
                {
                    foreach (var wordEntry in wordEntries)
                    {
                        if (wordEntry.KeyPinyinTones != lblKeyPinyinTones.Text)
                            entriesToShow.Add(wordEntry);
                    }
                }

                //construct a formatted string and fill lblDef
                foreach (var ent in entriesToShow)
                {
                    // Each entry starts on a new line after the previous content.
                    var sp = new Span() { Text = "\n" };
                    lblDef.FormattedText.Spans.Add(sp);

                    foreach (var spa in ent.KeyAbovePinyin.Spans)
                    {
                        // Newlines become spaces so characters and pinyin share one line; these
                        // are the entry's own Key and Pinyin spans, edited in place.
                        spa.Text = spa.Text.Replace('\n', ' ');
                        ft.Spans.Add(spa);
                    }

                    // Ends the key line so the definition spans start below it.
                    lblDef.FormattedText.Spans.Last().Text += "\n";

                    foreach (var spa in ent.DefinitionFormatted.Spans)
                    {
                        // The ▼ is stripped so appended entries do not carry an expand marker of
                        // their own.
                        if (spa.Text.Contains("▼"))
                        {
                            spa.Text = spa.Text.Replace("▼", "");
                        }
                        ft.Spans.Add(spa);
                    }
                }
                // Reassigning the instance and calling ForceUpdateSize makes the list re-measure
                // the row for its new height.
                lblDef.FormattedText = ft;
                ForceUpdateSize();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }
        }


        /// <summary>
        /// Adds per-character dictionary entries only for keys longer than one character; a shorter
        /// key adds nothing. Each character's entries are filtered and then appended in character
        /// order.
        /// </summary>
        async Task ShowCharEntries(string skey, List<string> defsShown, List<FormattedDictEntry> entriesToShow)
        {
            if (skey.Length > 1)
            {
                for (int i = 0; i < skey.Length; i++)
                {
                    var entriesToShowChar = new List<FormattedDictEntry>();
                    var neverShowOtherCharset = 0;

                    char c = skey[i];

                    var wordLines = await Globals.MiniDict.GetEntry(c).GetEntriesFromDB(true, false);

                    foreach (var ent in wordLines)
                    {
                        var fent = new FormattedDictEntry(ent, 0);
                        string kpt = fent.KeyPinyinTones;
                        // defsShown holds key+pinyin+tones strings, so a reading already met for
                        // an earlier character is skipped and counted. For a key with the same
                        // character twice, every reading of the second one is skipped.
                        if (defsShown.Contains(kpt))
                        {
                            //nothing to show really if it was already shown
                            neverShowOtherCharset++;
                            continue;
                        }

                        defsShown.Add(kpt);

                        // An entry is kept only if its pretty pinyin equals a space-separated
                        // token in this row's key label. When simplified or traditional forms are
                        // shown in the dictionary, that form must also occur in the label.
                        if (lblKey.FormattedText.Spans.Any(n => n.Text.Replace('\n', ' ').Split(' ').Any(s => s == ent.PrettyPinyin)))
                            if (!Settings.SimplInDict || lblKey.FormattedText.Spans.Any(n => n.Text.Contains(ent.KeySimpl)))
                                if (!Settings.TradInDict || lblKey.FormattedText.Spans.Any(n => n.Text.Contains(ent.KeyTrad)))
                                    entriesToShowChar.Add(fent);
                    }
                    // Fallback for when no reading matched and none was skipped: every entry for
                    // the character is added, even though all of them were already recorded in
                    // defsShown above.
                    if (entriesToShowChar.Count == 0 && neverShowOtherCharset == 0)
                    {
                        //all results should otherwise be shown here
                        foreach (var ent in wordLines)
                        {
                            var fent = new FormattedDictEntry(ent, 0);
                            entriesToShowChar.Add(fent);
                        }
                    }

                    entriesToShow.AddRange(entriesToShowChar);
                }
            }
        }


        /// <summary>
        /// These getters expose the current row's bound values to derived cells by reading the
        /// hidden labels, and return whatever the binding last set, or null before any context is
        /// assigned.
        /// </summary>
        protected string GetKeyTrad()
        {
            return lblKeyTrad.Text;
        }
        protected string GetKeySimpl()
        {
            return lblKeySimpl.Text;
        }
        protected string GetSentence()
        {
            return lblSentence.Text;
        }
    }
}
