/*
 * Loads character decomposition data and radical tables from app asset files once, at
 * construction, then serves per-character decompositions. The constructor reads the analysis file
 * into CharAnalysisNew, then the radical file into Radicals, then groups Radicals into
 * Radicals4Display; the grouping must come last because it only reads Radicals. Bad or duplicate
 * lines are logged and skipped so they do not stop the load, and GetEntry likewise logs and
 * returns an empty array on malformed data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace TorlaDex.Model
{
    public class CharAnalysisDict
    {
        public List<Tuple<string, string, string>> Radicals4Display { get; set; } = new List<Tuple<string, string, string>>();
        public Dictionary<string, string> CharAnalysisNew { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, Tuple<string, string>> Radicals { get; set; } = new Dictionary<string, Tuple<string, string>>();

        public CharAnalysisDict()
        {
            var assetsFileHelper = DependencyService.Get<IAssetsFileHelper>();
            ReadNewCharAnalysis(assetsFileHelper);
            ReadRadicals(assetsFileHelper);
            GetRadicals4Display();
        }

        private void GetRadicals4Display()
        {
            try
            {
                string oldEnglish = "";
                string oldPinyin = "";
                string keys = "";
                // Consecutive radicals in enumeration order that share an English meaning are
                // joined into one tuple. For example, two "person" radicals followed by a "knife"
                // one add ("A B", "person", pinyin) when the knife entry arrives; the last group
                // is added after the loop.
                foreach (KeyValuePair<string, Tuple<string, string>> entry in Radicals)
                {
                    if (entry.Value.Item1 != oldEnglish)
                    {
                        if (keys != "")
                            Radicals4Display.Add(Tuple.Create(keys.Trim(), oldEnglish, oldPinyin));
                        keys = entry.Key + " ";
                        oldEnglish = entry.Value.Item1;
                        oldPinyin = entry.Value.Item2;
                    }
                    else
                        keys = keys + entry.Key + " ";
                }
                if (keys != "")
                    Radicals4Display.Add(Tuple.Create(keys.Trim(), oldEnglish, oldPinyin));
            }
            catch(Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "GetRadicals4Display");
            }
        }
        private void ReadRadicals(IAssetsFileHelper aFile)
        {
            string[] lines = aFile.ReadLines("Radicals.txt");
            // Starts at 1, so the file's first line is always skipped; lines of 4 characters or
            // fewer after trimming are ignored.
            for (int i = 1; i <= lines.Length - 1; i++)
            {
                lines[i] = lines[i].Trim();
                if (lines[i].Length > 4)
                {
                    string[] param = lines[i].Split('\t');
                    try
                    {
                        // The fields are radical, English meaning and pinyin; a duplicate radical
                        // throws on Add and is logged, so the first definition wins.
                        Radicals.Add(param[0], Tuple.Create(param[1], param[2]));
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, Logger.LogType.Error, "ReadRadicals");
                    }
                    //Add alternative radicals variants
                    if (param.Length > 4)
                        foreach (char x in param[4])
                        {
                            // Each character of the fifth field, except spaces and parentheses, is
                            // added as a variant radical with the same meaning and pinyin.
                            if ((x != ' ') && (x != '(') && (x != ')'))
                            {
                                try
                                {
                                    // This one variant gets a fixed meaning instead of the line's
                                    // own, and is added only if no entry for it exists yet.
                                    if (x == 38429)//阝
                                    {
                                        //阝mou, 阝yi, 阝san, 阝si, 阝er, 阝san, 阝qi, 阝erguan
                                        //阜 fu are two different and unrelated radicals!
                                        if (!Radicals.ContainsKey("阝"))
                                            Radicals.Add($"{x}", Tuple.Create("mound/city", "yì"));
                                    }
                                    else
                                        Radicals.Add($"{x}", Tuple.Create(param[1], param[2]));
                                }
                                catch (Exception e)
                                {
                                    Logger.LogException(e, Logger.LogType.Error, "ReadRadicals");
                                }
                            }
                        }
                }
            }
        }

        public CharAnalysisEntry[] GetEntry(string key)
        {
            try
            {
                string x = GetNewCharAnalysis(key);
                if (string.IsNullOrEmpty(x))
                    return Array.Empty<CharAnalysisEntry>();
                List<string> fields = x.Split('\t').ToList();
                // More than four tab fields means the entry holds two decompositions, read from
                // fields 1–2 and 3–4.
                int decompositionCount = (fields.Count > 4) ? 2 : 1;
                var ret = new List<CharAnalysisEntry>();
                for (int i = 0; i < decompositionCount; i++)
                {
                    CharAnalysisEntry newEntry = new CharAnalysisEntry();
                    newEntry.Key = key.ToCharArray()[0];
                    newEntry.Components = fields[i * 2 + 1].ToCharArray();
                    // Names are space-separated, so multi-word names are stored with underscores
                    // and restored to spaces further down.
                    newEntry.Names = fields[i * 2 + 2].Split(' ').ToArray();
                    newEntry.PhoneticPinyin = new string[newEntry.Names.Length];
                    for (int j = 0; j < newEntry.Names.Length; j++)
                    {
                        // A name ending in a digit is numbered pinyin and is turned into marked
                        // pinyin.
                        if (char.IsDigit(newEntry.Names[j].ToCharArray()[newEntry.Names[j].Length - 1]))
                            newEntry.Names[j] = Pinyin.GetPrettyPinyin(newEntry.Names[j], false);
                        // A "*" name holds alternatives split by "|": the first goes to
                        // PhoneticPinyin and the last becomes the shown name, e.g. "*ma3|horse"
                        // gives "ma3" and "horse".
                        if (newEntry.Names[j].StartsWith("*"))
                        {
                            string[] namesAlt = (newEntry.Names[j].Substring(1).Split('|'));
                            newEntry.PhoneticPinyin[j] = namesAlt[0];
                            newEntry.Names[j] = namesAlt[namesAlt.Length - 1];
                        }
                        newEntry.Names[j] = newEntry.Names[j].Replace("_", " ").Replace("/", "/");
                    }
                    // A decomposition is kept only when each component has exactly one name.
                    if (newEntry.Components.Length == newEntry.Names.Length)
                        ret.Add(newEntry);
                }
                return ret.ToArray();
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "GetEntry");
                return Array.Empty<CharAnalysisEntry>();
            }
        }

        private string GetNewCharAnalysis(string key)
        {
            if (CharAnalysisNew.ContainsKey(key))
                return CharAnalysisNew[key];
            else return "";
        }

        public void ReadNewCharAnalysis(IAssetsFileHelper aFile)
        {
            string[] lines = aFile.ReadLines("CharAnalysisNeu.txt");
            for (int i = 0; i <= lines.Length - 1; i++)
            {
                try
                {
                    // The key is everything before the first tab. A line with no tab makes
                    // Substring throw, and a duplicate key throws on Add; both are logged and
                    // skipped.
                    int tab = lines[i].IndexOf('\t');
                    CharAnalysisNew.Add(lines[i].Substring(0, tab), lines[i].Substring(tab + 1));
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error, "ReadNewCharAnalysis");
                }
            }
        }
    }

    /// <summary>
    /// Components, Names and PhoneticPinyin are parallel arrays by index; PhoneticPinyin entries
    /// stay null where the name had no "*" form.
    /// </summary>
    public class CharAnalysisEntry
    {
        public char Key { get; set; }
        public char[] Components { get; set; }
        public string[] Names { get; set; }
        public string[] PhoneticPinyin { get; set; }
    }
}
