using TorlaDex.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorlaDex.Model
{
    public class HSK : IDisposable
    {
        private List<string> _allHSKWords;
        private static HSK _defInst;

        public List<string> AllHSKWords
        {
            get
            {
                if (_allHSKWords == null)
                {
                    _allHSKWords = new List<string>();
                    foreach (string[] list in AllHSKWordsByLvl)
                    {
                        _allHSKWords.AddRange(list);
                    }
                }
                return _allHSKWords;
            }
        }

        public List<string[]> AllHSKWordsByLvl
        {
            get
            {
                return Settings.Traditional ? AllHSKWordsByLvlTrad : AllHSKWordsByLvlSimpl;

            }
        }

        public List<string[]> HSKWordsInText
        {
            get
            {
                return Settings.Traditional ? HSKWordsInTextTrad : HSKWordsInTextSimpl;
            }
        }

        public List<string> HSKWordsInTextAllLevels
        {
            get
            {
                return Settings.Traditional ? HSKWordsInTextAllLevelsTrad : HSKWordsInTextAllLevelsSimpl;
            }
        }

        public List<string> HSKHanzi
        {
            get
            {
                return Settings.Traditional ? HSKHanziTrad : HSKHanziSimpl;
            }
        }

        private List<string[]> AllHSKWordsByLvlSimpl { get; set; }

        private List<string[]> HSKWordsInTextSimpl { get; set; }
        private List<string> HSKWordsInTextAllLevelsSimpl { get; set; }
        private List<string> HSKHanziSimpl { get; set; }
        private List<string[]> AllHSKWordsByLvlTrad { get; set; }
        private List<string[]> HSKWordsInTextTrad { get; set; }
        private List<string> HSKWordsInTextAllLevelsTrad { get; set; }
        private List<string> HSKHanziTrad { get; set; }
        public List<string[]> SampleSentences;
        private bool FinishedLoading { get; set; }
        private Action OnFinishedLoading { get; set; }
        private HSK()
        {
        }
        public static HSK DefInst
        {
            get
            {
                return _defInst;
            }
        }
        public static async Task LoadDefInst(bool loadSents)
        {
            try
            {
                if (_defInst == null)
                {
                    _defInst = new HSK();
                }
                await _defInst.LoadWords();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "LoadDefInst");
            }
            if (loadSents && _defInst.SampleSentences == null)
            {
                try
                {
                    await _defInst.LoadSampleSentences();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "LoadDefInst");
                }
            }
            _defInst.FinishedLoading = true;
            _defInst.OnFinishedLoading?.Invoke();
        }
        public static void ExecuteOnFinishedLoading(Action a)
        {
            if (DefInst != null && DefInst.FinishedLoading)
            {
                a.Invoke();
            }
            else if (DefInst != null)
            {
                DefInst.OnFinishedLoading = a;
            }
        }
        public static void UnloadDefInst()
        {
            if (_defInst != null)
            {
                _defInst.Unload();
                _defInst = null;
            }
        }

        public void Unload()
        {
            try
            {
                if (HSKWordsInTextSimpl != null)
                {
                    for (int i = 0; i < HSKWordsInTextSimpl.Count; i++)
                    {
                        int j = 0;
                        while (j < HSKWordsInTextSimpl[i].Length)
                        {
                            HSKWordsInTextSimpl[i][j] = null;
                            j++;
                        }
                        HSKWordsInTextSimpl[i] = null;
                        HSKWordsInTextAllLevelsSimpl[i] = null;
                        AllHSKWordsByLvlSimpl[i] = null;
                        HSKHanziSimpl[i] = null;
                    }
                }
                HSKWordsInTextSimpl = null;
                HSKWordsInTextAllLevelsSimpl = null;
                HSKHanziSimpl = null;
                AllHSKWordsByLvlSimpl = null;
                if (HSKWordsInTextTrad != null)
                {
                    for (int i = 0; i < HSKWordsInTextTrad.Count; i++)
                    {
                        int j = 0;
                        while (j < HSKWordsInTextTrad[i].Length)
                        {
                            HSKWordsInTextTrad[i][j] = null;
                            j++;
                        }
                        HSKWordsInTextTrad[i] = null;
                        HSKWordsInTextAllLevelsTrad[i] = null;
                        AllHSKWordsByLvlTrad[i] = null;
                        HSKHanziTrad[i] = null;
                    }
                }
                HSKWordsInTextTrad = null;
                HSKWordsInTextAllLevelsTrad = null;
                HSKHanziTrad = null;
                AllHSKWordsByLvlTrad = null;
                UnloadSampleSentences();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "Unload");
            }
        }

        public async Task LoadWords()
        {
            string trad = "";
            if (Settings.Traditional)
            {
                if (AllHSKWordsByLvlTrad != null)
                {
                    return;
                }
                trad = "Trad";
                AllHSKWordsByLvlTrad = new List<string[]>();
                HSKWordsInTextTrad = new List<string[]>();
                HSKWordsInTextAllLevelsTrad = new List<string>();
                HSKHanziTrad = new List<string>();

            }
            else
            {
                if (AllHSKWordsByLvlSimpl != null)
                {
                    return;
                }
                AllHSKWordsByLvlSimpl = new List<string[]>();
                HSKWordsInTextSimpl = new List<string[]>();
                HSKWordsInTextAllLevelsSimpl = new List<string>();
                HSKHanziSimpl = new List<string>();
            }
            for (int i = 1; i <= 6; i++)
            {
                string[] list = await DependencyService.Get<IAssetsFileHelper>().ReadLinesAsync(string.Format("HSK{0}Words{1}.txt", i, trad));
                AllHSKWordsByLvl.Add(list);
            }
            for (int i = 1; i <= 6; i++)
            {
                string[] content = await DependencyService.Get<IAssetsFileHelper>().ReadLinesAsync(string.Format("HSK{0}VocabDS{1}.txt", i, trad));
                HSKWordsInText.Add(content);
                HSKWordsInTextAllLevels.AddRange(content);
            }
            for (int i = 1; i <= 6; i++)
            {
                HSKHanzi.Add(DependencyService.Get<IAssetsFileHelper>().ReadText(string.Format("HSK{0}{1}.txt", i, trad)));
            }
        }

        public int GetHSKLevel(string key)
        {
            for (int level = 0; level < AllHSKWordsByLvl.Count; level++)
            {
                if (AllHSKWordsByLvl[level].Contains(key))
                {
                    return level + 1;
                }
            }
            return -1;
        }

        string res;
        public async Task GetHSKLevelsForAllWords(string file)
        {
            string[] lines = DependencyService.Get<IAssetsFileHelper>().ReadLines(file);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                try
                {
                    string word = lines[i].Split('§')[0];
                    int HSKV1 = DefInst.GetHSKLevel(word);
                    int HSK2 = -2;
                    MiniDictEntry me = Globals.MiniDict.GetEntry(word, true);
                    if (me != null)
                    {
                        List<DictEntry> entries = await me.GetEntriesFromDB(true, false);
                        if (entries != null && entries.Count > 0)
                        {
                            HSK2 = entries[0].Hsk;
                        }
                        else
                        {
                            Globals.DoNothing();
                        }
                    }
                    else
                    {
                        Globals.DoNothing();
                    }
                    int upd = Math.Max(HSKV1, HSK2);
                    sb.AppendLine(lines[i] + "§" + upd.ToString());
                }
                catch (Exception)
                {
                    Globals.DoNothing();
                }
            }
            res = sb.ToString();
            PersonalFileIO.WriteFile("dict2.txt", res);
        }

        public async Task LoadSampleSentences()
        {
            SampleSentences = new List<string[]>();
            for (int i = 1; i <= 6; i++)
            {
                string[] text;
                text = await DependencyService.Get<IAssetsFileHelper>().ReadLinesAsync(string.Format("HSKSentsNeu{0}.txt", i));
                SampleSentences.Add(text);
            }
        }

        public void UnloadSampleSentences()
        {
            if (SampleSentences == null)
            {
                return;
            }
            for (int i = 0; i < SampleSentences.Count; i++)
            {
                SampleSentences[i] = null;
            }
            SampleSentences.Clear();
            SampleSentences = null;
        }


        public List<DSTextLine> GetSampleSentences(string word, bool formatForDisplay)
        {
            List<DSTextLine> list = new List<DSTextLine>();
            for (int i = 0; i < SampleSentences.Count; i++)
            {
                string[] sents = SampleSentences[i];
                foreach (string s in sents)
                {
                    try
                    {
                        if (list.Count > 4)
                        {
                            break;
                        }
                        if (s.Contains(word))
                        {
                            DSTextLine l = new DSTextLine(s, false);
                            if ((Settings.Simplified && l.Simpl != null && l.Simpl.Contains(word)) 
                                || (Settings.Traditional && l.Trad != null && l.Trad.Contains(word)))
                            {
                                list.Add(l);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, Logger.LogType.Error, "GetSampleSentences");
                    }
                }
                if (list.Count > 4)
                {
                    break;
                }
            }
            return list;
        }

        public void Dispose()
        {
            Unload();
        }
    }
}
