/*
 * Loads the dictionary files for each supported language into the shared `Dict` (key to
 * `DictEntry`) and, for Russian and German, into the inflected-form lookup `Declensions`, all
 * through `ReadLangDict` overrides of `MiniDictionary`. Most readers split lines on '§' (the
 * Russian ones on tabs) and take fields by fixed position. A line that throws is logged and
 * skipped, so one bad row never stops a load. When a key appears again, its definitions are joined
 * with "; " instead of being replaced, apart from the German simple dictionary, which overwrites.
 * `WikiDict` must read its word-type table before its dictionary file, because `ReadDict` looks
 * labels up in `WordTypes`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaDex.UI;

namespace TorlaDex.Model
{
    public class GTWordsList : WordList<GTWord>
    {
        /// <summary>
        /// Single shared instance, created when the class is first used and reachable through
        /// `DefInst`.
        /// </summary>
        private static GTWordsList _defInst = new GTWordsList();
        public static GTWordsList DefInst { get { return _defInst; } }
    }

    public class EsDict : WikiDict
    {
    }

    public class IdDict : MiniDictionary
    {
        /// <summary>
        /// Each line is "key§definition". A line without a '§' throws IndexOutOfRange, which is
        /// logged, and reading goes on with the next line.
        /// </summary>
        protected override void ReadLangDict()
        {
            foreach (string line in AssetFile.ReadLines("ind/id_dict.txt"))
            {
                try
                {
                    var arr = line.Split('§');

                    var de = new DictEntry
                    {
                        Key = arr[0],
                        Definition = arr[1]
                    };

                    // Lines with an empty definition add nothing, so a key is only created by a
                    // line that carries text.
                    if (string.IsNullOrEmpty(de.Definition))
                        continue;

                    // A repeated key extends the first entry: "x§a" then "x§b" gives the
                    // definition "a; b".
                    if (Dict.ContainsKey(de.Key) == false)
                        Dict.Add(de.Key, de);
                    else
                    {
                        var word = Dict[de.Key];
                        word.Definition += "; " + de.Definition;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "ReadLangDict");
                }
            }
        }
    }

    public class EnDict : MiniDictionary
    {
        /// <summary>
        /// Each line has at least four '§' fields: 0 is the key, 2 is the explanation and 3 is the
        /// definition. Field 1 is not read.
        /// </summary>
        protected override void ReadLangDict()
        {
            foreach (string line in AssetFile.ReadLines("eng/deu.txt"))
            {
                try
                {
                    var arr = line.Split('§');

                    var de = new DictEntry
                    {
                        Key = arr[0],
                        Explanation = arr[2],
                        Definition = arr[3]
                    };

                    if (string.IsNullOrEmpty(de.Definition))
                        continue;

                    // Only the first line for a key supplies its `Explanation`; later lines add to
                    // its definition and nothing else.
                    if (Dict.ContainsKey(de.Key) == false)
                        Dict.Add(de.Key, de);
                    else
                    {
                        var word = Dict[de.Key];
                        word.Definition += "; " + de.Definition;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "ReadLangDict");
                }
            }
        }
    }

    public class VnDict : MiniDictionary
    {
        protected override void ReadLangDict()
        {
            var lines = AssetFile.ReadLines("vie/vie_freqs.txt");
            // The index `i` is kept so that line order becomes the frequency rank: the first line
            // gets `Freq` 1.
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                try
                {
                    var arr = line.Split('§');

                    // Field 1 is the key and field 2 the definition, both trimmed; field 0 is not
                    // used here. Unlike the other readers, an empty definition is still stored.
                    var de = new DictEntry
                    {
                        Key = arr[1].Trim(),
                        Freq = i + 1,
                        Definition = arr[2].Trim()
                    };

                    // A repeated key keeps the rank of its first, higher-ranked line and only has
                    // its definition extended.
                    if (Dict.ContainsKey(de.Key) == false)
                        Dict.Add(de.Key, de);
                    else
                    {
                        var word = Dict[de.Key];
                        word.Definition += "; " + de.Definition;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "ReadLangDict");
                }
            }
        }
    }

    public class WikiDict : MiniDictionary
    {
        /// <summary>
        /// Maps each word-type code to its display label, read from "wordtypes.txt".
        /// </summary>
        public Dictionary<string, string> WordTypes;
        /// <summary>
        /// Maps a word-type code to a string of gender letters, filled only for types whose line
        /// has a third field.
        /// </summary>
        public Dictionary<string, string> Genders;
        protected override void ReadLangDict()
        {
            // If the word-type file cannot be read, `WordTypes` is still made non-null, so the
            // `ContainsKey` calls in `ReadDict` and `GetWordsForType` can run.
            try
            {
                ReadWordTypes();
            }
            catch (Exception ex)
            {
                WordTypes = WordTypes ?? new Dictionary<string, string>();
            }
            // The dictionary file is named by the language's two-letter code and lies in the
            // folder named by its three-letter code.
            var dictFile = Settings.LanguageISO3 + "/" + Settings.LanguageISO2 + ".txt";
            ReadDict(dictFile, false);
        }

        /// <summary>
        /// Cache of loaded word lists, keyed by the type's label (the value in `WordTypes`), not by
        /// its code.
        /// </summary>
        protected Dictionary<string, List<Tuple<string, int>>> WordsOfType { get; } = new Dictionary<string, List<Tuple<string, int>>>();
        public void GetWordTypeStrings()
        {
        }
        /// <summary>
        /// Maps the code to its label, then loads "&lt;ISO3&gt;/WordsOfType/&lt;label&gt;.txt".
        /// Each line there is "number§word" and becomes (word, number). An unknown code returns an
        /// empty list. If any line fails to parse, the whole list is dropped and nothing is cached,
        /// so the next call reads the file again.
        /// </summary>
        public override List<Tuple<string, int>> GetWordsForType(string type)
        {
            if (!WordTypes.ContainsKey(type))
                return new List<Tuple<string, int>>();

            type = WordTypes[type];
            if (WordsOfType.ContainsKey(type))
                return WordsOfType[type];

            try
            {
                var lines = AssetFile.ReadLines(Settings.LanguageISO3 + "/WordsOfType/" + type + ".txt");
                var tupleList = new List<Tuple<string, int>>();
                foreach (var line in lines)
                {
                    var arr = line.Split('§');
                    tupleList.Add(new Tuple<string, int>(arr[1], int.Parse(arr[0])));
                }
                WordsOfType.Add(type, tupleList);
                return tupleList;
            }
            catch (Exception ex)
            {
            }
            return new List<Tuple<string, int>>();
        }
        /// <summary>
        /// Each line is "code§label§genders"; the label defaults to the code when the line has one
        /// field. A repeated code makes `Add` throw, so only its first line counts.
        /// </summary>
        void ReadWordTypes()
        {
            var lines = AssetFile.ReadLines(Settings.LanguageISO3 + "/wordtypes.txt");
            WordTypes = new Dictionary<string, string>();
            Genders = new Dictionary<string, string>();
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                try
                {
                    var arr = line.Split('§');

                    if (arr.Length >= 1)
                    {
                        string type = arr[0];
                        string desc = arr[0];
                        if (arr.Length >= 2)
                            desc = arr[1];
                        WordTypes.Add(type, desc);

                        if (arr.Length >= 3)
                        {
                            string genders = arr[2];
                            Genders.Add(type, genders);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "ReadWordTypes");
                }
            }
        }
        /// <summary>
        /// Fields 1 to 4 are key, main word type, category and definition; field 0 is not read.
        /// With `isSimpleDict` true, a repeated key replaces the stored entry; otherwise the
        /// definitions are merged.
        /// </summary>
        protected void ReadDict(string filename, bool isSimpleDict)
        {
            foreach (string line in AssetFile.ReadLines(filename))
            {
                try
                {
                    string[] arr = line.Split('§');

                    var de = new DictEntry
                    {
                        Key = arr[1],
                        MainWordType = arr[2],
                        Category = arr[3],
                        Definition = arr[4],
                        WordTypes = new List<string> { arr[2] }
                    };

                    var typesToExclude = new[] { "letter", "coll", "regional", "dialect", "archaic", "dated", "rare", "alternative" };
                    // Entries whose lowercased category matches any of these labels through
                    // `ContainsAny` are skipped entirely. The check runs before the abbreviation
                    // list is updated, so skipped keys are not recorded there either.
                    if (de.Category.ToLowerInvariant().ContainsAny(typesToExclude))
                        continue;

                    // Keys ending in '.' are recorded in `Abbreviations` with the dots removed
                    // from both ends.
                    if (arr[1].EndsWith("."))
                        Abbreviations.Add(arr[1].Trim('.'));

                    if (de.Key == "der")
                        Globals.DoNothing();

                    // The category is appended in parentheses. This makes the definition non-empty
                    // even when field 4 was empty, so such lines still pass the check below.
                    if (!string.IsNullOrEmpty(arr[3]))
                        de.Definition += " (" + arr[3] + ")";

                    string wordTypeString = "";
                    if (!string.IsNullOrEmpty(de.MainWordType) && WordTypes.ContainsKey(de.MainWordType))
                    {
                        // The italic "(label)" is appended only when word types are shown. It is
                        // also kept in `wordTypeString` so the merge below can detect it at the
                        // end of a stored definition.
                        wordTypeString = ("(" + WordTypes[de.MainWordType] + ")").Italify();

                        if (VocabListAndHelpers.VocabSettings.ShowWordType && WordTypes.ContainsKey(de.MainWordType))
                            de.Definition += " " + wordTypeString;
                    }


                    if (!string.IsNullOrEmpty(de.Definition))
                    {

                        if (Dict.ContainsKey(de.Key) == false)
                            Dict.Add(de.Key, de);
                        else
                        {
                            if (isSimpleDict)
                            {
                                // A replaced entry loses the word types gathered for the old one;
                                // the new entry lists only its own type.
                                Dict[de.Key] = de;
                                continue;
                            }

                            var definition = Dict[de.Key].Definition;
                            if (VocabListAndHelpers.VocabSettings.ShowWordType)
                            {
                                // If the stored definition already ends with the same label, that
                                // label and the space before it (the extra -1) are cut off before
                                // appending. The label then appears once, at the end: "house
                                // (noun)" plus "home (noun)" gives "house; home (noun)".
                                if (wordTypeString != "" && definition.EndsWith(wordTypeString))
                                {
                                    var defWoutWordType = definition.Substring(0, definition.Length - wordTypeString.Length - 1);
                                    defWoutWordType = defWoutWordType + "; " + de.Definition;
                                    Dict[de.Key].Definition = defWoutWordType;
                                }
                                else
                                {
                                    Dict[de.Key].Definition += "; " + de.Definition;
                                }

                            }
                            else
                            {
                                Dict[de.Key].Definition += "; " + de.Definition;
                            }

                            // Each distinct word type of a merged key is recorded once in the
                            // entry's `WordTypes`.
                            if (!Dict[de.Key].WordTypes.Contains(de.MainWordType))
                                Dict[de.Key].WordTypes.Add(de.MainWordType);
                        }
                    }
                }

                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "ReadDict");
                }
            }
        }
    }

    public class RuDict : MiniDictionary
    {
        /// <summary>
        /// Letters used by `MissingWords` to decide whether a word is Russian.
        /// </summary>
        public override string Alphabet
        {
            get
            {
                return "АаБбВвГгДдЕеЁёЖжЗзИиЙйКкЛлМмНнОоПпРрСсТтУуФфХхЦцЧчШшЩщЪъЫыЬьЭэЮюЯя";
            }
        }

        /// <summary>
        /// Order matters: verbs, adjectives, nouns and others merge through `AddToDict`. Additions
        /// come last and use plain `Add`, so an addition whose key already exists throws, is logged
        /// and is not added.
        /// </summary>
        protected override void ReadLangDict()
        {
            ReadVerbs();
            ReadAdjectives();
            ReadNouns();
            ReadOthers();
            ReadAdditions();
        }

        /// <summary>
        /// Tab-separated file with a header row. Column 0 is the key, 1 the accented form and 3 the
        /// definition. Columns from 5 on are inflected forms, and the header cell of each column
        /// serves as that form's description.
        /// </summary>
        void ReadAdjectives()
        {
            var lines = AssetFile.ReadLines("rus/adjectives.csv");
            var arrHeader = lines[0].Split('\t');
            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i];
                try
                {
                    var arr = line.Split('\t');
                    var de = new DictEntry
                    {
                        Key = arr[0],
                        AccentedKey = ReplaceAccent(arr[1]),
                        Definition = arr[3]
                    };
                    de.WordTypes = new List<string>();
                    for (int j = 5; j < arr.Length; j++)
                    {
                        AddDeclension(arr[j], de.Key, arrHeader[j]);
                    }
                    AddToDict(de, "adjective");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "ReadAdjectives");
                }
            }
        }
        /// <summary>
        /// Same layout as the adjective file, except the definition is in column 2 and the
        /// inflected forms start at column 9.
        /// </summary>
        void ReadNouns()
        {
            var lines = AssetFile.ReadLines("rus/nouns.csv");
            var arrHeader = lines[0].Split('\t');
            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i];
                try
                {
                    var arr = line.Split('\t');
                    var de = new DictEntry
                    {
                        Key = arr[0],
                        AccentedKey = ReplaceAccent(arr[1]),
                        Definition = arr[2],
                    };

                    for (int j = 9; j < arr.Length; j++)
                        AddDeclension(arr[j], de.Key, arrHeader[j]);

                    AddToDict(de, "noun");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "ReadNouns");
                }
            }
        }
        /// <summary>
        /// Like nouns, but no word type is given. `AddToDict` therefore adds no label and records
        /// an empty string as the type.
        /// </summary>
        void ReadOthers()
        {
            var lines = AssetFile.ReadLines("rus/others.csv");
            var arrHeader = lines[0].Split('\t');
            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i];
                try
                {
                    var arr = line.Split('\t');
                    var de = new DictEntry
                    {
                        Key = arr[0],
                        AccentedKey = ReplaceAccent(arr[1]),
                        Definition = arr[2],
                    };

                    for (int j = 9; j < arr.Length; j++)
                        AddDeclension(arr[j], de.Key, arrHeader[j]);

                    AddToDict(de, "");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "ReadOthers");
                }
            }
        }

        /// <summary>
        /// The definition is in column 2, and the inflected forms start at column 5.
        /// </summary>
        void ReadVerbs()
        {
            var lines = AssetFile.ReadLines("rus/verbs.csv");
            var arrHeader = lines[0].Split('\t');
            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i];
                try
                {
                    var arr = line.Split('\t');
                    var de = new DictEntry
                    {
                        Key = arr[0],
                        AccentedKey = ReplaceAccent(arr[1]),
                        Definition = arr[2],
                    };

                    if (de.Key.Contains("вынуть"))
                        Globals.DoNothing();

                    for (int j = 5; j < arr.Length; j++)
                        AddDeclension(arr[j], de.Key, arrHeader[j]);

                    AddToDict(de, "verb");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "ReadVerbs");
                }
            }
        }

        /// <summary>
        /// The apostrophes mark stress and are removed to build the lookup keys. A cell may list
        /// alternatives separated by commas, and each becomes its own key. An empty cell adds
        /// nothing. The first time a form is seen, its `Declension` is created; later base words
        /// are added to that same record.
        /// </summary>
        void AddDeclension(string accentedKey, string nominativeKey, string desc)
        {
            if (accentedKey == "хоти'те")
                Globals.DoNothing();

            var keysWithoutAccent = accentedKey.Replace("'", "");
            if (keysWithoutAccent == "")
                return;
            foreach (var key in keysWithoutAccent.Split(','))
            {
                if (!Declensions.ContainsKey(key))
                    Declensions.Add(key, new Declensions.Declension(accentedKey, nominativeKey, desc));
                else
                    Declensions[key].Add(ReplaceAccent(nominativeKey), desc);
            }
        }

        /// <summary>
        /// The appended label is " " plus the italic "(type)". If the stored definition already
        /// ends with the same label, it is removed before the new definition (which carries the
        /// label) is appended. So "a (verb)" plus "b (verb)" gives "a; b (verb)", while "a (verb)"
        /// plus "b (noun)" gives "a (verb); b (noun)".
        /// </summary>
        void AddToDict(DictEntry nde, string wordType)
        {
            var wordTypeString = " " + ("(" + wordType + ")").Italify();
            if (VocabListAndHelpers.VocabSettings.ShowWordType && wordType != "")
                nde.Definition += wordTypeString;

            if (Dict.ContainsKey(nde.Key) == false)
                Dict.Add(nde.Key, nde);
            else
            {
                if (Dict[nde.Key].Definition.EndsWith(wordTypeString))
                    Dict[nde.Key].Definition = Dict[nde.Key].Definition.Substring(0, Dict[nde.Key].Definition.Length - wordTypeString.Length);
                Dict[nde.Key].Definition += "; " + nde.Definition;
            }
            // Only adjective entries start with a `WordTypes` list, so for the other files the
            // list is created here, on first use.
            if (Dict[nde.Key].WordTypes == null)
                Dict[nde.Key].WordTypes = new List<string>();

            if (!Dict[nde.Key].WordTypes.Contains(wordType))
                Dict[nde.Key].WordTypes.Add(wordType);
        }

        /// <summary>
        /// Tab-separated with a header row: column 0 is the key and column 1 the definition.
        /// </summary>
        void ReadAdditions()
        {
            var lines = AssetFile.ReadLines("rus/additions.csv");
            var arrHeader = lines[0].Split('\t');
            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i];
                try
                {
                    var arr = line.Split('\t');
                    var de = new DictEntry
                    {
                        Key = arr[0],
                        Definition = arr[1]
                    };
                    Dict.Add(de.Key, de);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "ReadAdditions");
                }
            }
        }
        /// <summary>
        /// Turns each vowel followed by an apostrophe into the same vowel with a stress mark, so
        /// "вода'" shows its stress on the last vowel.
        /// </summary>
        public override string ReplaceAccent(string s)
        {
            var sOld = s;
            s = s.Replace("а'", "а́");
            s = s.Replace("е'", "е́");
            s = s.Replace("и'", "и́");
            s = s.Replace("о'", "о́");
            s = s.Replace("у'", "у́");
            s = s.Replace("ы'", "ы́");
            s = s.Replace("э'", "э́");
            s = s.Replace("ю'", "ю́");
            s = s.Replace("я'", "я́");

            s = s.Replace("а'", "а́");
            if (sOld != s)
            {
                Globals.DoNothing();
            }
            return s;
        }
        /// <summary>
        /// Scans indices 0 to 10000 of `FrequencyList` (10001 words at most). It collects each word
        /// that has no entry and consists only of `Alphabet` letters, and returns them one per
        /// line.
        /// </summary>
        string MissingWords()
        {
            var missingWords = new List<string>();
            for (var i = 0; i < FrequencyList.Count; i++)
            {
                if (i > 10000)
                    break;
                if (!ContainsEntry(FrequencyList[i]) && FrequencyList[i].All(n => Alphabet.Contains(n)))
                {
                    missingWords.Add(FrequencyList[i]);
                }
            }
            return string.Join("\n", missingWords);
        }
    }


    /// <summary>
    /// German reuses the `WikiDict` loading, adds inflected forms from "verweise.txt", and finally
    /// overlays a simple dictionary.
    /// </summary>
    public class DeDict : WikiDict
    {
        public List<string> DeclensionTexts;

        public override string Alphabet
        {
            get
            {
                return "QWERTZUIOPÜASDFGHJKLÖÄYXCVBNMqwertzuiopüasdfghjklöäyxcvbnmß";
            }
        }

        /// <summary>
        /// The base call reads the word types and the main file before the simple dictionary.
        /// Entries from "de_simpl.txt" therefore replace main entries with the same key, and new
        /// keys are added.
        /// </summary>
        protected override void ReadLangDict()
        {
            ReadDeclensionTexts();
            base.ReadLangDict();
            ReadDeDeclensions();
            ReadDict(Settings.LanguageISO3 + "/de_simpl.txt", isSimpleDict: true);
        }

        /// <summary>
        /// Reads the gender letters of the entry's main word type. Any 'p' gives a plural article:
        /// "mp" gives "die (plural; m)". Otherwise, nominative-only entries get articles ("mf"
        /// gives "der, die"), and other entries get letters ("(m, f)"). A type with no gender data
        /// gives "".
        /// </summary>
        public string GetArticles(DictEntry de)
        {
            var articles = "";
            if (Genders.ContainsKey(de.MainWordType))
            {
                var genders = Genders[de.MainWordType];
                if (genders.Contains("p"))
                {
                    genders = genders.Replace("p", "");
                    if (genders != "")
                        articles = "die (plural; " + genders + ")";
                    else
                        articles = "die (plural)";
                }
                else
                {
                    if (de.IsNominativeOnly)
                    {
                        var articleList = new List<string>();
                        if (genders.Contains("m"))
                            articleList.Add("der");
                        if (genders.Contains("f"))
                            articleList.Add("die");
                        if (genders.Contains("n"))
                            articleList.Add("das");
                        if (articleList.Count > 0)
                            articles = string.Join(", ", articleList);
                    }
                    else
                    {
                        var articleList = new List<string>();
                        if (genders.Contains("m"))
                            articleList.Add("m");
                        if (genders.Contains("f"))
                            articleList.Add("f");
                        if (genders.Contains("n"))
                            articleList.Add("n");
                        if (articleList.Count > 0)
                            articles = "(" + string.Join(", ", articleList) + ")";
                    }
                }
            }
            return articles;
        }

        void ReadDeclensionTexts()
        {
            DeclensionTexts = new List<string>();
            DeclensionTexts = AssetFile.ReadLines("deu/gvtypen.txt").ToList();
        }

        /// <summary>
        /// Rebuilds `Declensions` exactly as `ReadDeDeclensions` does. It also assembles, in a
        /// local string, a copy of the file that keeps only the rows whose form or one of whose
        /// base words is found by `GetEntry` as a dictionary entry. Only the description=base pairs
        /// whose base word is found, and whose description is not blank, are kept.
        /// </summary>
        public void CleanUpDeclensions()
        {
            Declensions = new Dictionary<string, Declensions.Declension>();
            var lines = AssetFile.ReadLines("deu/verweise.txt");
            var strBuilder = new System.Text.StringBuilder();

            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                try
                {
                    var arr = line.Split('§');

                    var accKey = arr[1];

                    Declensions.Declension decl;
                    decl.AccentedKey = accKey;
                    decl.NominativeKeys = new List<string>();
                    decl.Descriptions = new List<string>();

                    if (!arr[3].Contains("="))
                    {
                        decl.Descriptions.Add(arr[3]);
                        decl.NominativeKeys.Add(arr[2]);
                    }
                    else
                    {
                        foreach (var arr2 in arr[3].Split('|'))
                        {
                            var arr3 = arr2.Split('=');
                            if (arr3.Length > 1)
                            {
                                decl.Descriptions.Add(arr3[0]);
                                decl.NominativeKeys.Add(arr3[1]);
                            }
                        }
                    }

                    if (!Declensions.ContainsKey(accKey))
                        Declensions.Add(accKey, decl);
                    else
                        for (int j = 0; j < decl.Descriptions.Count; j++)
                            Declensions[accKey].Add(decl.NominativeKeys[j], decl.Descriptions[j]);

                    // Only the first three fields are copied as they are; the fourth is rebuilt
                    // from the kept pairs as "desc=base|".
                    var str = arr[0] + "§" + arr[1] + "§" + arr[2] + "§";
                    var add = false;
                    var entry = GetEntry(arr[1], true, false, true);
                    if (entry != null && entry.IsInDict)
                        add = true;

                    for (int j = 0; j < decl.NominativeKeys.Count; j++)
                    {
                        var entry2 = GetEntry(decl.NominativeKeys[j], true, false, true);
                        if (entry2 != null && entry2.IsInDict && !string.IsNullOrEmpty(decl.Descriptions[j]) && decl.Descriptions[j].Trim() != "")
                        {
                            str += decl.Descriptions[j].Trim() + "=" + decl.NominativeKeys[j] + "|";
                            add = true;
                        }
                    }

                    if (add)
                        strBuilder.AppendLine(str);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "CleanUpDeclensions");
                }
            }
            var result = strBuilder.ToString();
        }

        /// <summary>
        /// Each line is "x§form§base§info". When info has no '=', it is one description for the
        /// base in field 2. Otherwise info is a list "desc=base|desc=base", and pieces without '='
        /// are skipped. A form seen again gets each of its pairs added to the existing record.
        /// </summary>
        void ReadDeDeclensions()
        {
            Declensions = new Dictionary<string, Declensions.Declension>();
            var lines = AssetFile.ReadLines("deu/verweise.txt");
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                try
                {
                    var arr = line.Split('§');

                    var accKey = arr[1];

                    Declensions.Declension decl;
                    decl.AccentedKey = accKey;
                    decl.NominativeKeys = new List<string>();
                    decl.Descriptions = new List<string>();

                    if (!arr[3].Contains("="))
                    {
                        decl.Descriptions.Add(arr[3]);
                        decl.NominativeKeys.Add(arr[2]);
                    }
                    else
                    {
                        foreach (var arr2 in arr[3].Split('|'))
                        {
                            var arr3 = arr2.Split('=');
                            if (arr3.Length > 1)
                            {
                                decl.Descriptions.Add(arr3[0]);
                                decl.NominativeKeys.Add(arr3[1]);
                            }
                        }
                    }

                    

                    if (!Declensions.ContainsKey(accKey))
                        Declensions.Add(accKey, decl);
                    else
                        for (int j = 0; j < decl.Descriptions.Count; j++)
                            Declensions[accKey].Add(decl.NominativeKeys[j], decl.Descriptions[j]);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "ReadDeDeclensions");
                }
            }
        }
    }
}
