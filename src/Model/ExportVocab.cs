/*
 * Turns lists of dictionary entries into text and saves it as a timestamped file in the device's
 * Downloads folder. The word-list overload first gathers the database entries of each word found
 * in Globals.MiniDict; the entry overload then checks storage permission, builds the text with
 * GetExportString and saves it through IAssetsFileHelper, telling the user the path or the error
 * in an alert on the calling page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TorlaDex.UI;
using Xamarin.Forms;

namespace TorlaDex.Model
{
    public class ExportVocab
    {
        public async static Task Export(List<string> words, ExportTypes type, ContentPage caller)
        {
            List<DictEntry> defs = new List<DictEntry>();
            foreach(string s in words)
            {
                // Words missing from the mini dictionary are skipped without notice; each found
                // word can add several entries, which stay adjacent so GetExportString can merge
                // them.
                if (Globals.MiniDict.ContainsEntry(s, true))
                {
                    var entries = await Globals.MiniDict.GetEntry(s, true).GetEntriesFromDB(true, false);
                    foreach (DictEntry d in entries)
                        defs.Add(d);
                }
            }
            await Export(defs, type, caller);
        }

        public static string GetSpecialExportString(List<DictEntry> words)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string s = "";
            // Lists each distinct character of all keys once, one per line, followed by every
            // multi-character key; keys "AB", "B" give "A", "B", then "AB".
            for (int o = 0; o < words.Count; o++)
            {
                string currKey = words[o].KeyTS;
                for (int i = 0; i < currKey.Length; i++)
                {
                    char curr = currKey[i];
                    if (!s.Contains(curr))
                    {
                        s += curr + "\n";
                    }
                }
            }

            sb.Append(s);

            for (int o = 0; o < words.Count; o++)
            {
                if (words[o].KeyTS.Length > 1)
                {
                    sb.AppendLine(words[o].KeyTS);
                }
            }
            sb.ToString();

            return sb.ToString();
        }

        public static string GetExportString(List<DictEntry> words, ExportTypes type)
        {
            if (Globals.InDebugMode)
                GetSpecialExportString(words);

            StringBuilder sb = new StringBuilder();
            for (int o = 0; o < words.Count; o++)
            {
                // Only entries whose key equals the one directly before are merged into that line,
                // so the input order decides the grouping. Clipboard lines hold key, pinyin and
                // definition separated by tabs, with merged readings appended after "; "; CSV uses
                // ExportToCsv; any other type writes only the key, once per group.
                if (o > 0 && words[o].KeyTS == words[o - 1].KeyTS)
                {
                    if (type == ExportTypes.Csv)
                        sb.Append(ExportToCsv(words[o], true));
                    else if (type == ExportTypes.Clipboard)
                        sb.Append("; " + words[o].PrettyPinyin + "\t" + words[o].Definition);
                }
                else
                {
                    if (o > 0)
                        sb.AppendLine();
                    
                    if (type == ExportTypes.Csv)
                        sb.Append(ExportToCsv(words[o]));
                    else if (type == ExportTypes.Clipboard)
                        sb.Append(words[o].KeyTS + "\t" + words[o].PrettyPinyin + "\t" + words[o].Definition);
                    else
                        sb.Append(words[o].KeyTS);
                }
            }

            return sb.ToString();
        }

        public static async Task Export(List<DictEntry> words, ExportTypes type, ContentPage caller)
        {
            // Returns without exporting or showing anything when storage permission is not
            // granted.
            if (!await PELMETRAPermissions.AssertStoragePermissions(caller))
                return;
            string export = GetExportString(words, type);
            try
            {
                IAssetsFileHelper fileHelper = DependencyService.Get<IAssetsFileHelper>();

                if (type == ExportTypes.Csv)
                {
                    // Named from the local time to the second, so exports within the same second
                    // share a name.
                    string path = fileHelper.SaveTextFileToDownloads(DateTime.Now.ToString("yyyyMMdd_HHmmss")+".csv", export);
                    await caller.DisplayAlert("Exported", "The file was saved to " + path, "OK");
                }
                else
                {
                    string path = fileHelper.SaveTextFileToDownloads(DateTime.Now.ToString("yyyyMMdd_HHmmss")+".txt", export);
                    await caller.DisplayAlert("Exported", "The file was saved to " + path, "OK");
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Missing storage access gets its own alert; any other failure is logged with its
                // message and reported with a general error alert.
                Logger.LogIssue("Permissions required", "Exporting", false);
                await caller.DisplayAlert("Permissions required", "DuShu doesn't seem to have all the necessary permissions to save a file. Please go to \"Application manager\" in your device's settings app and give DuShu the permission to access storage.", "OK");
            }
            catch(Exception ex)
            {
                Logger.LogIssue("File save error", ex.Message, false);
                await caller.DisplayAlert("Error", "Sorry, the file could not be saved. Please contact us if this happens repeatedly.", "OK");
            }
        }

        static string ExportToCsv(DictEntry word, bool isSubEntry = false)
        {
            // Commas in the definition become ';', so the comma after the key is the only field
            // separator: a main row reads "key,pinyin - definition" and a sub entry appends " -
            // pinyin - definition" to it.
            string separator = ",";

            StringBuilder sb = new StringBuilder();
            if (!isSubEntry)
            {
                sb.Append(word.KeyTS);
                sb.Append(separator);
            }
            else
                sb.Append(" - ");

            sb.Append(Pinyin.ConvertPinyin(word.Pinyin, word.Tones, true));
            sb.Append(" - ");
            sb.Append(word.Definition.Replace(separator, ";"));

            return sb.ToString();
        }
    }
}
