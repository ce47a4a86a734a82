using System;
using System.Collections.Generic;
using Xamarin.Forms;

#if WINDOWS_APP || WINDOWS_PHONE_APP || NETFX_CORE
#endif

#if __UWP__
using PPA.UWP.CustomControls;
#else
using TorlaDex.UI.CustomControls;
#endif

namespace TorlaDex.Model.Declensions
{
    public struct Declension
    {
        public string AccentedKey { get; set; }
        public List<string> NominativeKeys { get; set; }
        public List<string> Descriptions { get; set; }
        public Declension(string nominativeKey, string description)
            :this(null, nominativeKey, description)
        {

        }
        public Declension(string accentedKey, string nominativeKey, string description)
        {
            AccentedKey = accentedKey;
            NominativeKeys = new List<string> { nominativeKey };
            Descriptions = new List<string> { description };
        }
        public void Add(string nominativeKey, string description)
        {
            NominativeKeys.Add(nominativeKey);
            Descriptions.Add(description);
        }
        public string GetDescriptionText(int i)
        {
            var s = Descriptions[i];
            if (Globals.MiniDict.GetType() == typeof(DeDict) && Descriptions != null && Int32.TryParse(s, out int j))
            {
                return (Globals.MiniDict as DeDict).DeclensionTexts[j];
            }
            else
            {
                return s;
            }
        }
        public static Dictionary<string, Declension> ReadDeclensions()
        {
            Dictionary<string, Declension> declensions = new Dictionary<string, Declension>();
            var lines = DependencyService.Get<IAssetsFileHelper>().ReadLines("Declensions.txt");
            foreach (string line in lines)
            {
                string[] Arr = line.Split(new char[] { '§' });
                if (Arr.Length >= 3)
                {
                    declensions.Add(Arr[0], new Declension(Arr[1], Arr[2]));
                }
            }
            return declensions;
        }
    }
}
