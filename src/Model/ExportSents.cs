/*
 * Turns stored sentence records into export text and saves it as a file in the device's Downloads
 * folder. `Export` checks storage permission first, then builds the text with `GetExportString`,
 * then saves it. A file for Anki gets a .csv name and fields joined by semicolons; any other file
 * gets a .txt name with one line per part, and its folder is opened after saving. Save failures
 * are reported to the user in a dialog rather than thrown.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xamarin.Forms;
using TorlaDex.UI;
using TorlaDex.UI.CustomControls;
using System.Threading.Tasks;

namespace TorlaDex.Model
{
    public class ExportSents
    {
        /// <summary>
        /// Each record is "sentence|pinyin|translation". Turning on a flag needs the matching part
        /// to exist, or indexing throws. For Anki, "s|p|t" with both flags gives "s;p;t", and empty
        /// parts still keep their separator. For plain text each part goes on its own line, empty
        /// parts are dropped, and the extra "\r\n" leaves a blank line between records.
        /// </summary>
        public static string GetExportString(List<string> sents, ExportTypes type, bool exportPinyin, bool exportTrans)
        {
            var strBuilder = new StringBuilder();
            for (int i = 0; i < sents.Count; i++)
            {
                var sentLines = sents[i].Split('|');
                var sent = sentLines[0];
                if (exportPinyin)
                {
                    if (type == ExportTypes.Anki)
                        sent += ";" + sentLines[1];
                    else {
                        if (!string.IsNullOrEmpty(sentLines[1]))
                            sent += "\r\n" + sentLines[1];
                    }
                }
                if (exportTrans)
                {
                    if (type == ExportTypes.Anki)
                        sent += ";" + sentLines[2];
                    else {
                        if (!string.IsNullOrEmpty(sentLines[2]))
                            sent += "\r\n" + sentLines[2];
                    }
                }
                strBuilder.AppendLine(sent + "\r\n");
            }
            return strBuilder.ToString();
        }

        public static async Task Export(List<string> sents, ExportTypes type, bool exportPinyin, bool exportTrans, ContentPage caller)
        {
			// Stops at once, writing nothing, when storage permission is not granted.
			if (! await PELMETRAPermissions.AssertStoragePermissions(caller))
				return;
            
            var strBuilder = GetExportString(sents, type, exportPinyin, exportTrans);
            var fileHelper = DependencyService.Get<IAssetsFileHelper>();
            try
            {
                if (type == ExportTypes.Anki)
                {
                    // The file is named after the current local time, to the second.
                    var file = fileHelper.SaveTextFileToDownloads(System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv", strBuilder);
                    await caller.DisplayAlert("Exported", "The file was saved to " + file + "\nNote: At the time of writing AnkiDroid does not support importing .csv-files, you'll have to use the desktop version for that", "OK");
                }
                else
                {
                    var file = fileHelper.SaveTextFileToDownloads(System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt", strBuilder);
                    await caller.DisplayAlert("Exported", "The file was saved to " + file, "OK");
                    AssetFile.OpenFolder(file);
                }
            }
            catch (System.UnauthorizedAccessException ex)
            {
                Logger.LogIssue("Permissions required", "Exporting", false);
                await caller.DisplayAlert("Permissions required", Settings.AppName + " doesn't seem to have all the necessary permissions to save a file. Please go to \"Application manager\" in your device's settings app and give " + Settings.AppName + " the permission to access storage.", "OK");
            }
            catch (System.Exception ex)
            {
                Logger.LogIssue("File save error", ex.Message, false);
                await caller.DisplayAlert("Error", "Sorry, the file could not be saved. Please contact us if this happens repeatedly.", "OK");
            }
        }

        /// <summary>
        /// Builds one HTML-styled field for an entry. A main entry starts with its key in large
        /// type followed by the CSV delimiter, and a sub-entry starts with line breaks. Semicolons
        /// in the definition become " -" so they cannot split the CSV field: "a; b" becomes "a -
        /// b".
        /// </summary>
        static string ExportToCsv(DictEntry word, bool isSubEntry)
        {
            var csvDelimiter = ";";
            var strBuilder = new StringBuilder();
            if (!isSubEntry)
            {
                strBuilder.Append("<font size=\"30\">" + word.Key + "</font>");
                strBuilder.Append(csvDelimiter);
            }
            else
            {
                strBuilder.Append("</br></br>");
            }
            strBuilder.Append("</br></br>" + word.Definition.Replace(";", " -"));
            return strBuilder.ToString();
        }

    }
}
