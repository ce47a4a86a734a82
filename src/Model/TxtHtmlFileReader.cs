/*
 * Decodes a text or HTML file of unknown encoding by trying several encodings and keeping the one
 * that reads as the most common Chinese characters. ReadFromByteArray builds the candidate
 * strings, converting each from HTML first when the extension matches. GetCorrectEncoding then
 * scores the candidates against Globals.MiniDict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TorlaDex.Model
{
    public static class TxtHtmlFileReader
    {
        public static string ReadFromByteArray(byte[] data, string ext)
        {
            List<string> resList = new List<string>();
            // Adds every decoding it is given, with no filtering.
            Action<string> AddIfOnlyHanzi = delegate (string res)
            {
                resList.Add(res);
            };


            AddIfOnlyHanzi(Encoding.Default.GetString(data));
            AddIfOnlyHanzi(Encoding.UTF32.GetString(data));
            AddIfOnlyHanzi(Encoding.UTF8.GetString(data));
            AddIfOnlyHanzi(Encoding.UTF7.GetString(data));
            AddIfOnlyHanzi(Encoding.Unicode.GetString(data));
            AddIfOnlyHanzi(Encoding.BigEndianUnicode.GetString(data));
            AddIfOnlyHanzi(Encoding.ASCII.GetString(data));
            AddIfOnlyHanzi(Encoding.Default.GetString(data));

            // GBK is tried only when Globals.OnAndriod is set.
            if (Globals.OnAndriod)
                AddIfOnlyHanzi(Encoding.GetEncoding("gbk").GetString(data));

            
            string txt = "";
            if (resList.Count == 1)
            {
                txt = resList[0];
            }
            else if (resList.Count == 0)
            {
                //error
                txt = "";
            }
            else
            {
                // The test is whether ".html" contains the lowercased extension, so both ".html"
                // and ".htm" match.
                if(!string.IsNullOrEmpty(ext) && ".html".Contains(ext.ToLowerInvariant()))
                    txt = GetCorrectEncoding(resList.Select(n => HtmlToText.ConvertHtml(n)).ToList());
                else
                    txt = GetCorrectEncoding(resList);
            }
            return txt;
        }

        private static string GetCorrectEncoding(List<string> variants)
        {
            // Characters are scanned column by column across all variants, so the scores grow
            // together and the early stop compares equal-length prefixes.
            int len = variants.Max(n => n.Length);
            int[] values = new int[variants.Count];

            for(int i = 0; i < variants.Count; i++)
            {
                values[i] = 0;
            }

            for(int i = 0; i < len; i++)
            {
                for(int m = 0; m < variants.Count; m++)
                {
                    if(i < variants[m].Length)
                    {
                        char c = variants[m][i];
                        if(Hanzi.IsHanzi(c))
                        {
                            // Each hanzi found in the dictionary adds its FrequencyRating; other
                            // characters add nothing.
                            if (Globals.MiniDict.ContainsEntry(c))
                                values[m] += Globals.MiniDict.GetEntry(c).FrequencyRating;
                            else
                                values[m] += 0;
                        }
                    }
                }

                // Scanning stops once any score passes 10000; later characters are not weighed.
                if (values.Any(n => n > 10000))
                    break;
            }

            int bestvariant = 0;
            // Takes the highest score, with ties going to the earliest variant: scores of 0, 9500
            // and 12000 pick the third variant.
            for (int i = 0; i < variants.Count; i++)
                if (values[i] > values[bestvariant])
                    bestvariant = i;

            return variants[bestvariant];
        }

    }
}
