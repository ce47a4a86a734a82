/*
 * Offline preparation routines for sample-sentence text files, each reading an asset through the
 * platform IAssetsFileHelper and writing results to the documents or downloads folder.
 * GetHskLevels annotates each Chinese sentence and uses GetMaxHsk to sort it, and its English line
 * at the same index, into per-level files. SortSampleSentencesByDifficulty ranks sentences by the
 * mean frequency value of their Hanzi. The remaining methods prefix IDs or send lines to
 * Model.Translation for English output. The routines share no state except the static
 * Annotation.AnnSentences that GetHskLevels reads right after each AnnotateText call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex
{
    public class SampleSentences
    {
        public static void AddIDs()
        {
            try
            {
                var entries = new List<SentDiff>();
                var lines = DependencyService.Get<IAssetsFileHelper>().ReadLines("HSKSentsNeu1.txt");
                var sb = new StringBuilder();
                for (int i = 0; i < lines.Length - 1; i++)
                {
                    // The custom format pads the index to four digits after the literal prefix, so
                    // i = 5 yields "id§0005", and the line becomes "id§000500|" followed by the
                    // text.
                    sb.AppendLine(i.ToString("id§000#") + "00|" + lines[i]);
                }
                sb.ToString();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }
        }

        /// <summary>
        /// Pairs a sentence with its score so the list can be ordered by Diff while keeping the
        /// text.
        /// </summary>
        struct SentDiff
        {
            public string Text { get; set; }
            public double Diff { get; set; }

            public SentDiff(string text, double diff)
            {
                this.Text = text;
                this.Diff = diff;
            }
        }

        public static async Task GetHskLevels()
        {
            StreamWriter[] sw = null;
            StreamWriter[] swEn = null;
            try
            {
                // Seven buckets, index 0 to 6, each backed by a Chinese writer and an English
                // writer with the same index.
                var sents = new List<string>[7];
                sw = new StreamWriter[sents.Length];
                swEn = new StreamWriter[sents.Length];
                var path = DependencyService.Get<IAssetsFileHelper>().GetDocumentsPath();
                for (int i = 0; i < sw.Length; i++)
                {
                    sw[i] = new StreamWriter(Path.Combine(path, $"HSKneu{i}.txt"));
                    swEn[i] = new StreamWriter(Path.Combine(path, $"HSKneu{i}.en.txt"));
                }
                for (int i = 0; i < sents.Length; i++)
                {
                    sents[i] = new List<string>();
                }
                var lines = DependencyService.Get<IAssetsFileHelper>().ReadLines("sentencesfinal.txt");
                var linesEn = DependencyService.Get<IAssetsFileHelper>().ReadLines("sentencesfinal.en.txt");
                // lines and linesEn are matched by index, so the English file is expected to have
                // at least as many lines as the Chinese one.
                for (int i = 0; i < lines.Length - 1; i++)
                {
                    var maxHSK = 0;
                    var text = lines[i];
                    System.Diagnostics.Debug.WriteLine("i: " + Math.Round(i / (double)lines.Length * 100, 1).ToString() + "%" + " " +
                        text);
                    var sav = new Model.SavedText("st", 0, Model.DSTextType.DSText, true);
                    sav.SetText(text);
                    await Annotation.AnnotateText(true, false, sav, false);
                    // AnnSentences holds the result of the AnnotateText call just awaited; the
                    // sentence's level is the highest of its annotated sub-sentences, and any -1
                    // stops the scan.
                    foreach (var words in Annotation.AnnSentences)
                    {
                        var res = await GetMaxHsk(words);
                        if (res == -1)
                        {
                            maxHSK = -1;
                            break;
                        }
                        maxHSK = Math.Max(maxHSK, res);
                    }
                    // A level of -1 shares bucket 0 with sentences whose words had no level above
                    // 0.
                    sw[(maxHSK >= 0) ? maxHSK : 0].WriteLine(lines[i]);
                    swEn[(maxHSK >= 0) ? maxHSK : 0].WriteLine(linesEn[i]);
                    // Every 100 lines, including i = 0, each writer is closed and reopened in
                    // append mode, which pushes buffered text to disk while keeping earlier
                    // output.
                    if (i % 100 == 0)
                    {
                        for (int j = 0; j < sw.Length; j++)
                        {
                            sw[j].Close();
                            sw[j] = new StreamWriter(Path.Combine(path, $"HSKneu{j}.txt"), true);
                            swEn[j].Close();
                            swEn[j] = new StreamWriter(Path.Combine(path, $"HSKneu{j}.en.txt"), true);

                        }
                    }
                }
                for (int j = 0; j < sw.Length; j++)
                {
                    sw[j].Close();
                    swEn[j].Close();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }
            finally
            {
                // Runs after both success and failure; writers closed in the try are closed again
                // here.
                for (int j = 0; sw != null && j < sw.Length; j++)
                {
                    sw[j]?.Close();
                    swEn?[j]?.Close();
                }
            }
        }

        public static async Task SortSampleSentencesByDifficulty()
        {
            try
            {
                var entries = new List<SentDiff>();
                var lines = DependencyService.Get<IAssetsFileHelper>().ReadLines("sentences.txt");
                for (int l = 0; l < lines.Length - 1; l++)
                {
                    var item = lines[l];
                    try
                    {
                        var charSum = 0;
                        var cnt = 0;
                        var chInts = item.ToCharArray();
                        // Only characters that Model.Hanzi.IsHanzi accepts count toward the score;
                        // punctuation and Latin letters are ignored.
                        for (int i = 0; i < item.Length; i++)
                        {
                            if (Model.Hanzi.IsHanzi(chInts[i]))

                            {
                                cnt++;
                                charSum += Model.Hanzi.GetCharFrequency(chInts[i]);
                            }
                        }
                        // Lines with no Hanzi, or whose Hanzi sum to zero, never reach the output.
                        if (cnt > 0 && charSum > 0)
                        {
                            // Mean frequency per Hanzi: three characters with values 10, 20 and 60
                            // give 90 / 3 = 30.
                            var diff = charSum / (double)cnt;
                            double weight = Math.Sqrt(cnt);
                            entries.Add(new SentDiff(item, diff));
                            if (diff <= 0.0)
                            {
                                Globals.DoNothing();
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        Logger.LogException(ex1, Logger.LogType.Error);
                    }
                }
                var path = DependencyService.Get<IAssetsFileHelper>().GetDocumentsPath();
                // Ascending order by the mean frequency value, so sentences with the smallest
                // means come first in SortedSentences.txt.
                var sorted = entries.OrderBy(n => n.Diff).ToArray();
                File.WriteAllLines(Path.Combine(path, "SortedSentences.txt"), (from n in sorted select n.Text).ToArray());
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }
        }

        /// <summary>
        /// Returns the largest Hsk of the first database entry for each word, or -1 as soon as any
        /// first entry has Hsk -1; words with no entries are skipped. For levels 2 and 4 the result
        /// is 4; for 2 and -1 it is -1.
        /// </summary>
        static async Task<int> GetMaxHsk(List<Model.MiniDictEntry> annSentence)
        {
            var maxHSK = 0;
            foreach (var annWord in annSentence)
            {
                var res = await annWord.GetEntriesFromDB();
                if (res != null && res.Count > 0)
                {
                    maxHSK = Math.Max(maxHSK, res[0].Hsk);
                    if (res[0].Hsk == -1)
                    {
                        return -1;
                    }
                }
            }
            return maxHSK;
        }


        static async Task ConvertSampleSentences()
        {
            var aFile = DependencyService.Get<IAssetsFileHelper>();
            var lines = aFile.ReadLines("sentencestn.txt");
            var sbRes = new StringBuilder();
            var sb = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                sb.AppendLine(lines[i]);
                if (i == lines.Length - 1 ||
                    (i % 100) == 0)
                {
                    // Each batch is sent as one newline-joined string, and each reply is appended
                    // as a block on its own line.
                    var chines = await Model.Translation.Translate(sb.ToString(), "en");
                    sbRes.AppendLine(chines);
                    sb.Clear();
                }
            }
            var res2 = sbRes.ToString();

            aFile.SaveTextFileToDownloads(@"sentences.txt", res2);
        }

        public static async Task TranslateSampleSentences()
        {
            var aFile = DependencyService.Get<IAssetsFileHelper>();
            try
            {
                // The range covers only j = 1, so only HSK1SampleSentences.txt is translated.
                for (int j = 1; j <= 1; j++)
                {
                    var lines = aFile.ReadLines($"HSK{j}SampleSentences.txt");
                    var sbRes = new StringBuilder();
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // One translation call per line keeps each output line matched to the
                        // input line at the same index.
                        var chines = await Model.Translation.Translate(lines[i], "en");
                        sbRes.Append(chines + "\r\n");
                    }
                    var res2 = sbRes.ToString();

                    aFile.SaveTextFileToDownloads($"HSK{j}SampleSentences.en.txt", res2);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }
        }
    }
}
