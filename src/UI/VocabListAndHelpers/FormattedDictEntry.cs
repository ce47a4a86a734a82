/*
 * Turns a DictEntry into the bindable values a vocabulary row shows: tone-colored character spans,
 * pinyin spans, HSK and frequency text, a striped background, and star and known states. The
 * constructor does the formatting once, while KeyAbovePinyin and DefinitionFormatted build a new
 * FormattedString on each read. CustomCellVocab binds to these property names, and it also creates
 * entries itself when expanding a row, using KeyPinyinTones to tell readings apart.
 */
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using System;
using Xamarin.Forms;

namespace TorlaDex.UI.VocabListAndHelpers
{
    public class FormattedDictEntry
    {
        /// <summary>
        /// Font size of every character span in Key.
        /// </summary>
        const int HANZI_FONT_SIZE = 20;

        public DictEntry DictEntry { get; }
        /// <summary>
        /// Concatenation of key, pinyin and tones, used to compare and deduplicate readings.
        /// </summary>
        public string KeyPinyinTones { get; set; }

        /// <summary>
        /// Each read returns a new string, but it holds the same Span objects as Key and Pinyin, so
        /// editing a span's Text through the result also changes those properties.
        /// </summary>
        public FormattedString KeyAbovePinyin
        {
            get
            {
                var fs = new FormattedString();
                foreach (var sp in Key.Spans)
                {
                    fs.Spans.Add(sp);
                }
                // Puts the pinyin on the line under the characters.
                fs.Spans.Add(new Span() { Text = "\n" });
                foreach (var sp in Pinyin.Spans)
                {
                    fs.Spans.Add(sp);
                }
                return fs;
            }
        }
        public FormattedString Key { get; set; } = new FormattedString();
        public FormattedString Pinyin { get; set; } = new FormattedString();
        public string Hsk { get; set; }
        public string Freq { get; set; }
        public string Definition
        {
            get { return DictEntry.GetDefTrans(); }
            set { _definition = value; }
        }
        /// <summary>
        /// Rebuilt on every read, so edits a caller makes to one result are absent from the next.
        /// </summary>
        public FormattedString DefinitionFormatted
        {
            get { return GetDefinitionFormatted(); }
        }
        public string KeyTrad { get; set; }
        public string KeySimpl { get; set; }
        public Color BackgroundColor { get; }
        public string Sentence { get; }
        public PELMETRAStarIcon.StarredStates StarredState { get; set; }
        public PELMETRAKnownIcon.KnownStates KnownState { get; set; }
        public string _definition;

        public FormattedDictEntry()
        {
        }

        /// <summary>
        /// index only chooses the row background, and neverShowBothCharsets limits the key to the
        /// charset picked by Settings.Simplified or Settings.Traditional. Failures are logged and
        /// leave the remaining properties at their defaults.
        /// </summary>
        public FormattedDictEntry(DictEntry de, int index, string sentence = null, bool isStarred = false, bool isKnown = false, bool neverShowBothCharsets = false)
        {
            try
            {
                DictEntry = de;
                Sentence = sentence;
                SetStarredState(isStarred);
                SetKnownState(isKnown);
                KeyPinyinTones = de.Key + de.Pinyin + de.Tones;

                // Grammar points show de.Key as is, one tone-colored span per character, without
                // the charset logic.
                if (de.IsGrammarPoint)
                {
                    for (int i = 0; i < de.Key.Length; i++)
                    {
                        Key.Spans.Add(new Span() { Text = de.Key.Substring(i, 1), ForegroundColor = Hanzi.GetToneColor(de.GetTone(i), ""), FontSize = HANZI_FONT_SIZE });
                    }
                }
                else
                {
                    // Simplified is shown when the dictionary setting asks for it and the caller
                    // allows both charsets, or when simplified is the user's chosen charset.
                    if ((Settings.SimplInDict && !neverShowBothCharsets) || Settings.Simplified)
                    {
                        for (int i = 0; i < de.KeySimpl.Length; i++)
                        {
                            Key.Spans.Add(new Span() { Text = de.KeySimpl.Substring(i, 1), ForegroundColor = Hanzi.GetToneColor(de.GetTone(i), ""), FontSize = HANZI_FONT_SIZE });
                        }
                    }
                    if ((Settings.TradInDict && !neverShowBothCharsets) || Settings.Traditional)
                    {
                        bool simplEqualsTrad = false;
                        // When both forms are shown, identical forms print once and differing ones
                        // go on separate lines. With both enabled, a two-character word whose
                        // forms differ yields two simplified spans, a newline span, then two
                        // traditional spans.
                        if ((Settings.SimplInDict && !neverShowBothCharsets) || Settings.Simplified)
                        {
                            if (de.KeySimpl == de.KeyTrad)
                            {
                                simplEqualsTrad = true;
                            }
                            else
                            {
                                Key.Spans.Add(new Span() { Text = "\n" });
                            }
                        }

                        if (!simplEqualsTrad)
                        {
                            for (int i = 0; i < de.KeyTrad.Length; i++)
                            {
                                // Tones are looked up by position, so each traditional character
                                // reuses the tone at the same index.
                                Key.Spans.Add(new Span() { Text = de.KeyTrad.Substring(i, 1), ForegroundColor = Hanzi.GetToneColor(de.GetTone(i), ""), FontSize = HANZI_FONT_SIZE });
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(de.Pinyin))
                {
                    // One tone-colored span per character of de.Key, each followed by a space
                    // except the last.
                    for (int i = 0; i < de.Key.Length; i++)
                    {
                        Pinyin.Spans.Add(new Span() { Text = Model.Pinyin.GetPrettyPinyin(de.GetPinyinChar(i, false), de.GetTone(i)) + (i < de.Key.Length - 1 ? " " : ""), ForegroundColor = Hanzi.GetToneColor(de.GetTone(i), "") });
                    }
                }

                // Missing data gets placeholders: an Hsk of 0 or less gives "/", and a
                // FrequencyRating of 0 or less gives "?".
                Hsk = de.Hsk > 0 ? de.Hsk.ToString() : "/";
                Freq = de.FrequencyRating <= 0 ? "?" : de.FrequencyRating.ToString();
                Definition = de.Definition;
                // Extended entries use GrammarPointName in place of both keys.
                KeyTrad = de.IsExtendedEntry ? de.GrammarPointName : de.KeyTrad;
                KeySimpl = de.IsExtendedEntry ? de.GrammarPointName : de.KeySimpl;
                // Odd indexes get the light gray background and even ones, including 0, the normal
                // one, which stripes the list.
                BackgroundColor = (index % 2 == 1) ? Settings.BackgroundLightGray : Settings.BackgroundColor;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }
        }

        /// <summary>
        /// Builds the definition text, then a smaller italic line with either HSK and frequency or
        /// the grammar point name, then optionally the ▼ marker that CustomCellVocab looks for. Hsk
        /// 3 with FrequencyRating 75 gives "HSK3 - Frequency 75/100", while zeros give "Not in HSK
        /// - Frequency unknown".
        /// </summary>
        public FormattedString GetDefinitionFormatted()
        {
            var fs = new FormattedString();
            fs.Spans.Add(new Span() { Text = Definition, ForegroundColor = Settings.TextColor });

            string sHsk;
            if (DictEntry.IsExtendedEntry)
            {
                sHsk = "Grammar Point - " + DictEntry.GrammarPointName;
            }
            else
            {
                sHsk = DictEntry.Hsk > 0 ? $"HSK{DictEntry.Hsk}" : "Not in HSK";
                string sFreq = DictEntry.FrequencyRating > 0 ? $"Frequency {DictEntry.FrequencyRating}/100" : "Frequency unknown";
                sHsk = sHsk + " - " + sFreq;
            }

            // The following spans are sized 3 below the definition span's FontSize.
            var fontSize = fs.Spans[0].FontSize;

            fs.Spans.Add(new Span() { Text = "\r\n" + sHsk, ForegroundColor = Settings.TextColor, FontAttributes = FontAttributes.Italic, FontSize = fontSize - 3 });

            // Only non-extended multi-character entries can be expanded, and only when the setting
            // allows it.
            if (!DictEntry.IsExtendedEntry && DictEntry.Key.Length > 1 && Settings.DictEntriesCanBeExpanded)
                fs.Spans.Add(new Span() { Text = " ▼", ForegroundColor = Settings.TextColor, FontAttributes = FontAttributes.None, FontSize = fontSize - 3 });

            return fs;
        }
        /// <summary>
        /// Maps the flag onto the enum that the bound star icon reads; SetKnownState does the same
        /// for the known icon.
        /// </summary>
        public void SetStarredState(bool starred)
        {
            if (starred)
            {
                StarredState = PELMETRAStarIcon.StarredStates.Starred;
            }
            else
            {
                StarredState = PELMETRAStarIcon.StarredStates.NotStarred;
            }
        }

        public void SetKnownState(bool known)
        {
            if (known)
            {
                KnownState = PELMETRAKnownIcon.KnownStates.Known;
            }
            else
            {
                KnownState = PELMETRAKnownIcon.KnownStates.NotKnown;
            }
        }
    }
}
