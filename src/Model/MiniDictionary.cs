/*
 * Builds an in-memory Chinese dictionary from asset and personal files: a map from each single
 * character to its entry, where each character entry also holds the multi-character words that
 * begin with it. ReadFiles reads the pinyin and tone override lists before the entries they patch,
 * and the characters before the words filed under them. On top sit a user dictionary filled at run
 * time, a list of additions, and an optional per-language translation dictionary that can be
 * downloaded in the background. Lookups combine these sources in a fixed precedence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.Model
{
    public class MiniDictionary
    {
        /// <summary>
        /// Keyed by one-character strings; a longer word is stored in the dict of its first
        /// character's entry, not here.
        /// </summary>
        private Dictionary<string, MiniDictCharEntry> dict = new Dictionary<string, MiniDictCharEntry>();
        /// <summary>
        /// Entries created at run time by AddUserEntry, keyed by the whole word.
        /// </summary>
        private Dictionary<string, MiniDictUserEntry> userdict = new Dictionary<string, MiniDictUserEntry>();
        /// <summary>
        /// Pinyin and tone overrides, applied by key to character entries while ReadCharDict runs.
        /// </summary>
        private Dictionary<string, MiniDictEntry> specialChars;
        /// <summary>
        /// Overrides applied by KeyTS to word entries while ReadWordDict runs.
        /// </summary>
        private Dictionary<string, MiniDictEntry> specialWords;
        public Dictionary<string, MiniDictCharEntry> CharDict { get { return dict; } }
        public Dictionary<string, MiniDictEntry> DictAdditions { get; private set; }
        /// <summary>
        /// Word to translation for the system language; ReadTransDict replaces it as a whole.
        /// </summary>
        public Dictionary<string, string> TransDict = new Dictionary<string, string>();
        /// <summary>
        /// Language code to the second tab column of DictTransURLs.txt; TransURLs holds the
        /// optional third column, the download address.
        /// </summary>
        public Dictionary<string, string> TransLangs = new Dictionary<string, string>();
        public Dictionary<string, string> TransURLs = new Dictionary<string, string>();
        public List<string> zhiWords = new List<string>();

        public static bool UseTransDicts => Globals.InDebugMode;

        public MiniDictionary()
        {
            ReadFiles(DependencyService.Get<IAssetsFileHelper>());
        }

        /// <summary>
        /// ReadSpecialChars must run before ReadCharDict, and ReadSpecialWords before ReadWordDict,
        /// since those readers look up the overrides. ReadCharDict must precede ReadWordDict, which
        /// files each word under its first character's entry. The translation file is read from
        /// disk only when the setting is on and the language is listed.
        /// </summary>
        private void ReadFiles(IAssetsFileHelper aFile)
        {
            ReadDictAdditions(aFile);
            ReadSpecialChars(aFile);
            ReadSpecialWords(aFile);
            ReadCharDict(aFile);
            ReadWordDict(aFile);
            ReadZhiWords(aFile);


            ReadTransLangs(aFile);

            if (Settings.ShowNonEngDictTrans && TransLangs.ContainsKey(Settings.SystemLanguage))
                ReadTransDict();
        }

        /// <summary>
        /// Lines are split on tabs. A line with fewer than two columns, or a repeated language,
        /// throws; the single catch ends reading there and keeps what was added before.
        /// </summary>
        private void ReadTransLangs(IAssetsFileHelper aFile)
        {
            try
            {
                var lines = aFile.ReadLines("DictTransURLs.txt");

                foreach (var l in lines)
                {
                    var parts = l.Split('\t');

                    TransLangs.Add(parts[0],parts[1]);

                    if (parts.Length > 2)
                        TransURLs.Add(parts[0], parts[2]);
                }

            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "ReadTransLangs");
            }
        }

        /// <summary>
        /// Starts a background download only when a URL exists for the system language and the file
        /// is missing, or in every case in developer or debug mode; the method returns at once.
        /// </summary>
        public void DownloadDictAsyncIfNecessary()
        {
            if (TransURLs.ContainsKey(Settings.SystemLanguage))
                if (!PersonalFileIO.FileExists(DictFile) || Settings.DeveloperOrDebug)
                    Task.Run(() =>
                    {
                        // The lock makes checking and setting the flag one step, so a second task
                        // started during a download returns without work.
                        lock (downloadLock)
                        {
                            if (inDownloadDictAsyncIfNecessary) return;
                            inDownloadDictAsyncIfNecessary = true;
                        }
                        try
                        {
                            
                            // The bytes are decoded as UTF-8, written to DictFile and reloaded
                            // into TransDict. Failures are logged, and the flag is cleared
                            // afterwards in both cases.
                            WebClient client = new WebClient();
                            var data = client.DownloadData(TransURLs[Settings.SystemLanguage]);
                            var s = Encoding.UTF8.GetString(data);
                            PersonalFileIO.WriteFile(DictFile, s);

                            ReadTransDict();
                        }
                        catch (Exception e)
                        {
                            Logger.LogException(e, Logger.LogType.Error, "DownloadDictAsyncIfNecessary");
                        }

                        inDownloadDictAsyncIfNecessary = false;
                    });
        }

        /// <summary>
        /// A system language of "de" gives "DictDE.txt".
        /// </summary>
        string DictFile => $"Dict{Settings.SystemLanguage.ToUpperInvariant()}.txt";

        public bool inDownloadDictAsyncIfNecessary = false;

        private readonly object downloadLock = new object();

        /// <summary>
        /// Needs both a language entry and a URL for the system language; if the file is absent,
        /// TransDict stays as it was.
        /// </summary>
        public void ReadTransDict()
        {
            if (TransLangs.ContainsKey(Settings.SystemLanguage) && TransURLs.ContainsKey(Settings.SystemLanguage))
            {
                try
                {

                    var f = PersonalFileIO.FileExists(DictFile);

                    if (f)
                    {
                        // Filling a fresh dictionary and assigning it at the end means TransDict
                        // is only swapped for one that has been read completely.
                        var newDict = new Dictionary<string, string>();
                        var lines = PersonalFileIO.ReadFile(DictFile).GetLines(true).ToArray();

                        for (int i = 0; i < lines.Length; i++)
                        {
                            // A line without a tab, or with a repeated word, is logged and
                            // skipped; the first occurrence wins.
                            try
                            {
                                var bits = lines[i].Split('\t');
                                newDict.Add(bits[0], bits[1]);
                            }
                            catch (Exception e)
                            {
                                Logger.LogException(e, Logger.LogType.Error, "ReadTransDict");
                            }
                        }
                        TransDict = newDict;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error, "ReadTransDict");
                }
            }
        }
        
        /// <summary>
        /// Each line that parses is kept under its key; parse failures and repeated keys are logged
        /// and skipped.
        /// </summary>
        private void ReadDictAdditions(IAssetsFileHelper aFile)
        {
            var lines = aFile.ReadLines("DictionaryAdditions.txt");

            DictAdditions = new Dictionary<string, MiniDictEntry>();
            foreach (var l in lines)
            {
                try
                {
                    MiniDictEntry mde = new MiniDictEntry(l);
                    DictAdditions.Add(mde.Key, mde);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error, "ReadDictAdditions");
                }
            }
        }
        private void ReadSpecialWords(IAssetsFileHelper aFile)
        {
            var lines = aFile.ReadLines("SpecialWords.txt");
            
            specialWords = new Dictionary<string, MiniDictEntry>();
            foreach (var l in lines)
            {
                try
                {
                    MiniDictEntry mde = new MiniDictEntry(l);
                    specialWords.Add(mde.Key, mde);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error, "ReadSpecialWords");
                }
            }
        }
        private void ReadSpecialChars(IAssetsFileHelper aFile)
        {
            var lines = aFile.ReadLines("SpecialChars.txt");
            
            specialChars = new Dictionary<string, MiniDictEntry>();
            foreach (var l in lines)
            {
                try
                {
                    // Parsed with the character-entry constructor and kept only as an override
                    // source for ReadCharDict.
                    MiniDictCharEntry mde = new MiniDictCharEntry(l);
                    specialChars.Add(mde.Key, mde);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.None, "ReadSpecialChars");
                }
            }
        }
        private void ReadWordDict(IAssetsFileHelper aFile)
        {
            string[] lines;

            // The ShuangDianSimp dictionary reads bundled assets; any other reads the current
            // dictionary's word file from personal storage, traditional or simplified as set.
            if (Settings.CurrDict == Dicts.ShuangDianSimp)
                lines = aFile.ReadLines(Settings.Traditional ? "TonePinyinWordDictTrad.txt" : "TonePinyinWordDict.txt");
            else
                lines = PersonalFileIO.ReadFile(Settings.Traditional?Settings.CurrDictWordsTradFilename:Settings.CurrDictWordsSimplFilename).Replace("\r\n", "\n").Split('\n');

            

            foreach (var l in lines)
            {
                try
                {
                    // Lines beginning with these keys are skipped, the second set only when
                    // Traditional is on.
                    if (new[] {"傢具", "編列", "袴子", "阢陧"}.Any(n => l.StartsWith(n)) ||
                        Settings.Traditional && new[]
                        {
                            "卧蚕§卧蠶", "横排§横排",
                            "横翻筋斗§横翻筋斗"
                        }.Any(n => l.StartsWith(n))) //bad lines in dictionary
                        continue;

                    MiniDictEntry mde = new MiniDictEntry(l);

                    if (specialWords.ContainsKey(mde.KeyTS))
                    {
                        MiniDictEntry mde2 = specialWords[mde.KeyTS];
                        mde.Tones = mde2.Tones;
                        mde.Pinyin = mde2.Pinyin;
                    }

                    // The first character of KeyTS picks the character entry. If that character
                    // was never loaded, the indexer throws and the word is logged and dropped, as
                    // is a repeated KeyTS.
                    var fc = mde.KeyTS.Substring(0, 1);

                    dict[fc].dict.Add(mde.KeyTS, mde); //add to specific char dict

                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.None, "ReadWordDict");
                }
            }
        }
        private void ReadCharDict(IAssetsFileHelper aFile)
        {
            string[] lines;

            // Outside ShuangDianSimp, the simplified character file is read whatever Traditional
            // is set to.
            if (Settings.CurrDict == Dicts.ShuangDianSimp)
            {
                if (Settings.Traditional)
                    lines = aFile.ReadLines("TonePinyinCharDictTrad.txt");
                else
                    lines = aFile.ReadLines("TonePinyinCharDict.txt");
            }
            else
                lines = PersonalFileIO.ReadFile(Settings.CurrDictCharsSimplFilename).Replace("\r\n", "\n").Split('\n');

            foreach (var l in lines)
            {
                try
                {
                    MiniDictCharEntry mde = new MiniDictCharEntry(l);
                    if (specialChars.ContainsKey(mde.Key))
                    {
                        MiniDictEntry mde2 = specialChars[mde.Key];
                        mde.Tones = mde2.Tones;
                        mde.Pinyin = mde2.Pinyin;
                    }
                    // A repeated character key throws and is logged, so the first one is kept.
                    dict.Add(mde.Key, mde);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.None, "ReadCharDict");
                }
            }
        }

        /// <summary>
        /// Pinyin and tones come from one entry per character: the global dictionary's character
        /// entry if known, else a non-Hanzi entry. If the key already has a user entry, that entry
        /// is returned unchanged and def is ignored.
        /// </summary>
        public MiniDictUserEntry AddUserEntry(string key, string def, string wordType="?", bool isViaGoogleTranslate = true)
        {
            //Initial translation can be via dictionary or via Google Translate
            //But the user can replace afterwards with own translation, so the IsViaGoogleTranslate flag is no longer valid,
            //which is why the custom entries are now just added to the User Dictionary table which will always be
            //queried first

            var l = new List<MiniDictEntry>();
            foreach(var c in key.ToCharArray())
            {
                //create a combination to gather pinyin and tones from all
                var cs = c.ToString();
                if (Globals.MiniDict.ContainsEntry(cs))
                    l.Add(Globals.MiniDict.GetEntry(cs));
                else
                    l.Add(MiniDictEntry.CreateNonHanziEntry(cs));
            }

            if (key == null) return null;

            if (userdict.ContainsKey(key)) return userdict[key];

            var mde = new MiniDictUserEntry(l, def, wordType, isViaGoogleTranslate);
            
            userdict.Add(key, mde);
            return mde;
        }
        
        private void ReadZhiWords(IAssetsFileHelper aFile)
        {
            zhiWords = aFile.ReadLines("Zhi.txt").ToList();
        }

        /// <summary>
        /// check if entry is linked to an user-translation
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool UserDictContainsEntry(string key)
        {
            return userdict.ContainsKey(key);
        }

        /// <summary>
        /// retrieve entry from user dictionary
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public MiniDictEntry GetUserDictEntry(string key)
        {
            if (key == null) return null;
            return userdict[key];
        }
        
        /// <summary>
        /// A one-character key checks only the character map, ignoring user entries and additions.
        /// Longer keys try the user dictionary (unless excluded), then the additions, then the word
        /// map of the first character. Unless found earlier, an empty key throws at Substring.
        /// </summary>
        public bool ContainsEntry(string key, bool includeUserdict = true)
        {
            if (key.Length == 1) return dict.ContainsKey(key);

            
            if (includeUserdict && UserDictContainsEntry(key))
                return true;

            if (DictAdditions.ContainsKey(key))
                return true;

            var c = key.Substring(0, 1);
            return dict.ContainsKey(c) && dict[c].dict.ContainsKey(key);
        }

        public bool ContainsEntry(char key)
        {
            return dict.ContainsKey(key.ToString());
        }

        /// <summary>
        /// The order differs from ContainsEntry: additions first, then the user dictionary, then
        /// the character map or the first character's word map. A null or unknown key gives null; a
        /// found entry is passed to the MiniDictEntry constructor before being returned.
        /// </summary>
        public MiniDictEntry GetEntry(string key, bool includeUserdict = true)
        {
            if (key == null) return null;
            MiniDictEntry r;
            if (DictAdditions.ContainsKey(key))
                r = DictAdditions[key];
            else if (includeUserdict && UserDictContainsEntry(key))
                r = GetUserDictEntry(key);
            else if (ContainsEntry(key))
            {
                var c = key.Substring(0, 1);
                var cd = dict[c];
                if (key.Length == 1)
                    r = cd;
                else
                    r = cd.dict[key];
            }
            else
                return null;
            return new MiniDictEntry(r);
        }

        /// <summary>
        /// Returns the stored character entry itself and throws KeyNotFoundException for a
        /// character not in the map.
        /// </summary>
        public MiniDictEntry GetEntry(char key)
        {
            return dict[key.ToString()];
        }

        /// <summary>
        /// check if the string contains at least 1 Chinese char that's lookupable in the dictionary
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public bool ContainsHanzi(string word)
        {
            // Each character goes through the one-character branch of ContainsEntry, so only the
            // character map counts.
            for (var i = 0; i < word.Length; i++)
                if (ContainsEntry(word.Substring(i, 1)))
                    return true;

            return false;
        }

        /// <summary>
        /// Collects the matching characters and the matching words filed under every character.
        /// </summary>
        public List<MiniDictEntry> GetByHSKLevel(int hsk)
        {
            var l = new List<MiniDictEntry>();

            foreach (var k in dict)
            {
                //add individual chars
                if (k.Value.Hsk == hsk)
                    l.Add(k.Value);
                //add entries that start with char
                l.AddRange(k.Value.dict.Where(n => n.Value.Hsk == hsk).Select(n => n.Value));
            }

            return l;
        }

        /// <summary>
        /// Words are limited to keys shorter than four characters; single characters have no such
        /// limit.
        /// </summary>
        public List<MiniDictEntry> GetFrequentEntries(int minFreq)
        {
            var l = new List<MiniDictEntry>();

            foreach (var k in dict)
            {
                //add individual chars
                if (k.Value.FrequencyRating >= minFreq)
                    l.Add(k.Value);
                //add entries that start with char
                l.AddRange(k.Value.dict.Where(n => n.Value.FrequencyRating >= minFreq && n.Value.Key.Length < 4)
                    .Select(n => n.Value));
            }

            return l;
        }

        /// <summary>
        /// Searches only multi-character words, matching the character at any position;
        /// single-character entries are not included.
        /// </summary>
        public List<MiniDictEntry> GetWords(char hanzi)
        {
            var l = new List<MiniDictEntry>();

            foreach (var irow in dict)
            {
                foreach (var row in irow.Value.dict)
                {
                    if (row.Value.Key.Contains(hanzi))
                        l.Add(row.Value);
                }
            }

            return l;
        }
    }

    /// <summary>
    /// Entry for one character together with the words that begin with it; AddEntry throws on a
    /// repeated key.
    /// </summary>
    public class MiniDictCharEntry : MiniDictEntry
    {
        public Dictionary<string, MiniDictEntry> dict = new Dictionary<string, MiniDictEntry>();  //only needed for multi-char words, no single-char entries here

        public MiniDictCharEntry(string dictEntry) : base(dictEntry)
        {

        }

        public void AddEntry(MiniDictEntry mde)
        {
            dict.Add(mde.Key, mde);
        }
    }

    public class MiniDictUserEntry : MiniDictEntry
    {

        public const string definitionSuffix = " (via Google Translate - exact Pinyin may differ as Google Translate doesn't provide Pinyin)";
        public bool IsViaGoogleTranslate { get; set; }

        /// <summary>
        /// Key and Tones are the per-character values joined in order, so character entries with
        /// keys a and b give the key "ab". A Freq of -1 marks the word as having no frequency.
        /// </summary>
        public MiniDictUserEntry(List<MiniDictEntry> word, string def, string wordType, bool isViaGoogleTranslate)
        {
            Pinyin = MiniDictEntry.GetPinyinForNonDictEntryWord(word);
            
            Key = String.Join("",word.Select(s => s.Key));
            Tones = String.Join("", word.Select(s => s.Tones));
            Freq = -1;
            MainWordType = wordType;
            WordTypes = wordType;
            IsHanziEntry = true;
            Definition = def;
            IsViaGoogleTranslate = isViaGoogleTranslate;

        }


        
    }
}
