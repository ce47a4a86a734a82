/*
 * Splits a Chinese text into sentences: after 。！？；… and line breaks, keeping the closing quotes
 * and brackets and the white space that follow with their sentence, so that the sentences joined
 * give the text again. Sentences longer than maxCharsPerSentence are broken after the last comma
 * that fits (or at the limit if there is none); -1 splits nothing. Unless asked to keep the
 * original characters, the sentences are converted to simplified when simplified is chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TorlaDex.Model
{
    public static class SentenceSplitter
    {
        private const string SentenceEnds = "。！？；…!?\r\n";
        private const string Closings = "”’」』）)》〉】\"'";
        private const string WhiteSpace = " \t\r\n\u3000";
        private const string Commas = "，、,";

        public static string[] SplitSentences(string text, int maxCharsPerSentence, bool keepOriginalCharset = false)
        {
            var sentences = new List<string>();
            if (string.IsNullOrEmpty(text))
                return sentences.ToArray();

            var current = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                current.Append(text[i]);

                if (SentenceEnds.IndexOf(text[i]) >= 0)
                {
                    i++;
                    while (i < text.Length && WhiteSpace.IndexOf(text[i]) < 0 && (SentenceEnds.IndexOf(text[i]) >= 0 || Closings.IndexOf(text[i]) >= 0))
                        current.Append(text[i++]);
                    while (i < text.Length && WhiteSpace.IndexOf(text[i]) >= 0)
                        current.Append(text[i++]);

                    // White space alone is no sentence: it goes with the next one
                    if (!string.IsNullOrWhiteSpace(current.ToString()))
                    {
                        AddSentence(sentences, current.ToString(), maxCharsPerSentence);
                        current.Clear();
                    }
                }
                else
                    i++;
            }
            if (current.Length > 0)
            {
                // White space at the end of the text goes with the last sentence
                if (string.IsNullOrWhiteSpace(current.ToString()) && sentences.Count > 0)
                    sentences[sentences.Count - 1] += current.ToString();
                else
                    AddSentence(sentences, current.ToString(), maxCharsPerSentence);
            }

            if (!keepOriginalCharset && Settings.Simplified)
                return sentences.Select(TradSimplConversion.ToSimpl).ToArray();

            return sentences.ToArray();
        }

        private static void AddSentence(List<string> sentences, string sentence, int maxChars)
        {
            while (maxChars > 0 && sentence.Length > maxChars)
            {
                int cut = sentence.LastIndexOfAny(Commas.ToCharArray(), maxChars - 1) + 1;
                if (cut <= 0)
                    cut = maxChars;
                sentences.Add(sentence.Substring(0, cut));
                sentence = sentence.Substring(cut);
            }
            sentences.Add(sentence);
        }
    }
}
