/*
 * Splits Chinese text into dictionary entries, then merges grammatical pieces and sets readings
 * for a few characters that have more than one. Segment runs a forward and a reverse longest-match
 * pass over MiniDict and keeps the spans on which both agree. It hands each stretch where they
 * disagree to GetDisambiguitionSolution, which enumerates every dictionary path through it and
 * picks the cheapest. The entry list then goes through the simplified or traditional prefix/suffix
 * pass, chosen by Settings.Traditional, and GetPinyinAndTone runs once per index. The 得 and 地 tone
 * queues are cached in fields on first build and dequeued by RemoveWord during merging and by
 * GetPinyinAndTone afterwards.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TorlaDex.Model
{
    public class Segmenter
    {
        /// <summary>
        /// Tone queue for the 地 entries. GetDeDiList fills it on its first call and returns it as
        /// is on later calls. RemoveWord and GetPinyinAndTone dequeue from this same object, so
        /// each dequeue shortens the queue that every later reader sees.
        /// </summary>
        Queue<int> dediTone;
        /// <summary>
        /// Same arrangement for 得 via GetDeiList. Building it can also split 得很 entries in the list
        /// it is given.
        /// </summary>
        Queue<int> deiTone;

        public Segmenter(bool forDSText = false)
        {
            ForDSText = forDSText;
        }

        /// <summary>
        /// When true, every word-type test in the grammar passes succeeds and the 得/地 tone lookups
        /// there report 5, so those passes merge more freely. It also enables the extra 到家好点 suffix
        /// branch.
        /// </summary>
        bool ForDSText { get; }

        /// <summary>
        /// Sets Tones and Pinyin on words[index] when its key is 只 (simplified mode only), 为, 得 or
        /// 地; any other entry is left untouched. The 只 and 为 queues are rebuilt from the whole list
        /// on every call and indexed by how many matching keys come before index. The 得 and 地
        /// queues are the cached shared ones and are read with Dequeue. Calls must therefore run
        /// once per index in ascending order, as Segment's loop does.
        /// </summary>
        public void GetPinyinAndTone(ref List<MiniDictEntry> words, int index)
        {
            Queue<int> zhiTone = GetZhiList(ref words);
            Queue<int> weiTone = GetWeiList(ref words);
            // These locals hide the fields of the same names but receive the cached field queues,
            // so the Dequeue calls below change state that later calls see.
            Queue<int> deiTone = GetDeiList(words);
            Queue<int> dediTone = GetDeDiList(words);
            if (words[index].Key == "只" & !Settings.Traditional)
            {
                // Picks the tone computed for the n-th 只, where n counts the 只 keys before index.
                // For example, for the third 只 in the list two precede it, and ElementAt(2) is
                // used.
                string tone = zhiTone.ElementAt(words.Take(index).Count(w => w.Key == "只")).ToString();
                words[index].Tones = tone;
                words[index].Pinyin = "zhi";
            }
            else if (words[index].Key == "为")
            {
                // Same positional lookup as for 只, but it runs in both script modes.
                string tone = weiTone.ElementAt(words.Take(index).Count(w => w.Key == "为")).ToString();
                words[index].Tones = tone;
                words[index].Pinyin = "wei";
            }
            else if (words[index].Key == "得")
            {
                string tone = deiTone.Dequeue().ToString();
                words[index].Tones = tone;
                switch (tone)
                {
                    // Tones 2 and 5 both give the spelling "de", and tone 3 gives "dei". Any other
                    // value leaves Pinyin unchanged.
                    case "2":
                        words[index].Pinyin = "de";
                        break;
                    case "3":
                        words[index].Pinyin = "dei";
                        break;
                    case "5":
                        words[index].Pinyin = "de";
                        break;
                }
            }
            else if (words[index].Key == "地")
            {
                // Tone 4 gives "di" and 5 gives "de"; these are the only two values GetDeDiList
                // enqueues.
                string tone = dediTone.Dequeue().ToString();
                words[index].Tones = tone;
                switch (tone)
                {
                    case "4":
                        words[index].Pinyin = "di";
                        break;
                    case "5":
                        words[index].Pinyin = "de";
                        break;
                }
            }
        }

        /// <summary>
        /// Span of the input text, given by start index and character count. It is used to compare
        /// the forward and reverse segmentations position by position.
        /// </summary>
        class Word
        {
            public int start;
            public int len;
            public Word(int start, int len)
            {
                this.start = start;
                this.len = len;
            }
            /// <summary>
            /// Two spans are equal when start and length match, whatever their text. Segment relies
            /// on this value comparison, not reference identity, when lining up the two passes.
            /// </summary>
            public static bool operator ==(Word w1, Word w2)
            {
                return (w1.start == w2.start & w1.len == w2.len);
            }
            public static bool operator !=(Word w1, Word w2)
            {
                return !(w1 == w2);
            }
            public override bool Equals(object obj)
            {
                Word w = obj as Word;
                // Casting to object makes this a reference null test; the overloaded == here would
                // read w.start on a null w.
                if ((object)w == null)
                    return false;
                else
                    return (this == w);
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// True when key is a main or user dictionary entry, or occurs anywhere in the punctuation
        /// string. Multi-character runs of that string such as "？！" therefore count as words, as
        /// well as single marks.
        /// </summary>
        public bool IsWord(string key)
        {
            return (
                    Globals.MiniDict.ContainsEntry(key) ||
                    Globals.MiniDict.UserDictContainsEntry(key) ||
                    "。，：？！ .:!?/-\n".Contains(key)
                    ); ;
        }

        /// <summary>
        /// Returns null instead of throwing when anything in the pipeline fails. A failure inside
        /// one disagreeing stretch only adds an error entry, and segmentation continues.
        /// </summary>
        public List<MiniDictEntry> Segment(string t)
        {
            var log = PerformanceTools.LogStart("Segment");
            try
            {
                // forward
                var wordsF = new List<Word>();
                var sWordsF = new List<string>();
                // toInsertFrom -1 means no unknown run is pending; otherwise it and toInsertLen
                // describe the current run of characters that matched no word.
                int toInsertFrom = -1;
                int toInsertLen = -1;
                // Flushes the pending unknown run as one span and resets the run markers. It runs
                // before a found word is appended, so spans stay in text order.
                Action addUnknowns = () =>
                {
                    wordsF.Add(new Word(toInsertFrom, toInsertLen));
                    sWordsF.Add(t.Substring(toInsertFrom, toInsertLen));
                    toInsertLen = 0;
                    toInsertFrom = -1;
                };
                for (int i = 0; i <= t.Length - 1; i++)
                {
                    var c = t.Substring(i, 1);
                    if (String.IsNullOrEmpty(c)) continue;
                    bool found = false;
                    // Greedy longest match: it tries up to eight characters starting at i, longest
                    // first, and takes the first candidate IsWord accepts. Example: for text
                    // "ab中国" with "a" and "b" unknown and "中国" a word, i=0 and i=1 grow a run from
                    // 0 with length 2. At i=2 "中国" matches, so the run "ab" is flushed as
                    // Word(0,2) and then Word(2,2) is added.
                    for (int k = Math.Min(8, t.Length - i); k >= 1; k += -1)
                    {
                        c = t.Substring(i, k);
                        if (IsWord(c))
                        {
                            if (toInsertFrom != -1)
                            {
                                addUnknowns();
                            }
                            wordsF.Add(new Word(i, k));
                            sWordsF.Add(c);
                            // Moves i to the word's last character, so the loop increment lands on
                            // the next unconsumed one.
                            i += k - 1;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        if (toInsertFrom == -1)
                        {
                            toInsertFrom = i;
                            toInsertLen = 1;
                        }
                        else
                        {
                            toInsertLen += 1;
                        }

                        // A run that reaches the end of the text has no following word to flush
                        // it, so it is flushed here.
                        if (i == t.Length - 1)
                        {
                            addUnknowns();
                        }
                    }
                }


                // reverse
                var wordsR = new List<Word>();
                // The reverse pass mirrors the forward one from the end of the text, inserting at
                // the front so both lists end up in text order. toInsertTo holds the last index of
                // the pending unknown run.
                var sWordsR = new List<string>();
                int toInsertTo = -1;
                toInsertLen = -1;
                Action insertUnknowns = () =>
                {
                    // The run's start is derived from its end: toInsertTo 9 with toInsertLen 3
                    // gives Word(7,3).
                    wordsR.Insert(0, new Word(toInsertTo - toInsertLen + 1, toInsertLen));
                    sWordsR.Insert(0, t.Substring(toInsertTo - toInsertLen + 1, toInsertLen));
                    toInsertLen = 0;
                    toInsertTo = -1;
                };
                for (int i = t.Length - 1; i >= 0; i += -1)
                {
                    var c = t.Substring(i, 1);
                    if (String.IsNullOrEmpty(c)) continue;
                    bool found = false;
                    // length is one less than the candidate size, so the candidates ending at i
                    // run from min(8, i)+1 characters down to one, longest first.
                    for (int length = Math.Min(8, i); length >= 0; length += -1)
                    {
                        c = t.Substring(i - length, length + 1);
                        if (IsWord(c))
                        {
                            if (toInsertTo != -1)
                            {
                                insertUnknowns();
                            }
                            wordsR.Insert(0, new Word(i - length, length + 1));
                            sWordsR.Insert(0, c);
                            // Moves i to the word's first character; the loop decrement then
                            // continues just before it.
                            i -= length;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        if (toInsertTo == -1)
                        {
                            toInsertTo = i;
                            toInsertLen = 1;
                        }
                        else
                        {
                            toInsertLen += 1;
                        }
                        // Same end-of-text flush as in the forward pass, here at index 0.
                        if (i == 0)
                        {
                            insertUnknowns();
                        }
                    }
                }

                // join together
                var words = new List<Word>();
                var sWords = new List<MiniDictEntry>();
                // Position in the reverse list that corresponds to wordsF[i]. It advances by one
                // on agreement, and after a disagreeing stretch by the number of reverse words
                // that stretch used.
                int indexR = 0;
                for (int i = 0; i <= wordsF.Count - 1; i++)
                {
                    if (wordsF[i] == wordsR[indexR])
                    {
                        words.Add(wordsF[i]);
                        // Known dictionary words become their dictionary entry. Everything for
                        // which ContainsEntry is false (unknown runs, punctuation and similar
                        // pieces) goes to the non-Hanzi handling below.
                        if (Globals.MiniDict.ContainsEntry(sWordsF[i]))
                        {
                            sWords.Add(Globals.MiniDict.GetEntry(sWordsF[i]));
                        }
                        else
                        {
                            MiniDictEntry prev = sWords.LastOrDefault();
                            // A new non-Hanzi entry starts when there is no previous entry, the
                            // previous one is a Hanzi entry, or EndsWithAny matches the listed
                            // separator characters on its key. Otherwise the piece is appended to
                            // the previous key, so "ab" followed by "c" becomes one entry "abc".
                            if (prev == null || prev.IsHanziEntry || prev.Key.EndsWithAny("' „”'\"\t'（）()　　“…。，、：？！:!?\n、 .,-"))
                            {
                                sWords.Add(MiniDictEntry.CreateNonHanziEntry(sWordsF[i]));
                            }
                            else
                            {
                                prev.Key += sWordsF[i];
                            }
                        }
                        indexR += 1;
                    }
                    else // problem area, see if one of them has less words
                    {
                        // Start of a disagreeing stretch. segmentF and indexRFrom record where it
                        // begins in each list, so the consumed counts can be taken once its end is
                        // found.
                        int freqF = 0;
                        int segmentF = i;
                        int segmentFTo = wordsF.Count;
                        int indexRFrom = indexR;
                        int indexRTo = wordsR.Count;
                        try
                        {
                            // Example: forward AB|C and reverse A|BC. Pass 1 adds AB (segLenF 2)
                            // and A (segLenR 1). Pass 2 adds only BC (segLenR 3), because segLenF
                            // 2 exceeds segLenR 1. Pass 3 adds C (segLenF 3), and both lists are
                            // then exhausted, so segF is "ABC", curF is 2 and curR is 2.
                            int curF = i, curR = indexR;
                            int segLenF = 0, segLenR = 0;
                            string segF = "", segR = "";

                            do
                            {
                                // The reverse side is tested against the forward length from
                                // before this pass's forward step, so on the first pass both sides
                                // advance together.
                                int prevSegLenF = segLenF;

                                // handle forward pointing
                                if ((segLenF <= segLenR & curF < wordsF.Count))
                                {
                                    var entry = Globals.MiniDict.GetEntry(sWordsF[curF]);
                                    if (entry != null)
                                    {
                                        freqF += entry.FreqForSegmentation;
                                    }
                                    else
                                    {
                                        freqF += DictEntry.MAX_FREQ;
                                    }
                                    // The side that has covered fewer characters catches up; the
                                    // forward side also moves on ties.
                                    segLenF += wordsF[curF].len;
                                    segF += sWordsF[curF];
                                    curF += 1;
                                }

                                // handle backward pointing
                                if ((prevSegLenF >= segLenR & curR < wordsR.Count))
                                {
                                    var entry = Globals.MiniDict.GetEntry(sWordsR[curR]);
                                    if (entry != null)
                                    {
                                        freqF += entry.FreqForSegmentation;
                                    }
                                    else
                                    {
                                        freqF += DictEntry.MAX_FREQ;
                                    }
                                    segLenR += wordsR[curR].len;
                                    segR += sWordsR[curR];
                                    curR += 1;
                                }

                            } while (!(curF == wordsF.Count & curR == wordsR.Count || wordsF[Math.Min(curF, wordsF.Count - 1)].start == wordsR[Math.Min(curR, wordsR.Count - 1)].start));
                            // Only segF, the stretch's forward words joined together, is resolved
                            // from scratch; the stretch's individual forward and reverse splits
                            // are not kept.
                            segmentFTo = curF;
                            indexRTo = curR;

                            // algo
                            var sol = GetDisambiguitionSolution(segF);
                            sWords.AddRange(sol);

                            // Example: a stretch starting at i=3 that ends at curF 5 adds 5-3-1 =
                            // 1 to i, making it 4, so the loop increment resumes at forward word
                            // 5. indexR moves past every reverse word the stretch used.
                            indexR += indexRTo - indexRFrom;
                            i += segmentFTo - segmentF - 1;
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex, Logger.LogType.Error, "Segment");
                            // The stretch is replaced by a placeholder entry, and the outer loop
                            // carries on with the next i.
                            sWords.Add(new MiniDictEntry { IsHanziEntry = false, Key = "Sorry, an error occured" });
                        }
                    }
                }

                // Merging runs before readings because it builds and caches the 得/地 tone queues
                // and may split 得很 entries; GetPinyinAndTone then reads those same queues.
                PrefixSuffixGrammarHandling(ref sWords);

                // Must go in ascending index order, because each 得 or 地 call removes the queue
                // head.
                for (int i = 0; i <= sWords.Count - 1; i++)
                {
                    GetPinyinAndTone(ref sWords, i);
                }

                return sWords;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "Segment");
                return null;
            }
            finally
            {
                PerformanceTools.LogEnd(log);
            }
        }

        /// <summary>
        /// Resolves a stretch by enumerating every way to tile text with MiniDict entries and
        /// scoring each tiling. It returns the entries of the cheapest tiling that covers the whole
        /// text, with alternative words from other tilings attached. On any exception the whole
        /// text comes back as one non-Hanzi entry.
        /// </summary>
        List<MiniDictEntry> GetDisambiguitionSolution(string text)
        {
            try
            {   // algo v0.1
                List<string>[] wordsAtPos = null;
                // wordsAtPos[i] lists every dictionary word that starts at i, shortest first. A
                // position with no word stops every tiling that reaches it.
                wordsAtPos = new List<string>[text.Length];
                for (int i = 0; i <= text.Length - 1; i++)
                {
                    wordsAtPos[i] = new List<string>();
                    for (int j = i; j <= text.Length - 1; j++)
                    {
                        if (Globals.MiniDict.ContainsEntry(text.Substring(i, j - i + 1)))
                        {
                            wordsAtPos[i].Add(text.Substring(i, j - i + 1));
                        }
                    }
                }
                // paths and lens are parallel lists: lens[p] is the number of characters paths[p]
                // covers, which is also the position where it can next be extended.
                var paths = new List<List<string>>();
                var lens = new List<int>();
                for (int i = 0; i <= text.Length - 1; i++)
                {
                    // Position 0 seeds one path per word found there. If there are none, no path
                    // exists and paths[0] below throws, which leads to the fallback.
                    if (i == 0)
                    {
                        for (int j = 0; j <= wordsAtPos[0].Count - 1; j++)
                        {
                            var p = new List<string>();
                            p.Add(wordsAtPos[i][j]);
                            paths.Add(p);
                            lens.Add(wordsAtPos[i][j].Length);
                        }
                    }
                    else
                    {
                        for (int p = 0; p <= paths.Count - 1; p++)
                        {
                            // Only paths ending exactly at i are extended. Positions are visited
                            // in increasing order, so each path is extended at its end before i
                            // passes it. Paths added during this loop end beyond i and are
                            // skipped.
                            if (i == lens[p])
                            {
                                try
                                {
                                    var iStartWord = new List<string>();
                                    int lenOverhead = lens[p];
                                    for (int k = 0; k <= paths[p].Count - 1; k++)
                                    {
                                        iStartWord.Add(paths[p][k]);
                                    }
                                    for (int l = 0; l <= wordsAtPos[i].Count - 1; l++)
                                    {
                                        if (l == 0)
                                        {
                                            // The first candidate extends the path in place. Each
                                            // further candidate gets a copy of the path as it
                                            // stood before (iStartWord) plus that word, with lens
                                            // taken from lenOverhead. Example: path [A] of length
                                            // 1 with candidates "B" and "BC" at 1 becomes [A,B] of
                                            // length 2 and adds [A,BC] of length 3.
                                            paths[p].Add(wordsAtPos[i][l]);
                                            lens[p] += wordsAtPos[i][l].Length;
                                        }
                                        else
                                        {
                                            var o = new List<string>();
                                            for (int k = 0; k <= iStartWord.Count - 1; k++)
                                            {
                                                o.Add(iStartWord[k]);
                                            }
                                            o.Add(wordsAtPos[i][l]);
                                            paths.Add(o);
                                            lens.Add(lenOverhead + wordsAtPos[i][l].Length);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogException(ex, Logger.LogType.Error, "GetDisambiguitionSolution");
                                }
                            }
                        }
                    }
                }
                // A path's cost is the sum of FreqForSegmentation over its words, capped at
                // Int32.MaxValue by adding in long.
                int[] wordCosts = null;
                wordCosts = new int[paths.Count];
                for (int i = 0; i <= paths.Count - 1; i++)
                {
                    for (int j = 0; j <= paths[i].Count - 1; j++)
                    {
                        int f = Globals.MiniDict.GetEntry(paths[i][j]).FreqForSegmentation;
                        wordCosts[i] = (int)Math.Min(Int32.MaxValue, (long)wordCosts[i] + f);
                    }
                }
                for (int i = 0; i <= paths.Count - 1; i++)
                {
                    try
                    {
                        // Multiplies by the word count to the fourth power, so word count weighs
                        // heavily. Two words with total 10 cost 160 and three words with total 5
                        // cost 405, so the two-word path wins. Overflow sets the cost to
                        // Int32.MaxValue.
                        wordCosts[i] = checked(wordCosts[i] * (int)Math.Pow(paths[i].Count, 4));
                    }
                    catch (Exception)
                    {
                        wordCosts[i] = Int32.MaxValue;
                    }
                }
                int index = 0;
                for (int i = 0; i <= paths.Count - 1; i++)
                {
                    // Picks the lowest-cost path that covers all of text; on equal cost the later
                    // path wins because of <=. If no path covers it, index stays 0.
                    if (lens[i] == text.Length && (lens[index] != text.Length || wordCosts[i] <= wordCosts[index]))
                    {
                        index = i;
                    }
                }
                // The solution holds the entries GetEntry returns for the chosen words, and the
                // alternates below are added to those objects' AlternateWords.
                var solution = paths[index].Select(s => Globals.MiniDict.GetEntry(s)).ToList();
                // For a single character in the solution look at all other paths to see if it appears somewhere there and insert the alternatives
                for (int i = 0; i <= paths.Count - 1; i++)
                {
                    // For every word of every other path, each solution word for which ContainsAny
                    // reports a match gets that word as an alternate. Duplicates and the solution
                    // word itself are skipped.
                    if (i != index)
                    {
                        for (int j = 0; j < paths[i].Count; j++)
                        {
                            for (int k = 0; k < paths[index].Count; k++)
                            {
                                // find correct element
                                if (paths[index][k].ContainsAny(paths[i][j]))
                                {
                                    if (!solution[k].AlternateWords.Contains(paths[i][j]) && paths[index][k] != paths[i][j])
                                    {
                                        solution[k].AlternateWords.Add(paths[i][j]);
                                    }
                                }
                            }
                        }
                    }
                }
                return solution;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetDisambiguitionSolution");
                // Keeps the text visible as one unsegmented non-Hanzi entry.
                return new List<MiniDictEntry> { MiniDictEntry.CreateNonHanziEntry(text) };
            }
        }

        /// <summary>
        /// Collapses each run of consecutive entries whose keys consist only of the listed numeral
        /// characters into one entry via NumberHelper.
        /// </summary>
        void NumberHandling(ref List<MiniDictEntry> words)
        {
            string v = null;
            v = "○零一二两三四五六七八九十百千万亿";
            int numberStart = 0;
            bool inNumber = false;
            for (int i = 0; i <= words.Count - 1; i++)
            {
                if (i > words.Count - 1)
                    break;
                string s = words[i].Key;
                bool isNumber = true;
                // An entry with an empty key counts as a number, because this loop never runs for
                // it.
                for (int j = 0; j <= words[i].Key.Length - 1; j++)
                {
                    if (!v.Contains(s.Substring(j, 1)))
                    {
                        isNumber = false;
                        break;
                    }
                }
                if (!isNumber & inNumber)
                {
                    NumberHelper(ref words, numberStart, i - 1);
                    // Sets i to numberStart + 1. After the run collapses into one entry at
                    // numberStart, the current non-number entry sits at that position, and the
                    // loop increment then moves past it.
                    i -= i - numberStart - 1;
                    inNumber = false;
                }
                if (isNumber)
                {
                    if (!inNumber)
                    {
                        numberStart = i;
                    }
                    inNumber = true;
                }
            }
            // A run that reaches the end of the list has no following entry to end it, so it is
            // handled here.
            if (inNumber)
            {
                NumberHelper(ref words, numberStart, words.Count - 1);
            }
        }

        /// <summary>
        /// Replaces entries numberStart..numberEnd with one entry built from their concatenated
        /// string forms. The result is registered in the user dictionary with its digit conversion
        /// if it is not there yet. A run of one entry is left alone.
        /// </summary>
        void NumberHelper(ref List<MiniDictEntry> words, int numberStart, int numberEnd)
        {
            if (numberEnd - numberStart < 1)
                return;
            string newWord = "";
            for (int j = numberStart; j <= numberEnd; j++)
            {
                newWord += ("" + words[j]);
            }
            var digit = new MiniDictEntry(newWord, "", "", "n", "?", "?");
            // The new entry is written at the run's last slot and the slots before it are removed,
            // so it ends up at numberStart. For example, numberStart 2 and numberEnd 4 overwrite
            // index 4 and remove indices 2 and 3.
            words[numberEnd] = digit;
            if (!Globals.MiniDict.UserDictContainsEntry(newWord))
            {
                Globals.MiniDict.AddUserEntry(newWord, Numbers.ToDigitsConverter(newWord).ToString(), "n", false);
            }
            words.RemoveRange(numberStart, numberEnd - numberStart);
        }
        /// <summary>
        /// Runs the script-specific merging pass, then fills KeySimpl and KeyTrad of every
        /// grammar-point entry from its merged Key. Failures are logged and leave the list as the
        /// pass left it.
        /// </summary>
        void PrefixSuffixGrammarHandling(ref List<MiniDictEntry> words)
        {
            try
            {
                if (Settings.Traditional)
                {
                    PrefixSuffixGrammarHandlingTrad(ref words);
                }
                else
                {
                    PrefixSuffixGrammarHandlingSimpl(ref words);
                }

                foreach (var word in words)
                {
                    if (word.IsGrammarPoint)
                    {
                        try
                        {
                            // A grammar point without KeySimpl cannot be converted. Throwing sends
                            // it to the catch, which logs the current annotation sentence and
                            // falls back to Key for both forms.
                            if (word.KeySimpl == null)
                            {
                                throw new Exception($"{Annotation.Sentences[Annotation.CurrSentenceIdx]} Word: {word.Key} KeySimpl == NULL!!!");
                            }
                            var k = word.Key;
                            // Builds the other script's form by replacing, in Key, each character
                            // of the current script's key with the character at the same position
                            // in the other script's key. Example: in traditional mode with Key
                            // "xQy", KeyTrad "Q" and KeySimpl "q", k becomes "xqy". KeyTrad must
                            // be at least as long as KeySimpl, or the indexing throws into the
                            // catch.
                            for (int i = 0; i < word.KeySimpl.Length; i++)
                            {
                                if (Settings.Traditional)
                                {
                                    k = k.Replace(word.KeyTrad[i], word.KeySimpl[i]);
                                }
                                else
                                {
                                    k = k.Replace(word.KeySimpl[i], word.KeyTrad[i]);
                                }
                            }
                            // The current script's form is the merged Key itself; only the other
                            // form is derived.
                            if (Settings.Traditional)
                            {
                                word.KeySimpl = k;
                                word.KeyTrad = word.Key;
                            }
                            else
                            {
                                word.KeySimpl = word.Key;
                                word.KeyTrad = k;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException("PrefixSuffixGrammarHandling L712", ex, Logger.LogType.Error, "PrefixSuffixGrammarHandling");
                            word.KeySimpl = word.Key;
                            word.KeyTrad = word.Key;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("PrefixSuffixGrammarHandling L723", ex, Logger.LogType.Error, "PrefixSuffixGrammarHandling");
            }
        }

        /// <summary>
        /// Merges grammatical pieces in simplified text in one walk over the list. At each index it
        /// checks for reduplication, 不/没 split words, verb-object splits, complements and suffixes.
        /// Absorbed neighbours are removed with RemoveWord, so the tone queues shrink along with
        /// the list.
        /// </summary>
        void PrefixSuffixGrammarHandlingSimpl(ref List<MiniDictEntry> words)
        {
            Queue<int> deiTones = GetDeiList(words);
            Queue<int> dediTones = GetDeDiList(words);

            // Peeks, without consuming, at the head of the cached queue, and returns 5 for
            // ForDSText or an empty queue. A tone of 5 lets 地 or 得 be absorbed as a suffix below.
            Func<int> getDediTone = () => (ForDSText || dediTones.Count == 0) ? 5 : dediTones.Peek();
            Func<int> getDeiTone = () => (ForDSText || deiTones.Count == 0) ? 5 : deiTones.Peek();

            for (int index = 0; index <= words.Count - 1; index++)
            {
                string curr = words[index].Key;
                // Types are captured from the entry at index before any merge and are not
                // refreshed between passes, unlike curr.
                var wordTypes = words[index].WordTypes;
                string wordTypesI2 = "";
                if (index < words.Count - 2)
                {
                    wordTypesI2 = words[index + 2].WordTypes;
                }
                // With ForDSText set these always return true, so every word-type condition below
                // passes.
                Func<string, bool> wordTypesIsV = (types) => (wordTypes.Contains(types) || ForDSText);
                Func<string, bool> wordTypesI2IsN = (types) => (wordTypesI2.Contains(types) || ForDSText);

                // Up to three passes at the same index, so one entry can absorb several neighbours
                // in turn. Each pass re-reads the list, which earlier merges may have shortened.
                for (int d = 0; d <= 2; d++)
                {
                    if (index < words.Count - 2)
                    {
                        // Reduplication X, XY, Y, where the middle word's two characters equal its
                        // neighbours' keys. The middle entry decides through
                        // WordReduplicationFromPrefixAndSuffix whether to absorb them.
                        if (words[index + 1].Key.Length == 2)
                        {
                            if (words[index + 1].GetKeyChar(0).ToString() == words[index].Key)
                            {
                                if (words[index + 1].GetKeyChar(1).ToString() == words[index + 2].Key)
                                {
                                    if (words[index + 1].WordReduplicationFromPrefixAndSuffix(words[index], words[index + 2]))
                                    {
                                        // Removing index + 2 first keeps index pointing at the
                                        // same neighbour. After both removals the merged middle
                                        // entry sits at index.
                                        RemoveWord(ref words, index + 2, dediTones, deiTones);
                                        RemoveWord(ref words, index, dediTones, deiTones);
                                    }
                                }
                            }
                        }
                    }
                    if (index < words.Count - 2)
                    {
                        // Pattern X 不/没 Y, where Y starts with curr. The third entry absorbs the
                        // first two, and the two removals at index leave it at index.
                        if (words[index + 1].Key == "不" || words[index + 1].Key == "没")
                        {
                            if (words[index + 2].Key.StartsWith(curr))
                            {
                                if (words[index + 2].AddSplitInfix(words[index], words[index + 1]))
                                {
                                    curr = words[index].Key;
                                    // RemoveWord also dequeues the tone queue when the removed
                                    // entry is 得 or 地, which a plain RemoveAt would not.
                                    RemoveWord(ref words, index, dediTones, deiTones); // don't change to words.removeat
                                    RemoveWord(ref words, index, dediTones, deiTones);
                                }
                                // Skips to the next pass whether or not the merge succeeded, so
                                // none of the branches below run on this pass.
                                continue;
                            }
                        }
                    }

                    // Verb, then one of 了个过着完, then noun, all single characters, where verb plus
                    // noun is itself a dictionary word. The noun entry absorbs the other two, e.g.
                    // 吃 了 饭 when 吃饭 is an entry and the types match.
                    if (wordTypesIsV(".v.") && wordTypesI2IsN(".n.") && index < words.Count - 2 && words[index].Key.Length == 1 && words[index + 1].Key.Length == 1 && words[index + 2].Key.Length == 1 && "了个过着完".Contains(words[index + 1].Key) && Globals.MiniDict.ContainsEntry(words[index].Key + words[index + 2].Key))
                    {
                        if (words[index + 2].AddSplitWord(words[index], words[index + 1]))
                        {
                            RemoveWord(ref words, index, dediTones, deiTones);
                            RemoveWord(ref words, index, dediTones, deiTones);
                        }
                    }
                    else if (index < words.Count - 2 && ((words[index + 1].Key == "得" || words[index + 1].Key == "不" || words[index + 1].Key == "没" || words[index + 1].Key == "完") && (words[index + 2].Key == "上" || words[index + 2].Key == "着" || words[index + 2].Key == "了" || words[index + 2].Key == "出" || words[index + 2].Key == "起" || words[index + 2].Key == "起来") || (words[index + 2].Key.StartsWith(words[index].Key) && (words[index + 1].Key == "没" || words[index + 1].Key == "不" || words[index + 1].Key == "一" || words[index + 1].Key == "了"))))
                    {
                        // Reached in two cases. Either the middle word is 得/不/没/完 and the third is
                        // a listed complement, or the third starts with the first and the middle
                        // is 没/不/一/了. A repeated first word takes the middle as an infix (e.g. 看 一
                        // 看); otherwise the first takes both as suffixes. Either way the next two
                        // entries are then removed.
                        var ret = false;
                        if (words[index + 2].Key.StartsWith(words[index].Key))
                            ret = words[index].AddInfix(words[index + 1]);
                        else
                            ret = words[index].AddSuffixes(words[index + 1], words[index + 2]);
                        if (ret)
                        {
                            curr = words[index].Key;
                            RemoveWord(ref words, index + 1, dediTones, deiTones);
                            RemoveWord(ref words, index + 1, dediTones, deiTones);
                        }

                    }
                    else if (index < words.Count - 1 && ("着们者".Contains(words[index + 1].Key) || words[index + 1].Key == "地" && getDediTone() == 5 || words[index + 1].Key == "得" && getDeiTone() == 5 || ((words[index].Key.EndsWith(words[index + 1].Key) || words[index + 1].Key.StartsWith(words[index].Key)) && (words[index].Key.Length == 1 | words[index + 1].Key.Length == 1 && curr != "一" & words[index + 1].Key != "一")) || wordTypesIsV(".v.") && " 过 了 完 得上 得了 得着 得住 不上 不到 不了 不着 不住 不出 不成 出来 儿 下来 上来 起了 起来 起 ".Contains(" " + words[index + 1].Key + " ") || ((wordTypesIsV(".v.") & curr.EndsWith("不") & curr.StartsWith(words[index + 1].Key)) || wordTypesIsV(".n.") | wordTypesIsV(".g.") && " 子 儿 ".Contains(" " + words[index + 1].Key + " "))))
                    {
                        // Single-suffix merge. Because & and | bind tighter than &&, the overlap
                        // test reads (either key has one character) && (neither curr nor the next
                        // key is 一). The last test reads (.n. or .g.) && (next key is 子 or 儿). The
                        // space-padded lists match whole keys only, so 得 alone does not match
                        // inside 得上.
                        if (words[index].AddSuffix(words[index + 1]))
                        {
                            curr = words[index].Key;
                            RemoveWord(ref words, index + 1, dediTones, deiTones);
                        }
                    }
                    // suffix, add next one if dstext and next one is 到， 家， 好， 点
                    else if (index < words.Count - 1 && "到家好点".Contains(words[index + 1].Key) && ForDSText && words[index].AddSuffix(words[index + 1]))
                    {
                        // Reached only for ForDSText when no earlier branch applied. AddSuffix
                        // runs inside the condition, so the removal happens only when it succeeds.
                        // The Contains check is a substring test, so a two-character key such as
                        // 家好 also passes.
                        curr = words[index].Key;
                        RemoveWord(ref words, index + 1, dediTones, deiTones);
                    }
                }
            }
        }

        /// <summary>
        /// Traditional-script counterpart of the simplified pass. It has the same structure, with
        /// traditional forms in the character lists (沒, 著, 過, 個, 來, 兒, 們, 點).
        /// </summary>
        void PrefixSuffixGrammarHandlingTrad(ref List<MiniDictEntry> words)
        {
            Queue<int> deiTones = GetDeiList(words);
            Queue<int> dediTones = GetDeDiList(words);

            Func<int> getDediTone = () => (ForDSText || dediTones.Count == 0) ? 5 : dediTones.Peek();
            Func<int> getDeiTone = () => (ForDSText || deiTones.Count == 0) ? 5 : deiTones.Peek();

            for (int index = 0; index <= words.Count - 1; index++)
            {
                string curr = words[index].Key;
                var wordTypes = words[index].WordTypes;
                string wordTypesI2 = "";
                if (index < words.Count - 2)
                {
                    wordTypesI2 = words[index + 2].WordTypes;
                }
                Func<string, bool> wordTypesIsV = (types) => (wordTypes.Contains(types) || ForDSText);
                Func<string, bool> wordTypesI2IsN = (types) => (wordTypesI2.Contains(types) || ForDSText);

                for (int d = 0; d <= 2; d++)
                {
                    if (index < words.Count - 2)
                    {
                        if (words[index + 1].Key.Length == 2)
                        {
                            if (words[index + 1].GetKeyChar(0).ToString() == words[index].Key)
                            {
                                if (words[index + 1].GetKeyChar(1).ToString() == words[index + 2].Key)
                                {
                                    if (words[index + 1].WordReduplicationFromPrefixAndSuffix(words[index], words[index + 2]))
                                    {
                                        RemoveWord(ref words, index + 2, dediTones, deiTones);
                                        RemoveWord(ref words, index, dediTones, deiTones);
                                    }
                                }
                            }
                        }
                    }
                    if (index < words.Count - 2)
                    {
                        if (words[index + 1].Key == "不" || words[index + 1].Key == "沒")
                        {
                            if (words[index + 2].Key.StartsWith(curr))
                            {
                                if (words[index + 2].AddSplitInfix(words[index], words[index + 1]))
                                {
                                    curr = words[index].Key;
                                    RemoveWord(ref words, index, dediTones, deiTones); // don't change to words.removeat
                                    RemoveWord(ref words, index, dediTones, deiTones);
                                }
                                continue;
                            }
                        }
                    }

                    if (wordTypesIsV(".v.") && wordTypesI2IsN(".n.") && index < words.Count - 2 && words[index].Key.Length == 1 && words[index + 1].Key.Length == 1 && words[index + 2].Key.Length == 1 && "了個過著完".Contains(words[index + 1].Key) && Globals.MiniDict.ContainsEntry(words[index].Key + words[index + 2].Key))
                    {
                        if (words[index + 2].AddSplitWord(words[index], words[index + 1]))
                        {
                            RemoveWord(ref words, index, dediTones, deiTones);
                            RemoveWord(ref words, index, dediTones, deiTones);
                        }
                    }
                    else if (index < words.Count - 2 && wordTypesIsV(".v.") && ((words[index + 1].Key == "得" || words[index + 1].Key == "不" || words[index + 1].Key == "沒") && (words[index + 2].Key == "上" || words[index + 2].Key == "著" || words[index + 2].Key == "了" || words[index + 2].Key == "出" || words[index + 2].Key == "起" || words[index + 2].Key == "起來") || (words[index + 2].Key.StartsWith(words[index].Key) && (words[index + 1].Key == "沒" || words[index + 1].Key == "不" || words[index + 1].Key == "一" || words[index + 1].Key == "了"))))
                    {
                        // In this variant the complement branch also requires the first entry to
                        // pass the verb type test.
                        var ret = false;
                        if (words[index + 2].Key.StartsWith(words[index].Key))
                            ret = words[index].AddInfix(words[index + 1]);
                        else
                            ret = words[index].AddSuffixes(words[index + 1], words[index + 2]);
                        if (ret)
                        {
                            curr = words[index].Key;
                            RemoveWord(ref words, index + 1, dediTones, deiTones);
                            RemoveWord(ref words, index + 1, dediTones, deiTones);
                        }

                    }
                    else if (index < words.Count - 1 && ("著們者".Contains(words[index + 1].Key) || words[index + 1].Key == "地" && getDediTone() == 5 || words[index + 1].Key == "得" && getDeiTone() == 5 || ((words[index].Key.EndsWith(words[index + 1].Key) || words[index + 1].Key.StartsWith(words[index].Key)) && (words[index].Key.Length == 1 | words[index + 1].Key.Length == 1 && curr != "一" & words[index + 1].Key != "一")) || wordTypesIsV(".v.") && " 過 了 完 得上 得了 得著 得住 不上 不到 不了 不著 不住 不出 不成 出來 兒 下來 上來 起了 起來 起 ".Contains(" " + words[index + 1].Key + " ") || ((wordTypesIsV(".v.") & curr.EndsWith("不") & curr.StartsWith(words[index + 1].Key)) || wordTypesIsV(".n.") | wordTypesIsV(".g.") && " 子 兒 ".Contains(" " + words[index + 1].Key + " "))))
                    {
                        if (words[index].AddSuffix(words[index + 1]))
                        {
                            curr = words[index].Key;
                            RemoveWord(ref words, index + 1, dediTones, deiTones);
                        }
                    }
                    // suffix, add next one if dstext and next one is 到， 家， 好， 點
                    else if (index < words.Count - 1 && "到家好點".Contains(words[index + 1].Key) && ForDSText && words[index].AddSuffix(words[index + 1]))
                    {
                        curr = words[index].Key;
                        RemoveWord(ref words, index + 1, dediTones, deiTones);
                    }
                }
            }
        }


        /// <summary>
        /// Removes one entry. When that entry is 得 or 地, it also drops the head of the matching
        /// tone queue, so the queue length follows the number of such entries left.
        /// </summary>
        void RemoveWord(ref List<MiniDictEntry> words, int index, Queue<int> dediTones, Queue<int> deiTones)
        {
            if (words[index].Key == "得")
            {
                deiTones.Dequeue();
            }
            else if (words[index].Key == "地")
            {
                dediTones.Dequeue();
            }
            words.RemoveAt(index);
        }

        /// <summary>
        /// Assigns a tone to each 地 in list order: 4 by default, 4 after 在, and 5 when the
        /// preceding entry's MainWordType is one of the listed codes. The first call caches the
        /// queue; later calls ignore words and return it.
        /// </summary>
        public Queue<int> GetDeDiList(List<MiniDictEntry> words)
        {
            if (dediTone != null)
                return dediTone;
            dediTone = new Queue<int>();
            for (int i = 0; i <= words.Count - 1; i++)
            {
                if (words[i].Key == "地")
                {
                    int t = 4;
                    // A 地 at the start of the list keeps tone 4. The variable next holds the
                    // preceding entry.
                    if (i > 0)
                    {
                        var next = words[i - 1];
                        string kword = next.MainWordType;
                        // 在 is tested first, so it yields 4 whatever its word type.
                        if (next.Key == "在")
                        {
                            t = 4;
                        }
                        else if (kword == "?" || kword == "p" || kword == "a" || kword == "ad" || kword == "an" || kword == "v" || kword == "d" || kword == "z" || kword == "u" || kword == "i" || kword == "l" || kword == "o" || kword == "g")
                        {
                            t = 5;
                        }
                    }
                    dediTone.Enqueue(t);
                }
            }
            return dediTone;
        }

        /// <summary>
        /// Assigns a tone to each 得 in list order, caching the queue as GetDeDiList does. First,
        /// each 得很 entry followed by an entry of type a, ad or an is split in place into 得 plus a
        /// separate 很 entry. The caller's list is therefore changed, and the tone loop below counts
        /// the split 得 too.
        /// </summary>
        public Queue<int> GetDeiList(List<MiniDictEntry> words)
        {
            int x = 0;
            if (deiTone != null)
                return deiTone;
            deiTone = new Queue<int>();
            // The bound is re-read on each pass, so growth from an insert is taken into account.
            // The inserted 很 is checked next and does not match.
            for (int i = 0; i <= words.Count - 2; i++)
            {
                if (words[i].Key == "得很")
                {
                    string nextWord = words[i + 1].MainWordType;
                    if ((nextWord == "a" | nextWord == "ad" | nextWord == "an"))
                    {
                        words[i].Key = "得";
                        words.Insert(i + 1, Globals.MiniDict.GetEntry("很"));
                    }
                }
            }
            for (int i = 0; i <= words.Count - 1; i++)
            {
                // Default tone 5, which a 得 at index 0 keeps.
                if (words[i].Key == "得")
                {
                    x = 5;
                    if (i > 0)
                    {
                        MiniDictEntry prev = words[i - 1];
                        bool found = true;
                        // An entry of unknown type ("?") is judged by the dictionary entry for its
                        // last character. If that character is not in the dictionary either, found
                        // becomes false and the tone moves on to 3.
                        if (words[i - 1].MainWordType == "?")
                        {
                            var key = words[i - 1].Key.Substring(words[i - 1].Key.Length - 1);
                            if (Globals.MiniDict.ContainsEntry(key))
                            {
                                prev = Globals.MiniDict.GetEntry(key);
                            }
                            else
                            {
                                found = false;
                            }
                        }
                        // Tone 3 applies when the preceding word could not be resolved or when
                        // IsRWord or IsDWord holds for it. It drops to 2 if the following entry's
                        // type passes the "un" test.
                        if (!found || prev.IsRWord() || prev.IsDWord())
                        {
                            x = 3;
                            if (i < words.Count - 1)
                            {
                                MiniDictEntry nextEntry = words[i + 1];
                                if (nextEntry.MainWordType == "?")
                                {
                                    nextEntry = Globals.MiniDict.GetEntry(words[i + 1].Key.Substring(0, 1));
                                }
                                // This is a substring test on "un", so the types "u", "n", "un"
                                // and an empty type all pass. A following entry of unknown type is
                                // judged by its first character's entry.
                                if ("un".Contains(nextEntry.MainWordType))
                                {
                                    x = 2;
                                }
                            }
                        }
                    }
                    deiTone.Enqueue(x);
                }
            }
            return deiTone;
        }

        /// <summary>
        /// Computes a tone for each 为, rebuilt on every call. The default is 4. It becomes 2 when
        /// the surrounding clause has a word containing 何 or 变 before 为, a word containing 何 after
        /// it, or a word containing 所 from 为 onward. The clause is bounded by punctuation and by 20
        /// entries on each side.
        /// </summary>
        public Queue<int> GetWeiList(ref List<MiniDictEntry> words)
        {
            var weiTone = new Queue<int>();
            int x;
            int targetCheckBef;
            for (int i = 0; i <= words.Count - 1; i++)
            {
                if (words[i].Key == "为")
                {
                    x = 4;
                    // sentBreakAft is the first punctuation entry from i up to i + 20; when none
                    // is found it is i + 20, clipped to the list end.
                    int sentBreakAft = Math.Min(words.Count - 1, i + 20);
                    for (int j = i; j <= Math.Min(words.Count - 1, i + 20); j++)
                    {
                        if (",.;:!\"?‘。？！\r\n".Contains(words[j].Key))
                        {
                            sentBreakAft = j;
                            break;
                        }
                    }
                    // targetCheckBef becomes the index just after the nearest punctuation entry at
                    // or before i, within 20 entries; otherwise it is i - 20, clipped to 0.
                    targetCheckBef = Math.Max(0, i - 20);
                    for (int j = i; j >= targetCheckBef; j--)
                    {
                        if (",.;:!\"?‘。？！\r\n".Contains(words[j].Key))
                        {
                            targetCheckBef = j + 1;
                            break;
                        }
                    }
                    bool weiFound = false;
                    // Example: entries 变, 为, X with no punctuation give 2, because 变 lies between
                    // targetCheckBef 0 and i - 1.
                    for (int j = targetCheckBef; j <= i - 1; j++)
                    {
                        if (words[j].Key.Contains("何") | words[j].Key.Contains("变"))
                        {
                            x = 2;
                            weiFound = true;
                            break;
                        }
                    }
                    if (!weiFound)
                    {
                        for (int j = i + 1; j <= sentBreakAft; j++)
                        {
                            if (words[j].Key.Contains("何"))
                            {
                                x = 2;
                                weiFound = true;
                                break;
                            }
                        }
                    }
                    if (!weiFound)
                    {
                        for (int j = i; j <= sentBreakAft; j++)
                        {
                            if (words[j].Key.Contains("所"))
                            {
                                x = 2;
                                break;
                            }
                        }
                    }
                    weiTone.Enqueue(x);
                }
            }
            return weiTone;
        }

        /// <summary>
        /// Computes a tone for each 只 on every call: 3 by default, and 1 when measure-word context
        /// is found. After an entry ending in 们, or one whose key occurs in "我你们您", 3 is kept
        /// without further checks.
        /// </summary>
        public Queue<int> GetZhiList(ref List<MiniDictEntry> words)
        {
            Queue<int> zhi = new Queue<int>();
            int x;
            for (int i = 0; i <= words.Count - 1; i++)
            {
                if (words[i].Key == "只")
                {
                    x = 3;
                    if (!(i > 0 && (words[i - 1].Key.EndsWith("们") | "我你们您".Contains(words[i - 1].Key))))
                    {
                        int lookUntil = -1;
                        // Scans 只 itself and up to four following entries, stopping at
                        // punctuation. An entry ending in 的 at i + 1 or i + 2 gives 1 and sets
                        // lookUntil. The first word found in zhiWords gives 1 if it directly
                        // follows 只 or comes after such a 的, and ends the scan either way.
                        for (int j = i; j <= Math.Min(words.Count - 1, i + 4); j++)
                        {
                            if (",.;:!\"?‘。？！".Contains(words[j].Key))
                            {
                                break;
                            }
                            if (words[j].Key.EndsWith("的"))
                            {
                                lookUntil = j;
                                if (j == i + 1 | j == i + 2)
                                {
                                    x = 1;
                                }
                            }
                            if (Globals.MiniDict.zhiWords.Contains(words[j].Key))
                            {
                                if ((j == i + 1) | lookUntil >= 0)
                                {
                                    x = 1;
                                }
                                else
                                {
                                    break;
                                }
                                break;
                            }
                        }
                        // A preceding entry whose last character is a listed numeral, 几, 多, 少 or
                        // an ASCII digit gives 1, e.g. 三 只. This check and the noun check below
                        // set 1 regardless of what the scan found.
                        if (i > 0 && "一二两三四五六七八九十百千万亿几多少0123456789".Contains(words[i - 1].Key.Substring(words[i - 1].Key.Length - 1, 1)))
                        {
                            x = 1;
                        }
                        // A following entry of type n also gives 1.
                        if (i < words.Count - 1 && words[i + 1].MainWordType == "n")
                        {
                            x = 1;
                        }
                    }
                    zhi.Enqueue(x);
                }
            }
            return zhi;
        }
    }
}
