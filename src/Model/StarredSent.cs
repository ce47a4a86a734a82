/*
 * Formats a starred sentence for display and adds it to or removes it from the shared starred list
 * in StarredSentsList.DefInst. ListToggle looks up the Key, then either deletes or inserts.
 */
using System;
using System.Threading.Tasks;

namespace TorlaDex.Model
{
    public class StarredSent : AWord
    {
        public string DisplayString
        {
            get
            {
                string rstr = "";
                // If parsing or formatting throws, the display falls back to the Key alone.
                try
                {
                    DSTextLine tl = new DSTextLine(Sentence, false);

                    // Newlines are stripped so the sentence and its translation each take exactly
                    // one line, joined by CRLF.
                    rstr = tl.CharSent.RemoveNewLine();
                    if (tl.HasTrans)
                    {
                        if (Licensing.HasTranslationsModule)
                        {
                            rstr = rstr + "\r\n" + tl.Translation.RemoveNewLine();
                        }
                        else
                        {
                            // Without the licence, only sentences that have a translation get the
                            // prompt line.
                            rstr += "\r\nGet translation module to see translation here";
                        }
                    }
                }
                catch (Exception)
                {
                    rstr = Key;
                }

                return rstr;
            }
        }


        public StarredSent() { }
        public StarredSent(string key, string fullSentence) : base(key, fullSentence) { }

        public async Task AddToList()
        {
            await StarredSentsList.DefInst.Insert(this);
        }

        /// <summary>
        /// if in list, removes from list, otherwise adds to list
        /// </summary>
        /// <returns>return true if it gets added to list, false otherwise</returns>
        public async Task<bool> ListToggle()
        {
            // Membership is checked by Key, so a different instance with the same Key counts as
            // listed and is deleted.
            bool inList = await StarredSentsList.DefInst.IsInListAsync(Key);
            if (inList)
            {
                await StarredSentsList.DefInst.Delete(this);
                return false;
            }
            else
            {
                await AddToList();
                return true;
            }
        }
    }
}
