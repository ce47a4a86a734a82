/*
 * Parses one sentence line made of "key§value" pairs separated by '|' into its fields, and can
 * rebuild such a line from them. The keys read are sc, tc, id, py, en, nt, nttrad, ntsimpl, sent
 * and li; other keys and malformed pairs are skipped. A line without '|' is taken as plain
 * simplified text.
 */
using System;

namespace TorlaDex.Model
{
#pragma warning disable
    public struct DSTextLine
    {
        public string FullLine { get; set; }


        public string ID { get; set; }
        /// <summary>
        /// Same choice as DSText.GetCharLineAt: traditional if enabled and present, converted
        /// traditional if simplified is wanted and missing, otherwise simplified.
        /// </summary>
        public string CharSent { get { if (Settings.Traditional && !string.IsNullOrEmpty(Trad)) return Trad; else if (Settings.Simplified  && string.IsNullOrEmpty(Simpl)) return TradSimplConversion.ToSimpl(Trad); else return Simpl; } }
        public string Simpl { get; set; }
        public string Trad { get; set; }
        public string Pinyin { get; set; }
        public string Translation { get; set; }
        public bool HasTrans { get; set; }
        public string Note { get; set; }
        public string Link { get; set; }
        /// <summary>
        /// Falls back to Note when no traditional note was set, so it is null only when both are
        /// null.
        /// </summary>
        public string NoteTrad { get { return _noteTrad ?? Note; } set { _noteTrad = value; } }
        private string _noteTrad;
        public string NoteSimpl { get; set; }
        public string Sent { get; set; }

        /// <summary>
        /// Writes the fields in a fixed order, each ending in '|'. Link, NoteSimpl and Sent are not
        /// written. Because NoteTrad falls back to Note, a lone note is written under both nt and
        /// nttrad. Since this is a struct, the FullLine update only affects the copy it is called
        /// on.
        /// </summary>
        public string CreateFullLine()
        {
            string result = "";

            if (!string.IsNullOrEmpty(ID))
                result += "id§" + ID + "|";

            if (!string.IsNullOrEmpty(Simpl))
                result += "sc§" + Simpl + "|";

            if (!string.IsNullOrEmpty(Trad))
                result += "tc§" + Trad + "|";

            if (!string.IsNullOrEmpty(Pinyin))
                result += "py§" + Pinyin + "|";

            if (!string.IsNullOrEmpty(Translation))
                result += "en§" + Translation + "|";

            if (!string.IsNullOrEmpty(Note))
                result += "nt§" + Note + "|";

            if (!string.IsNullOrEmpty(NoteTrad))
                result += "nttrad§" + NoteTrad + "|";


            FullLine = result;

            return result;
        }

        public DSTextLine(string line, bool insertlinebreak = false)
        {
            FullLine = line;
            HasTrans = false;
            // A struct constructor must assign every field before it returns, including at the
            // early return below.
            Simpl = Trad = Pinyin = Translation = Note = _noteTrad = ID = Link = NoteSimpl = Sent = null;

            try
            {
                string[] arr = line.Split('|');

                // No '|' means there are no key-value pairs, so the whole line is the simplified
                // sentence, with no line break added.
                if(arr.Length == 1)
                {
                    Simpl = arr[0];
                    return;
                }

                foreach (string n in arr)
                {
                    // Pairs shorter than three characters are logged and skipped.
                    if (n.Length < 3)
                    {
                        Logger.LogMessage("Error in DSTextLine: " + n);
                        continue;
                    }


                    int index = n.IndexOf('§');

                    if (index < 0)
                    {
                        Globals.DoNothing();
                        continue;
                    }

                    // Only the first '§' splits the pair, so a value may contain further '§'
                    // characters.
                    string key = n.Substring(0, index), value = n.Substring(index + 1);
                    string linebreak = insertlinebreak ? "\n" : "";

                    if (key == "sc")
                        Simpl = value + linebreak;
                    else if (key == "tc")
                        Trad = value + linebreak;
                    else if (key == "id")
                        ID = value;
                    else if (key == "py")
                        Pinyin = value + linebreak;
                    else if (key == "en")
                    {
                        Translation = value;
                        HasTrans = true;
                    }

                    else if (key == "nt")
                            if (Settings.DeveloperMode || (!value.StartsWith("xx") && !value.StartsWith("Grammar Pattern")))
                                Note = value.ReplaceAll("<>", "");
                            else;

                    else if (key == "nttrad")
                        if (Settings.DeveloperMode || (!value.StartsWith("xx") && !value.StartsWith("Grammar Pattern")))
                            NoteTrad = value.ReplaceAll("<>", "");
                        else;
                    else if (key == "ntsimpl")
                        if (Settings.DeveloperMode || (!value.StartsWith("xx") && !value.StartsWith("Grammar Pattern")))
                            NoteSimpl = value.ReplaceAll("<>", "");
                        else;
                    else if (key == "sent")
                        Sent = value;
                    else if (key == "li")
                        Link = value;
                    else;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
    }
#pragma warning restore
}
