/*
 * Extends the dictionary entry for a word so it can take grammar affixes in place: infixes (A一A,
 * A不A), separable-verb infixes, one or two suffixes, doubling and AABB. Each one rewrites Key, the
 * plain and annotation pinyin and tones, Definition and GrammarPointName. Every public affix
 * method checks that all entries involved are Hanzi, then calls the simplified or traditional
 * variant that Settings.Traditional selects. GetEntriesFromDB looks up OriginalKey in SQLite
 * tables split by key length, merges the rows with additions and the entry's own definition, and
 * caches them in _dbEntries. The pronunciation getters, the Has… checks and Speak read that cache,
 * and the Has… checks throw until it is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using SQLite;
using TorlaDex.UI.CustomControls;
using TorlaDex.Model.Annotator;


namespace TorlaDex.Model
{
	/// <summary>
	/// Every affix method changes this instance itself. When one returns true, Key, Pinyin, Tones
	/// and the annotation fields describe the combined form, while the Original fields still hold
	/// the word it started from. The separable-word methods are the exception: they repoint the
	/// Original fields at the full word.
	/// </summary>
	public class MiniDictEntry : DictEntry
	{
		/// <summary>
		/// Space-separated infix characters in simplified script; InfixesTrad below holds the same
		/// set with 沒 in place of 没.
		/// </summary>
		public static readonly string InfixesSimpl = "不 没 了 一";
		/// <summary>
		/// Space-separated one- and two-character suffixes in simplified script: the 得X and 不X
		/// potential complements, the directional complements and the single-character suffixes.
		/// </summary>
		public static readonly string SuffixesSimpl = "得上  得了 得着 得出 得住 " +
												"不上 不到 不了 不着 不出 不住 不成 出来 下来 上来 起了" +
												"得上 得了 得着 得出 得住 " +
												"不上 不到 不了 不着 不出 不住 不成 " +
												"们 着 者 地 得 了 过 儿 起来 子 起 出来 上来 起了";

        /// <summary>
        /// Traditional counterpart of InfixesSimpl.
        /// </summary>
        public static readonly string InfixesTrad = "不 沒 了 一";
        /// <summary>
        /// Traditional counterpart of SuffixesSimpl, with 著, 來, 們, 過 and 兒 in place of their
        /// simplified forms.
        /// </summary>
        public static readonly string SuffixesTrad = "得上 得了 得著 得出 得住 " +
                                                "不上 不到 不了 不著 不出 不住 不成 出來 下來 上來 起了" +
                                                "得上 得了 得著 得出 得住 " +
                                                "不上 不到 不了 不著 不出 不住 不成 " +
                                                "們 著 者 地 得 了 過 兒 起來 子 起 出來 上來 起了";

        /// <summary>
        /// Merged dictionary entries for this word. The field is null until GetEntriesFromDB stores
        /// a list, and after that every call returns this same list. HasExtensions,
        /// HasMultiplePronunciations and HasMultipleTones throw while it is null.
        /// </summary>
        private List<DictEntry> _dbEntries;

		/// <summary>
		/// Builds an entry for a key that is not Hanzi. IsHanziEntry false makes every affix method
		/// return false for it, and makes GetCharLabelWidth return 0, so GetWordLabelWidth measures
		/// its glyphs instead.
		/// </summary>
		public static MiniDictEntry CreateNonHanziEntry(string key)
		{ 
			MiniDictEntry e = new MiniDictEntry()
			{
				Key = key,
				IsHanziEntry = false,
				MainWordType = "nhz",
				WordTypes = "nhz",
				Tones = "5",
				Pinyin = "?"
			};

			return e;
		}

		public MiniDictEntry(string dictEntry)
			: base(dictEntry)
		{
		}

		public MiniDictEntry()
		{
		}

		/// <summary>
		/// Copies through the DictEntry copy constructor with false as the second argument. The
		/// private _dbEntries cache is not copied, so the copy loads its own entries.
		/// </summary>
		public MiniDictEntry(MiniDictEntry d)
			: base(d, false)
		{
		}

		/// <summary>
		/// Builds a Hanzi entry from a key, and IsHanziEntry is always true here. When pinyin is
		/// empty, syllables and tones are assembled per character from Globals.MiniDict. Looked-up
		/// tones are then appended after any tones the caller passed, so a caller that passes tones
		/// with an empty pinyin gets both.
		/// </summary>
		public MiniDictEntry(string key, string pinyin = "", string tones = "", string wordType = "?",
                                                    string wordTypes = "?", string definition = "?") {
			Key = key;
			Pinyin = pinyin;

			// Example: key 你好 with both characters known as ni/3 and hao/3 gives Pinyin "ni hao"
			// and Tones "33". If 好 were missing from Globals.MiniDict, the result would be "ni ?"
			// and "35".
			if (pinyin == "") {
				var keyChars = key.ToCharArray();

				for (int i = 0; i < key.Length; i++) {
					if (Globals.MiniDict.ContainsEntry(keyChars[i])) {
						var m = Globals.MiniDict.GetEntry(keyChars[i]);
						pinyin += m.Pinyin + " ";
						tones += m.Tones;
					}
					else {
						// A character that Globals.MiniDict lacks still contributes one "?"
						// syllable and one tone digit 5. Pinyin therefore keeps one syllable, and
						// Tones one digit, per character of key.
						pinyin += "? ";
						tones += "5";
					}
				}

				// Trim drops the trailing space that every appended syllable leaves behind.
				Pinyin = pinyin.Trim();
			}

			// When pinyin was supplied, tones is used exactly as passed, so an empty tones
			// argument leaves Tones empty.
			Tones = tones;
			MainWordType = wordType;
			WordTypes = wordTypes;
			Definition = definition;
			IsHanziEntry = true;
		}

        /// <summary>
        /// Puts an infix between two copies of this word. It returns false without changing
        /// anything when this entry or the infix is not Hanzi; otherwise it returns the result of
        /// the script-specific variant.
        /// </summary>
        public bool AddInfix(MiniDictEntry infix)
        {
            if (!AreAllHanziWords(infix))
            {
                return false;
            }
	
            return Settings.Traditional ? AddInfixTrad(infix) : AddInfixSimpl(infix);
        }
		
        /// <summary>
        /// Handles the A不AB pattern. prefix is the leading part that is repeated before the infix,
        /// and this entry is the whole word.
        /// </summary>
        public bool AddSplitInfix(MiniDictEntry prefix, MiniDictEntry infix)
        {
            if (!AreAllHanziWords(prefix, infix))
            {
                return false;
            }

            return Settings.Traditional ? AddSplitInfixTrad(prefix, infix) : AddSplitInfixSimpl(prefix, infix);
        }

        /// <summary>
        /// Handles a separable word split by an infix. prefix is the first character and this entry
        /// is the second; the variant looks up prefix plus this key as the full word.
        /// </summary>
        public bool AddSplitWord(MiniDictEntry prefix, MiniDictEntry infix)
        {
            if (!AreAllHanziWords(prefix, infix))
            {
                return false;
            }

            return Settings.Traditional ? AddSplitWordTrad(prefix, infix) : AddSplitWordSimpl(prefix, infix);
        }

        /// <summary>
        /// Appends two suffix entries read as one unit: a 得X or 不X potential complement, a
        /// directional complement or a triple repetition.
        /// </summary>
        public bool AddSuffixes(MiniDictEntry suffix1, MiniDictEntry suffix2)
        {
            if (!AreAllHanziWords(suffix1, suffix2))
            {
                return false;
            }

            return Settings.Traditional ? AddSuffixesTrad(suffix1, suffix2) : AddSuffixesSimpl(suffix1, suffix2);
        }

        /// <summary>
        /// Builds AABB from this two-syllable word, with prefix supplying the extra A and suffix
        /// the extra B in Key.
        /// </summary>
        public bool WordReduplicationFromPrefixAndSuffix(MiniDictEntry prefix, MiniDictEntry suffix)
        {
            if (!AreAllHanziWords(prefix, suffix))
            {
                return false;
            }

            return (Settings.Traditional)? WordReduplicationFromPrefixAndSuffixTrad(prefix, suffix)
			                             :WordReduplicationFromPrefixAndSuffixSimpl(prefix, suffix);
        }

        /// <summary>
        /// Appends one suffix to this word, or doubles the word when the suffix is the same word.
        /// </summary>
        public bool AddSuffix(MiniDictEntry suffix) {
            if (!AreAllHanziWords(suffix)) {
                return false;
            }

            return Settings.Traditional ? AddSuffixTrad(suffix) : AddSuffixSimpl(suffix);
        }
		
        /// <summary>
        /// True only when this entry and every argument are Hanzi entries. With no arguments it
        /// reduces to this entry's own IsHanziEntry, because All on an empty array is true.
        /// </summary>
        private bool AreAllHanziWords(params MiniDictEntry[] mdes) {
            if (IsHanziEntry == false) {
				return false;
            }

            return mdes.All(n => n.IsHanziEntry);
        }

		/// <summary>
		/// For an entry with IsDuoYin set, the displayed Pinyin becomes one "*" per tone digit and
		/// Tones becomes one "0" per digit, while AnnotationPinyin and AnnotationTones keep the
		/// real reading. Example: Tones "42" gives Pinyin "* *" and Tones "00". Every affix variant
		/// calls this before concatenating, so affix syllables are joined onto the masked form.
		/// </summary>
		private void SetPinyinToDuoYinCiVersion() {
            if (IsDuoYin) {
                AnnotationPinyin = AnnotationPinyin;
                AnnotationTones = AnnotationTones;
                // replace pinyin
                var l = Tones.Length;
                string newPy = "";
                string newTone = "";
                for (int i = 0; i < l; i++) {
                    newPy += "* ";
                    newTone += "0";
                }
                newPy = newPy.Trim(' ');
                Pinyin = newPy;
                Tones = newTone;
            }
		}


        /// <summary>
        /// Accepts 不, 没, 了 and 一 as infixes. Any other key returns false before anything on the
        /// entry changes.
        /// </summary>
        public bool AddInfixSimpl(MiniDictEntry infix)
		{
			bool found = false;
			// The tests run in order and the first match wins; 了 and 一 share one definition.
			if (infix.Key == "不")
			{
				// Trans.Affix receives the English template and the values for its placeholders.
				// Here every {Key} gets this entry's Key as it is before the concatenation below.
				Definition = Trans.Affix("{Key} or not {Key}; turns {Key} into a question", Key);
				found = true;
			}
			else if (infix.Key == "没")
			{
				Definition = Trans.Affix("{Key} or not {Key}; turns {Key} into a question (usually concerning the past)", Key);
				found = true;
			}
			else if (infix.Key == "了" || infix.Key == "一")
			{
				Definition = Trans.Affix("indicates that {Key} was done briefly or as an attempt", Key);
				found = true;
			}
			else if (infix.Key == "了")
			{
                Definition = Trans.Affix("了 inserted in the middle of the word means the same as if it follows the word; i.e. finished action or change of state");
				found = true;
			}

			if (!found)
			{
				return false;
			}

			// GrammarPointName marks the pattern with the infix between asterisks, e.g. "*一*".
			GrammarPointName = "*" + infix.Key + "*";
			SetPinyinToDuoYinCiVersion();

			// Key becomes Key + infix + OriginalKey. Example: 看 (kan, tone 4) with infix 一 (yi,
			// tone 1) gives Key 看一看, Pinyin "kan yi kan" and Tones "414". Tones has no separators,
			// so its three parts are joined directly, while the pinyin parts need spaces between
			// them.
			Key = Key + infix.Key + OriginalKey;
			Pinyin = Pinyin + " " + infix.Pinyin + " " + Pinyin;
			AnnotationPinyin = AnnotationPinyin + " " + infix.Pinyin + " " + AnnotationPinyin;
			Tones = Tones + infix.Tones + Tones;
			AnnotationTones = AnnotationTones + infix.Tones + AnnotationTones;

			return true;
		}

		/// <summary>
		/// Only 不 and 没 are accepted; every other infix returns false before anything changes.
		/// </summary>
		public bool AddSplitInfixSimpl(MiniDictEntry prefix, MiniDictEntry infix)
		{
			bool found = false;
			if (infix.Key == "不")
			{
				Definition = Trans.Affix("{Key} or not {Key}; turns {Key} into a question", Key);
				found = true;
			}
			else if (infix.Key == "没")
			{
				Definition = Trans.Affix("{Key} or not {Key}; turns {Key} into a question (usually concerning the past)", Key);
				found = true;
			}
			if (!found)
			{
				return false;
			}

			// The pattern name uses the literal letters, e.g. "A不A".
			GrammarPointName = "A" + infix.Key + "A";
			SetPinyinToDuoYinCiVersion();

			string prefixPinyin, prefixTone;
			// A single-character prefix takes its syllable and tone from this word's first
			// syllable, so the repeated part is read as it is inside the word. A longer prefix
			// brings its own Pinyin and Tones. Example: prefix 喜, this word 喜欢 (xi huan, "31") and
			// infix 不 (bu, "4") give Key 喜不喜欢, Pinyin "xi bu xi huan" and Tones "3431".
			if (prefix.Key.Length == 1)
			{
				prefixPinyin = GetPinyinChar(0);
				prefixTone = GetTone(0).ToString();
			}
			else
			{
				prefixPinyin = prefix.Pinyin;
				prefixTone = prefix.Tones;
			}

			Key = prefix.Key + infix.Key + OriginalKey;
			Pinyin = prefixPinyin + " " + infix.Pinyin + " " + Pinyin;
			AnnotationPinyin = prefixPinyin + " " + infix.Pinyin + " " + AnnotationPinyin;
			Tones = prefixTone + infix.Tones + Tones;
			AnnotationTones = prefixTone + infix.Tones + AnnotationTones;
			return true;
		}

		/// <summary>
		/// Accepts 了, 个, 过, 着 and 完 as the inserted character; other infixes return false before
		/// anything changes.
		/// </summary>
		public bool AddSplitWordSimpl(MiniDictEntry prefix, MiniDictEntry infix)
		{
			bool found = false;
			if (infix.Key == "了")
			{
				Definition = Trans.Affix("了 inserted into a separable verb means the same as if it follows the word; i.e. finished action or change of state");
				found = true;
			}
			else if (infix.Key == "个")
			{
				Definition = Trans.Affix("the classifier {infix.Key} inserted into a verb emphasizes the action happens only once", infix.Key);
				found = true;
			}
			else if (infix.Key == "过")
			{
				Definition = Trans.Affix("{infix.Key} inserted into a verb means the action happened only once in the past", infix.Key);
				found = true;
			}
			else if (infix.Key == "着")
			{
				// This template has three placeholders, filled in order from prefix.Key, Key and
				// infix.Key.
				Definition = Trans.Affix("{prefix.Key}{Key}ing; {infix.Key} inserted into a verb means the action is ongoing", prefix.Key, Key, infix.Key);
				found = true;
			}
			else if (infix.Key == "完")
			{
				Definition = Trans.Affix("完 inserted into a verb indicates the action is completed");
				found = true;
			}
			if (!found)
			{
				return false;
			}

			GrammarPointName = "A" + infix.Key + "B";
			SetPinyinToDuoYinCiVersion();


			// The full separable word is fetched from Globals.MiniDict and becomes the Original
			// values, so GetEntriesFromDB later looks up the full word rather than the second
			// character alone. The result is dereferenced directly, so prefix.Key plus Key must be
			// present in the mini dictionary.
			var fullWord = Globals.MiniDict.GetEntry(prefix.Key + Key, true);
			OriginalKey = fullWord.Key;
			OriginalPinyin = fullWord.Pinyin;
			OriginalTones = fullWord.Tones;

			// Syllables 0 and 1 come from the full word, which therefore needs at least two
			// syllables. Taking them from it gives each character its reading within that word.
			var prefixPinyin = fullWord.GetPinyinChar(0);
			var sufixPinyin = fullWord.GetPinyinChar(1);
			var prefixTone = fullWord.GetTone(0).ToString();
			var sufixTone = fullWord.GetTone(1).ToString();

			// Example: prefix 睡, this word 觉, full word 睡觉 read "shui jiao" with Tones "44", and
			// infix 了 read "le" with Tones "5". Key becomes 睡了觉, Pinyin "shui le jiao" and Tones
			// "454".
			Key = prefix.Key + infix.Key + Key;
			Pinyin = prefixPinyin + " " + infix.Pinyin + " " + sufixPinyin;
			AnnotationPinyin = prefixPinyin + " " + infix.Pinyin + " " + sufixPinyin;
			Tones = prefixTone + infix.Tones + sufixTone;
			AnnotationTones = prefixTone + infix.Tones + sufixTone;
			return true;
		}

		public bool AddSuffixesSimpl(MiniDictEntry suffix1, MiniDictEntry suffix2)
		{
			SetPinyinToDuoYinCiVersion();
			// suffKey is the two suffix keys joined, e.g. 不 + 了 gives 不了, and it selects the
			// branch below. GrammarPointName starts as "*" + suffKey, and the triple case replaces
			// it with "AAA".
			var suffKey = suffix1.Key + suffix2.Key;
			GrammarPointName = "*" + suffKey;

			// Triple repetition: this entry and both suffixes share one key, while 了 repeated
			// returns false. Example: 好 (hao, "3") ends with Key 好好好 after the final append,
			// Pinyin "hao hao hao" and Tones "333".
			if (Key == suffix1.Key && Key == suffix2.Key)
			{
				if (Key == "了")
				{
					return false;
				}
				GrammarPointName = "AAA";

				Definition = Trans.Affix("{this.Key} is repeated twice, probably for emphasis", Key);
				Pinyin = Pinyin + " " + Pinyin + " " + Pinyin;
				AnnotationPinyin = AnnotationPinyin + " " + AnnotationPinyin + " " + AnnotationPinyin;
				Tones = Tones + Tones + Tones;
				AnnotationTones = AnnotationTones + AnnotationTones + AnnotationTones;
			}
			else if ("得上  得了 得着 得出 得住".Contains(suffKey))
			{
				Definition = Trans.Affix("be able to {Key}", Key);
				Pinyin = Pinyin + " de " + suffix2.Pinyin;
				AnnotationPinyin = AnnotationPinyin + " de " + suffix2.Pinyin;
				Tones = Tones + "5" + suffix2.Tones;
				AnnotationTones = AnnotationTones + "5" + suffix2.Tones;
			}
			else if ("不上 不到 不了 不着 不出 不住 不成 不起 不起来".Contains(suffKey))
			{
				Definition = Trans.Affix("be unable to {Key}", Key);
				if (suffix2.Key == "了")
				{
					suffix2.Pinyin = "liao";
					suffix2.Tones = "3";
				}
				else if (suffix2.Key == "着")
				{
					suffix2.Pinyin = "zhao";
					suffix2.Tones = "2";
				}
				Pinyin = Pinyin + " bu " + suffix2.Pinyin;
				AnnotationPinyin = AnnotationPinyin + " bu " + suffix2.Pinyin;
				Tones = Tones + "5" + suffix2.Tones;
				AnnotationTones = AnnotationTones + "5" + suffix2.Tones;
			}
			else
			{
				// These complements carry fixed syllables and tone digits, so the suffixes' own
				// pinyin is not used. Any other pair returns false.
				switch (suffKey)
				{
					case "出来":
						Definition = Trans.Affix("{suffKey} indicates {Key} is an outcome or completion of an action, or an ability to discern or detect {Key}", suffKey, Key);
						AnnotationTones += "55"; Tones += "55"; Pinyin += " chu lai"; AnnotationPinyin += " chu lai";
						break;
					case "下来":
						Definition = Trans.Affix("{suffKey} indicates {Key} is a motion down and towards one (also figuratively), or a continuation from the past towards one", suffKey, Key);
						AnnotationTones += "42"; Tones += "42"; Pinyin += " xia lai"; AnnotationPinyin += " xia lai";
						break;
					case "上来":
						Definition = Trans.Affix("{suffKey} indicates {Key} is a motion up and towards one (also figuratively), or indicates the action {Key} was successful", suffKey, Key);
						AnnotationTones += "42"; Tones += "42"; Pinyin += " shang lai"; AnnotationPinyin += " shang lai";
						break;
					case "起了":
						Definition = Trans.Affix("to start doing {Key}", Key);
						AnnotationTones += "35"; Tones += "35"; Pinyin += " qi le"; AnnotationPinyin += " qi le";
						break;
					default:
						return false;
				}
			}

			// Key receives the suffixes only here, after every template has been filled with the
			// bare word. Only Pinyin is lowercased; AnnotationPinyin keeps its case.
			Key += suffKey;
			Pinyin = Pinyin.ToLowerInvariant();

			return true;
		}

		/// <summary>
		/// Doubles each syllable of a two-syllable word. Key is built from prefix, this key and
		/// suffix, while the syllables and tones come from this entry's own readings.
		/// </summary>
		public bool WordReduplicationFromPrefixAndSuffixSimpl(MiniDictEntry prefix, MiniDictEntry suffix)
		{
			SetPinyinToDuoYinCiVersion();

			GrammarPointName = "AABB";

			Key = prefix.Key + Key + suffix.Key;

			// char pinyin
			var pinyins = GetCharPinyin();
			// AnnotationPinyin is split on single spaces so each element lines up with one
			// syllable. The two tone strings are split into one-digit strings so they can be
			// indexed the same way.
			var annotationPinyin = AnnotationPinyin.Split(' ');

			var charTones = Tones.ToCharArray().Select(n => n.ToString()).ToArray();
			var charToneMarked = AnnotationTones.ToCharArray().Select(n => n.ToString()).ToArray();
			// Only an entry with exactly two syllables is reduplicated. Example: 高兴 "gao xing"
			// with Tones "44" gives "gao gao xing xing" and "4444".
			if (pinyins.Length == 2)
			{
				Pinyin = pinyins[0] + " " + pinyins[0] + " " + pinyins[1] + " " + pinyins[1];
				AnnotationPinyin = annotationPinyin[0] + " " + annotationPinyin[0] + " " + annotationPinyin[1] + " " + annotationPinyin[1];
				// OriginalPinyin takes the four-syllable reading, while OriginalKey still names
				// the two-character word that the definition refers to.
				OriginalPinyin = Pinyin;
				Tones = charTones[0] + charTones[0] + charTones[1] + charTones[1];
				AnnotationTones = charToneMarked[0] + charToneMarked[0] + charToneMarked[1] + charToneMarked[1];
				Definition = Trans.Affix("{this.OriginalKey} is repeated, possibly indicating the action {this.OriginalKey} was executed briefly or as an attempt (if verb), or to empasize it (if adjective)", OriginalKey);
				Pinyin = Pinyin.ToLowerInvariant();
				AnnotationPinyin = AnnotationPinyin.ToLowerInvariant();
				return true;
			}
			return false;

		}

        /// <summary>
        /// Appends a single suffix; the keys 我, 的, 了 and 在 never take one here and return false.
        /// </summary>
        public bool AddSuffixSimpl(MiniDictEntry suffix)
		{
			SetPinyinToDuoYinCiVersion();

			if (Key == "我" || Key == "的" || Key == "了" || Key == "在")
			{
				return false;
			}

			// A suffix whose OriginalKey equals this word's OriginalKey doubles the word. Example:
			// 看 (kan, "4") becomes 看看, "kan kan", "44".
			if (suffix.OriginalKey == OriginalKey)
			{
				GrammarPointName = "duplication";
				Definition = Trans.Affix("{this.OriginalKey} is repeated, possibly indicating the action {this.OriginalKey} was executed briefly or as an attempt (if verb), or to empasize it (if adjective)", OriginalKey);
				Key += OriginalKey;
				Pinyin = Pinyin + " " + Pinyin;
				AnnotationPinyin = AnnotationPinyin + " " + AnnotationPinyin;
				Tones = Tones + Tones;
				AnnotationTones = AnnotationTones + AnnotationTones;

				return true;
			}

			// From here on Key already includes the suffix, while OriginalKey still names the bare
			// word that the definitions refer to.
			GrammarPointName = "*" + suffix.Key;
			Key += suffix.Key;

			// Two-character 得X complements: 了 and 着 have fixed readings liao/3 and zhao/2. The
			// others take the second syllable and tone of the suffix entry. Example: 做 (zuo, "4")
			// + 得出 with a second syllable chu/1 gives "zuo de chu" and "451".
			if (suffix.Key.Length == 2 && "得上 得了 得着 得出 得住".Contains(suffix.Key))
			{
				Definition = Trans.Affix("be able to {Key}", OriginalKey);
				if (suffix.Key == "得了")
				{
					Pinyin = Pinyin + " de liao";
					AnnotationPinyin = AnnotationPinyin + " de liao";
					Tones = Tones + "53";
					AnnotationTones = AnnotationTones + "53";
				}
				else if (suffix.Key == "得着")
				{
					Pinyin = Pinyin + " de zhao";
					AnnotationPinyin = AnnotationPinyin + " de zhao";
					Tones = Tones + "52";
					AnnotationTones = AnnotationTones + "52";
				}
				else
				{
					// GetPinyinChar(1) and GetTone(1) read the suffix's second syllable, the
					// complement after 得.
					Pinyin = Pinyin + " de " + suffix.GetPinyinChar(1);
					AnnotationPinyin = AnnotationPinyin + " de " + suffix.GetPinyinChar(1);
					Tones = Tones + "5" + suffix.GetTone(1).ToString();
					AnnotationTones = AnnotationTones + "5" + suffix.GetTone(1).ToString();
				}
			}
			else if (suffix.Key.Length == 2 && "不上 不到 不了 不着 不出 不住 不成".Contains(suffix.Key))
			{
				Definition = Trans.Affix("be unable to {Key}", OriginalKey);
				if (suffix.Key == "不了")
				{
					Pinyin = Pinyin + " bu liao";
					AnnotationPinyin = AnnotationPinyin + " bu liao";
					Tones = Tones + "53";
					AnnotationTones = AnnotationTones + "53";
				}
				else if (suffix.Key == "不着")
				{
					Pinyin = Pinyin + " bu zhao";
					AnnotationPinyin = AnnotationPinyin + " bu zhao";
					Tones = Tones + "52";
					AnnotationTones = AnnotationTones + "52";
				}
				else
				{
					Pinyin = Pinyin + " bu " + suffix.GetPinyinChar(1);
					AnnotationPinyin = AnnotationPinyin + " bu " + suffix.GetPinyinChar(1);
					Tones = Tones + "5" + suffix.GetTone(1).ToString();
					AnnotationTones = AnnotationTones + "5" + suffix.GetTone(1).ToString();
				}
			}
			else
            {
				// Single suffixes and some two-character complements. Each appends a fixed
				// syllable and tone digit to both the plain and the annotation fields, so the four
				// fields stay the same length in syllables.
				GrammarPointName = "*" + suffix.Key;
				var key = suffix.Key;
				switch (key)
				{
					case "们":
						Definition = Trans.Affix("plural of {OriginalKey}", OriginalKey);
						Tones += "5";
						AnnotationTones += "5";
						Pinyin += " men";
						AnnotationPinyin += " men";
						break;
					case "着":
						Definition = Trans.Affix("{OriginalKey}ing; in the process of doing or currently being {OriginalKey}", OriginalKey);
						Tones += "5";
						AnnotationTones += "5";
						Pinyin += " zhe";
						AnnotationPinyin += " zhe";
						break;
					case "者":
						Definition = Trans.Affix("{OriginalKey}ist; {OriginalKey}er; somebody who is or does {OriginalKey}", OriginalKey);
						Tones += "3";
						AnnotationTones += "3";
						Pinyin += " zhe";
						AnnotationPinyin += " zhe";
						break;
					case "地":
						Definition = Trans.Affix("{OriginalKey}ly; in a {OriginalKey} way", OriginalKey);
						Tones += "5";
						AnnotationTones += "5";
						Pinyin += " de";
						AnnotationPinyin += " de";
						break;
					case "得":
						Definition = Trans.Affix("得 links {OriginalKey} to following phrase indicating effect, degree, possibility etc", OriginalKey);
						Tones += "5";
						AnnotationTones += "5";
						Pinyin += " de";
						AnnotationPinyin += " de";
						break;
					case "了":
                        // 了 goes through AddDefinition, whereas the other cases assign Definition.
                        AddDefinition(Trans.Affix("了 indicates {OriginalKey} is a finished action or a change of state", OriginalKey));
						Tones += "5";
						AnnotationTones += "5";
						Pinyin += " le";
						AnnotationPinyin += " le";
						break;
					case "过":
						Definition = Trans.Affix("{OriginalKey}ed; did {OriginalKey}; indicates {OriginalKey} happened at least once in " +
						                     "the past; to cross [the following object] by means of {OriginalKey}ing if {OriginalKey} is a verb of motion", OriginalKey);
						Tones += "4";
						AnnotationTones += "4";
						Pinyin += " guo";
						AnnotationPinyin += " guo";
						break;
					// Both 儿 and its traditional form 兒 are accepted in the simplified table.
					case "儿":
						Definition = Trans.Affix("suffix 儿 (=儿化 erhua or 儿化音 erhuayin) usually does not change the meaning of a word ({OriginalKey} see above), but changes the pronunciation", OriginalKey);
						Tones += "5";
						AnnotationTones += "5";
						Pinyin += " er";
						AnnotationPinyin += " er";
						break;
					case "兒":
						Definition = Trans.Affix("suffix 兒 (=兒化 erhua or 兒化音 erhuayin) usually does not change the meaning of a word ({OriginalKey} see above), but changes the pronunciation", OriginalKey);
						Tones += "5";
						AnnotationTones += "5";
						Pinyin += " er";
						AnnotationPinyin += " er";
						break;
					case "起来":
						Definition = Trans.Affix("Suffix {suffix.Key} indicates the beginning and continuation of an action or a state; an upward movement; bringing things together; expresses preliminary judgement", suffix.Key);
						Tones += "55";
						AnnotationTones += "55";
						Pinyin += " qi lai";
						AnnotationPinyin += " qi lai";
						break;
					case "子":
						Definition = Trans.Affix("Noun-suffix 子 usually does not change the meaning of a word");
						Tones += "5";
						AnnotationTones += "5";
						Pinyin += " zi";
						AnnotationPinyin += " zi";
						break;
					case "起":
						Definition = Trans.Affix("to start doing {OriginalKey}", OriginalKey);
						Tones += "3";
						AnnotationTones += "3";
						Pinyin += " qi";
						AnnotationPinyin += " qi";
						break;
					case "出来":
						Definition = Trans.Affix("{suffix.Key} indicates {OriginalKey} is an outcome or completion of an action, or an ability to discern or detect {OriginalKey}", suffix.Key, OriginalKey);
						Tones += "55";
						AnnotationTones += "55";
						Pinyin += " chu lai";
						AnnotationPinyin += " chu lai";
						break;
					case "下来":
						Definition = Trans.Affix("{suffix.Key} indicates {OriginalKey} is a motion down and towards one (also figuratively), or a continuation from the past towards one", suffix.Key, OriginalKey);
						Tones += "42";
						AnnotationTones += "42";
						Pinyin += " xia lai";
						AnnotationPinyin += " xia lai";
						break;
					case "上来":
						Definition = Trans.Affix("{suffix.Key} indicates {OriginalKey} is a motion up and towards one (also figuratively), or indicates the action {OriginalKey} was successful", suffix.Key, OriginalKey);
						Tones += "42";
						AnnotationTones += "42";
						Pinyin += " shang lai";
						AnnotationPinyin += " shang lai";
						break;
					case "起了":
						Definition = Trans.Affix("to start doing {OriginalKey}", OriginalKey);
						Tones += "35";
						AnnotationTones += "35";
						Pinyin += " qi le";
						AnnotationPinyin += " qi le";
						break;
					case "到":
						Definition = Trans.Affix("到 as a verb-suffix indicates that {OriginalKey} has obtained or reached " +
                                                        "the object of the action", OriginalKey);
						Tones += "4";
						AnnotationTones += "4";
						Pinyin += " dao";
						AnnotationPinyin += " dao";
						break;
					case "家":
						Definition = Trans.Affix("{OriginalKey}ist; {OriginalKey}er; 家 as a noun-suffix indicates the person is an expert " +
						                     "or professional in the field of {OriginalKey}", OriginalKey);
						Tones += "1";
						AnnotationTones += "1";
						Pinyin += " jia";
						AnnotationPinyin += " jia";
						break;
					case "好":
						Definition = Trans.Affix("Verb-suffix 好 indicates the action {OriginalKey} is completed", OriginalKey);
						Tones += "3";
						AnnotationTones += "3";
						Pinyin += " hao";
						AnnotationPinyin += " hao";
						break;
					case "完":
						Definition = Trans.Affix("Verb-suffix 完 indicates the action {OriginalKey} is completed", OriginalKey);
						Tones += "2";
						AnnotationTones += "2";
						Pinyin += " wan";
						AnnotationPinyin += " wan";
						break;
					case "点":
						Definition = Trans.Affix("{suffix.Key} as a suffix means more of {OriginalKey}, or is a suggestion/demand to be more/do more of {OriginalKey}. It's usually pronounced with erhua as \"diar\".", suffix.Key, OriginalKey);
						Tones += "3";
						AnnotationTones += "3";
						Pinyin += " dian";
						AnnotationPinyin += " dian";
						break;
					case "下":
						Definition = Trans.Affix("Noun-suffix 下 means under or below {OriginalKey}", OriginalKey);
						Tones += "4";
						AnnotationTones += "4";
						Pinyin += " xia";
						AnnotationPinyin += " xia";
						break;
					case "上":
						Definition = Trans.Affix("Noun-suffix 上 means on, upon, at or in {OriginalKey}", OriginalKey);
						Tones += "4";
						AnnotationTones += "4";
						Pinyin += " shang";
						AnnotationPinyin += " shang";
						break;
					case "里":
						Definition = Trans.Affix("Noun-suffix {suffix.Key} means in, within, inside of, into or at {OriginalKey}", suffix.Key, OriginalKey);
						Tones += "3";
						AnnotationTones += "3";
						Pinyin += " li";
						AnnotationPinyin += " li";
						break;
					// An unknown suffix restores Key, Pinyin and Tones from the Original values
					// and returns false. AnnotationPinyin and AnnotationTones were not changed on
					// this path.
					default:
						Pinyin = OriginalPinyin;
						Key = OriginalKey;
						Tones = OriginalTones;
						return false;
				}
			}

			// Only the plain Pinyin is lowercased; AnnotationPinyin is left as built.
			Pinyin = Pinyin.ToLowerInvariant();
			return true;
		}

        // ---------------------------------------TRADITIONAL-----------------------------
        public bool AddInfixTrad(MiniDictEntry infix)
        {
            // Same steps as AddInfixSimpl, with the traditional 沒 in place of 没; 不, 了 and 一 are
            // shared by both scripts.
            bool found = false;
            if (infix.Key == "不")
            {
                Definition = Trans.Affix("{Key} or not {Key}; turns {Key} into a question", Key);
                found = true;
            }
            else if (infix.Key == "沒")
            {
                Definition = Trans.Affix("{Key} or not {Key}; turns {Key} into a question (usually concerning the past)", Key);
                found = true;
            }
            else if (infix.Key == "了" || infix.Key == "一")
            {
                Definition = Trans.Affix("indicates that {Key} was done briefly or as an attempt", Key);
                found = true;
            }
            else if (infix.Key == "了")
            {
                Definition = Trans.Affix("了 inserted in the middle of the word means the same as if it follows the word; i.e. finished action or change of state");
                found = true;
            }
			
            if (!found)
            {
                return false;
            }

            GrammarPointName = "*" + infix.Key + "*";
            SetPinyinToDuoYinCiVersion();

            Key = Key + infix.Key + OriginalKey;
            Pinyin = Pinyin + " " + infix.Pinyin + " " + Pinyin;
            AnnotationPinyin = AnnotationPinyin + " " + infix.Pinyin + " " + AnnotationPinyin;
            Tones = Tones + infix.Tones + Tones;
            AnnotationTones = AnnotationTones + infix.Tones + AnnotationTones;

            return true;
        }
		
        public bool AddSplitInfixTrad(MiniDictEntry prefix, MiniDictEntry infix)
        {
            // Mirror of AddSplitInfixSimpl for 不 and 沒. Example: prefix 喜 with 喜歡 (xi huan, "31")
            // gives 喜不喜歡, "xi bu xi huan" and "3431".
            bool found = false;
            if (infix.Key == "不")
            {
                Definition = Trans.Affix("{Key} or not {Key}; turns {Key} into a question", Key);
                found = true;
            }
            else if (infix.Key == "沒")
            {
                Definition = Trans.Affix("{Key} or not {Key}; turns {Key} into a question (usually concerning the past)", Key);
                found = true;
            }
            if (!found)
            {
                return false;
            }

            GrammarPointName = "A" + infix.Key + "A";
            SetPinyinToDuoYinCiVersion();

            string prefixPinyin, prefixTone;
            if (prefix.Key.Length == 1)
            {
                prefixPinyin = GetPinyinChar(0);
                prefixTone = GetTone(0).ToString();
            }
            else
            {
                prefixPinyin = prefix.Pinyin;
                prefixTone = prefix.Tones;
            }

            Key = prefix.Key + infix.Key + OriginalKey;
            Pinyin = prefixPinyin + " " + infix.Pinyin + " " + Pinyin;
            AnnotationPinyin = prefixPinyin + " " + infix.Pinyin + " " + AnnotationPinyin;
            Tones = prefixTone + infix.Tones + Tones;
            AnnotationTones = prefixTone + infix.Tones + AnnotationTones;
            return true;
        }

        public bool AddSplitWordTrad(MiniDictEntry prefix, MiniDictEntry infix)
        {
            // Accepts 了, 個, 過, 著 and 完, the traditional forms of the simplified variant's infixes.
            bool found = false;
            if (infix.Key == "了")
            {
                Definition = Trans.Affix("了 inserted into a separable verb means the same as if it follows the word; i.e. finished action or change of state");
                found = true;
            }
            else if (infix.Key == "個")
            {
                Definition = Trans.Affix("the classifier 个 inserted into a verb emphasizes the action happens only once");
                found = true;
            }
            else if (infix.Key == "過")
            {
                Definition = Trans.Affix("{infix.Key} inserted into a verb means the action happened only once in the past", infix.Key);
                found = true;
            }
            else if (infix.Key == "著")
            {
                Definition = Trans.Affix("{prefix.Key}{Key}ing; {infix.Key} inserted into a verb means the action is ongoing", prefix.Key, Key, infix.Key);
                found = true;
            }
            else if (infix.Key == "完")
            {
                Definition = Trans.Affix("完 inserted into a verb indicates the action is completed");
                found = true;
            }
            if (!found)
            {
                return false;
            }

            GrammarPointName = "A" + infix.Key + "B";
            SetPinyinToDuoYinCiVersion();


            // As in the simplified variant, the full word must exist in Globals.MiniDict with at
            // least two syllables, and the Original values then point at it.
            var fullWord = Globals.MiniDict.GetEntry(prefix.Key + Key, true);
            OriginalKey = fullWord.Key;
            OriginalPinyin = fullWord.Pinyin;
            OriginalTones = fullWord.Tones;

            var prefixPinyin = fullWord.GetPinyinChar(0);
            var sufixPinyin = fullWord.GetPinyinChar(1);
            var prefixTone = fullWord.GetTone(0).ToString();
            var sufixTone = fullWord.GetTone(1).ToString();

            Key = prefix.Key + infix.Key + Key;
            Pinyin = prefixPinyin + " " + infix.Pinyin + " " + sufixPinyin;
            AnnotationPinyin = prefixPinyin + " " + infix.Pinyin + " " + sufixPinyin;
            Tones = prefixTone + infix.Tones + sufixTone;
            AnnotationTones = prefixTone + infix.Tones + sufixTone;
            return true;
        }

        public bool AddSuffixesTrad(MiniDictEntry suffix1, MiniDictEntry suffix2)
        {
            // Same flow as AddSuffixesSimpl, with 著 and 來 in the literals and switch cases.
            SetPinyinToDuoYinCiVersion();
            var suffKey = suffix1.Key + suffix2.Key;
            GrammarPointName = "*" + suffKey;

            if (Key == suffix1.Key && Key == suffix2.Key)
            {
                if (Key == "了")
                {
                    return false;
                }
                GrammarPointName = "AAA";

                Definition = Key + " is repeated twice, probably for emphasis";
                Pinyin = Pinyin + " " + Pinyin + " " + Pinyin;
                AnnotationPinyin = AnnotationPinyin + " " + AnnotationPinyin + " " + AnnotationPinyin;
                Tones = Tones + Tones + Tones;
                AnnotationTones = AnnotationTones + AnnotationTones + AnnotationTones;
            }
            else if ("得上 得了 得著 得出 得住".Contains(suffKey))
            {
                Definition = Trans.Affix("be able to {Key}", Key);
                Pinyin = Pinyin + " de " + suffix2.Pinyin;
                AnnotationPinyin = AnnotationPinyin + " de " + suffix2.Pinyin;
                Tones = Tones + "5" + suffix2.Tones;
                AnnotationTones = AnnotationTones + "5" + suffix2.Tones;
            }
            else if ("不上 不到 不了 不著 不出 不住 不成 不起 不起來".Contains(suffKey))
            {
                Definition = Trans.Affix("be unable to {Key}", Key);
                // 了 and 著 are rewritten on suffix2 to liao/3 and zhao/2, which changes the
                // caller's object.
                if (suffix2.Key == "了")
                {
                    suffix2.Pinyin = "liao";
                    suffix2.Tones = "3";
                }
                else if (suffix2.Key == "著")
                {
                    suffix2.Pinyin = "zhao";
                    suffix2.Tones = "2";
                }
                Pinyin = Pinyin + " bu " + suffix2.Pinyin;
                AnnotationPinyin = AnnotationPinyin + " bu " + suffix2.Pinyin;
                Tones = Tones + "5" + suffix2.Tones;
                AnnotationTones = AnnotationTones + "5" + suffix2.Tones;
            }
            else
            {
				// Fixed readings for 出來, 下來, 上來 and 起了; any other pair returns false.
				switch (suffKey)
				{
					case "出來":
						Definition = Trans.Affix("{suffKey} indicates {Key} is an outcome or completion of an action, or an ability to discern or detect {Key}", suffKey, Key);
						AnnotationTones += "55"; Tones += "55"; Pinyin += " chu lai"; AnnotationPinyin += " chu lai";
						break;
					case "下來":
						Definition = Trans.Affix("{suffKey} indicates {Key} is a motion down and towards one (also figuratively), or a continuation from the past towards one", suffKey, Key);
						AnnotationTones += "42"; Tones += "42"; Pinyin += " xia lai"; AnnotationPinyin += " xia lai";
						break;
					case "上來":
						Definition = Trans.Affix("{suffKey} indicates {Key} is a motion up and towards one (also figuratively), or indicates the action {Key} was successful", suffKey, Key);
						AnnotationTones += "42"; Tones += "42"; Pinyin += " shang lai"; AnnotationPinyin += " shang lai";
						break;
					case "起了":
						Definition = Trans.Affix("to start doing {Key}", Key);
						AnnotationTones += "35"; Tones += "35"; Pinyin += " qi le"; AnnotationPinyin += " qi le";
						break;
					default:
						return false;
				}
            }

            Key += suffKey;
            Pinyin = Pinyin.ToLowerInvariant();

            return true;
        }

        public bool WordReduplicationFromPrefixAndSuffixTrad(MiniDictEntry prefix, MiniDictEntry suffix)
        {
            // Mirror of the simplified AABB method; only an entry with exactly two syllables is
            // reduplicated.
            SetPinyinToDuoYinCiVersion();

            GrammarPointName = "AABB";

            Key = prefix.Key + Key + suffix.Key;

            // char pinyin
            var pinyins = GetCharPinyin();
            var annotationPinyin = AnnotationPinyin.Split(' ');

            var charTones = Tones.ToCharArray().Select(n => n.ToString()).ToArray();
            var charToneMarked = AnnotationTones.ToCharArray().Select(n => n.ToString()).ToArray();
            if (pinyins.Length == 2)
            {
                Pinyin = pinyins[0] + " " + pinyins[0] + " " + pinyins[1] + " " + pinyins[1];
                AnnotationPinyin = annotationPinyin[0] + " " + annotationPinyin[0] + " " + annotationPinyin[1] + " " + annotationPinyin[1];
                OriginalPinyin = Pinyin;
                Tones = charTones[0] + charTones[0] + charTones[1] + charTones[1];
                AnnotationTones = charToneMarked[0] + charToneMarked[0] + charToneMarked[1] + charToneMarked[1];
                Definition = Trans.Affix("{this.OriginalKey} is repeated, possibly indicating the action {this.OriginalKey} was executed briefly or as an attempt (if verb), or to empasize it (if adjective)", OriginalKey);
                Pinyin = Pinyin.ToLowerInvariant();
                AnnotationPinyin = AnnotationPinyin.ToLowerInvariant();
                return true;
            }
            return false;

        }

        public bool AddSuffixTrad(MiniDictEntry suffix)
        {
            // Same rules as AddSuffixSimpl, applied to traditional keys.
            SetPinyinToDuoYinCiVersion();

            if (Key == "我" || Key == "的" || Key == "了" || Key == "在")
            {
            	return false;
            }

            if (suffix.OriginalKey == OriginalKey)
            {
                GrammarPointName = "duplication";
                Definition = OriginalKey + " is repeated, possibly indicating the action " +
                                    OriginalKey + " was executed briefly or as an attempt (if verb), or to empasize it (if adjective)";
                Key += OriginalKey;
                Pinyin = Pinyin + " " + Pinyin;
                AnnotationPinyin = AnnotationPinyin + " " + AnnotationPinyin;
                Tones = Tones + Tones;
                AnnotationTones = AnnotationTones + AnnotationTones;

                return true;
            }

            GrammarPointName = "*" + suffix.Key;
            Key += suffix.Key;

            if (suffix.Key.Length == 2 && "得上 得了 得著 得出 得住".Contains(suffix.Key))
            {
                Definition = Trans.Affix("be able to {Key}", OriginalKey);


                if (suffix.Key == "得了")
                {
                    Pinyin = Pinyin + " de liao";
                    AnnotationPinyin = AnnotationPinyin + " de liao";
                    Tones = Tones + "53";
                    AnnotationTones = AnnotationTones + "53";
                }
                else if (suffix.Key == "得著")
                {
                    Pinyin = Pinyin + " de zhao";
                    AnnotationPinyin = AnnotationPinyin + " de zhao";
                    Tones = Tones + "52";
                    AnnotationTones = AnnotationTones + "52";
                }
                else
                {
                    Pinyin = Pinyin + " de " + suffix.GetPinyinChar(1);
                    AnnotationPinyin = AnnotationPinyin + " de " + suffix.GetPinyinChar(1);
                    // String concatenation converts GetTone's result to text, which gives the same
                    // digits as the explicit ToString in the simplified variant.
                    Tones = Tones + "5" + suffix.GetTone(1);
                    AnnotationTones = AnnotationTones + "5" + suffix.GetTone(1);
                }
            }
            else if (suffix.Key.Length == 2 && "不上 不到 不了 不著 不出 不住 不成".Contains(suffix.Key))
            {
                Definition = Trans.Affix("be unable to {Key}", OriginalKey);
                if (suffix.Key == "不了")
                {
                    Pinyin = Pinyin + " bu liao";
                    AnnotationPinyin = AnnotationPinyin + " bu liao";
                    Tones = Tones + "53";
                    AnnotationTones = AnnotationTones + "53";
                }
                else if (suffix.Key == "不著")
                {
                    Pinyin = Pinyin + " bu zhao";
                    AnnotationPinyin = AnnotationPinyin + " bu zhao";
                    Tones = Tones + "52";
                    AnnotationTones = AnnotationTones + "52";
                }
                else
                {
                    Pinyin = Pinyin + " bu " + suffix.GetPinyinChar(1);
                    AnnotationPinyin = AnnotationPinyin + " bu " + suffix.GetPinyinChar(1);
                    Tones = Tones + "5" + suffix.GetTone(1);
                    AnnotationTones = AnnotationTones + "5" + suffix.GetTone(1);
                }
            }
            else
            {
                // Traditional suffix table: 們, 著, 過, 兒, 起來, 出來, 下來, 上來, 點 and 裡 replace their
                // simplified forms, and the rest are shared.
                GrammarPointName = "*" + suffix.Key;
                var key = suffix.Key;
                switch (key)
                {
                    case "們":
                        Definition = Trans.Affix("plural of {OriginalKey}", OriginalKey);
                        Tones += "5";
                        AnnotationTones += "5";
                        Pinyin += " men";
                        AnnotationPinyin += " men";
                        break;
                    case "著":
                        Definition = Trans.Affix("{OriginalKey}ing; in the process of doing or currently being {OriginalKey}", OriginalKey);
                        Tones += "5";
                        AnnotationTones += "5";
                        Pinyin += " zhe";
                        AnnotationPinyin += " zhe";
                        break;
                    case "者":
                        Definition = Trans.Affix("{OriginalKey}ist; {OriginalKey}er; somebody who is or does {OriginalKey}", OriginalKey);
                        Tones += "3";
                        AnnotationTones += "3";
                        Pinyin += " zhe";
                        AnnotationPinyin += " zhe";
                        break;
                    case "地":
                        Definition = Trans.Affix("{OriginalKey}ly; in a {OriginalKey} way", OriginalKey);
                        Tones += "5";
                        AnnotationTones += "5";
                        Pinyin += " de";
                        AnnotationPinyin += " de";
                        break;
                    case "得":
                        Definition = Trans.Affix("得 links {OriginalKey} to following phrase indicating effect, degree, possibility etc", OriginalKey);
                        Tones += "5";
                        AnnotationTones += "5";
                        Pinyin += " de";
                        AnnotationPinyin += " de";
                        break;
                    case "了":
                        AddDefinition(Trans.Affix("了 indicates {OriginalKey} is a finished action or a change of state", OriginalKey));
                        Tones += "5";
                        AnnotationTones += "5";
                        Pinyin += " le";
                        AnnotationPinyin += " le";
                        break;
                    case "過":
                        Definition = Trans.Affix("{OriginalKey}ed; did {OriginalKey}; indicates {OriginalKey} happened at least once in " +
                            "the past; to cross [the following object] by means of {OriginalKey}ing if {OriginalKey} is a verb of motion", OriginalKey);
                        Tones += "4";
                        AnnotationTones += "4";
                        Pinyin += " guo";
                        AnnotationPinyin += " guo";
                        break;
                    case "兒":
                        Definition = "suffix 兒 (=兒化 erhua or 兒化音 erhuayin) usually does not change the meaning of a word (" +
                                            OriginalKey + " see above), but changes the pronunciation";
                        Tones += "5";
                        AnnotationTones += "5";
                        Pinyin += " er";
                        AnnotationPinyin += " er";
                        break;
                    case "起來":
                        Definition = Trans.Affix("Suffix {suffix.Key} indicates the beginning and continuation of an action or a state; an upward movement; bringing things together; expresses preliminary judgement", suffix.Key);
                        Tones += "55";
                        AnnotationTones += "55";
                        Pinyin += " qi lai";
                        AnnotationPinyin += " qi lai";
                        break;
                    case "子":
                        Definition = Trans.Affix("Noun-suffix 子 usually does not change the meaning of a word");
                        Tones += "5";
                        AnnotationTones += "5";
                        Pinyin += " zi";
                        AnnotationPinyin += " zi";
                        break;
                    case "起":
                        Definition = Trans.Affix("to start doing {OriginalKey}", OriginalKey);
                        Tones += "3";
                        AnnotationTones += "3";
                        Pinyin += " qi";
                        AnnotationPinyin += " qi";
                        break;
                    case "出來":
                        Definition = Trans.Affix("{suffix.Key} indicates {OriginalKey} is an outcome or completion of an action, or an ability to discern or detect {OriginalKey}", suffix.Key, OriginalKey);
                        Tones += "55";
                        AnnotationTones += "55";
                        Pinyin += " chu lai";
                        AnnotationPinyin += " chu lai";
                        break;
                    case "下來":
                        Definition = Trans.Affix("{suffix.Key} indicates {OriginalKey} is a motion down and towards one (also figuratively), or a continuation from the past towards one", suffix.Key, OriginalKey);
                        Tones += "42";
                        AnnotationTones += "42";
                        Pinyin += " xia lai";
                        AnnotationPinyin += " xia lai";
                        break;
                    case "上來":
                        Definition = Trans.Affix("{suffix.Key} indicates {OriginalKey} is a motion up and towards one (also figuratively), or indicates the action {OriginalKey} was successful", suffix.Key, OriginalKey);
                        Tones += "42";
                        AnnotationTones += "42";
                        Pinyin += " shang lai";
                        AnnotationPinyin += " shang lai";
                        break;
                    case "起了":
                        Definition = Trans.Affix("to start doing {OriginalKey}", OriginalKey);
                        Tones += "35";
                        AnnotationTones += "35";
                        Pinyin += " qi le";
                        AnnotationPinyin += " qi le";
                        break;
                    case "到":
                        Definition = Trans.Affix("到 as a verb-suffix indicates that {OriginalKey} has obtained or reached " +
                                                        "the object of the action", OriginalKey);
                        Tones += "4";
                        AnnotationTones += "4";
                        Pinyin += " dao";
                        AnnotationPinyin += " dao";
                        break;
                    case "家":
                        Definition = Trans.Affix("{OriginalKey}ist; {OriginalKey}er; 家 as a noun-suffix indicates the person is an expert " +
                            "or professional in the field of {OriginalKey}", OriginalKey);
                        Tones += "1";
                        AnnotationTones += "1";
                        Pinyin += " jia";
                        AnnotationPinyin += " jia";
                        break;
                    case "好":
                        Definition = "Verb-suffix 好 indicates the action " + OriginalKey + " is completed";
                        Tones += "3";
                        AnnotationTones += "3";
                        Pinyin += " hao";
                        AnnotationPinyin += " hao";
                        break;
                    case "完":
                        Definition = Trans.Affix("Verb-suffix 完 indicates the action {OriginalKey} is completed", OriginalKey);
                        Tones += "2";
                        AnnotationTones += "2";
                        Pinyin += " wan";
                        AnnotationPinyin += " wan";
                        break;
                    case "點":
                        Definition = Trans.Affix("{suffix.Key} as a suffix means more of {OriginalKey}, or is a suggestion/demand to be more/do more of {OriginalKey}. It's usually pronounced with erhua as \"diar\".", suffix.Key, OriginalKey);
                        Tones += "3";
                        AnnotationTones += "3";
                        Pinyin += " dian";
                        AnnotationPinyin += " dian";
                        break;
                    case "下":
                        Definition = Trans.Affix("Noun-suffix 下 means under or below {OriginalKey}", OriginalKey);
                        Tones += "4";
                        AnnotationTones += "4";
                        Pinyin += " xia";
                        AnnotationPinyin += " xia";
                        break;
                    case "上":
                        Definition = Trans.Affix("Noun-suffix 上 means on, upon, at or in {OriginalKey}", OriginalKey);
                        Tones += "4";
                        AnnotationTones += "4";
                        Pinyin += " shang";
                        AnnotationPinyin += " shang";
                        break;
                    case "裡":
                        Definition = Trans.Affix("Noun-suffix {suffix.Key} means in, within, inside of, into or at {OriginalKey}", suffix.Key, OriginalKey);
                        Tones += "3";
                        AnnotationTones += "3";
                        Pinyin += " li";
                        AnnotationPinyin += " li";
                        break;
                    // An unknown suffix restores Key, Pinyin and Tones from the Original values
                    // and returns false.
                    default:
                        Pinyin = OriginalPinyin;
                        Key = OriginalKey;
                        Tones = OriginalTones;
                        return false;
                }
            }

            Pinyin = Pinyin.ToLowerInvariant();
            return true;
        }

		/// <summary>
		/// Loads the database entries for OriginalKey, merges them with dictionary additions and
		/// this entry's definition, folds duplicate readings together and caches the list. Once the
		/// list is cached it is returned at once, whatever arguments a later call passes. A failing
		/// query becomes a single error entry. Any other failure is logged and yields a new empty
		/// list that is not cached, so the next call tries again.
		/// </summary>
		public async Task<List<DictEntry>> GetEntriesFromDB(bool includeExtendedEntries = true, bool isSubEntry = false) {
			if (_dbEntries != null) {
				return _dbEntries;
			}
		
			try {
				List<DictEntry> entries = null;

				try {
					var spw = new Stopwatch();
					spw.Start();
					// Rows live in separate tables by key length (1, 2, 3, or 4 and more
					// characters). The column compared is KeyTrad or KeySimpl, according to
					// Settings.Traditional.
					if (Settings.Traditional) {
						if (OriginalKey.Length == 1) {
							entries = (await DSDatabase.CurrDictDB.dbConn.Table<DictEntryLen1>().Where(n => n.KeyTrad == OriginalKey).ToListAsync()).Select(n => new DictEntry(n, false)).ToList();
						} else if (OriginalKey.Length == 2) {
							entries = (await DSDatabase.CurrDictDB.dbConn.Table<DictEntryLen2>().Where(n => n.KeyTrad == OriginalKey).ToListAsync()).Select(n => new DictEntry(n, false)).ToList();
						} else if (OriginalKey.Length == 3) {
							entries = (await DSDatabase.CurrDictDB.dbConn.Table<DictEntryLen3>().Where(n => n.KeyTrad == OriginalKey).ToListAsync()).Select(n => new DictEntry(n, false)).ToList();
						} else if (OriginalKey.Length >= 4) {
							entries = (await DSDatabase.CurrDictDB.dbConn.Table<DictEntryLen4Plus>().Where(n => n.KeyTrad == OriginalKey).ToListAsync()).Select(n => new DictEntry(n, false)).ToList();
						}
					} else {
						if (OriginalKey.Length == 1) {
							entries = (await DSDatabase.CurrDictDB.dbConn.Table<DictEntryLen1>().Where(n => n.KeySimpl == OriginalKey).ToListAsync()).Select(n => new DictEntry(n, false)).ToList();
						} else if (OriginalKey.Length == 2) {
							entries = (await DSDatabase.CurrDictDB.dbConn.Table<DictEntryLen2>().Where(n => n.KeySimpl == OriginalKey).ToListAsync()).Select(n => new DictEntry(n, false)).ToList();
						} else if (OriginalKey.Length == 3) {
							entries = (await DSDatabase.CurrDictDB.dbConn.Table<DictEntryLen3>().Where(n => n.KeySimpl == OriginalKey).ToListAsync()).Select(n => new DictEntry(n, false)).ToList();
						} else if (OriginalKey.Length >= 4) {
							entries = (await DSDatabase.CurrDictDB.dbConn.Table<DictEntryLen4Plus>().Where(n => n.KeySimpl == OriginalKey).ToListAsync()).Select(n => new DictEntry(n, false)).ToList();
						}
					}

					spw.Stop();
					if (spw.ElapsedMilliseconds > 200) {
						Globals.DoNothing();
					}
				} catch (Exception) {
					// A failed query yields one entry built from Key with an error marker
					// appended, and it is then processed and cached like a normal result.
					entries = new List<DictEntry> { new DictEntry(Key + "§error§1") };
				}

				// Each row's Freq is raised to at least this entry's Freq. Example: rows with Freq
				// 3 and 10 and this entry at 7 end with 7 and 10.
				if (entries != null) {
					for (int i = 0; i < entries.Count; i++) {
						entries[i].Freq = Math.Max(entries[i].Freq, Freq);
					}
				}



				List<DictEntry> ret = new List<DictEntry>();

				var retEntries = new List<DictEntry>();
				var containsAdditions = false;
				// An addition is looked up by Key, the possibly affixed key, not by OriginalKey.
				// It goes first in the list and also stops this entry's own definition from being
				// added below.
				if (Globals.MiniDict.DictAdditions.ContainsKey(Key)) {
					containsAdditions = true;
					retEntries.Add(Globals.MiniDict.DictAdditions[Key]);
				}

				// Only rows whose CleanUpDefinition reports success are kept.
				foreach (var t in entries) {
					var success = t.CleanUpDefinition();

					if (success) {
						retEntries.Add(t);
					}
				}

				// If nothing survived and there was no addition, all rows are used unfiltered, so
				// the clean-up alone never empties the list.
				if (retEntries.Count == 0) {
					retEntries = entries;
				}

				if (containsAdditions == false) {
					// This entry's own Definition is added when there was no addition and it is
					// neither empty nor "?". The second constructor argument is true exactly when
					// an affix method has made Key differ from OriginalKey. Example: 看 doubled to
					// 看看 appends an entry for 看看 after the 看 rows.
					if (!string.IsNullOrEmpty(Definition) && Definition != "?") {
						var manual = Key != OriginalKey;
						retEntries.Add(new DictEntry(this, manual));
					}
				}

				// Duplicate folding: compare each candidate with every entry already kept by key (and in
				// simplified mode also by simplified key). When pinyin and tones match as well,
				// its definition is appended to ret[j] with "; " and it is not added itself.
				for (int i = 0; i < retEntries.Count; i++) {
					bool add = true;

					for (int j = 0; j < ret.Count; j++) {
						if (ret[j].Key == retEntries[i].Key || (!Settings.Traditional && ret[j].KeySimpl == retEntries[i].KeySimpl)) {
							if (ret[j].Pinyin == retEntries[i].Pinyin && ret[j].Tones == retEntries[i].Tones) {
								ret[j].Definition += ("; " + retEntries[i].Definition);
								add = false;
								break;
							}
						}
					}

					// Sub-entries are inserted only in traditional mode and only when isSubEntry
					// is false, which lets a caller load a list without this step.
					if (Settings.Traditional && !isSubEntry) {
                        await retEntries[i].InsertSubEntries();
                    }

                    // PrettifyPinyinInDef runs on every candidate, including those folded into an
                    // earlier entry.
                    retEntries[i].PrettifyPinyinInDef();
					if (add) {
						ret.Add(retEntries[i]);
					}
				}
				
				// If another call stored a list while this one was awaiting, that stored list is
				// returned instead of ret, so every caller sees one shared list.
				if (_dbEntries == null) {
					_dbEntries = ret;
				}

				return _dbEntries;
			} catch (Exception ex) {
				Logger.LogException(ex, Logger.LogType.Error, "GetEntriesFromDB");
				return new List<DictEntry>();
			}
		}

        /// <summary>
        /// Fills _dbEntries when the lookup succeeds.
        /// </summary>
        public async Task PreloadEntriesFromDB()
        {
            var entries = await GetEntriesFromDB();
        }

        /// <summary>
        /// Returns each distinct tone-marked reading of the cached entries in first-seen order.
        /// Pinyin is lowercased before conversion, so readings that differ only in case give one
        /// item, and spaceBetweenSyllables is passed straight to Pinyin.GetToneMarkedPinyin.
        /// </summary>
        public async Task<List<string>> GetAllToneMarkedPinyins(bool spaceBetweenSyllables = false)
        {
            var ret = new List<string>();

            var _dbEntries = await GetEntriesFromDB();

            for (int i = 0; i < _dbEntries.Count; i++)
            {
                var registerPinyiWithMarkedTone = 
                    TorlaDex.Model.Pinyin.GetToneMarkedPinyin(_dbEntries[i].Pinyin.ToLowerInvariant(), _dbEntries[i].Tones, spaceBetweenSyllables);

                if (!ret.Contains(registerPinyiWithMarkedTone))
                {
                    ret.Add(registerPinyiWithMarkedTone);
                }
            }

            return ret;
        }

		/// <summary>
		/// Same walk as GetAllToneMarkedPinyins, but each distinct reading is rendered through
		/// Pinyin.GetPrettyPinyin.
		/// </summary>
		public async Task<List<string>> GetAllPrettyPinyins()
        {
			var ret = new List<string>();
			var _dbEntries = await GetEntriesFromDB();

			for (int i = 0; i < _dbEntries.Count; i++) {
				var pr = TorlaDex.Model.Pinyin.GetPrettyPinyin(_dbEntries[i].Pinyin.ToLowerInvariant(), _dbEntries[i].Tones);

				if (!ret.Contains(pr)) {
					ret.Add(pr);
				}
			}

			return ret;
		}
		
		/// <summary>
		/// Distinct lowercased pinyin without tones, so readings that differ only by tone collapse.
		/// Example: rows "hao" with Tones "3" and "Hao" with "4" give the single item "hao".
		/// </summary>
		public async Task<List<string>> GetAllPinyins()
        {
			var ret = new List<string>();
			var _dbEntries = await GetEntriesFromDB();

			for (int i = 0; i < _dbEntries.Count; i++) {
				var pr = _dbEntries[i].Pinyin.ToLowerInvariant();

				if (!ret.Contains(pr)) {
					ret.Add(pr);
				}
			}

			return ret;
		}

        /// <summary>
        /// True when two neighbouring cached entries have different keys, meaning the list holds
        /// rows for more than one key, such as this entry's affixed form next to the database rows.
        /// Only neighbours are compared, so a list with a single key never counts. GetEntriesFromDB
        /// must have filled the cache first.
        /// </summary>
        public bool HasExtensions()
        {
            if (_dbEntries == null)
            {
                throw new Exception("HasExtensions - DBEntries müssen vorher geladen werden!!!");
            }

            for (int i = 1; i < _dbEntries.Count; i++)
            {
                if (_dbEntries[i-1].Key != _dbEntries[i].Key)
                {
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Compares neighbouring entries that share a key; a different lowercased pinyin or
		/// different tones counts as a second pronunciation. Entries for one key that are separated
		/// by another key are not compared with each other. Example: 行 rows "xing"/"2" then
		/// "hang"/"2" give true.
		/// </summary>
		public bool HasMultiplePronunciations()
        {
			if (_dbEntries == null) {
				throw new Exception("HasMultiplePronunciations - DBEntries müssen vorher geladen werden!!!");
			}

			for (int i = 1; i < _dbEntries.Count; i++) {
				if (_dbEntries[i - 1].Key == _dbEntries[i].Key) {
					if (_dbEntries[i - 1].Pinyin.ToLowerInvariant() != _dbEntries[i].Pinyin.ToLowerInvariant() || _dbEntries[i - 1].Tones != _dbEntries[i].Tones) {
						return true;
					}
				}
			}

			return false;
		}

        /// <summary>
        /// Like HasMultiplePronunciations, but only tones are compared: "xing"/"2" next to
        /// "hang"/"2" gives false, while "hao"/"3" next to "hao"/"4" gives true.
        /// </summary>
        public bool HasMultipleTones() {
            if (_dbEntries == null) {
                throw new Exception("HasMultiplePronunciations - DBEntries müssen vorher geladen werden!!!");
            }

            for (int i = 1; i < _dbEntries.Count; i++) {
                if (_dbEntries[i - 1].Key == _dbEntries[i].Key) {
                    if (_dbEntries[i - 1].Tones != _dbEntries[i].Tones) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Joins each entry's Pinyin with single spaces; entries "ni" and "hao" give "ni hao", and
        /// an empty list gives an empty string.
        /// </summary>
        public static string GetPinyinForNonDictEntryWord(List<MiniDictEntry> word)
        {
            return String.Join(" ", word.Select(s => s.Pinyin));
        }

        /// <summary>
        /// Label width for one character: its annotation syllable is found in
        /// Hanzi.DirtyPinyinList, and the width one slot further on in Hanzi.PinyinWidth is
        /// returned. A missing syllable gives IndexOf -1 and so PinyinWidth[0]. A syllable at index
        /// 5 gives PinyinWidth[6]. A slot past the end falls back to PinyinWidth[0]. Non-Hanzi
        /// entries return 0.
        /// </summary>
        public double GetCharLabelWidth(int index) {
            if (IsHanziEntry == false) {
                return 0;
            }
            double minWidth = Hanzi.PinyinWidth[0];
            var py = GetPinyinCharForAnnotation(index);
            var pyIndex = Hanzi.DirtyPinyinList.IndexOf(py);
            var maxIndex = Hanzi.PinyinWidth.Length - 1;

            if (pyIndex+1 < Hanzi.PinyinWidth.Length) {
                return Hanzi.PinyinWidth[pyIndex + 1];
            }

            return minWidth;
        }

        /// <summary>
        /// Sums the per-character widths over Key. Hanzi characters take their label width but
        /// never less than PinyinWidth[0]; other characters use Hanzi.GetCharWidth. Example: label
        /// widths 30 and 12 with PinyinWidth[0] at 20 give 30 + 20 = 50.
        /// </summary>
        public double GetWordLabelWidth()
        {
            var ret = 0d;

            for (int i = 0; i < Key.Length; i++)
            {
                var c = GetKeyChar(i);

                if (IsHanziEntry)
                {
                    ret += Math.Max(Hanzi.PinyinWidth[0], GetCharLabelWidth(i));
                }
                else
                {
                    ret += Hanzi.GetCharWidth(c.ToString());
                }
            }

            return ret;
        }

        /// <summary>
        /// Speaks the word through a task scheduled with Globals.StartDelayed, so the caller is not
        /// blocked. Multi-character words and words with one reading are played as the text of Key.
        /// A single character with several readings is played once per distinct pinyin-plus-tone,
        /// using a character chosen for that sound, with 800 ms between plays. Errors are logged,
        /// not rethrown.
        /// </summary>
        public void Speak(PELMETRAContentPage page) {
            Globals.StartDelayed(async () => {
                try {
                    // This local hides the field but holds the same cached list. Loading it first
                    // meets the precondition of HasMultiplePronunciations.
                    var _dbEntries = await GetEntriesFromDB();

                    // single char
                    if (!HasMultiplePronunciations() || Key.Length > 1) {
                        await Audio.PlayText(Key, page);
                        return;
                    } 
                    // Reached only for a one-character key with more than one pronunciation.
                    if (Key.Length == 1) {
                        var alreadyGoneBy = new List<string>();
                        for (int i = 0; i < _dbEntries.Count; i++) {
                            var py = _dbEntries[i].Pinyin.ToLowerInvariant();
                            // Lowercased pinyin plus the tone string is the dedupe key: "xing2"
                            // and "hang2" are two readings, and a repeated "xing2" row is skipped.
                            var pytone = py + _dbEntries[i].Tones;
                            if (!alreadyGoneBy.Contains(pytone)) {
                                alreadyGoneBy.Add(pytone);

                                // Pinyin.GetCharForSound maps the reading back to a character to
                                // feed the text-to-speech call, because playing Key itself would
                                // give only one reading.
                                var visualChar = TorlaDex.Model.Pinyin.GetCharForSound(py, _dbEntries[i].Tones, true);
                                // A "?" means no character was found for that reading, and the
                                // reading is skipped without sound.
                                if (visualChar != '?') {
                                    await Audio.PlayText(visualChar.ToString(), page);
                                    if (i < _dbEntries.Count) {
                                        await Task.Delay(800);
                                    }
                                } 
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    Logger.LogException(ex, Logger.LogType.Error, "Speak");
                }
            }, 1);
        }
    }
}
