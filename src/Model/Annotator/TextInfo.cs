/*
 * Rates a text's difficulty on a 1–10 scale from the frequency ratings of its entries, and turns
 * such a rating into a plain label. The constructor walks a list of dictionary entries once. It
 * counts characters and words, in total and unique, and counts the unique characters that Settings
 * marks as known. It also averages frequency ratings both per occurrence and per unique word, then
 * maps the mean onto the scale. GetCharBasedDifficulty does the same per Hanzi character of raw
 * text using Globals.MiniDict. LoadHskLevels fills HSKWordsCnt separately, so it has to run on the
 * instance before those counts mean anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorlaDex.Model.Annotator
{
    /// <summary>
    /// Used to generate an overview difficult description for a certain text (e.g. used in the card detail view)
    /// </summary>
    public class TextInfo
    {
        // General info
        public int CharCnt { get; }
        public int UniqueCharCnt { get; }
        public int UnknownCharCnt { get; }
        public int UniqueKnownCharCnt { get; }
        public int WordCnt { get; }
        public int UniqueWordCnt { get; }
        public int UnknownWordCnt { get; }
        public double Difficulty { get; }
        /// <summary>
        /// Recomputed from Difficulty on every read; the constructor never leaves Difficulty below
        /// 1, so the zero "unknown" case is not reached through this property.
        /// </summary>
        public string DifficultyText { get { return GetDifficultyText(Difficulty); } }
        /// <summary>
        /// Rounds the rating to the nearest whole number before choosing a label; Math.Round uses
        /// banker's rounding by default, so 4.5 gives 4 (lower intermediate) while 4.6 gives 5
        /// (intermediate).
        /// </summary>
        public static string GetDifficultyText(double difficulty, bool showHSK = false)
        {
            // Zero is what GetCharBasedDifficulty returns on failure, so it is caught before
            // rounding; a value like 0.3 would instead round to 0 and read total beginner.
            if (difficulty == 0)
            {
                return "unknown";
            }

            string difficultyStr = "unknown";
            var difficultyInt = (int)Math.Round(difficulty);
            if (difficultyInt <= 1)
                difficultyStr = "total beginner";
            else if (difficultyInt == 2)
                difficultyStr = "beginner";
            else if (difficultyInt == 3)
                difficultyStr = "elementary";
            else if (difficultyInt == 4)
                difficultyStr = "lower intermediate";
            else if (difficultyInt == 5)
                difficultyStr = "intermediate";
            else if (difficultyInt == 6)
                difficultyStr = "upper intermediate";
            else if (difficultyInt == 7)
                difficultyStr = "advanced";
            else if (difficultyInt == 8)
                difficultyStr = "highly advanced";
            else
                difficultyStr = "expert";

            // Appends the rounded level as a hint, e.g. 3.2 gives "elementary (~HSK 3)"; anything
            // rounding to 7 or more reads "above HSK 6".
            if (showHSK)
            {
                // Maximum level is HSK 6. Shown not to overwhelm the user
                if (difficultyInt <= 6)
                    difficultyStr += string.Format(" (~HSK {0})", difficultyInt);
                else
                    difficultyStr += " (above HSK 6)";
            }

            return difficultyStr;
        }
        /// <summary>
        /// Percentage from 0 to 100 of distinct characters in the text that Settings marks as
        /// known.
        /// </summary>
        public double KnownCharsPercent { get; }

        /// <summary>
        /// Scores raw text using only Hanzi that Globals.MiniDict holds with a positive frequency
        /// rating; all other characters are skipped and affect neither average.
        /// </summary>
        public static double GetCharBasedDifficulty(string text)
        {
            try
            {
                List<char> parsedChars = new List<char>();


                double avgByUnique = 0;
                double avgByTotal = 0;
                int uniqueCnt = 0;
                int totalCnt = 0;

                foreach (char ch in text)
                {
                    // The inner try logs a failing character and moves on, so the rest of the text
                    // is still scored.
                    try
                    {
                        if (Hanzi.IsHanzi(ch))
                        {
                            if (Globals.MiniDict.ContainsEntry(ch))
                            {
                                double frq = Globals.MiniDict.GetEntry(ch).FrequencyRating;
                                if (frq > 0)
                                {
                                    // Only a character's first occurrence feeds the unique
                                    // average, but every occurrence feeds the total average, so
                                    // often-repeated characters weigh more in the latter.
                                    if (!parsedChars.Contains(ch))
                                    {
                                        parsedChars.Add(ch);
                                        uniqueCnt++;
                                        avgByUnique += frq;
                                    }
                                    totalCnt++;
                                    avgByTotal += frq;
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.LogException(exc, Logger.LogType.Error, "GetCharBasedDifficulty");
                    }
                }

                if (uniqueCnt == 0)
                    return 0;
                var avgByUniqueFinal = avgByUnique / uniqueCnt;
                var avgByTotalFinal = avgByTotal / totalCnt;


                // Avg
                var avgFinal = (avgByUniqueFinal + avgByTotalFinal) / 2;

                // Normalize
                double normalizedDifficulty = 100 - avgFinal;
                // Worked example: a mean of 80 gives (100 − 80) / 2 − 1 = 9. Means above 96 clamp
                // to 1 and means below 78 clamp to 10.
                normalizedDifficulty /= 2;
                normalizedDifficulty -= 1;
                if (normalizedDifficulty > 10)
                    normalizedDifficulty = 10;
                else if (normalizedDifficulty < 1)
                    normalizedDifficulty = 1;


                return normalizedDifficulty;
            }
            catch (Exception exc)
            {
                // Any other failure yields 0, which GetDifficultyText shows as unknown.
                Logger.LogException(exc, Logger.LogType.Error, "GetCharBasedDifficulty");
                return 0;
            }
        }

        /// <summary>
        /// Slot 0 counts entries without a positive Hsk value and other slots count entries of that
        /// level; the array stays all zero until LoadHskLevels runs.
        /// </summary>
        public int[] HSKWordsCnt { get; } = new int[7];

        /// <summary>
        /// Creates an instance of the class
        /// </summary>
        /// <param name="annWords">List of annotation words</param>
        public TextInfo(List<MiniDictEntry> annWords)
        {
            // Count chars
            List<string> parsedWords = new List<string>();
            // Both lists only detect first occurrences: characters come from Key, while words are
            // deduplicated by OriginalKey.
            List<char> parsedChars = new List<char>();

            double avgByUnique = 0;
            double avgByTotal = 0;
            // The two "Known" variables are counts of rated entries, not sums, and serve as the
            // divisors of the two averages.
            double avgByUniqueKnown = 0;
            double avgByTotalKnown = 0;
            foreach (MiniDictEntry word in annWords)
            {
                // Count unique chars
                foreach (char ch in word.Key.ToCharArray())
                {
                    if (!parsedChars.Contains(ch))
                    {
                        parsedChars.Add(ch);
                        UniqueCharCnt++;

                        // Known-ness is checked once per distinct character, so UniqueKnownCharCnt
                        // never exceeds UniqueCharCnt.
                        if (Settings.IsCharKnown(ch))
                            UniqueKnownCharCnt++;
                    }
                }

                // Count unique words
                if (!parsedWords.Contains(word.OriginalKey))
                {
                    parsedWords.Add(word.OriginalKey);
                    UniqueWordCnt++;
                    // Entries rated 0 or below still count as words but are left out of both
                    // averages.
                    if (word.FrequencyRating > 0)
                    {
                        avgByUnique += word.FrequencyRating;
                        avgByUniqueKnown++;
                    }
                }
                WordCnt++;
                // Adds the whole Key length, so every character of every entry is counted, repeats
                // included.
                CharCnt += word.Key.Length;
                if (word.FrequencyRating > 0)
                {
                    avgByTotal += word.FrequencyRating;
                    avgByTotalKnown++;
                }
            }

            var avgByUniqueFinal = avgByUnique / avgByUniqueKnown;
            var avgByTotalFinal = avgByTotal / avgByTotalKnown;
            // Avg
            var avgFinal = (avgByUniqueFinal + avgByTotalFinal) / 2;

            // Normalize
            double normalizedDifficulty = 100 - avgFinal;
            normalizedDifficulty /= 2;
            // The offset here is 3 rather than 1, so the same mean rates two points lower than in
            // GetCharBasedDifficulty. For example, a mean of 80 gives 20 / 2 − 3 = 7. Means above
            // 92 clamp to 1 and means below 74 clamp to 10.
            normalizedDifficulty -= 3;
            if (normalizedDifficulty > 10)
                normalizedDifficulty = 10;
            else if (normalizedDifficulty < 1)
                normalizedDifficulty = 1;
            // If no entry had a positive rating, both averages are 0/0 and the result is NaN,
            // which passes both comparisons above unchanged; it is then treated as the hardest
            // level, 10.
            if (double.IsNaN(normalizedDifficulty))
            {
                normalizedDifficulty = 10;
            }

            this.Difficulty = normalizedDifficulty;


            // Calc VocabProgress
            var avgProgress = (double)UniqueKnownCharCnt / (double)UniqueCharCnt;
            // Distinct known characters over all distinct characters, e.g. 30 of 40 gives 75.
            KnownCharsPercent = UniqueCharCnt > 0 ? avgProgress * 100 : 0;
        }

        /// <summary>
        /// Tallies every entry, duplicates included, by its Hsk value, with Hsk 0 or below going to
        /// slot 0; the array is never reset, so repeated calls add onto earlier counts.
        /// </summary>
        public async Task LoadHskLevels(List<MiniDictEntry> annWords)
        {
            foreach (MiniDictEntry word in annWords)
            {
                if (word.Hsk > 0)
                {
                    HSKWordsCnt[word.Hsk]++;
                }
                else
                {
                    HSKWordsCnt[0]++;
                }
            }
        }
    }
}
