/*
 * Finds Chinese grammar patterns built from two or three marker words, such as 一A就B or 虽然A但是B, and
 * returns them as MiniDictEntry items. GetGrammarPoints picks the traditional or simplified
 * scanner from Settings.Traditional. Each scanner walks the sentence once, records the latest
 * index of every marker seen, and after each position asks ShouldAddToDict whether a pattern's
 * markers appear in order. A match removes those markers so the same occurrence is not reported
 * again. DoAddToDict builds the entry, skips keys in the known-words list and can drop a shorter
 * pattern covered by the longer one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TorlaDex.Model.Annotator
{
    public static class GrammarPatternsAlt
    {
        /// <summary>
        /// The choice follows the global setting, not the sentence, so text in the other script
        /// matches only markers spelled the same in both lists.
        /// </summary>
        public static List<MiniDictEntry> GetGrammarPoints(string sentence, List<MiniDictEntry> sent)
        {
            if (!Settings.Traditional)
            {
                return GetGrammarPointsSimpl(sentence, sent);
            }
            else
            {
                return GetGrammarPointsTrad(sentence, sent);
            }
        }

        /// <summary>
        /// Scans a traditional-script sentence and returns patterns in the order they complete. If
        /// an exception occurs, it is logged and the entries gathered so far are returned.
        /// </summary>
        public static List<MiniDictEntry> GetGrammarPointsTrad(string sentence, List<MiniDictEntry> sent)
        {
            List<MiniDictEntry> grammarPoints = new List<MiniDictEntry>();

            try
            {
                // Marker words. One-, two- and three-character slices are all looked up at each
                // position, so 一 is recorded on its own and also as the start of 一個 or 一邊.
                List<string> interestingWords = "一 一個 好 就 連 連一個 也 都 也沒 也不 都沒 都不 生 的氣 只要 如果 的話 從 到 為 而 又 邊 一邊 越 離 近 遠 雖然 但 但是 可 可是 不但 而且".Split(' ').ToList();

                // Maps each marker to the index where it was last seen. A marker is absent until
                // it is seen, and absent again after a pattern consumes it.
                Dictionary<string, int> indexOfLast = new Dictionary<string, int>();

                for (int i = 0; i < sentence.Length; i++)
                {
                    string currentWord = sentence.Substring(i, 1);
                    // Near the end of the sentence these slices are empty strings, which never
                    // match a marker.
                    string currentWord2 = ((i < sentence.Length - 1) ? sentence.Substring(i, 2) : "");                    //2 character word coming up
                    string currentWord3 = ((i < sentence.Length - 2) ? sentence.Substring(i, 3) : "");                    //3 character word coming up

                    if (interestingWords.Contains(currentWord))
                    {
                        // A repeated 又, 越 or 邊 completes a pattern that uses the same word twice.
                        // It is reported when the second one appears, and the key is cleared so a
                        // new pair can start. Any other repeated marker just moves to the newer
                        // index.
                        if (indexOfLast.ContainsKey(currentWord))
                        {
                            if (currentWord == "又")
                            {
                                DoAddToDict(grammarPoints, "又A又B", "you A you B", "4040", "both A and B; A and also B");
                                indexOfLast.Remove(currentWord);
                            }
                            else if (currentWord == "越")
                            {
                                DoAddToDict(grammarPoints, "越A越B", "yue A yue B\u200B\u200B", "4040", "the more A, the more B");
                                indexOfLast.Remove(currentWord);
                            }
                            else if (currentWord == "邊")
                            {
                                DoAddToDict(grammarPoints, "邊A邊B", "bian A bian B", "1010", "doing A and B at the same time (shortened version of 一邊A一邊B)");
                                indexOfLast.Remove(currentWord);
                            }
                            else
                            {
                                // Keeping only the latest index means the checks below pair this
                                // marker with the nearest earlier opener, not the first one in the
                                // sentence.
                                indexOfLast[currentWord] = i;
                            }
                        }
                        else
                        {
                            indexOfLast.Add(currentWord, i);
                        }
                    }
                    // A two-character marker is recorded at the index of its first character, the
                    // same index as the single character there. So at a 但是, both 但 and 但是 sit at
                    // i.
                    if (interestingWords.Contains(currentWord2))
                    {
                        if (indexOfLast.ContainsKey(currentWord2))
                        {
                            if (currentWord2 == "一邊")
                            {
                                // A second 一邊 completes 一邊A一邊B. Clearing 一, 一邊 and 邊 keeps these
                                // pieces from later matching 一A就B or 邊A邊B, and the keyToRemove
                                // drops a 邊A邊B entry if one was added earlier.
                                DoAddToDict(grammarPoints, "一邊A一邊B", "yi bian A yi bian B", "110110", "doing A and B at the same time", "邊A邊B");
                                indexOfLast.Remove(currentWord);
                                indexOfLast.Remove(currentWord2);
                                indexOfLast.Remove("邊");
                            }
                            else
                            {
                                indexOfLast[currentWord2] = i;
                            }
                        }
                        else
                        {
                            indexOfLast.Add(currentWord2, i);
                        }
                    }
                    // Only 連一個 is three characters long. It always takes the newest index and has
                    // no repeat handling.
                    if (interestingWords.Contains(currentWord3))
                    {
                        indexOfLast[currentWord3] = i;
                    }

                    // These checks run after every character, in this order, and each match
                    // removes its markers, so earlier checks win. 一A好就B is tried before 一A就B, and
                    // every 連一個 or 一個 form before the bare 連 forms, so the longer pattern consumes
                    // the shared markers first.
                    if (ShouldAddToDict("一", "好", "就", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "一A好就B", "yi A hao jiu B", "10340", "as soon as A is finished, B will happen; as soon as A is finished, B becomes true too");
                    }
                    // Example: for 我一回家就睡, 一 is recorded at 1 and 就 at 4. At i = 4 the three-part
                    // check fails because no 好 was seen. This check sees 4 > 1, adds 一A就B and
                    // removes 一 and 就, so a later 就 does not report it again.
                    if (ShouldAddToDict("一", "就", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "一A就B", "yi A jiu B", "1040", "as soon as A, B; when A happens, B will happen too; when A becomes true, B becomes true too");
                    }
                    if (ShouldAddToDict("只要", "就", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "只要A就B", "zhi yao A jiu B", "34040", "whenever A happens, B results; as long as A is true, B will be true too");
                    }
                    // 連一個 is recorded at the 連, and 一 and 一個 one index later. A match here also
                    // removes the single 連, 一 and 也, so the following 一個X也沒 and 連X也 checks no
                    // longer see them. 一個 itself stays recorded.
                    if (ShouldAddToDict("連一個", "也沒", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "連一個X也沒", "lian yi ge X ye mei", "214032", "not even one X");
                    }
                    if (ShouldAddToDict("連一個", "也不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "連一個X也不", "lian yi ge X ye bu", "214034", "not even one X");
                    }
                    if (ShouldAddToDict("連一個", "都沒", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "連一個X都沒", "lian yi ge X dou mei", "214012", "not even one X");
                    }
                    if (ShouldAddToDict("連一個", "都不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "連一個X都不", "lian yi ge X dou bu", "214014", "not even one X");
                    }
                    if (ShouldAddToDict("連", "都不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "連X都不", "lian X dou bu", "2014", "not even one X");
                    }
                    if (ShouldAddToDict("一個", "也沒", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "一個X也沒", "yi ge X ye mei", "14032", "not even one X");
                    }
                    if (ShouldAddToDict("一個", "也不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "一個X也不", "yi ge X ye bu", "14034", "not even one X");
                    }
                    if (ShouldAddToDict("一個", "都沒", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "一個X都沒", "yi ge X dou mei", "14012", "not even one X");
                    }
                    if (ShouldAddToDict("一個", "都不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "一個X都不", "yi ge X dou bu", "14014", "not even one X");
                    }
                    // 也 and 也沒 are recorded at the same index, and this check runs before the bare
                    // 連X也. Its match removes 連 and the single 也 too, so 連X也 is not also added for
                    // the same words. Afterwards the first 連X也 entry already in the list, if any,
                    // is removed.
                    if (ShouldAddToDict("連", "也沒", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "連X也沒", "lian X ye mei", "2032", "not even one X", "連X也");
                    }
                    if (ShouldAddToDict("連", "也不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "連X也不", "lian X ye bu", "2034", "not even one X", "連X也");
                    }
                    if (ShouldAddToDict("連", "都沒", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "連X都沒", "lian X dou mei", "2012", "not even one X", "連X都");
                    }
                    if (ShouldAddToDict("連", "都不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "連X都不", "lian X dou bu", "2014", "not even one X", "連X都");
                    }
                    if (ShouldAddToDict("連", "也", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "連X也", "lian X ye", "203", "even X");
                    }
                    if (ShouldAddToDict("連", "都", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "連X都", "lian X dou", "201", "even X");
                    }
                    // 的氣 is a two-character marker recorded at the index of 的, so X is whatever
                    // lies between 生 and 的.
                    if (ShouldAddToDict("生", "的氣", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "生X的氣", "sheng X de qi", "1054", "angry at X (from 生氣 = angry)");
                    }
                    if (ShouldAddToDict("如果", "就", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "如果A就B", "ru guo A jiu B", "23040", "If A, then B");
                    }
                    // Unlike 如果, the 的話 marker follows the condition, so only the order 的話 then 就
                    // is checked, and A lies before both.
                    if (ShouldAddToDict("的話", "就", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "A的話就B", "A de hua jiu B", "05440", "If A, then B (unlike 如果, 的話 comes after the condition)");
                    }
                    if (ShouldAddToDict("從", "到", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "從A到B", "cong A dao B", "2040", "From A to B");
                    }
                    if (ShouldAddToDict("為", "而", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "為A而B", "wei A er B", "2020", "do B for A; because of A, B");
                    }
                    // The two 離 checks share the 離 marker, so whichever of 近 or 遠 appears first
                    // after 離 consumes it.
                    if (ShouldAddToDict("離", "近", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "離X近", "li X jin", "204", "close to X");
                    }
                    if (ShouldAddToDict("離", "遠", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "離X遠", "li X yuan", "203", "far away from X; away from X (with specification of the distance)");
                    }
                    if (ShouldAddToDict("從", "到", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "從A到B", "cong A dao B", "2040", "from A to B");
                    }
                    // 但是 is tried before 但, and both sit at the same index. A match here also
                    // clears the single 但, so 雖然A但B is not added for the same pair.
                    if (ShouldAddToDict("雖然", "但是", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "雖然A但是B", "sui ran A dan shi B", "125445", "although A, B (in Chinese you literally say \"although A, but B\")", "雖然A但B");
                    }
                    if (ShouldAddToDict("雖然", "但", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "雖然A但B", "sui ran A dan B", "12545", "although A, B (in Chinese you literally say \"although A, but B\")");
                    }
                    // 可是 and 可 follow the same order rule as 但是 and 但 above.
                    if (ShouldAddToDict("雖然", "可是", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "雖然A可是B", "sui ran A ke shi B", "125345", "although A, B (in Chinese you literally say \"although A, but B\")", "雖然A可B");
                    }
                    if (ShouldAddToDict("雖然", "可", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "雖然A可B", "sui ran A ke B", "12535", "although A, B (in Chinese you literally say \"although A, but B\")");
                    }
                    if (ShouldAddToDict("不但", "而且", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "不但A而且B", "bu dan A er qie B", "440230", "not only A, but also B");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetGrammarPointsTrad");
            }
            return grammarPoints;
        }


        /// <summary>
        /// Same steps in the same order as GetGrammarPointsTrad, using simplified markers and
        /// pattern keys. Like it, it logs an exception and returns the entries gathered up to that
        /// point.
        /// </summary>
        public static List<MiniDictEntry> GetGrammarPointsSimpl(string sentence, List<MiniDictEntry> sent)
        {
            List<MiniDictEntry> grammarPoints = new List<MiniDictEntry>();

            try
            {
                List<string> interestingWords = "一 一个 好 就 连 连一个 也 都 也没 也不 都没 都不 生 的气 只要 如果 的话 从 到 为 而 又 边 一边 越 离 近 远 虽然 但 但是 可 可是 不但 而且".Split(' ').ToList();

                Dictionary<string, int> indexOfLast = new Dictionary<string, int>();

                for (int i = 0; i < sentence.Length; i++)
                {
                    string currentWord = sentence.Substring(i, 1);
                    string currentWord2 = ((i < sentence.Length - 1) ? sentence.Substring(i, 2) : "");                    //2 character word coming up
                    string currentWord3 = ((i < sentence.Length - 2) ? sentence.Substring(i, 3) : "");                    //3 character word coming up

                    if (interestingWords.Contains(currentWord))
                    {
                        if (indexOfLast.ContainsKey(currentWord))
                        {
                            if (currentWord == "又")
                            {
                                DoAddToDict(grammarPoints, "又A又B", "you A you B", "4040", "both A and B; A and also B");
                                indexOfLast.Remove(currentWord);
                            }
                            else if (currentWord == "越")
                            {
                                DoAddToDict(grammarPoints, "越A越B", "yue A yue B", "4040", "the more A, the more B");
                                indexOfLast.Remove(currentWord);
                            }
                            else if (currentWord == "边")
                            {
                                DoAddToDict(grammarPoints, "边A边B", "bian A bian B", "1010", "doing A and B at the same time (shortened version of 一边A一边B)");
                                indexOfLast.Remove(currentWord);
                            }
                            else
                            {
                                indexOfLast[currentWord] = i;
                            }
                        }
                        else
                        {
                            indexOfLast.Add(currentWord, i);
                        }
                    }
                    if (interestingWords.Contains(currentWord2))
                    {
                        if (indexOfLast.ContainsKey(currentWord2))
                        {
                            if (currentWord2 == "一边")
                            {
                                DoAddToDict(grammarPoints, "一边A一边B", "yi bian A yi bian B", "110110", "doing A and B at the same time", "边A边B");
                                indexOfLast.Remove(currentWord);
                                indexOfLast.Remove(currentWord2);
                                indexOfLast.Remove("边");
                            }
                            else
                            {
                                indexOfLast[currentWord2] = i;
                            }
                        }
                        else
                        {
                            indexOfLast.Add(currentWord2, i);
                        }
                    }
                    if (interestingWords.Contains(currentWord3))
                    {
                        indexOfLast[currentWord3] = i;
                    }

                    if (ShouldAddToDict("一", "好", "就", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "一A好就B", "yi A hao jiu B", "10340", "as soon as A is finished, B will happen; as soon as A is finished, B becomes true too");
                    }
                    if (ShouldAddToDict("一", "就", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "一A就B", "yi A jiu B", "1040", "as soon as A, B; when A happens, B will happen too; when A becomes true, B becomes true too");
                    }
                    if (ShouldAddToDict("只要", "就", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "只要A就B", "zhi yao A jiu B", "34040", "whenever A happens, B results; as long as A is true, B will be true too");
                    }
                    if (ShouldAddToDict("连一个", "也没", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "连一个X也没", "lian yi ge X ye mei", "214032", "not even one X");
                    }
                    if (ShouldAddToDict("连一个", "也不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "连一个X也不", "lian yi ge X ye bu", "214034", "not even one X");
                    }
                    if (ShouldAddToDict("连一个", "都没", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "连一个X都没", "lian yi ge X dou mei", "214012", "not even one X");
                    }
                    if (ShouldAddToDict("连一个", "都不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "连一个X都不", "lian yi ge X dou bu", "214014", "not even one X");
                    }
                    if (ShouldAddToDict("连", "都不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "连X都不", "lian X dou bu", "2014", "not even one X");
                    }
                    if (ShouldAddToDict("一个", "也没", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "一个X也没", "yi ge X ye mei", "14032", "not even one X");
                    }
                    if (ShouldAddToDict("一个", "也不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "一个X也不", "yi ge X ye bu", "14034", "not even one X");
                    }
                    if (ShouldAddToDict("一个", "都没", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "一个X都没", "yi ge X dou mei", "14012", "not even one X");
                    }
                    if (ShouldAddToDict("一个", "都不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "一个X都不", "yi ge X dou bu", "14014", "not even one X");
                    }
                    if (ShouldAddToDict("连", "也没", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "连X也没", "lian X ye mei", "2032", "not even one X", "连X也");
                    }
                    if (ShouldAddToDict("连", "也不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "连X也不", "lian X ye bu", "2034", "not even one X", "连X也");
                    }
                    if (ShouldAddToDict("连", "都没", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "连X都没", "lian X dou mei", "2012", "not even one X", "连X都");
                    }
                    if (ShouldAddToDict("连", "都不", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "连X都不", "lian X dou bu", "2014", "not even one X", "连X都");
                    }
                    if (ShouldAddToDict("连", "也", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "连X也", "lian X ye", "203", "even X");
                    }
                    if (ShouldAddToDict("连", "都", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "连X都", "lian X dou", "201", "even X");
                    }
                    if (ShouldAddToDict("生", "的气", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "生X的气", "sheng X de qi", "1054", "angry at X (from 生气 = angry)");
                    }
                    if (ShouldAddToDict("如果", "就", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "如果A就B", "ru guo A jiu B", "23040", "If A, then B");
                    }
                    if (ShouldAddToDict("的话", "就", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "A的话就B", "A de hua jiu B", "05440", "If A, then B (unlike 如果, 的话 comes after the condition)");
                    }
                    if (ShouldAddToDict("从", "到", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "从A到B", "cong A dao B", "2040", "From A to B");
                    }
                    if (ShouldAddToDict("为", "而", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "为A而B", "wei A er B", "2020", "do B for A; because of A, B");
                    }
                    if (ShouldAddToDict("离", "近", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "离X近", "li X jin", "204", "close to X");
                    }
                    if (ShouldAddToDict("离", "远", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "离X远", "li X yuan", "203", "far away from X; away from X (with specification of the distance)");
                    }
                    if (ShouldAddToDict("从", "到", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "从A到B", "cong A dao B", "2040", "from A to B");
                    }
                    if (ShouldAddToDict("虽然", "但是", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "虽然A但是B", "sui ran A dan shi B", "125445", "although A, B (in Chinese you literally say \"although A, but B\")", "虽然A但B");
                    }
                    if (ShouldAddToDict("虽然", "但", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "虽然A但B", "sui ran A dan B", "12545", "although A, B (in Chinese you literally say \"although A, but B\")");
                    }
                    if (ShouldAddToDict("虽然", "可是", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "虽然A可是B", "sui ran A ke shi B", "125345", "although A, B (in Chinese you literally say \"although A, but B\")", "虽然A可B");
                    }
                    if (ShouldAddToDict("虽然", "可", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "虽然A可B", "sui ran A ke B", "12535", "although A, B (in Chinese you literally say \"although A, but B\")");
                    }
                    if (ShouldAddToDict("不但", "而且", indexOfLast))
                    {
                        DoAddToDict(grammarPoints, "不但A而且B", "bu dan A er qie B", "440230", "not only A, but also B");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetGrammarPointsSimpl");
            }
            return grammarPoints;
        }

        /// <summary>
        /// True only when all three markers are recorded with strictly increasing indexes. On
        /// success exactly these three keys are removed; unlike the two-part form, single
        /// characters inside them are left alone. Example: 一 at 1, 好 at 3 and 就 at 5 match, but 一
        /// at 1, 就 at 3 and 好 at 5 do not.
        /// </summary>
        private static bool ShouldAddToDict(string part1, string part2, string part3, Dictionary<string, int> indexOfLast)
        {
            if (indexOfLast.ContainsKey(part1) && indexOfLast.ContainsKey(part2) && indexOfLast.ContainsKey(part3) && indexOfLast[part2] > indexOfLast[part1] && indexOfLast[part3] > indexOfLast[part2])
            {
                indexOfLast.Remove(part1);
                indexOfLast.Remove(part2);
                indexOfLast.Remove(part3);
                return true;
            }
            return false;
        }


        private static bool ShouldAddToDict(string part1, string part2, Dictionary<string, int> indexOfLast)
        {
            // part2's latest index must be strictly greater than part1's, so two markers recorded
            // at the same index never pair with each other.
            if (indexOfLast.ContainsKey(part1) && indexOfLast.ContainsKey(part2) && indexOfLast[part2] > indexOfLast[part1])
            {
                indexOfLast.Remove(part1);
                indexOfLast.Remove(part2);
                // Also clears every single-character marker contained in either part. For example,
                // a 雖然…但是 match clears 但, so the shorter forms that share characters with this
                // match cannot fire for it afterwards.
                foreach (char c in (part1 + part2).ToCharArray())
                {
                    if (indexOfLast.ContainsKey(c.ToString()))
                    {
                        indexOfLast.Remove(c.ToString());
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Skips any pattern whose key KnownWordsList.DefInst.IsInListSync reports as listed.
        /// Otherwise it appends an extended, non-hanzi entry with Hsk -1, using the key as the
        /// grammar point name. There is no check for an equal entry already in the list, so a
        /// pattern whose markers recur is listed once per occurrence.
        /// </summary>
        private static void DoAddToDict(List<MiniDictEntry> list, string key, string pinyin, string tones, string def, string keyToRemove = "")
        {
            if (KnownWordsList.DefInst.IsInListSync(key))
            {
                return;
            }
            MiniDictEntry me = new MiniDictEntry() { Key = key, Pinyin = pinyin, Tones = tones, IsHanziEntry = false, GrammarPointName = key, Hsk = -1, IsExtendedEntry = true, Definition = def };
            // Reads the setting at call time, which matches the scanner GetGrammarPoints chose
            // from the same setting.
            if (Settings.Traditional)
            {
                me.KeyTrad = key;
            }
            else
            {
                me.KeySimpl = key;
            }
            list.Add(me);

            // The lookup runs after the add, and the new entry's key differs from keyToRemove.
            // Only the first entry with that key is removed, even if several exist.
            MiniDictEntry remove = list.FirstOrDefault(n => n.Key == keyToRemove);
            if (remove != null)
            {
                list.Remove(remove);
            }
        }
    }
}
