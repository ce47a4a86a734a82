/*
 * Converts Mandarin pinyin between numbered form (such as "ni3") and tone-marked form, and builds
 * derived pinyin: sentence-level formatting, dictionary-based syllable-to-character lookup, and
 * phonetically similar or tone-changed variants. Nearly every path funnels into the string-based
 * GetPrettyPinyin, which strips a tone digit and marks one vowel using the two vowel tables.
 * Sentence formatting adds punctuation conversion, whitespace cleanup and capitalisation around
 * that core. The similarity generators read CleanPinyinList, so it must be assigned before they
 * are called. Character lookups scan Globals.MiniDict.CharDict in enumeration order, so the first
 * match wins.
 */
using TorlaDex.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using TorlaDex.UI.CustomControls;

namespace TorlaDex.Model
{
    public static class Pinyin
    {
        /// <summary>
        /// Vowels that can take a tone mark; a vowel only receives the mark under the general rule
        /// when the character before it is not in this set.
        /// </summary>
        private static string allUnmarkedVowelStr = "aeiouüAE";
        /// <summary>
        /// Each plain vowel is preceded by its tone 1–4 forms, so the marked form sits 5 − tone
        /// positions before the plain vowel: 'a' is at index 4, tone 3 gives 4 − 2 = 2, the
        /// third-tone a; tone 5 yields the plain vowel itself.
        /// </summary>
        private static string allMarkedVowelStr = "āáăàaēéĕèeīíĭìiōóŏòoūúŭùuǖǘǚǜüĀÁǍÀAĒÉĔÈE";

        /// <summary>
        /// Plain syllables without tone digits; must be assigned before GetAllToneMarkedPinyins or
        /// the similar-word generator enumerate it.
        /// </summary>
        public static List<string> CleanPinyinList { get; internal set; }

        /// <summary>
        /// Produces one line per syllable and tone 1–5, each as marked form, space, numbered form
        /// (for example a marked "ma" followed by " ma1"), sorted longest line first and joined
        /// with newlines.
        /// </summary>
        public static string GetAllToneMarkedPinyins()
        {
            var sl = new List<string>();
            foreach (var s in CleanPinyinList)
                for (var i = 1; i <= 5; i++)
                {
                    var pyTone = Pinyin.GetPrettyPinyin(s, i.ToString()) + " " + s + i.ToString();
                    sl.Add(pyTone);
                }

            var sortedList = sl.OrderByDescending(n => n.Length);
            return String.Join("\n", sortedList);
        }

        /// <summary>
        /// Groups are tested in tone order, so the first group matched decides; text with none of
        /// these marks counts as neutral tone 5.
        /// </summary>
        public static int GetToneNumberFromMark(string key)
        {
            if (key.ContainsAny("āēīōūǖĀĒ"))
                return 1;
            if (key.ContainsAny("áéíóúǘÁÉ"))
                return 2;
            if (key.ContainsAny("ăĕĭŏŭǚǍĔ"))
                return 3;
            if (key.ContainsAny("àèìòùǜÀÈ"))
                return 4;
            return 5;
        }

        /// <summary>
        /// Splits "ni3 hao3" into pinyinRes "ni hao" and returns "33"; each space-separated token
        /// must end in exactly one tone character.
        /// </summary>
        public static string GetToneAndPinyinFromPinyinWithTone(string pinyin, out string pinyinRes)
        {
            try
            {
                var pys = pinyin.Split(' ');
                pinyinRes = String.Join(" ", pys.Select(s => s.Substring(0, s.Length - 1)));
                return String.Join("", pys.Select(s => s.Substring(s.Length - 1)));
            }
            catch (Exception ex)
            {
                // An empty token (for example from a double space) makes Substring(0, -1) throw,
                // so both outputs fall back to empty strings.
                Logger.LogException(ex, Logger.LogType.Error, "GetToneAndPinyinFromPinyinWithTone");

                pinyinRes = "";
                return "";
            }
        }

        /// <summary>
        /// Only as many syllables as there are tone digits are converted, and vice versa; surplus
        /// on either side is dropped, and the optional space goes only between converted syllables.
        /// </summary>
        public static string ConvertPinyin(string pinyin, string tone, bool spaceBetweenSyllables)
        {
            var res = "";
            var pys = pinyin.Split(' ');
            for (var i = 0; i < Math.Min(pys.Length, tone.Length); i++)
            {
                res += Pinyin.GetPrettyPinyin(pys[i],
                    Int32.Parse(tone.Substring(i, 1), Globals.CultureEN));
                if (spaceBetweenSyllables && i < Math.Min(pys.Length, tone.Length) - 1)
                    res += " ";
            }

            return res;
        }

        #region pinyin format conversion methods
        /// <summary>
        /// Appends the tone number and uses the non-dictionary mode, so every character of the
        /// syllable is eligible for marking.
        /// </summary>
        public static string GetPrettyPinyin(string pinyin, int tone)
        {
            return Pinyin.GetPrettyPinyin(pinyin + tone.ToString(), false);
        }

        /// <summary>
        /// Lower-casing by default matters because the vowel tables hold only lowercase vowels plus
        /// uppercase A and E.
        /// </summary>
        public static string GetPrettyPinyin(DictEntry mde, bool toLower = true)
        {
            if (toLower)
                return Pinyin.GetPrettyPinyin(mde.Pinyin.ToLowerInvariant(), mde.Tones);
            else
                return Pinyin.GetPrettyPinyin(mde.Pinyin, mde.Tones);
        }

        /// <summary>
        /// Syllables are concatenated with no separator; tones must not have more digits than the
        /// pinyin has syllables, or pys[i] goes out of range.
        /// </summary>
        public static string GetPrettyPinyin(string pinyin, string tones)
        {
            var pys = pinyin.Split(' ');
            var pinyinPretty = "";
            for (int i = 0; i < tones.Length; i++)
            {
                pinyinPretty += Pinyin.GetPrettyPinyin(pys[i], Int32.Parse(tones.Substring(i, 1)));
            }
            return pinyinPretty;
        }

        /// <summary>
        /// "ni hao" with "33" gives "ni3hao3", or "ni3 hao3" with spacing; Trim removes the
        /// trailing space added after the last syllable.
        /// </summary>
        public static string GetToneMarkedPinyin(string pinyin, string tones, bool spaceBetweenSyllables = false)
        {
            var pys = pinyin.Split(' ');
            var pinyinTonemarked = "";
            for (int i = 0; i < tones.Length; i++)
            {
                pinyinTonemarked += pys[i] + tones.Substring(i, 1);
                if (spaceBetweenSyllables)
                    pinyinTonemarked += " ";
            }
            return pinyinTonemarked.Trim();
        }

        public static string GetSentencePrettyPinyin(string sentencePinyin, bool toneMarks = true, bool doRemoveBullshitWhitespaces = true)
        {
            // turns, e.g. 'ni3' into 'nǐ'
            // able to handle pinyin that has just numbers and not tones as well
            try
            {
                var pys = sentencePinyin.Split(' ');
                var pinyinPretty = "";
                for (var i = 0; i < pys.Length; i++)
                {
                    // The last tone digit splits a token such as "hao3," into the syllable "hao3"
                    // and the trailing text ",".
                    var indexOfToneNumber = pys[i].LastIndexOfAny("12345".ToCharArray());
                    var can_get_substr = true;
                    var unprettyPinyin = "";
                    try
                    {
                        if (indexOfToneNumber >= 0)
                            unprettyPinyin = pys[i].Substring(0, indexOfToneNumber + 1);
                        else
                            unprettyPinyin = pys[i];
                    }
                    catch (Exception ex)
                    {
                        can_get_substr = false;
                    }
                    var parsedInt = int.MinValue;
                    // Tokens are passed through unchanged when they are one character or shorter,
                    // parse entirely as a number (so "2024" stays numeric), or do not end in a
                    // tone digit.
                    if ((!can_get_substr) ||
                        (unprettyPinyin.Length <= 1 ||
                        int.TryParse(pys[i],
                            System.Globalization.NumberStyles.Any,
                            Globals.CultureEN, out parsedInt) ||
                        !"12345".Contains(unprettyPinyin.Substring(unprettyPinyin.Length - 1))))
                        pinyinPretty += pys[i] + " ";
                    else
                    {
                        // With toneMarks off the numbered syllable is kept; either way any text
                        // after the digit is reattached, so "hao3," becomes the marked syllable
                        // followed by ",".
                        pinyinPretty += (toneMarks ? Pinyin.GetPrettyPinyin(unprettyPinyin, false) : unprettyPinyin);
                        if (unprettyPinyin.Length > indexOfToneNumber)
                            pinyinPretty += pys[i].Substring(indexOfToneNumber + 1);
                        pinyinPretty += " ";
                    }
                }
                // Cleanup runs both before and after punctuation conversion because the conversion
                // itself inserts spaces around brackets and quotes.
                if (doRemoveBullshitWhitespaces)
                    pinyinPretty = Pinyin.RemoveBullshitWhitespaces(pinyinPretty);

                // punctuation conversion
                pinyinPretty = Pinyin.PunctuationChinToLatin(pinyinPretty);

                if (doRemoveBullshitWhitespaces)
                    pinyinPretty = Pinyin.RemoveBullshitWhitespaces(pinyinPretty);
                // Capitalises the first character; an empty result makes Substring throw, which
                // the catch turns into returning the input unchanged.
                pinyinPretty = pinyinPretty.Substring(0, 1).ToUpperInvariant() + pinyinPretty.Substring(1);
                // After each '!', '?', '.' or ':' the character two positions later is uppercased,
                // assuming one space follows the mark, so "hăo. nĭ" becomes "hăo. Nĭ".
                for (int i = 0; i < pinyinPretty.Length - 3; i++)
                {
                    if ("!?.:".Contains(pinyinPretty.Substring(i, 1)))
                    {
                        pinyinPretty = pinyinPretty.Substring(0, i + 2) +
                            pinyinPretty.Substring(i + 2, 1).ToUpperInvariant() + pinyinPretty.Substring(i + 3);
                    }
                }
                // The trim set includes the ideographic space U+3000 as well as ASCII whitespace.
                return pinyinPretty.Trim(new[] { '\t', '\n', '\r', ' ', '\u3000' });
            }
            catch (Exception ex)
            {
                // On any failure the original sentence is returned unformatted rather than a
                // partial result.
                Logger.LogError("Error trying to get pretty pinyin for " + sentencePinyin, false);
                return sentencePinyin;
            }
        }

        /// <summary>
        /// Sentence-ending and comma marks gain a trailing space; opening brackets and quotes gain
        /// a leading space and closing ones a trailing space, leaving the later whitespace pass to
        /// remove extras.
        /// </summary>
        private static string PunctuationChinToLatin(string formatted)
        {
            formatted = formatted.Replace("。", ". ");
            formatted = formatted.Replace("，", ", ");
            formatted = formatted.Replace("、", ", ");
            formatted = formatted.Replace("？", "? ");
            formatted = formatted.Replace("！", "! ");

            formatted = formatted.Replace("（", " (");
            formatted = formatted.Replace("）", ") ");
            formatted = formatted.Replace("《", " \"");
            formatted = formatted.Replace("》", "\" ");

            return formatted;
        }

        /// <summary>
        /// Also converts the five full-width marks to Latin ones, then removes spaces before
        /// closing punctuation and after opening brackets and quotes.
        /// </summary>
        public static string RemoveBullshitWhitespaces(string formatted)
        {
            formatted = formatted.Replace("。", ". ");
            formatted = formatted.Replace("，", ", ");
            formatted = formatted.Replace("、", ", ");
            formatted = formatted.Replace("？", "? ");
            formatted = formatted.Replace("！", "! ");
            formatted = formatted.Replace(" 。", ".");
            formatted = formatted.Replace(" ，", ",");
            formatted = formatted.Replace(" 、", ",");
            formatted = formatted.Replace(" ？", "?");
            formatted = formatted.Replace(" ！", "!");
            formatted = formatted.Replace(" ,", ",");
            formatted = formatted.Replace(" .", ".");
            formatted = formatted.Replace(" ;", ";");
            formatted = formatted.Replace(" ?", "?");
            formatted = formatted.Replace(" !", "!");
            formatted = formatted.Replace(" \"", "\"");
            formatted = formatted.Replace("( ", "(");
            formatted = formatted.Replace(" )", ")");
            formatted = formatted.Replace("( ", "(");
            formatted = formatted.Replace(" )", ")");
            formatted = formatted.Replace("” ", "”");
            formatted = formatted.Replace(" ”", "”");
            formatted = formatted.Replace("… ", "…");
            formatted = formatted.Replace("“ ", "“");
            // Each double-space pass halves runs of spaces, so two passes reduce up to four
            // consecutive spaces to one; a run of five leaves two.
            formatted = formatted.Replace("  ", " ");
            formatted = formatted.Replace("  ", " ");
            return formatted;
        }

        public static string GetPrettyPinyin(string entry, bool fullDictEntry = false)
        {
            /*
             * This function does some exquisite voodoo using some cryptic Vowel-Mark-Configs
             * to place the tone mark on the correct vowel. 
             */
            try
            {
                bool inSenseGroup = false;
                int tone = -1;
                // Both "u:" and "v" are accepted as spellings of ü before marking.
                entry = entry.Replace("u:", "ü");
                entry = entry.Replace("v", "ü");
                // Scanning right to left means the tone digit is seen before the vowels of its
                // syllable, and the first qualifying vowel from the right gets the mark.
                for (int i = entry.Length - 1; i >= 0; i--)
                {
                    string c = entry.Substring(i, 1);
                    if (c == "]")
                    {
                        inSenseGroup = true;
                    }
                    if (c == "[")
                    {
                        inSenseGroup = false;
                    }
                    // In dictionary mode only text between '[' and ']' is processed; since the
                    // scan runs backwards, ']' opens the group and '[' closes it.
                    if (inSenseGroup || (!fullDictEntry))
                    {
                        if (Char.IsDigit(c.ToCharArray()[0]))
                        {
                            tone = Convert.ToInt32(c);
                            // The digit is removed in place; c still holds the digit, so this
                            // iteration marks nothing and the vowels are handled on later
                            // iterations.
                            entry = entry.Substring(0, i) + entry.Substring(i + 1);
                        }
                        // "x" is a non-vowel placeholder so the first character of the string
                        // never counts as following a vowel.
                        string prevVocal = "x";
                        if (i > 0)
                        {
                            prevVocal = entry.Substring(i - 1, 1);
                        }
                        if (tone > 0)
                        {
                            // For the pairs iu, ui, uo and io the mark goes on the second vowel:
                            // "liu2" marks the u to give "liú".
                            if ((prevVocal == "i" && c == "u") ||
                                (prevVocal == "u" && c == "i") ||
                                (prevVocal == "u" && c == "o") ||
                                (prevVocal == "i" && c == "o"))
                            {
                                entry = entry.Substring(0, i) +
                                    allMarkedVowelStr.Substring(allMarkedVowelStr.IndexOf(c) - (5 - tone), 1) +
                                    entry.Substring(i + 1);
                                // Resetting tone to -1 ensures only one vowel per syllable is
                                // marked.
                                tone = -1;
                            }
                        }
                        // Otherwise a or e takes the mark, or any vowel not preceded by a vowel;
                        // for "hao3" the o is skipped because a precedes it, and the a gets the
                        // third-tone mark.
                        if (tone > 0 && (c == "a" || c == "e" || (allUnmarkedVowelStr.Contains(c) && !(allUnmarkedVowelStr.Contains(prevVocal)))))
                        {
                            if (c == "v")
                            {
                                c = "ü";
                            }
                            entry = entry.Substring(0, i) +
                                allMarkedVowelStr.Substring(allMarkedVowelStr.IndexOf(c) - (5 - tone), 1) +
                                entry.Substring(i + 1);
                            tone = -1;
                        }
                        // A space ends the syllable so an unused tone cannot spill onto the
                        // previous syllable.
                        if (c == " ")
                            tone = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the partially converted entry is returned.
                Logger.LogException(ex, Logger.LogType.Error, "GetPrettyPinyin");
            }
            return entry;
        }

        /// <summary>
        /// Hanzi entries contribute their syllables after a space, concatenated and marked when
        /// pretty is set, numbered otherwise; the result therefore usually begins with a space.
        /// </summary>
        public static string GetSentencePinyin(List<MiniDictEntry> sent, bool pretty)
        {
            string res = "";
            for (int i = 0; i < sent.Count; i++)
            {
                if (sent[i].IsHanziEntry)
                {
                    if (pretty)
                        res += " " + Pinyin.GetPrettyPinyin(sent[i].AnnotationPinyin, sent[i].AnnotationTones);
                    else
                        res += " " + Pinyin.GetToneMarkedPinyin(sent[i].AnnotationPinyin, sent[i].AnnotationTones);
                }
                else
                {
                    // Keys contained in this punctuation set, including space and newline, attach
                    // without a leading space; any other non-Hanzi key is separated by a space.
                    if ("。，、：？！:!?\n、 .,-".Contains(sent[i].Key))
                        res += sent[i].Key;
                    else
                        res += " " + sent[i].Key;
                }
            }
            return res;
        }
        #endregion

        #region pinyin syllable to character match methods
        /// <summary>
        /// Returns one character per entry of Hanzi.DirtyPinyinList, in the same order, with '?'
        /// where no match exists.
        /// </summary>
        public static char[] GetCharForSound()
        {
            var chars = new List<char>();
            foreach (string dirty_py in Hanzi.DirtyPinyinList)
            {
                chars.Add(Pinyin.GetCharForSound(dirty_py));
            }
            return chars.ToArray();
        }

        /// <summary>
        /// Takes the first single-reading character whose Pinyin equals the argument; characters
        /// flagged IsDuoYin are skipped.
        /// </summary>
        public static char GetCharForSound(string pinyin)
        {
            foreach (var kv in Globals.MiniDict.CharDict)
            {
                if (kv.Value.Pinyin == pinyin && !kv.Value.IsDuoYin)
                    return kv.Key.ToCharArray()[0];
            }
            return '?';
        }

        /// <summary>
        /// The first pass accepts only single-reading characters with the exact syllable and tone;
        /// the tone string must parse as an integer before the second pass begins.
        /// </summary>
        public static char GetCharForSound(string pinyin, string tone, bool showMsg)
        {
            pinyin = pinyin.ToLower();

            foreach (var kv in Globals.MiniDict.CharDict)
            {
                if (kv.Value.Pinyin == pinyin && kv.Value.Tones == tone && !kv.Value.IsDuoYin)
                {
                    var k = kv.Key.ToCharArray()[0];
                    // One specific key character is never returned by this pass; 大 is returned in
                    // its place.
                    if (k == '\u6C4F')
                        return '大';
                    return k;
                }
            }

            var pyDisp = Pinyin.GetPrettyPinyin(pinyin, Int32.Parse(tone, Globals.CultureEN));
            // The fallback accepts characters with several readings, but only in debug mode;
            // outside debug mode the method ends with '?'.
            foreach (var kv in Globals.MiniDict.CharDict)
            {
                if (kv.Value.Pinyin == pinyin && kv.Value.Tones == tone)
                {
                    if (Globals.InDebugMode)
                    {
                        if (Globals.InDebugMode && showMsg)
                            ThreadHelper.DoOnMainThread(() =>
                            PELMETRAToast.Show("Stimmt Audio für " + pyDisp + "?", false));

                        return kv.Key.ToCharArray()[0];
                    }
                }
            }

            if (Globals.InDebugMode && showMsg)
                ThreadHelper.DoOnMainThread(() =>
                    PELMETRAToast.ShowShort("Audio for " + pyDisp + " not available", true));
            return '?';
        }
        #endregion

        #region phonetically similar text generator methods
        /// <summary>
        /// Either replaces one syllable with a strictly similar syllable from CleanPinyinList while
        /// keeping all tones, or changes one tone, depending on whether GetRandomInt(1) returns 0.
        /// </summary>
        public static string GetRandomPhoneticallySimilarPinyinWord(MiniDictEntry mde)
        {
            try
            {
                if (Globals.GetRandomInt(1) == 0)
                {
                    // Syllable positions are tried in random order; the first position with any
                    // similar candidate is replaced and the result returned immediately.
                    foreach (var i in Globals.GetRandomizedList(mde.Key.Length - 1))
                    {
                        var origPy = mde.GetPinyinChar(i, false);
                        var l = CleanPinyinList
                            .Where(n => PhoneticallySimilarNeu(n, origPy, true)).ToList();
                        var newPinyin = Pinyin.GetToneMarkedPinyin(mde.Pinyin, mde.Tones);
                        if (l.Count > 0)
                        {
                            var j = Globals.GetRandomInt(l.Count - 1);
                            var similarPinyin = l[j];
                            var pys = mde.Pinyin.Split(' ');
                            // Replace swaps the matched substring within that single syllable
                            // only; the other syllables are untouched.
                            pys[i] = pys[i].Replace(origPy, similarPinyin);
                            newPinyin = Pinyin.GetToneMarkedPinyin(String.Join(" ", pys), mde.Tones);
                            return newPinyin;
                        }
                    }
                }
                else
                {
                    return Pinyin.GetRandomToneChangedPinyinWord(mde);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetRandomPhoneticallySimilarPinyinWord");
            }
            // Null is returned when no position yields a candidate or an exception occurs, so
            // callers must handle null.
            return null;
        }

        /// <summary>
        /// Chooses a random syllable position and splices a new tone digit into the tone string;
        /// the draw takes the syllable's current tone minus one as its second argument and is
        /// shifted by one into tone numbering.
        /// </summary>
        public static string GetRandomToneChangedPinyinWord(MiniDictEntry mde)
        {
            var randIndex = Globals.GetRandomInt(mde.Tones.Length - 1);
            var randTone = Globals.GetRandomInt(3, (mde.GetTone(randIndex) - 1)) + 1;
            var newTones = mde.Tones.Substring(0, randIndex) + randTone.ToString() + mde.Tones.Substring(randIndex + 1);
            return Pinyin.GetToneMarkedPinyin(mde.Pinyin, newTones);
        }

        /// <summary>
        /// Identical inputs are never considered similar, so a syllable cannot be chosen as its own
        /// substitute.
        /// </summary>
        public static bool PhoneticallySimilarNeu(string pinyin1, string pinyin2, bool strict)
        {

            if (pinyin1 == pinyin2)
                return false;

            string[] arrPinyin = new string[2];
            try
            {
                arrPinyin[0] = pinyin1;
                arrPinyin[1] = pinyin2;

                for (int p = 0; p <= 1; p++)
                {
                    // Replacement order matters: zh becomes z and then c, ng becomes n and then m,
                    // so "zhang" normalises to "cam", the same as "chan".
                    arrPinyin[p] = arrPinyin[p].Replace("sh", "s");
                    arrPinyin[p] = arrPinyin[p].Replace("ch", "c");
                    arrPinyin[p] = arrPinyin[p].Replace("zh", "z");
                    arrPinyin[p] = arrPinyin[p].Replace("z", "c");
                    arrPinyin[p] = arrPinyin[p].Replace("j", "q");
                    arrPinyin[p] = arrPinyin[p].Replace("l", "n");
                    arrPinyin[p] = arrPinyin[p].Replace("r", "n");
                    arrPinyin[p] = arrPinyin[p].Replace("ng", "n");
                    arrPinyin[p] = arrPinyin[p].Replace("n", "m");
                    arrPinyin[p] = arrPinyin[p].Replace("d", "t");
                    arrPinyin[p] = arrPinyin[p].Replace("b", "p");
                    arrPinyin[p] = arrPinyin[p].Replace("g", "k");
                    arrPinyin[p] = arrPinyin[p].Replace("f", "p");
                    arrPinyin[p] = arrPinyin[p].Replace("ü", "u");
                    // In lenient mode any syllable not starting with a vowel is reduced to its
                    // normalised first letter, so all syllables sharing an initial class match; an
                    // empty string throws here and yields false.
                    if (!strict && !("aeiou".Contains(arrPinyin[p].Substring(0, 1))))
                        arrPinyin[p] = arrPinyin[p].Substring(0, 1);
                }

                // Similar when the normalised forms are equal, or when their lengths differ by at
                // most two and one original string contains the other, for example "an" and "ban".
                if (arrPinyin[0] == arrPinyin[1] ||
                        (Math.Abs(arrPinyin[0].Length - arrPinyin[1].Length) <= 2 && (pinyin1.Contains(pinyin2) || pinyin2.Contains(pinyin1))))
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "PhoneticallySimilarNeu");
                return false;
            }
        }

        /// <summary>
        /// Expects each argument to end in a tone character, which is dropped first; empty input
        /// throws inside the try and returns false.
        /// </summary>
        public static bool PhoneticallySimilar(string pinyin1, string pinyin2)
        {
            if (pinyin1 == pinyin2)
                return false;

            string[] arrPinyin = new string[2];
            try
            {
                arrPinyin[0] = pinyin1;
                arrPinyin[1] = pinyin2;

                for (int p = 0; p <= 1; p++)
                {
                    arrPinyin[p] = arrPinyin[p].Substring(0, arrPinyin[p].Length - 1);
                    // A trailing g is removed, so "ang" and "an" finals compare alike.
                    arrPinyin[p] = arrPinyin[p].TrimEnd('g');
                    if (arrPinyin[p].StartsWith("s") || arrPinyin[p].StartsWith("z") ||
                        arrPinyin[p].StartsWith("c") ||
                        arrPinyin[p].StartsWith("r"))
                    {
                        // After s, z, c or r every i becomes '$', keeping "si" apart from, for
                        // example, "xi" where the i is a different vowel.
                        if (arrPinyin[p].Length >= 2 && arrPinyin[p].Substring(1, 1) == "i")
                            arrPinyin[p] = arrPinyin[p].Replace("i", "$");

                        if (arrPinyin[p].Length >= 3 && arrPinyin[p].Substring(1, 2) == "hi")
                            arrPinyin[p] = arrPinyin[p].Replace("hi", "h$");
                    }
                    // A "yu" syllable longer than two letters is rewritten with ü so it compares
                    // as that vowel.
                    if (arrPinyin[p].Length > 2 && arrPinyin[p].Substring(0, 2) == "yu")
                        arrPinyin[p] = arrPinyin[p].Replace("yu", "yü");
                }

                string[] startingConstanant = new string[2];

                for (int p = 0; p <= 1; p++)
                {
                    // Syllables starting with a, e or o have no initial; otherwise the first
                    // letter is split off and a following h is trimmed, so "shan" and "san" share
                    // the final "an".
                    if (!(arrPinyin[p].StartsWith("a")) && !arrPinyin[p].StartsWith("e") && !arrPinyin[p].StartsWith("o"))
                    {
                        startingConstanant[p] = arrPinyin[p].Substring(0, 1);
                        arrPinyin[p] = arrPinyin[p].Substring(1);
                    }
                    else
                        startingConstanant[p] = "";
                    arrPinyin[p] = arrPinyin[p].TrimStart('h');
                }

                // Differing final lengths mean not similar; identical finals mean similar
                // regardless of initial, so "zhan4" and "can2" match.
                if (arrPinyin[0].Length != arrPinyin[1].Length)
                    return false;

                if (arrPinyin[0] == arrPinyin[1])
                    return true;

                arrPinyin[0] = startingConstanant[0] + arrPinyin[0];
                arrPinyin[1] = startingConstanant[1] + arrPinyin[1];

                // Initials are restored and positions compared except the last; more than one
                // mismatch fails, so "ban1" vs "bin1" passes with one mismatch while "ban1" vs
                // "pen1" fails with two.
                int matchCount = 0;
                for (int i = 0; i < arrPinyin[0].Length - 1; i++)
                {
                    if (arrPinyin[0].Substring(i, 1) != arrPinyin[1].Substring(i, 1))
                        matchCount++;
                    if (matchCount > 1)
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion
    }
}
