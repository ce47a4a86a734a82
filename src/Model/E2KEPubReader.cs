/*
 * Turns EPUB bytes into plain text, either as one string or as a list of (title, text) pairs, one
 * per HTML resource. Both entry points first write the bytes to tmp.epub in the app data folder,
 * replacing any earlier copy, and then let EpubSharp read that file. The HTML of each resource is
 * flattened by HtmlToText.ConvertHtml.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using EpubSharp;
using Xamarin.Forms;
using static TorlaDex.Model.HtmlToText;

namespace TorlaDex.Model
{
    class E2KEPubReader
    {
        public static string Read(string filename, byte[] data)
        {
            try
            {
				string folder = DependencyService.Get<IAssetsFileHelper>().GetAppDataFolder();

				string file = Path.Combine(folder, "tmp.epub");

                // FileMode.Create truncates an existing tmp.epub, so all calls share one temporary
                // file and must not overlap.
                FileStream fs = new FileStream(file, FileMode.Create);

                foreach (byte b in data)
                    fs.WriteByte(b);

                fs.Close();
                fs.Dispose();

                return GetText(file);
            }
            catch (Exception e)
            {
                Logger.LogException(e);

                // Failure is returned as this text rather than as an exception, so callers receive
                // it as if it were book content.
                return "Error - File could not be read";
            }
        }


        public static string GetText(string filePath)
        {
            EpubBook epub = EpubReader.Read(filePath);

            StringBuilder sb = new StringBuilder();

            // Resources are appended in the order EpubSharp lists them, each followed by a line
            // break.
            foreach (var epubTextFile in epub.Resources.Html)
            {
                // Read entire epub text content as plain text
                sb.AppendLine(ConvertHtml(epubTextFile.TextContent));
            }

            return sb.ToString();
        }


        public static List<Tuple<string,string>> ReadChapters(string filename, byte[] data)
        {
            try
            {
                string folder = DependencyService.Get<IAssetsFileHelper>().GetAppDataFolder();

                string file = Path.Combine(folder, "tmp.epub");

                FileStream fs = new FileStream(file, FileMode.Create);

                foreach (byte b in data)
                    fs.WriteByte(b);

                fs.Close();
                fs.Dispose();

                return GetChapters(file);
            }
            catch (Exception e)
            {
                Logger.LogException(e);

                // Unlike Read, a failure here yields null, so callers must check for it.
                return null;
            }
        }


        public static List <Tuple<string, string>> GetChapters(string filePath)
        {
            EpubBook epub = EpubReader.Read(filePath);

            List<Tuple<string, string>> resultList = new List<Tuple<string, string>>();

            int count = 0;

            foreach (var epubTextFile in epub.Resources.Html)
            {
                count++;

                string untreatedtext = epubTextFile.TextContent;

                string title;

                // The title is the text between the first "<title>" and the first "</title>";
                // titleend is its length, not an end index. For the third resource with
                // "<title>Intro</title>" the title is "3 - Intro"; without a title tag it is
                // "Chapter 3".
                if (untreatedtext.Contains("<title>") && untreatedtext.Contains("</title>"))
                {
                    int titlestart = untreatedtext.IndexOf("<title>") + "<title>".Length;
                    int titleend = untreatedtext.IndexOf("</title>") - titlestart;

                    string titletxt = untreatedtext.Substring(titlestart, titleend);

                    title = $"{count} - " + titletxt;
                }
                else
                {
                    title = $"Chapter {count}";
                }

                resultList.Add(new Tuple<string, string>(title, HtmlToText.ConvertHtml(epubTextFile.TextContent)));
            }

            return resultList;
        }
    }
}
