/*
 * Traditional to simplified conversion, character by character. The character map is built on
 * first use from the simplified/traditional key pairs of the loaded dictionary (Globals.MiniDict):
 * the single-character entries first, then the characters of the word entries for the forms
 * those lack. Characters without a mapping stay as they are.
 */
using System.Collections.Generic;
using System.Text;

namespace TorlaDex.Model
{
    public static class TradSimplConversion
    {
        private static Dictionary<char, char> tradToSimpl;
        private static readonly object mapLock = new object();

        public static string ToSimpl(string trad)
        {
            if (string.IsNullOrEmpty(trad))
                return trad;

            var map = GetMap();
            if (map == null)
                return trad;

            var sb = new StringBuilder(trad.Length);
            foreach (char c in trad)
                sb.Append(map.TryGetValue(c, out char simpl) ? simpl : c);
            return sb.ToString();
        }

        private static Dictionary<char, char> GetMap()
        {
            lock (mapLock)
            {
                if (tradToSimpl == null && Globals.MiniDict != null)
                {
                    var map = new Dictionary<char, char>();
                    var charDict = Globals.MiniDict.CharDict;

                    foreach (var charEntry in charDict.Values)
                        AddPairs(map, charEntry.KeyTrad, charEntry.KeySimpl);

                    foreach (var charEntry in charDict.Values)
                        foreach (var wordEntry in charEntry.dict.Values)
                            AddPairs(map, wordEntry.KeyTrad, wordEntry.KeySimpl);

                    tradToSimpl = map;
                }
                return tradToSimpl;
            }
        }

        private static void AddPairs(Dictionary<char, char> map, string trad, string simpl)
        {
            if (trad == null || simpl == null || trad.Length != simpl.Length)
                return;

            for (int i = 0; i < trad.Length; i++)
                if (trad[i] != simpl[i] && trad[i] != '?' && simpl[i] != '?' && !map.ContainsKey(trad[i]))
                    map.Add(trad[i], simpl[i]);
        }
    }
}
