/*
 * Holds app-wide static state and helpers for Chinese characters: tone colour schemes that switch
 * with dark mode, text width tables, frequency strings and HSK lists, and lookups built on them.
 * The frequency strings, width tables and lists start empty or null, and other code fills them.
 * The helpers search them by position, so a character's index in a frequency string is its
 * frequency rank and the index of the HSK string holding it gives its level. Colour getters read
 * Settings on every call, so they follow a scheme or mode change at once, except
 * UnderlineColorDefault, which is fixed when the class is first used.
 */
using FFImageLoading.Forms;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.MainMenuPages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TorlaDex.Model
{
    public static class Hanzi
    {

        static Hanzi()
        {
            // Evaluated once, on first use of the class; later changes to DarkMode do not update
            // this field.
            UnderlineColorDefault = Settings.DarkMode ? GrayDM : GrayBM;
            // Static field initializers run before this constructor body, so the colour fields
            // declared below are already set here. Each entry passes the dark variant first and
            // the bright one second, with white or black as the multi-reading colour.
            ColorSchemes = new Dictionary<string, BrightDarkColorScheme>
            {
                { "MDBG", new BrightDarkColorScheme(
                    new ColorScheme(Color.White, RedDM, OrangeDM, GreenDM, BlueDM, GrayDM),
                    new ColorScheme(Color.Black, RedBM, OrangeBM, GreenBM, BlueBM, GrayBM))},
                { "Pleco", new BrightDarkColorScheme(
                    new ColorScheme(Color.White, RedDM, GreenDM, BlueDM, PurpleDM, GrayDM),
                    new ColorScheme(Color.Black, RedBM, GreenBM, BlueBM, PurpleBM, GrayBM))},
                { "Hanping", new BrightDarkColorScheme(
                    new ColorScheme(Color.White, LightBlueDM, GreenDM, OrangeDM, RedDM, GrayDM),
                    new ColorScheme(Color.Black, LightBlueBM, GreenBM, OrangeBM, RedBM, GrayBM))},
                { "Dummit", new BrightDarkColorScheme(
                    new ColorScheme(Color.White, RedDM, OrangeDM, GreenDM, LightBlueDM, GrayDM),
                    new ColorScheme(Color.Black, RedBM, OrangeBM, GreenBM, LightBlueBM, GrayBM))}
            };
        }

        private static double[] _pinyinWidth;
        /// <summary>
        /// Same length as _pinyinWidth but with only element 0 kept; it is returned while pinyin is
        /// hidden, so pinyin characters take no width.
        /// </summary>
        private static double[] _pinyinWidthZero;

        public static double[] AsciiWidth { get; set; }
        public static double[] PinyinWidth
        {
            get
            {
                if (Settings.ShowPinyin != ShowPinyinOptions.Never)
                    return _pinyinWidth;
                else
                    return _pinyinWidthZero;
            }
            set
            {
                // The value must be non-empty because element 0 is copied; both arrays are rebuilt
                // together so they always have the same length.
                _pinyinWidth = value;
                _pinyinWidthZero = new double[_pinyinWidth.Length];
                _pinyinWidthZero[0] = _pinyinWidth[0];
                for (int i = 1; i < _pinyinWidthZero.Length; i++)
                    _pinyinWidthZero[i] = 0;
            }
        }
        public static double HanziWidth
        {
            get
            {
                // Element 0 is the same in both width arrays, so the result does not depend on the
                // pinyin setting; an empty table or a value outside 5 to 200 falls back to 20,
                // e.g. 3 gives 20 and 30 gives 30.
                if (PinyinWidth.Length > 0)
                {
                    if ((PinyinWidth[0] < 5) || (PinyinWidth[0] > 200))
                        return 20;
                    else
                        return PinyinWidth[0];
                }
                else
                    return 20;
            }
        }

        public static string FrequencyList
        {
            get
            {
                if (Settings.Traditional)
                    return FrequencyListTrad;
                else
                    return FrequencyListSimpl;
            }
        }
        public static string FrequencyListSimpl = "";
        public static string FrequencyListTrad = "";
        public static List<string> StrokeOrderChars = new List<string>();
        public static Dictionary<string, string> StrokeOrderURLs = new Dictionary<string, string>();

        public static List<string> HSKLevelChars { get { return HSKLevelCharsSimpl; } }
        public static List<string> HSKLevelCharsSimpl { get; } = new List<string>();

        public static double GetCharWidth(char c)
        {
            return GetCharWidth(c.ToString());
        }

        public static double GetCharWidth(string c)
        {
            // The diacritic-stripped lookup lets a marked vowel use the width of its plain letter;
            // anything not in AsciiList gets the hanzi width from PinyinWidth[0].
            if (AsciiList.Contains(c) || AsciiList.Contains(c.RemoveDiacritics()))
                return AsciiWidth[AsciiList.IndexOf(c.RemoveDiacritics())];
            else
                return Hanzi.PinyinWidth[0];
        }

        public static List<string> DirtyPinyinList;
        public static List<string> AsciiList;

        private static Color RedDM = Color.FromRgb(200, 0, 0);
        private static Color RedBM = Color.FromRgb(170, 0, 0);
        private static Color OrangeDM = Color.FromRgb(200, 150, 0);
        private static Color OrangeBM = Color.FromRgb(130, 130, 0);
        private static Color GreenDM = Color.FromRgb(0, 200, 0);
        private static Color GreenBM = Color.FromRgb(0, 170, 0);
        public static Color BlueDM = Color.FromRgb(20, 60, 200);
        private static Color BlueBM = Color.FromRgb(0, 0, 170);
        private static Color GrayDM = Color.FromRgb(128, 128, 128);
        private static Color GrayBM = Color.FromRgb(90, 90, 90);
        private static Color LightBlueDM = Color.FromRgb(153, 204, 255);
        private static Color LightBlueBM = Color.FromRgb(102, 178, 255);
        private static Color PurpleDM = Color.FromRgb(138, 0, 230);
        private static Color PurpleBM = Color.FromRgb(108, 0, 195);

        public static Color UnderlineColorDefault;

        public static Dictionary<string, BrightDarkColorScheme> ColorSchemes;

        /// <summary>
        /// Pairs the two variants of one scheme; Current picks between them on every read, so
        /// callers should not cache its result across a mode change.
        /// </summary>
        public class BrightDarkColorScheme
        {
            public ColorScheme Current
            {
                get
                {
                    if (Settings.DarkMode)
                        return Dark;
                    else
                        return Bright;
                }
            }
            public ColorScheme Bright { get; }
            public ColorScheme Dark { get; }
          
            public BrightDarkColorScheme(ColorScheme dark, ColorScheme bright)
            {
                Bright = bright;
                Dark = dark; 
            }
        }

        /// <summary>
        /// ToneColors[0] holds the multi-reading colour and indexes 1 to 5 the tone colours, so a
        /// tone number can index the array directly.
        /// </summary>
        public class ColorScheme
        {
            public ColorScheme(Color duoYin, Color t1, Color t2, Color t3, Color t4, Color t5)
            {
                ToneColors[0] = duoYin;
                ToneColors[1] = t1;
                ToneColors[2] = t2;
                ToneColors[3] = t3;
                ToneColors[4] = t4;
                ToneColors[5] = t5;
            }

            /// <summary>
            /// Each string is parsed as a hex colour by Color.FromHex before the Color is built.
            /// </summary>
            public ColorScheme(string duoYin, string t1, string t2, string t3, string t4, string t5) :
                this(
                Color.FromHex(duoYin),
                Color.FromHex(t1),
                Color.FromHex(t2),
                Color.FromHex(t3),
                Color.FromHex(t4),
                Color.FromHex(t5)
                )
            {
            }

            public Color DuoYinColor { get { return ToneColors[0]; } }
            public Color[] ToneColors { get; } = new Color[6];

            public FormattedString GetTextRepresenation(string name)
            {
                var ret = new FormattedString();
                // Builds the preview "12345 (name)", each digit in its tone's colour and the name
                // in the multi-reading colour.
                for (int i = 1; i <= 5; i++)
                {
                    ret.Spans.Add(new Span()
                    {
                        Text = i.ToString(),
                        ForegroundColor = ToneColors[i]
                    });
                }
                ret.Spans.Add(new Span()
                {
                    Text = " (" + name + ")",
                    ForegroundColor = ToneColors[0]
                });
                return ret;
            }

            /// <summary>
            /// Reads digits right to left, multiplying each by 16 to the power of its position from
            /// the right, so "1F" gives 15 + 1·16 = 31; an empty string gives 0 and Uri.FromHex
            /// throws on a non-hex character.
            /// </summary>
            private static double DoubleFromHexString(string hex)
            {
                double ret = 0f;
                for (int i = hex.Length - 1; i >= 0; i--)
                {
                    ret += System.Uri.FromHex(hex[i]) * Math.Pow(16, hex.Length - 1 - i);
                }
                return ret;
            }
        }

        public static Color Blue { get { if (Settings.DarkMode) return BlueDM; else return BlueBM; } }
        public static Color UnderlineColorDuoYin
        {
            get
            {
                // This scheme already uses purple for tone 4, so its multi-reading underline is
                // light blue instead; every other scheme uses purple.
                if (Settings.ColorScheme == "Pleco")
                {
                    if (Settings.DarkMode)
                        return LightBlueDM;
                    else
                        return LightBlueBM;
                }
                else
                {
                    if (Settings.DarkMode)
                        return PurpleDM;
                    else
                        return PurpleBM;
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException if Settings.ColorScheme is not one of the four keys added in
        /// the static constructor.
        /// </summary>
        public static ColorScheme CurrColorScheme {  get { return ColorSchemes[Settings.ColorScheme].Current; } }
        public static Color GetToneColor(int tone, string pinyin = "")
        {
            // "*" marks a multi-reading syllable; otherwise tone must be 0 to 5 or the array index
            // throws.
            if (pinyin == "*")
                return CurrColorScheme.DuoYinColor;
            else
                return CurrColorScheme.ToneColors[tone];
        }
        public static Color GetToneColor(MiniDictEntry mde, int posInWord, bool forAnnotation)
        {    
            // A multi-reading entry is shown in the plain text colour while multi-reading
            // annotation is off and the saved text is still editable; tone colours apply in every
            // other case.
            if (mde.IsDuoYin && !Settings.AnnotateDuoYinCi && Annotation.SavedText.CanBeEdited)
                return Settings.TextColor;

            if (forAnnotation)
                return GetToneColor(mde.GetToneForAnnotation(posInWord));
            else
                return GetToneColor(mde.GetTone(posInWord));
        }

        public static int GetHskLevel(char hanzi)
        {
            // Levels are 1-based in list order: a character found in the third string returns 3,
            // and -1 means it is in no list.
            for (int i = 0; i < HSKLevelChars.Count; i++)
            {
                if (HSKLevelChars[i].Contains(hanzi.ToString()))
                    return i + 1;
            }
            return -1;
        }

        public static int GetFrequencyRating(char hanzi)
        {
            //Raw frequency
            int freqRating = FrequencyList.IndexOf(hanzi);
            // FrequencyList is one string of characters in rank order, so IndexOf gives the
            // 0-based rank.
            if (freqRating < 0)
                return -1;//Unknown
            if (freqRating > 6000)
                return 1;

            // The rating falls from 100 towards about 6 as rank grows: rank 0 gives 100 + 0 = 100,
            // log10(100)·√100/2.94 ≈ 6.8, so 106 − 6 = 100; rank 900 gives 106 − 32 = 74; rank
            // 6000 gives 106 − 100 = 6, and anything past 6000 is 1.
            freqRating += 100;
            double freqRatingDouble = Math.Log10(freqRating) * Math.Sqrt(freqRating) / 2.94;
            return 106 - (int)freqRatingDouble;
        }

        /// <summary>
        /// Returns a diagram image, a prompt to buy the premium version, an external link, or null
        /// when there is no mapping and no stroke-order module, so callers must handle null. Only
        /// key[0] is used for the free check and the link, so key must be non-empty.
        /// </summary>
        public static View GetStrokeOrderDiagram(string key, double widthRequest, Page p, bool forFCs = false)
        {
            string ch = key.GetUTF8HexCode();
            if (StrokeOrderURLs.ContainsKey(ch))
            {
                // Without the module, a diagram is still shown when the first UTF-16 code of the
                // key is a multiple of 10.
                if (Licensing.HasStrokeOrderModule || ((key[0] % 10) == 0))
                {
                    string svgURL = "https://upload.wikimedia.org/wikipedia/commons/" + StrokeOrderURLs[ch];
                    return new CachedImage
                    {
                        Source = svgURL,
                        WidthRequest = widthRequest,
                        HorizontalOptions = LayoutOptions.Center,
                        Aspect = Aspect.AspectFit,
                        Margin = new Thickness(0, 5, 0, 10)
                    };
                }
                else
                {
                    // forFCs adds a trailing newline to the label text.
                    PELMETRALabel ret = new PELMETRALabel("Stroke order diagram available\nTap to get the Premium Version to see it" + (forFCs ? "\n" : ""));
                    ret.HorizontalTextAlignment = TextAlignment.Center;
                    ret.SetTapRecognizer(async () =>
                    {
                        await p.Navigation.PushAsync(new PremiumVersionPage());
                    });
                    return ret;
                }

            }
            else if (Licensing.HasStrokeOrderModule)
            {
                // The link uses the decimal value of the key's first UTF-16 code, not the hex code
                // used for the lookup above.
                string openExternalURL = "https://makemeahanzi.herokuapp.com/?utm_medium=android#/codepoint/" + ((int)key[0]).ToString();
                PELMETRASimpleLinkLabel l = new PELMETRASimpleLinkLabel("Stroke Order (external link)", new Uri(openExternalURL));
                l.SetMargin(-1, -1, -1, 12);
                if (forFCs)
                    l.HorizontalOptions = LayoutOptions.Center;
                return l;
            }
            else
                return null;
        }
        
        public static int GetCharFrequency(char hanzi)
        {
            //Raw frequency
            int freqRating = FrequencyList.IndexOf(hanzi);
            // Using 9999 for unknown characters makes them sort after ranked ones whenever the
            // list is shorter than that.
            if (freqRating < 0)
                freqRating = 9999;
            return freqRating;
        }
        
        public static bool IsHanzi(char c)
        {
            // Checks only the frequency list for the current script, so a character found only in
            // the other script's list returns false.
            return FrequencyList.Contains(c.ToString());
        }

        public static bool IsHanziSimpl(char c)
        {
            return FrequencyListSimpl.Contains(c.ToString());
        }

        public static bool IsHanziTrad(char c)
        {
            return FrequencyListTrad.Contains(c.ToString());
        }

        public static bool IsTextTrad (string text)
        {
            if (text == null)
                return false;
            int simplCount = 0;
            int tradCount = 0;
            // A character found in both lists counts towards both totals.
            for (int i = 0; i < text.Length; i++)
            {
                if (FrequencyListSimpl.Contains(text.Substring(i, 1)))
                    simplCount++;
                if (FrequencyListTrad.Contains(text.Substring(i, 1)))
                    tradCount++;
                // Stops once either count passes 500, which bounds the work on long text.
                if (simplCount > 500 || tradCount > 500)
                    break;
            }
            // Ties count as traditional, so text with no known characters, including an empty
            // string, returns true; only null returns false.
            return tradCount >= simplCount;
        }

        public static bool ContainsHanzi(string text)
        {
            return ContainsHanzi(text, Settings.Traditional);
        }

        /// <summary>
        /// Returns true at the first character found in the chosen script's list.
        /// </summary>
        public static bool ContainsHanzi(string text, bool trad)
        {
            if (text == null)
                return false;
            string lookupList = trad? FrequencyListTrad : FrequencyListSimpl;
            for (int i = 0; i < text.Length; i++)
            {
                if (lookupList.Contains(text.Substring(i, 1)))
                    return true;
            }
            return false;
        }
    }
}
