/*
 * Stored sentence translations of a text into the user's language: a file in DSText line format,
 * one line per sentence of the text, e.g. "id§1|sent§Ich bin Student.|ntsimpl§…|nttrad§…",
 * named "<text title><LANG>.txt" (LANG = Settings.SystemLanguage in upper case) in the assets
 * folder Trans/ or beside the saved texts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TorlaDex.Model
{
    public class DSTextTrans
    {
        public List<DSTextLine> Translations { get; set; } = new List<DSTextLine>();

        public void ReadTransFileIfAvailable(string textTitle)
        {
            string filename = textTitle + Settings.SystemLanguage.ToUpper() + ".txt";
            string[] lines = null;

            try
            {
                if (AssetFile.FileExists("Trans/" + filename))
                    lines = AssetFile.ReadLines("Trans/" + filename);
                else if (File.Exists(Path.Combine(Globals.SavedTextsPath, filename)))
                    lines = File.ReadAllLines(Path.Combine(Globals.SavedTextsPath, filename));
            }
            catch (System.Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "ReadTransFileIfAvailable");
            }

            if (lines == null)
                return;

            Translations = lines.Where(l => !string.IsNullOrWhiteSpace(l) && !l.StartsWith("#"))
                                .Select(l => new DSTextLine(l))
                                .ToList();
        }
    }
}
