using Newtonsoft.Json;
using TorlaDex;
using TorlaDex.Model;
using TorlaDex.UI;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Flashcards;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorlaDex.Model
{
    [Serializable()]
    public class ExportData
    {
        const char THE_BAD_HIDDEN_EMPTY_CHAR = '\uFEFF';
        public List<SavedText> SavedTexts { get; set; }
        public List<TextInDB> TextsInDB { get; set; }
        public List<KnownWord> KnownWords { get; set; }
        public List<StarredWord> StarredWords { get; set; }
        public List<StarredSent> StarredSents { get; set; }
        public List<FCItem> FCItems { get; set; }
        public static async Task Export(PELMETRAContentPage caller)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                if (!await PELMETRAPermissions.AssertStoragePermissions(caller))
                {
                    return;
                }

                sb.AppendLine("GetExportData");
                ExportData data = await GetExportData();
                JsonSerializerSettings settings = new JsonSerializerSettings()
                {
                    DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
                };
                sb.AppendLine("SerializeObject");
                string text = JsonConvert.SerializeObject(data, settings);
                text = text.Replace(THE_BAD_HIDDEN_EMPTY_CHAR.ToString(), "");
                text = SimpleEncryption.Encrypt(text);


                sb.AppendLine("Save File");
                if (Globals.OnIOS)
                {
                    await OsDepHelpers.ExportFile(text);
                    return;
                }
                else
                {
                    string fileName = "DuShu Export " + DateTime.Now.ToString("yyyy_MM_dd") + ".rlx";
                    string file = AssetFile.SaveTextFileToDownloads(fileName, text);
                    System.IO.File.WriteAllText(file, text);
                    
                    await caller.DisplayAlert("Exported", "The file was saved to " + file + ". You can e.g. send it to yourself via email and import it on another phone via the \"Import\"-button above.", "OK");
                    await Email.ComposeAsync(new EmailMessage { Subject="DuShu Export", Body="Download the attached file to your other device, open DuShu, and import it via the \"Import\" button.", Attachments = {
                        new EmailAttachment(file)
                    } });
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, Logger.LogType.Error, "Export");
                await caller.ShowErrorMessage("File could not bes saved", ex);
            }
        }
        public static async Task<string> Import(string encText, ImportType it)
        {
            return await Import(encText, it, it, it, it, it, it);
        }
        public static async Task<string> Import(string encText, ImportType itKnownWords, ImportType itStarredWords, ImportType itStarredSents, ImportType itFCs, ImportType itSavedTexts, ImportType itGTWords)
        {
            try
            {
                encText = encText.Replace(THE_BAD_HIDDEN_EMPTY_CHAR.ToString(), "");
                string json = SimpleEncryption.Decrypt(encText);
                ExportData imported = JsonConvert.DeserializeObject<ExportData>(json);
                if (itKnownWords == ImportType.Replace)
                {
                    await KnownWordsList.DefInst.DeleteAll();
                    Settings.KnownChars = "";
                }
                if (itKnownWords != ImportType.None)
                {
                    foreach (KnownWord w in imported.KnownWords)
                    {
                        await KnownWordsList.DefInst.Insert(w);
                    }
                    Settings.ReadKnownChars();
                }
                if(itStarredWords==ImportType.Replace)
                {
                    await StarredWordsList.DefInst.DeleteAll();
                }
                if (itStarredWords != ImportType.None)
                {
                    foreach (StarredWord w in imported.StarredWords)
                    {
                        await StarredWordsList.DefInst.Insert(w);
                    }
                }
                if(itStarredSents==ImportType.Replace)
                {
                    await StarredSentsList.DefInst.DeleteAll();
                }
                if (itStarredSents!=ImportType.None)
                {
                    foreach (StarredSent s in imported.StarredSents)
                    {
                        await StarredSentsList.DefInst.Insert(s);
                    }
                }
                await FCItem.CreateTable();
                if (itFCs == ImportType.Replace)
                {
                    await FCItem.DeleteAll();
                }
                if (itFCs!=ImportType.None)
                {
                    foreach (FCItem s in imported.FCItems)
                    {
                        await DSDatabase.Database.dbConn.InsertOrReplaceAsync(s);
                    }
                }
                if(itSavedTexts==ImportType.Replace)
                {
                    await SavedText.DeleteAll();
                }
                if (itSavedTexts != ImportType.None)
                {
                    List<SavedText> stl = await SavedText.GetList();
                    foreach (SavedText savedText in imported.SavedTexts)
                    {
                        SavedText present = stl.FirstOrDefault(n => n.Title == savedText.Title);
                        if (present == null)
                        {
                            TextInDB t = imported.TextsInDB.First(n => n.ID == savedText.ID);
                            await savedText.SaveNew(t.Text);
                        }
                        else
                        {
                            SavedText toSave = present;
                            toSave.CurrPosCharIdx = Math.Max(toSave.CurrPosCharIdx, savedText.CurrPosCharIdx);
                            if (savedText.LastOpened > present.LastOpened)
                            {
                                toSave.LastOpened = savedText.LastOpened;
                            }
                            if (savedText.Created > present.Created)
                            {
                                TextInDB text = imported.TextsInDB.First(n=>n.ID==savedText.ID);
                                await present.Delete();
                                toSave.ID = savedText.ID;
                                await toSave.SaveNew(text.Text);
                            }
                            else
                            {
                                await toSave.SaveEdit(null, null);
                            }
                        }
                    }
                }
                return "Successfully imported!";
            }
            catch (Exception ex)
            {
                Logger.Log(ex, Logger.LogType.Error, "Import");
                return "An error occurred - not all data was imported. Please send the file to support@reader-app.example then we'll check what went wrong.";
            }
        }
        public static async Task DeleteAll()
        {
            try
            {
                await KnownWordsList.DefInst.DeleteAll();
                await StarredWordsList.DefInst.DeleteAll();
                await StarredSentsList.DefInst.DeleteAll();
                await SavedText.DeleteAll();
                await FCItem.DeleteAll();
                Settings.KnownChars = "";
            }
            catch (Exception ex)
            {
                Logger.Log(ex, Logger.LogType.Error, "DeleteAll");
            }
        }
        public static async Task<ExportData> GetExportData()
        {
            ExportData ed = new ExportData
            {
                SavedTexts = await SavedText.GetList(),
                KnownWords = await KnownWordsList.DefInst.LoadList(),
                StarredWords = await StarredWordsList.DefInst.LoadList(),
                StarredSents = await StarredSentsList.DefInst.LoadList(),
                TextsInDB = await TextInDB.GetList(),
                FCItems = await FCItem.GetList(),
            };
            return ed;
        }
    }

}
