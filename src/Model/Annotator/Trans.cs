/*
 * Looks up localized replacements for interface strings, affix texts and grammar-point
 * definitions, and fills brace placeholders in them. Init reads three pairs of asset files into
 * static dictionaries, pairing each line of the base file with the same line of the
 * system-language file. The lookup methods consult those dictionaries only when
 * Settings.ShowNonEngDictTrans and Settings.DeveloperOrDebug are both set. Otherwise each returns
 * its input, with placeholders filled where the method takes variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorlaDex.Model.Annotator
{
    public static class Trans
    {
        /// <summary>
        /// Each is keyed by the base-language line and valued by the line at the same index in the
        /// translation file; each stays empty when no file exists for the system language.
        /// </summary>
        static Dictionary<string, string> GUIStrings;
        static Dictionary<string, string> GrammarPoints;
        static Dictionary<string, string> Affixes;
        private static string lang = "";
        public static string AppendGUIString(this string oldText, string text, params string[] vars)
        {
            return oldText + GUIString(text, vars);
        }

        /// <summary>
        /// Must run before Affix or GrammarPoint is called with translation enabled, since neither
        /// of them loads its dictionary on demand; GUIString does.
        /// </summary>
        public static void Init()
        {
            ReadGUIStringsTrans();
            ReadAffixTrans();
            ReadGrammarPointsTrans();
        }


        /// <summary>
        /// Fills the dictionary only when a file named with the upper-cased system language exists.
        /// Lines are paired by index, so both files need the same line order. A translation file
        /// with fewer lines, or a repeated base line, throws inside the loop, which is logged and
        /// keeps the entries added before it. The other two readers follow the same rules.
        /// </summary>
        private static void ReadGUIStringsTrans()
        {
            GUIStrings = new Dictionary<string, string>();
            String translationFilename = "Trans/GUIStrings" + Settings.SystemLanguage.ToUpper() + ".txt";
            String englishFilename = "Trans/GUIStrings.txt";
            if (AssetFile.FileExists(translationFilename))
            {
                try
                {
                    string[] existingTranslations = AssetFile.ReadLines(englishFilename);
                    string[] translations = AssetFile.ReadLines(translationFilename);
                    for (int n = 0; n < existingTranslations.Length; n++)
                    {
                        GUIStrings.Add(existingTranslations[n], translations[n]);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, Logger.LogType.Error, "ReadGUIStringsTrans");
                }
            }
        }

        /// <summary>
        /// Unlike Affix and GrammarPoint, it has no Both mode and logs nothing for a missing key.
        /// On any exception, such as too few vars for the placeholders, it returns the text with
        /// its placeholders unfilled.
        /// </summary>
        public static string GUIString(string text, params string[] vars)
        {
            try
            {
                if (Settings.ShowNonEngDictTrans && Settings.DeveloperOrDebug)
                {
                    if (GUIStrings == null) { ReadGUIStringsTrans(); }
                    if (GUIStrings.ContainsKey(text))
                    {
                        string newText = GUIStrings[text];
                        if (Settings.TransType == TransTypes.SysLang)
                        {
                            text = newText;
                        }
                    }
                }
                return ReplaceVars(text, vars);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, Logger.LogType.Error, "GUIString");
                return text;
            }
        }

        private static void ReadAffixTrans()
        {
            Affixes = new Dictionary<string, string>();
            String translationFilename = "Trans/Affixes" + Settings.SystemLanguage.ToUpper() + ".txt";
            String englishFilename = "Trans/Affixes.txt";
            if (AssetFile.FileExists(translationFilename))
            {
                try
                {
                    string[] existingTranslations = AssetFile.ReadLines(englishFilename);
                    string[] translations = AssetFile.ReadLines(translationFilename);
                    for (int n = 0; n < existingTranslations.Length; n++)
                    {
                        Affixes.Add(existingTranslations[n], translations[n]);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, Logger.LogType.Error, "ReadAffixTrans");
                }
            }
        }

        /// <summary>
        /// With TransType Both, the base text and the translation are joined by a dashed separator
        /// line. If Init has not run, the lookup on Affixes throws and the catch returns the text
        /// unchanged.
        /// </summary>
        public static string Affix(string text, params string[] vars)
        {
            try
            {
                if (Settings.ShowNonEngDictTrans && Settings.DeveloperOrDebug)
                {
                    if (Affixes.ContainsKey(text))
                    {
                        string newText = Affixes[text];
                        if (Settings.TransType == TransTypes.SysLang)
                        {
                            text = newText;
                        }
                        else if (Settings.TransType == TransTypes.Both)
                        {
                            text += "\n---------" + "-\n";
                            text += newText;
                        }
                    }
                    else
                    {
                        Logger.LogIssue("Affix", "Affix key " + text + " nicht gefunden!", false);
                    }
                }
                return ReplaceVars(text, vars);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, Logger.LogType.Error, "Affix");
                return text;
            }
        }

        /// <summary>
        /// Each distinct placeholder, braces included, is numbered by first appearance and replaced
        /// by vars at that number, and a repeated placeholder reuses its value. Example: "{a} of
        /// {b}, {a}" with vars ["1","2"] gives "1 of 2, 1". Text without braces is copied
        /// unchanged, and fewer vars than distinct placeholders throws IndexOutOfRangeException.
        /// </summary>
        private static string ReplaceVars(string text, params string[] vars)
        {
            bool isInVar = false;
            List<String> contVarsCont = new List<string>();
            string newText = "";
            string currentVar = "";
            foreach (char c in text)
            {
                if (c == '{')
                {
                    isInVar = true;
                    currentVar = "";
                }
                if (isInVar) { currentVar += c; }
                if (c == '}')
                {
                    if (!contVarsCont.Contains(currentVar)) { contVarsCont.Add(currentVar); }
                    newText += vars[contVarsCont.IndexOf(currentVar)];
                    isInVar = false;
                }
                else if (!isInVar) { newText += c; }
            }
            return newText;
        }

        private static void ReadGrammarPointsTrans()
        {
            GrammarPoints = new Dictionary<string, string>();
            String translationFilename = "Trans/GrammarPoints" + Settings.SystemLanguage.ToUpper() + ".txt";
            String englishFilename = "Trans/GrammarPoints.txt";
            if (AssetFile.FileExists(translationFilename))
            {
                try
                {
                    string[] existingTranslations = AssetFile.ReadLines(englishFilename);
                    string[] translations = AssetFile.ReadLines(translationFilename);
                    for (int n = 0; n < existingTranslations.Length; n++)
                    {
                        GrammarPoints.Add(existingTranslations[n], translations[n]);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, Logger.LogType.Error, "ReadGrammarPointsTrans");
                }
            }
        }

        /// <summary>
        /// It has no try block and takes no variables. If translation is enabled before Init has
        /// loaded GrammarPoints, the exception reaches the caller; from GrammarPatterns, that is
        /// the scanner's catch.
        /// </summary>
        public static string GrammarPoint(string text)
        {
            if (Settings.ShowNonEngDictTrans && Settings.DeveloperOrDebug)
            {
                if (GrammarPoints.ContainsKey(text))
                {
                    string newText = GrammarPoints[text];
                    if (Settings.TransType == TransTypes.SysLang)
                    {
                        text = newText;
                    }
                    else if (Settings.TransType == TransTypes.Both)
                    {
                        text += "\n--------" + "--\n";
                        text += newText;
                    }
                }
                else
                {
                    Logger.LogIssue("GrammarPoint", "GrammarPoint key " + text + " nicht gefunden!", false);
                }
            }
            return text;
        }

    }
}
