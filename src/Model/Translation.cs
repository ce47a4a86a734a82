/*
 * Machine translation of Chinese text over HTTP, in the request form of Google Translate's public
 * endpoint (translate_a/single?client=gtx&sl=zh-CN&tl=<lang>&dt=t&q=<text>, answered with nested
 * JSON arrays whose first element lists the translated segments). The base URL is the setting
 * Settings.TranslationServiceURL. Any failure gives TRANSLATION_ERROR.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace TorlaDex.Model
{
    public static class Translation
    {
        public const string TRANSLATION_ERROR = "Translation failed - please check your internet connection and try again.";

        private static readonly HttpClient client = new HttpClient();

        public static async Task<string> Translate(string text, string targetLangCode)
        {
            try
            {
                string url = Settings.TranslationServiceURL.TrimEnd('/')
                    + "/translate_a/single?client=gtx&sl=zh-CN&tl=" + Uri.EscapeDataString(targetLangCode)
                    + "&dt=t&q=" + Uri.EscapeDataString(text);

                string json = await client.GetStringAsync(url);

                var segments = (JArray)JArray.Parse(json)[0];
                return string.Concat(segments.Select(n => (string)n[0]));
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Warning, "Translate");
                return TRANSLATION_ERROR;
            }
        }

        /// <summary>
        /// Developer helper: translates all HSK words to English and writes them, one "word\ttranslation"
        /// a line, to the personal file HSKDefinitionsNeu.txt.
        /// </summary>
        public static async Task GetHSKDefinitionsNeu()
        {
            await HSK.LoadDefInst(false);

            var sb = new StringBuilder();
            foreach (string[] words in HSK.DefInst.AllHSKWordsByLvl)
                foreach (string word in words)
                    sb.AppendLine(word + "\t" + await Translate(word, "en"));

            PersonalFileIO.WriteFile("HSKDefinitionsNeu.txt", sb.ToString());
        }
    }
}
