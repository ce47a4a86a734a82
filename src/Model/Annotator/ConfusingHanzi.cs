/*
 * Returns the other characters that share an "easily confused" group with a given hanzi. The
 * groups come from the asset file "ConfusingHanzi.txt", which LoadList reads once into a shared
 * static list. Each line "index,char" puts a character into group index. A lookup finds the first
 * entry for the character and returns every other character with the same index. Both lookups call
 * LoadList first, then log any exception and return an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace TorlaDex.Model.Annotator
{
    public class ConfusingHanzi
    {
        /// <summary>
        /// Filled lazily by LoadList; null means not yet loaded, and once assigned it is not
        /// reloaded.
        /// </summary>
        private static List<ConfusingHanzi> TheList;

        public int Index { get; private set; }
        public char Hanzi { get; private set; }

        public ConfusingHanzi(int index, char hanzi)
            : base()
        {
            Index = index;
            Hanzi = hanzi;
        }

        public static async Task<List<char>> GetConfusingList(char hanzi)
        {
            try
            {
                LoadList();

                return GetConfusingListSync(hanzi);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetConfusingList");
            }
            return new List<char>();
        }

        public static List<char> GetConfusingListSync(char hanzi)
        {
            try
            {
                LoadList();

                // Example: with lines "5,X", "5,Y" and "5,Z", asking for X finds index 5 and
                // returns [Y, Z]. If a character appears in several groups, only the group of its
                // first entry is used.
                ConfusingHanzi ch = TheList.FirstOrDefault(n => n != null && n.Hanzi == hanzi);

                if (ch != null)
                {
                    int idx = ch.Index;
                    List<ConfusingHanzi> chList = TheList.Where(n => n.Index == idx && n.Hanzi != hanzi).ToList();
                    if (chList != null && chList.Count > 0)
                    {
                        // A character missing from the file, or alone in its group, falls through
                        // to the empty list below.
                        return chList.Select(n => n.Hanzi).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetConfusingListSync");
            }
            return new List<char>();
        }

        public static void LoadList()
        {
            if (TheList != null)
            {
                return;
            }

            TheList = new List<ConfusingHanzi>();

            var lines = DependencyService.Get<IAssetsFileHelper>().ReadLines("ConfusingHanzi.txt");

            foreach (string line in lines)
            {
                string[] split = line.Split(',');
                // Lines without exactly one comma are skipped, and so are negative indexes. Only
                // the first character of the second field is kept, and only if Hanzi.IsHanzi
                // accepts it.
                if (split.Length == 2)
                {
                    int i = -1;
                    int.TryParse(split[0], out i);
                    if (i >= 0)
                    {
                        char c = split[1][0];
                        if (TorlaDex.Model.Hanzi.IsHanzi(c))
                        {
                            TheList.Add(new ConfusingHanzi(i, c));
                        }
                    }
                }
            }
        }
    }
}
