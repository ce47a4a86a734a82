/*
 * Parses a line-based sentence text into parallel per-sentence lists, and turns one sentence's
 * pinyin into dictionary entries for annotation. The constructor passes each line that is neither
 * blank nor a '#' line to DSTextLine, then appends that line's fields to every list together. As a
 * result, index i means the same sentence in SimplLines, TradLines, PinyinLines, TranslationLines,
 * NotesLines and the other lists. GetCharLineAt picks the character script from Settings.
 * AnnotateSentence walks the pinyin tokens while moving a cursor through that character line,
 * looking pieces up in Globals.MiniDict and using Segmenter for unknown words.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorlaDex.Model
{
    public class DSText
    {
        public List<string> PrefixLines { get; set; }
        public List<string> FullLines { get; set; }
        /// <summary>
        /// Switches the whole list on Settings.Traditional alone; unlike GetCharLineAt it does no
        /// per-line fallback when a traditional line is empty.
        /// </summary>
        public List<string> CharLines { get { return Settings.Traditional ? TradLines : SimplLines; } }
        public List<string> SimplLines { get; set; }
        public List<string> TradLines { get; set; }
        public List<string> PinyinLines { get; set; }
        public string GetPinyinNoNewLine(int i)
        {
            // Pinyin may end with a "\n" appended by DSTextLine, so line breaks are stripped from
            // both ends before the pinyin is used.
            return PinyinLines[i].Trim(new char[]{ '\n', '\r'});
        }
        public string GetPrettyPinyin(int i)
        {
            return Pinyin.GetSentencePrettyPinyin(GetPinyinNoNewLine(i));
        }
        public List<string> TranslationLines { get; set; }
        public List<bool> HasTranslation { get; set; }
        public List<string> NotesLines { get; set; }
        public List<string> NotesLinesTrad { get; set; }
        public List<string> Links { get; set; }

        /// <summary>
        /// Gathers the sentences for which AnnotateSentence failed, one per CRLF-terminated line.
        /// </summary>
        string errors = "";

        public static string test = "";
        public DSText(string text)
        {
            // Carriage returns are removed first, so LF and CRLF input split into the same lines.
            string[] lines = text.Replace("\r", "").Split('\n');
            PrefixLines = new List<string>();
            FullLines = new List<string>();
            SimplLines = new List<string>();
            TradLines = new List<string>();
            PinyinLines = new List<string>();
            TranslationLines = new List<string>();
            HasTranslation = new List<bool>();
            NotesLines = new List<string>();
            NotesLinesTrad = new List<string>();
            Links = new List<string>();

            // Stays true until a "#nolinebreak" line is seen. It is passed to DSTextLine, so only
            // lines after that marker lose the trailing "\n" on their sc, tc and py values.
            bool dn = true;

            for (int i = 0; i < lines.Length;i++)
            {
                if (string.IsNullOrWhiteSpace(lines[i]))
                    continue;

                // Lines starting with '#' are directives kept in PrefixLines. They never become
                // sentences, so they do not shift sentence indexes.
                if (lines[i].StartsWith("#"))
                {
                    PrefixLines.Add(lines[i]);
                    if (lines[i].StartsWith("#nolinebreak"))
                        dn = false;
                    continue;
                }


                // Every list below gets exactly one item per sentence line, which keeps them
                // index-aligned even when a field is null.
                FullLines.Add(lines[i]);
                var dspair = new DSTextLine(lines[i], dn);

                SimplLines.Add(dspair.Simpl);
                TradLines.Add(dspair.Trad);
                TranslationLines.Add(dspair.Translation);
                HasTranslation.Add(dspair.HasTrans);
                NotesLines.Add(dspair.Note);
                NotesLinesTrad.Add(dspair.NoteTrad);
                PinyinLines.Add(dspair.Pinyin);
                Links.Add(dspair.Link);
            }
        }

        public string[] GetCharLines()
        {
            string[] result = new string[SimplLines.Count];

            for (int i = 0; i < SimplLines.Count; i++)
                result[i] = GetCharLineAt(i);

            return result;
        }

        /// <summary>
        /// Prefers the traditional line when that setting is on and the line is present. If
        /// simplified is wanted but only traditional text exists, it converts that text on the fly.
        /// Otherwise it returns the simplified line, which may be null.
        /// </summary>
        public string GetCharLineAt(int i)
        {
            if (Settings.Traditional && !string.IsNullOrEmpty(TradLines[i]))
                return TradLines[i];

            if (Settings.Simplified && string.IsNullOrEmpty(SimplLines[i]))
                return TradSimplConversion.ToSimpl(TradLines[i]);

            return SimplLines[i];
        }

        public List<MiniDictEntry> AnnotateSentence(int idx)
        {
            // Without pinyin there is nothing to align, so the segmenter splits the character line
            // by itself.
            if (string.IsNullOrEmpty(PinyinLines[idx]))
                return new Segmenter(false).Segment(GetCharLineAt(idx));


            // A run of three spaces marks a real space in the sentence. It becomes a "°" token so
            // that splitting on single spaces keeps it, and that token is later mapped back to a "
            // " key.
            string pinyinx = PinyinLines[idx].Replace("   ", " ° ");
            List<MiniDictEntry> resultEntries = new List<MiniDictEntry>();
            try
            {
                
                string[] pinyinS = pinyinx.Split(' ');
                // Position in the character line. Each token advances it by the number of
                // characters it covers, so tokens must match the characters in order.
                int charctr = 0;
                for (int pinctr = 0; pinctr < pinyinS.Length; pinctr++)
                {
                    MiniDictEntry localEntry = new MiniDictEntry();


                    // Each digit closes a syllable: "zhong1guo2" gives newpinyin "zhong guo" and
                    // tones "12".
                    char[] pinArr = pinyinS[pinctr].ToCharArray();
                    string newpinyin = "";
                    string tones = "";
                    for (int pca = 0; pca < pinArr.Length; pca++)
                        if (char.IsDigit(pinArr[pca]))
                        {
                            tones += pinArr[pca].ToString();
                            newpinyin = newpinyin + " ";
                        }
                        else
                            newpinyin = newpinyin + pinArr[pca];
                    newpinyin = newpinyin.Trim();
                    string[] newpinyinarr = newpinyin.Split(' ');






                    // A token counts as hanzi pinyin only if it is longer than one character,
                    // every syllable is a known clean syllable or "r", and there is one tone digit
                    // per syllable. Anything else, such as punctuation, is copied literally.
                    if (pinyinS[pinctr].Length > 1 & newpinyinarr.All(n => Pinyin.CleanPinyinList.Contains(n) && n != "" || n == "r") && tones.Length > 0 && newpinyinarr.Length == tones.Length)
                    {
                        string cc = GetCharLineAt(idx);
                        // Takes one character per syllable. With the line "我爱中国" and tokens "wo3",
                        // "ai4", "zhong1guo2", the third token starts at charctr 2 and takes "中国",
                        // leaving charctr at 4.
                        localEntry.Key = cc.Substring(charctr, tones.Length);

                        // A dictionary entry replaces the empty one. Its pinyin and tones are then
                        // overwritten with those read from the text, so the reading matches this
                        // sentence.
                        if (Globals.MiniDict.ContainsEntry(localEntry.Key, true))
                            localEntry = Globals.MiniDict.GetEntry(localEntry.Key, true);

                        localEntry.AnnotationPinyin = newpinyin;
                        localEntry.AnnotationTones = tones;

                        localEntry.Pinyin = newpinyin;
                        localEntry.Tones = tones;
                        localEntry.IsHanziEntry = localEntry.Key.All(c => Hanzi.IsHanzi(c));

                        charctr += tones.Length;
                    }
                    else
                    {
                        // The literal token becomes the key and consumes as many characters as it
                        // has. The "°" placeholder is one character long, matching the single
                        // space it stands for.
                        localEntry.Key = pinyinS[pinctr] == "°" ? " " : pinyinS[pinctr];
                        charctr += pinyinS[pinctr].Length;


                        localEntry.AnnotationPinyin = newpinyin;
                        localEntry.AnnotationTones = tones;

                        localEntry.Pinyin = newpinyin;
                        localEntry.Tones = tones;



                        localEntry.IsHanziEntry = false;
                        test += localEntry.Key;
                    }


                    // Non-hanzi pieces and known words are used as they are. An unknown hanzi run
                    // is split by the segmenter, and the token's syllables are handed out to the
                    // resulting pieces.
                    if (!localEntry.IsHanziEntry)
                        resultEntries.Add(localEntry);
                    else if (Globals.MiniDict.ContainsEntry(localEntry.Key, true))
                        resultEntries.Add(localEntry);
                    else
                    {
                        try
                        {
                            //Undefined entry
                            var seg = new Segmenter(true).Segment(localEntry.Key);

                            if (seg == null)
                                Globals.DoNothing();
                            else
                            {
                                //Segment it, and for each new entry, put the Pinyin appropriatly
                                int thisform = 0;

                                //check if contains duoyin
                                bool isduoyin = false;

                                // If any piece has IsDuoYin set, every piece of this run gets it.
                                foreach (MiniDictEntry ent in seg)
                                    isduoyin |= ent.IsDuoYin;

                                foreach (MiniDictEntry ent in seg)
                                {
                                    ent.IsDuoYin = isduoyin;

                                    MiniDictEntry me = new MiniDictEntry();
                                    me.Pinyin = "";
                                    me.Tones = "";
                                    me.AnnotationPinyin = "";
                                    me.AnnotationTones = "";


                                    // thisform runs across all pieces, so each piece takes the
                                    // next Key.Length syllables. For pieces "中" and "国文" with
                                    // syllables zhong, guo, wen, the first gets "zhong" and the
                                    // second "guo wen".
                                    for (int xc = 0; xc < ent.Key.Length; xc++)
                                    {
                                        me.Pinyin += newpinyinarr[thisform] + " ";
                                        me.Tones += tones.Substring(thisform, 1);

                                        me.AnnotationPinyin += newpinyinarr[thisform] + " ";
                                        me.AnnotationTones += tones.Substring(thisform, 1);

                                        thisform++;
                                    }

                                    char[] chararr = ent.Key.ToCharArray();
                                    // Finds where the first character of OriginalKey sits in this
                                    // piece's key; the loop below then compares the two keys
                                    // position by position.
                                    var startat = chararr.ToList().IndexOf(ent.OriginalKey.ToCharArray()[0]);

                                    me.OriginalPinyin = "";
                                    me.OriginalTones = "";

                                    // At each matching position the syllable is copied from index
                                    // thisform - Key.Length + i, because thisform now points just
                                    // past this piece. Any mismatch or overrun clears
                                    // AllowEntryHiding.
                                    for (int i = startat; i < ent.OriginalKey.Length; i++)
                                    {
                                        if (chararr.Length <= i || chararr[i] != ent.OriginalKey.ToCharArray()[i])
                                            me.AllowEntryHiding = false;
                                        else
                                        {
                                            me.OriginalPinyin += newpinyinarr[thisform - chararr.Length + i] + " ";
                                            me.OriginalTones += tones[thisform - chararr.Length + i].ToString();
                                        }
                                    }


                                    ent.Pinyin = me.Pinyin.Trim();
                                    ent.Tones = me.Tones;

                                    ent.AnnotationPinyin = me.AnnotationPinyin.Trim();
                                    ent.AnnotationTones = me.AnnotationTones;

                                    ent.OriginalPinyin = me.OriginalPinyin.Trim();
                                    ent.OriginalTones = me.OriginalTones;

                                    ent.AllowEntryHiding = me.AllowEntryHiding;
                                }
                                foreach (var x in seg)
                                    resultEntries.Add(x);
                            }
                        }
                        catch(Exception ex)
                        {
                            // A failure here drops only this token's entries; the loop goes on
                            // with the next token.
                            Logger.LogException(ex);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure outside the per-token handler ends the walk. The entries built so far
                // are still returned, and the sentence is recorded in errors.
                Logger.LogException(e);

                errors += Annotation.Sentences[idx] + "\r\n";
            }

            return resultEntries;
        }

        /// <summary>
        /// Counts characters across all simplified lines, including any "\n" that DSTextLine
        /// appended.
        /// </summary>
        public int Length { get { return SimplLines.Sum(n => n.Length); } }
    }
#pragma warning restore
}
