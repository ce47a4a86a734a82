/*
 * Represents one dictionary entry, stored as an SQLite row and also built from a '§'-separated
 * text line, from another entry, or as a grammar-point placeholder. Key, Pinyin, Tones and
 * Definition remember the value of their first assignment, which the Original* properties and
 * IsExtendedEntry compare against after later edits. Display helpers pick the traditional or
 * simplified key from Settings, look up translations in Globals.MiniDict and derive frequency
 * ratings. CleanUpDefinition, InsertSubEntries and PrettifyPinyinInDef rewrite the definition text
 * in place after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using XLabs;
using SQLite;
using TorlaDex.UI;

namespace TorlaDex.Model
{
    public class DictEntry
    {
        /// <summary>
        /// Marks a missing or unusable frequency: Freq reports -1 at or above it and
        /// FreqForSegmentation caps at it. It is 250 squared, so in FrequencyRating its square root
        /// cancels the 250 and the rating bottoms out at 1.
        /// </summary>
        public const int MAX_FREQ = 62500;

        // Constructors
        public DictEntry() { }

        /// <summary>
        /// Copies the current values of the source, so the copy's Original* values are the source's
        /// current Key, Pinyin, Tones and Definition, not its originals. Key is assigned before
        /// Freq because the Freq setter reads Key.Length; alternate words, annotation values and
        /// Tag are not copied.
        /// </summary>
        public DictEntry(DictEntry d, bool isExtendedEntry = false)
        {
            ID = d.ID;
            Key = d.Key;
            KeySimpl = d.KeySimpl;
            KeyTrad = d.KeyTrad;
            Pinyin = d.Pinyin;
            Tones = d.Tones;
            MainWordType = d.MainWordType;
            WordTypes = d.WordTypes;
            Freq = d.Freq;
            IsHanziEntry = d.IsHanziEntry;
            Definition = d.Definition;
            Hsk = d.Hsk;
            IsDuoYin = d.IsDuoYin;
            GrammarPointName = d.GrammarPointName;
            IsExtendedEntry = isExtendedEntry;
        }

        /// <summary>
        /// Fields are read by position; each missing trailing field gets a default ('?', tone "5",
        /// frequency MAX_FREQ, HSK -2), while a present but non-numeric frequency or HSK field
        /// makes Int32.Parse throw. Key follows Settings.Traditional at construction time and is
        /// set before Freq, whose setter ignores one-character keys.
        /// </summary>
        public DictEntry(string dictEntry)
        {
            IsHanziEntry = true;
            // Split database entry, which is in a specific format:
            string[] split = dictEntry.Split('§');
            if (split.Length > 0)
                KeySimpl = split[0];
            else
                KeySimpl = "?";
            if (split.Length > 1)
                KeyTrad = split[1];
            else
                KeyTrad = "?";
            if (Settings.Traditional)
                Key = KeyTrad;
            else
                Key = KeySimpl;
            if (split.Length > 2)
                Pinyin = split[2];
            else
                Pinyin = "?";
            if (split.Length > 3)
            {
                Tones = split[3];
                // Add tone 5 to xiahua segments
                if (Key.Contains("·"))
                {
                    for (int i = 0; i < Key.Length; i++)
                    {
                        if (Key.Substring(i, 1) == "·")
                        {
                            // Inserting at the dot's index keeps one tone digit per key character,
                            // e.g. Key "X·Y" with Tones "14" becomes "154".
                            Tones = Tones.Substring(0, i) + 5.ToString() + Tones.Substring(i);
                        }
                    }
                }
            }
            else
                Tones = "5";
            if (split.Length > 4)
                MainWordType = split[4];
            else
                MainWordType = "?";
            if (split.Length > 5)
                WordTypes = "."+split[5]+".";
            else
                WordTypes = "?";
            // A missing field or a value at or above MAX_FREQ leaves Freq reporting -1;
            // one-character keys never store a frequency.
            if (split.Length > 6)
                Freq = Int32.Parse(split[6], Globals.CultureEN);
            else
                Freq = MAX_FREQ;
            if (split.Length > 7)
                IsDuoYin = split[7] == "M";
            else
                IsDuoYin = false;
            if (split.Length > 8)
                Hsk = Int32.Parse(split[8], Globals.CultureEN);
            else
                Hsk = -2;
            if (split.Length > 9)
                Definition = RemoveBeispiele(split[9]);
            else
                Definition = "?";
            
        }

        public static DictEntry GetGrammarPointDictEntry(AWord kw)
        {
            // Builds one '5' per character of the key, e.g. a three-character name gives "555".
            Func<string, string> CreateTones = (n) =>
            {
                string f = "";
                foreach (char c in n)
                {
                    f += "5";
                }
                return f;
            };
            // OriginalKey is assigned after Key and overrides the value the Key setter recorded,
            // so when the simplified key differs from kw.Key, IsExtendedEntry reports true.
            DictEntry d = new DictEntry
            {
                Key = kw.KeySimpl,
                KeyTrad = kw.Key,
                OriginalKey = kw.Key,
                Tones = CreateTones(kw.Key),
                OriginalTones = CreateTones(kw.Key),
                GrammarPointName = kw.Key,
                Definition = "Grammar Point",
            };
            return d;
        }

        private string _key;
        private string _keyTrad;
        private string _keySimpl;
        private string _pinyin;
        private string _annotationPinyin;
        private string _annotationTones;
        private string _tones;
        private string _definition;
        private int? _freq;
        private bool _isExtendedEntry;
        private string _originalKey = null;
        private string _originalPinyin = null;
        private string _originalTones = null;
        private string _originalDefinition = null;

        [SQLite.PrimaryKey, SQLite.NotNull(), SQLite.AutoIncrement()]
        public int ID { get; set; }

        [SQLite.Indexed]
        public string Key {
            get
            {
                return _key;
            }
            // Only the first assignment is recorded as the original key; Pinyin, Tones and
            // Definition follow the same rule.
            set
            {
                if (_key == null)
                    _originalKey = value;
                _key = value;
            }
        }

        /// <summary>
        /// Grammar points list under their name, one-character entries under the key for the
        /// current script, and longer words under KeyTrad regardless of settings; IsStarred and
        /// IsKnown look up the word lists with this value.
        /// </summary>
        public string KeyForList {
            get
            {
                if (IsGrammarPoint)
                    return GrammarPointName;
                else if (Key.Length == 1)
                    return KeyTS;
                return KeyTrad;
            }
        }

        /// <summary>
        /// Punctuation marks are not held apart from the key: the segmenter puts them into the Key
        /// of non-Hanzi entries, so the key with its punctuation marks is Key.
        /// </summary>
        public string KeyWithPM {
            get
            {
                return Key;
            }
        }

        [SQLite.Indexed]
        public string KeyTrad
        {
            get
            {
                return _keyTrad;
            }
            set
            {
                _keyTrad = value;
            }
        }

        [SQLite.Indexed]
        public string KeySimpl {
            get
            {
                return _keySimpl;
            }
            set
            {
                _keySimpl = value;
            }
        }

        [SQLite.Ignore]
        public string KeyTS
        {
            get
            {
                if (!Settings.Traditional)
                    return KeySimpl;
                return KeyTrad;
            }
        }

        public string Pinyin
        {
            get
            {
                return _pinyin;
            }
            set
            {
                if (_pinyin == null)
                    _originalPinyin = value;
                _pinyin = value;
            }
        }

        public string TransDictKey {
            get
            {
                // Space-joined simplified key, pinyin and tones, used as the lookup key into
                // Globals.MiniDict.TransDict in GetDefTrans.
                return KeySimpl + " " + Pinyin + " " + Tones;
            }
        }

        public string AnnotationPrettyPinyin
        {
            get
            {
                return TorlaDex.Model.Pinyin.GetPrettyPinyin(AnnotationPinyin, AnnotationTones);
            }
        }

        public string PrettyPinyin
        {
            get
            {
                return TorlaDex.Model.Pinyin.GetPrettyPinyin(this.Pinyin, this.Tones);
            }
        }

        [SQLite.Ignore]
        public string AnnotationPinyin
        {
            get
            {
                // Falls back to the stored pinyin when no annotation value was set; the result is
                // lower-cased.
                return (_annotationPinyin == null ? _pinyin : _annotationPinyin).ToLowerInvariant();
            }
            set
            {
                // Annotation overrides are accepted only when IsDuoYin is true; otherwise the
                // assignment is ignored and the Annotation* getters keep returning the stored
                // values.
                if (IsDuoYin)
                    _annotationPinyin = value;
            }
        }

        [SQLite.Ignore]
        public string AnnotationTones
        {
            get
            {
                return (_annotationTones == null ? _tones : _annotationTones).ToLowerInvariant();
            }
            set
            {
                if (IsDuoYin)
                    _annotationTones = value;
            }
        }

        public string Tones
        {
            get
            {
                return _tones;
            }
            set
            {
                if (_tones == null)
                    _originalTones = value;
                _tones = value;
            }
        }

        public bool IsGrammarPoint
        {
            get
            {
                return !String.IsNullOrEmpty(GrammarPointName);
            }
        }

        public string GrammarPointName { get; set; }

        public string Definition
        {
            get
            {
                // Never returns null: an unset definition reads as an empty string, which
                // AddDefinition treats like '?'.
                return _definition == null ? "" : _definition;
            }
            set
            {
                if (_definition == null)
                    _originalDefinition = value;
                _definition = value;
            }
        }

        public string MainWordType { get; set; }

        public string WordTypes { get; set; }

        public int Freq
        {
            get
            {
                // Unset values and values at or above MAX_FREQ both read as -1, so callers cannot
                // tell them apart.
                if (!_freq.HasValue || _freq >= MAX_FREQ)
                    return -1;
                return _freq.Value;
            }
            set
            {
                // Requires Key to be set, since Key.Length is read; one-character entries keep no
                // word frequency and read as -1.
                if (Key.Length > 1)
                    _freq = value;
            }
        }

        [SQLite.Ignore]
        public int FreqForSegmentation
        {
            get
            {
                int result = 0;
                try
                {
                    // Worked values: a one-character key whose character frequency is 100 gives
                    // 1500; a two-character key whose most frequent character gives 500 yields
                    // 20000, raised to 31250, and one giving 2000 yields 80000, capped at
                    // MAX_FREQ.
                    if (!_freq.HasValue || _freq < 0)
                    {
                        // Der Eintrag ist kein Wort --> Entweder benutze die Frequenz des Zeichens oder die Frequenz des häufigsten Zeichens
                        // Jedes Zeichen, das in einem Wort vorkommt, muss unabhängig von der eigentlichen Frequenz häufiger sein
                        int maxFreqChar = Key.Select(c => Hanzi.GetCharFrequency(c)).Max();
                        if (Key.Length == 1)
                        {
                            result = maxFreqChar * 15;
                        }
                        else
                        {
                            maxFreqChar *= 40; // Frequenz eines Zeichens ist durchschnittlich x40 häufiger als die Frequenz eines Wortes, das das Zeichen enthält
                            maxFreqChar = Math.Max(maxFreqChar, 31250);
                            maxFreqChar = Math.Min(maxFreqChar, MAX_FREQ);
                            result = maxFreqChar;
                        }
                    }
                    else if (_freq >= MAX_FREQ)
                        result = MAX_FREQ;
                    else
                        result = _freq.Value;
                }
                catch (Exception ex)
                {
                    // Any failure, such as an empty Key making Max throw on an empty sequence,
                    // yields MAX_FREQ.
                    Logger.LogException(ex, Logger.LogType.Error, nameof(FreqForSegmentation));
                    result = MAX_FREQ;
                }
                return result;
            }
        }

        public int _hsk = -2;
        public int Hsk {
            get
            {
                // These two keys always report HSK level 1, whatever value was stored.
                if (Key == "你好" || Key == "有没有")
                    return 1;
                return _hsk;
            }
            set
            {
                _hsk = value;
            }
        }

        public bool IsDuoYin { get; set; }

        public bool IsHanziEntry { get; set; }

        [SQLite.Ignore]
        public bool IsExtendedEntry
        {
            get
            {
                // True when flagged explicitly or when Key has been changed since its first
                // assignment.
                return _isExtendedEntry || this.Key != OriginalKey;
            }
            set
            {
                _isExtendedEntry = value;
            }
        }

        [Ignore]
        public string OriginalKey
        {
            get
            {
                // Without a recorded original the current value is returned, so the original of an
                // untouched entry equals its current value.
                return _originalKey ?? Key;
            }
            set
            {
                _originalKey = value;
            }
        }

        [Ignore]
        public string OriginalPinyin
        {
            get
            {
                return _originalPinyin ?? Pinyin;
            }
            set
            {
                _originalPinyin = value;
            }
        }

        [Ignore]
        public string OriginalTones
        {
            get
            {
                return _originalTones ?? Tones;
            }
            set
            {
                _originalTones = value;
            }
        }

        [Ignore]
        public string OriginalDefinition
        {
            get
            {
                return _originalDefinition ?? Definition;
            }
        }
            
        public bool HasAlternateWords
        {
            get
            {
                // Reads the backing field, so unlike AlternateWords it never triggers the
                // segmentation.
                return _alternateWords != null && _alternateWords.Count > 0;
            }
        }

        public List<string> _alternateWords;
        [SQLite.Ignore]
        public List<string> AlternateWords
        {
            get
            {
                // Computed once and cached: the key without its last character and the key without
                // its first are each segmented, and every resulting word of two or more characters
                // is kept once. For "ABCD" the segments of "ABC" and "BCD" are used; one-character
                // keys and any exception give an empty list.
                if(_alternateWords == null)
                {
                    try
                    {
                        if (this.Key.Length > 1)
                        {
                            List<MiniDictEntry> data1 = new Segmenter(false).Segment(Key.Substring(0, Key.Length - 1));
                            List<MiniDictEntry> data2 = new Segmenter(false).Segment(Key.Substring(1, Key.Length - 1));
                            List<string> l = data1.Where(n => n.Key.Length > 1).Select(n => n.Key).ToList();
                            l.AddRange(data2.Where(n => n.Key.Length > 1).Select(n => n.Key));
                            l = l.Distinct().ToList();
                            _alternateWords = l;
                        }
                        else
                        {
                            _alternateWords = new List<string>();
                        }
                    }
                    catch (Exception)
                    {
                        _alternateWords = new List<string>();
                    }
                }

                return _alternateWords;
            }
            set
            {
                _alternateWords = value;
            }
        }

        [SQLite.Ignore]
        public bool AllowEntryHiding { get; set; } = true;

        [SQLite.Ignore]
        public string Tag { get; set; }

        public string GetDefTrans()
        {
            string result = Definition;
            // With non-English translations enabled and a translation present, SysLang returns
            // only the translation and Both appends it under a dashed line; any other TransType
            // falls through to the plain definition. Without a translation a note is appended,
            // taken from the "n/a" entry when TransDict has one. Grammar points always return the
            // plain definition.
            if(Settings.ShowNonEngDictTrans && !IsGrammarPoint)
            {
                if (Globals.MiniDict.TransDict.ContainsKey(TransDictKey))
                {
                    // Zeige entweder die Übersetzung, wenn eine vorhanden ist
                    if (Settings.TransType == TransTypes.SysLang)
                        return Globals.MiniDict.TransDict[TransDictKey];

                    // Zeige die Übersetzung zusätzlich zur Bedeutung in der Zielsprache
                    else if (Settings.TransType == TransTypes.Both)
                        return result + "\n----------\n" + Globals.MiniDict.TransDict[TransDictKey];
                }
                else
                {
                    // Zeige eine Fehlermeldung, dass keine Übersetzung vorhanden ist.
                    if (Globals.MiniDict.TransDict.ContainsKey("n/a"))
                        return result + "\n[" + Globals.MiniDict.TransDict["n/a"]+"]";
                    return result + "\n[translation not available]";
                }
            }
            return result;
        }

        // Removes the example entries ("Bsp") from the definition
        private string RemoveBeispiele(string def)
        {
            string result = "";
            // Splits on ';' and drops the parts whose trimmed text starts with "Bsp"; e.g. "a;
            // Bsp.: x; b" becomes "a; b". Without "Bsp.:" in the text the definition is returned
            // unchanged.
            if (!def.Contains("Bsp.:"))
                result = def;
            else
            {
                string[] split = def.Split(';');
                foreach(string definition in split)
                {
                    if (!definition.Trim().StartsWith("Bsp"))
                        result += definition + ";";
                }
                result = result.Trim(';');
            }
            return result;
        }

        [Ignore]
        public int WordLearnSteps { get; set; }

        public int GetToneForAnnotation(int index)
        {
            // An index past the end of the tone string returns 0 instead of throwing; each tone is
            // one digit.
            if (AnnotationTones.Length > index)
                return Int32.Parse(AnnotationTones.Substring(index, 1), Globals.CultureEN);
            return 0;
        }

        public int GetTone(int index)
        {
            if (Tones.Length > index)
                return Int32.Parse(Tones.Substring(index, 1), Globals.CultureEN);
            return 0;
        }

        public string[] GetCharPinyin()
        {
            return Pinyin.Split(' ');
        }

        public void AddDefinition(string text)
        {
            // An empty or '?' definition is replaced rather than extended; otherwise parts are
            // joined with "; ", matching the ';' that CleanUpDefinition splits on.
            if (String.IsNullOrEmpty(Definition) || Definition == "?")
                Definition = text;
            else
                Definition += "; " + text;
        }

        public bool IsNoun()
        {
            return MainWordType == "n";
        }

        public bool IsProperNoun()
        {
            return MainWordType == "ns";
        }

        public bool IsAdjective()
        {
            return MainWordType == "a";
        }

        public bool IsAdverb()
        {
            return MainWordType == "ad";
        }

        public bool IsVerb()
        {
            return MainWordType == "v";
        }

        public bool IsZWord()
        {
            return MainWordType == "z";
        }

        public bool IsRWord()
        {
            return MainWordType == "r";
        }

        public bool IsDWord()
        {
            return MainWordType == "d";
        }

        public bool IsFixedExpression()
        {
            return MainWordType == "l";
        }

        /// <summary>
        /// Starred and known lists are matched by KeyForList, so longer words are looked up by
        /// their traditional key.
        /// </summary>
        public bool IsStarred()
        {
            return StarredWordsList.DefInst.IsInListSync(KeyForList);
        }

        public bool IsKnown()
        {
            return KnownWordsList.DefInst.IsInListSync(KeyForList);
        }

        public string GetPinyinChar(int index, bool originalPinyin = false)
        {
            // Pinyin syllables are separated by single spaces; an index past the last syllable
            // returns "?".
            string[] split = (originalPinyin == true ? OriginalPinyin : Pinyin).Split(' ');
            if (split.Length > index)
                return split[index];
            return "?";
        }

        public string GetPinyinCharForAnnotation(int index)
        {
            string[] split = AnnotationPinyin.Split(' ');
            if (split.Length > index)
                return split[index];
            return "?";
        }

        public char GetKeyChar(int index)
        {
            char[] charArray = Key.ToCharArray();
            if (charArray.Length > index)
                return charArray[index];
            return '?';
        }

        public bool ContainsUnknownChar()
        {
            // True as soon as one character of the key for the current script is missing from
            // Settings.KnownChars; an empty key returns false.
            char[] arr = KeyTS.ToCharArray();
            foreach(char c in arr)
            {
                if (!Settings.KnownChars.Contains(c.ToString()))
                    return true;
            }
            return false;
        }

        public int FrequencyRating
        {
            get
            {
                // One-character entries take the character's rating from Hanzi; longer ones map
                // Freq through (250 - sqrt(freq)) / 2.5, at least 1. Freq 10000 gives (250 - 100)
                // / 2.5 = 60, freq 1 gives 99, and an unset frequency (-1) returns -1.
                if (Key.Length == 1)
                    return Hanzi.GetFrequencyRating(KeyTS.ToCharArray()[0]);
                else
                {
                    int freq = Freq;
                    if (freq <= 0)
                        return -1;
                    double f = Math.Sqrt(freq);
                    f = 250 - f;
                    f /= 2.5;
                    return Math.Max(1, (int)f);
                }
            }
        }

        public bool CleanUpDefinition()
        {
            try
            {
                string[] toRemove = { "Japanese variant of", "variant of", "old variant of", "variation of", "also written" };
                string[] toKeepAlways = { "Surname", "Name" };
                string[] defs = Definition.Split(';');
                string fin = "";
                string bottom = "";
                // Parts are not trimmed, so a prefix matches only when the part starts exactly
                // with it. A variant or "also written" part is moved to the end, except in
                // simplified mode when it mentions KeySimpl, where it is dropped; a part
                // containing "name" in any case, which includes "Surname", is also moved to the
                // end.
                foreach (string d in defs)
                {
                    bool toAdd = true;
                    foreach (string r in toRemove)
                    {
                        if (d.StartsWith(r))
                        {
                            toAdd = false;
                            if (Settings.Simplified && d.Contains(KeySimpl))
                                break; // The "variant of" definition isn't kept
                            bottom += d + ";"; // Lines to remove are added to the bottom
                            break;
                        }
                    }

                    if (toAdd)
                    {
                        // Definitions mentioning a name are moved to the bottom.
                        foreach(string keep in toKeepAlways)
                        {
                            if(d.ToLowerInvariant().Contains(keep.ToLowerInvariant()))
                            {
                                toAdd = false;
                                bottom += d + ";";
                                break;
                            }
                        }
                    }
                    if (toAdd)
                        fin += d + ";";
                }
                fin += bottom;

                // Returns false only when every part was dropped. The result is written to the
                // backing field, so OriginalDefinition keeps the first assigned text.
                if (fin == "")
                    return false;
                _definition = fin.Trim(';');
                if (!Settings.SimplInDict)
                    RemoveSimpl();
                if (!Settings.TradInDict)
                    RemoveTrad();
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged and still reported as success.
                Logger.LogException(ex, Logger.LogType.Error, nameof(CleanUpDefinition));
                return true;
            }
        }

        public async Task<bool> InsertSubEntries()
        {
            // Look up the entry named after "variant of" and insert its definition after the pinyin.
            try
            {
                // Scanning starts at 10 because "variant of" has ten characters. When the text
                // before index i-1 ends with it, index i-1 is skipped as the separating space and
                // the run of Hanzi from i is the variant's key; e.g. "variant of 好[hao3]" yields
                // "好" at i = 11.
                for (int i = 10; i < Definition.Length; i++)
                {
                    if (Definition.Substring(0, i - 1).EndsWith("variant of"))
                    {
                        int j = 0;
                        while (Hanzi.IsHanzi(Definition[i + j]))
                        {
                            j++;
                        }
                        string varKey = Definition.Substring(i, j);
                        MiniDictEntry mDic = Globals.MiniDict.GetEntry(varKey, true);
                        if (mDic != null)
                        {
                            List<DictEntry> defo = await mDic.GetEntriesFromDB(true, true);
                            if (defo != null && defo.Count > 0)
                            {
                                // The first found entry's definition is inserted as " (=...)" just
                                // after the first ']', or appended when there is no ']' or it is
                                // the last character; only the first match is expanded. Any
                                // exception returns false.
                                int posBracket = Definition.IndexOf(']') + 1;
                                string addDef = " (=" + defo.First().Definition + ")";
                                if (posBracket > 0 && posBracket < Definition.Length)
                                    Definition = Definition.Substring(0, posBracket) + addDef + Definition.Substring(posBracket);
                                else
                                    Definition += addDef;
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        public void PrettifyPinyinInDef()
        {
            try
            {
                if (!_definition.Contains("["))
                    return;
                bool inPinyin = false;
                string curr = "";
                string fin = _definition;
                // Collects the text between each '[' and ']' and, when it ends with a tone digit,
                // replaces every occurrence of that bracketed text with a space and its
                // tone-marked form; double spaces left by the added space are then collapsed.
                // Brackets without a trailing digit are kept.
                for (int i = 0; i < _definition.Length; i++)
                {
                    if (_definition[i] == ']')
                    {
                        inPinyin = false;
                        string tmp = TorlaDex.Model.Pinyin.GetPrettyPinyin(curr, false); // Num pinyin is turned into a proper pinyin word with tone marks
                        if (Char.IsDigit(curr[curr.Length-1]))
                            fin = fin.Replace("[" + curr + "]", " " + tmp);
                        curr = "";
                    }
                    if (inPinyin)
                        curr += _definition[i];
                    if (_definition[i] == '[')
                        inPinyin = true;
                }
                _definition = fin.Replace("  ", " ");
            }
            catch (Exception ex)
            {
                Logger.LogException("Def: " + _definition, ex, Logger.LogType.Error, nameof(PrettifyPinyinInDef));
            }
        }

        private void RemoveSimpl()
        {
            if (!_definition.Contains("|"))
                return;
            // After each '|', characters up to the next space or '[' are collected and removed
            // together with the '|', keeping the form before it: "甲|乙 [x]" becomes "甲 [x]".
            bool inChars = false;
            string curr = "";
            string fin = _definition;
            for (int i = 0; i < _definition.Length; i++)
            {
                if((_definition[i] == ' ' || _definition[i] == '[') & inChars)
                {
                    inChars = false;
                    fin = fin.Replace("|" + curr, "");
                }
                if (inChars)
                    curr += _definition[i];
                if (_definition[i] == '|')
                    inChars = true;
            }
            _definition = fin;
        }

        private void RemoveTrad()
        {
            if (!_definition.Contains("|"))
                return;
            bool inChars = false;
            string curr = "";
            string fin = _definition;
            // Walks backwards: characters before each '|' back to the preceding space are removed
            // together with the '|', keeping the form after it, so "a 甲|乙 [x]" becomes "a 乙 [x]".
            for (int i = _definition.Length-1; i >= 0; i--)
            {
                if (_definition[i] == ' ' & inChars)
                {
                    inChars = false;
                    fin = fin.Replace(curr + "|", "");
                }
                if (inChars)
                    curr = _definition[i] + curr;
                if (_definition[i] == '|')
                    inChars = true;
            }
            _definition = fin;
        }
    }
}
