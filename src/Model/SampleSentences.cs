/*
 * Keeps every sentence and translation from the saved sentence files in memory, and looks up
 * example sentences that contain a given word. `Sents` and `Translations` are parallel lists
 * matched by index, filled by `Init` on the first lookup. The lookup results are offered as plain
 * text or as a formatted string with bold sentences.
 */
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;

namespace TorlaDex.Model
{
    public static class SampleSentences
    {
        public static List<string> Sents { get; } = new List<string>();
        public static List<string> Translations { get; } = new List<string>();

        /// <summary>
        /// Appends rather than clears, so it is only called while `Sents` is empty. If no sentences
        /// load, the next lookup tries again.
        /// </summary>
        public static void Init()
        {
            var files = SavedText.GetAllSentencesFilenames();
            foreach (var file in files)
            {
                var dsText = new DSText(AssetFile.ReadText(file));
                Sents.AddRange(dsText.SentLines);
                Translations.AddRange(dsText.TranslationLines);
            }
        }


        /// <summary>
        /// The first sentence gets no leading line break, and each later one gets a blank line
        /// before it. A translation follows its sentence only when it holds text.
        /// </summary>
        public static string GetSampleSentsWTrans(string word, int cnt = 5)
        {
            var sents = GetSampleSents(word, out List<string> transList, cnt);

            StringBuilder strBuilder = new StringBuilder();

            for (int i = 0; i < sents.Count; i++)
            {
                var sent = sents[i];

                strBuilder.AppendLine((i == 0 ? "" : "\n") + sent.TrimNewLine());
                if (!string.IsNullOrWhiteSpace(transList[i]))
                    strBuilder.AppendLine(transList[i]);
            }
            return strBuilder.ToString();
        }

        public static FormattedString GetSampleSentsFormatted(string word, int cnt = 5)
        {
            var sents = GetSampleSents(word, out List<string> transList, cnt);

            FormattedString formStr = new FormattedString();

            for (int i = 0; i < sents.Count; i++)
            {
                var sent = sents[i];
                formStr.Spans.Add(new Span { Text = (i == 0 ? "" : "\n\n") + sent.TrimNewLine(), FontAttributes = FontAttributes.Bold, ForegroundColor = Settings.TextColor });
                if (!string.IsNullOrWhiteSpace(transList[i]))
                    formStr.Spans.Add(new Span { Text = "\n" + transList[i], ForegroundColor = Settings.TextColor });
            }

            return formStr;
        }

        /// <summary>
        /// Scans the sentences in file order. It splits each one on spaces and removes the listed
        /// punctuation before comparing each piece exactly, so case must match. The `break` adds
        /// each sentence at most once, and the scan stops as soon as `cnt` sentences are found.
        /// </summary>
        public static List<string> GetSampleSents(string word, out List<string> transList, int cnt = 5)
        {
            if (Sents.Count == 0)
                Init();

            var sampleSents = new List<string>();
            transList = new List<string>();
            for (int i = 0; i < Sents.Count; i++)
            {
                foreach (var s in Sents[i].Split(' '))
                    if (s.ReplaceAll("\"',;.:?!\n", "") == word)
                    {
                        sampleSents.Add(Sents[i]);
                        transList.Add(Translations[i]);
                        if (sampleSents.Count >= cnt)
                        {
                            return sampleSents;
                        }
                        break;
                    }
            }
            return sampleSents;
        }
    }
}
