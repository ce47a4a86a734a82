/*
 * Keeps the known-word list and links it to the other stores. Adding a word inserts it once into
 * KnownWordsList.DefInst, can mark its characters as known in Settings, and always deletes it from
 * the starred list. The static overloads take a dictionary entry, a string or a char, and every
 * removal ends in RemoveFromList(keyTrad, keySimpl). That method picks the lookup key and clears a
 * single character from the known characters. Grammar points are stored under their name plus
 * either their original key or one leftover character.
 */
namespace TorlaDex.Model
{
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    ///  Words that the user knows.  Ideally we wouldn't have this and everything is a flashcard, but it's a can of worms
    ///  to fix.
    /// </summary>
    public class KnownWord : AWord
    {
        public KnownWord() { }
        public KnownWord(string keyTrad, string keySimpl, string sentence) : base(keyTrad, keySimpl, sentence) { }

        /// <summary>
        ///  Kind of a hack wrapper/constructor for single-Hanzi words.
        /// </summary>
        /// <param name="key"></param>
        public KnownWord(char key): base(key.ToString(), "") { }
        public KnownWord(char key, System.DateTime dateLearned) : base(key.ToString(), "")
        {
            this.LearnedAt = dateLearned;
        }

        /// <summary>
        ///  Refactored out from ListToggle due to the need to insert a complex word from kanjiTranscriber from its list
        /// </summary>
        public async Task AddToList(bool addKnownChar = true)
        {
            // The membership check keeps a repeated call from inserting a duplicate, but the
            // known-character and starred-list steps below still run either way.
            bool isInList = await KnownWordsList.DefInst.IsInListAsync(this.Key);
            if (!isInList)
                await KnownWordsList.DefInst.Insert(this);

            if (addKnownChar)
            {
                // A multi-character word marks each character of KeyTS as known only when the
                // setting is on and every character of KeyTS passes Hanzi.IsHanzi, so a key that
                // mixes Hanzi with other characters marks none.
                if (Settings.SetCharsKnownAtSetWordKnown && this.Key.Length > 1 && this.KeyTS.All(c => Hanzi.IsHanzi(c)))
                    foreach (char hanzi in this.KeyTS.ToCharArray())
                        await Settings.AddKnownChar(hanzi, true);

                if (this.Key.Length == 1)
                    await Settings.AddKnownChar(this.Key[0]);
            }

            // This runs even when addKnownChar is false, so adding a word here always takes it off
            // the starred list.
            await StarredWordsList.DefInst.Delete(this.Key, this.KeySimpl);
        }

        /// <summary>
        ///  Adds a grammar point to the list of known words by adding the cite form and original form as well.
        ///  Also exists as backup in case those don't exist:  the known character
        /// </summary>
        /// <param name="de"></param>
        /// <param name="sent"></param>
        public static async Task AddToList(MiniDictEntry de, string sent)
        {
            if (de.IsGrammarPoint)
            {
                await new KnownWord(de.GrammarPointName, de.GrammarPointName, sent).AddToList(addKnownChar: true);

                // Besides its name, a grammar point is stored under OriginalKey when that has two
                // or more characters. Otherwise it is stored under KeyTS with the name removed,
                // but only if exactly one character is left; nothing more is added when zero or
                // several are left.
                if (de.OriginalKey.Length > 1)
                    await new KnownWord(de.OriginalKey, de.OriginalKey, sent).AddToList(addKnownChar: true);
                else
                {
                    // Will be a Hanzi
                    string key = de.KeyTS.ReplaceAll(de.GrammarPointName, "");
                    if (key.Length == 1)
                        await new KnownWord(key, key, sent).AddToList(addKnownChar: true);
                    else
                        Globals.DoNothing();
                }
            }
            // Normal case
            else
                await new KnownWord(de.KeyTrad, de.KeySimpl, sent).AddToList(addKnownChar: true);
        }

        /// <summary>
        /// Follows the same branches as the static AddToList, so the keys it stored for a grammar
        /// point are the ones removed.
        /// </summary>
        public static async Task RemoveFromList(MiniDictEntry de)
        {
            if (de.IsGrammarPoint)
            {
                await KnownWord.RemoveFromList(de.GrammarPointName, de.GrammarPointName);

                if (de.OriginalKey.Length > 1)
                    await KnownWord.RemoveFromList(de.OriginalKey, de.OriginalKey);
                else
                {
                    // Will be a Hanzi
                    string key = de.KeyTS.ReplaceAll(de.GrammarPointName, "");
                    if (key.Length == 1)
                        await KnownWord.RemoveFromList(key, key);
                    else
                        Globals.DoNothing();
                }
            }
            // Normal case
            else
                await KnownWord.RemoveFromList(de.KeyTrad, de.KeySimpl);
        }

        /// <summary>
        ///  Overload only supplying keyTradOrChar
        /// </summary>
        /// <returns></returns>
        public static async Task RemoveFromList(string keyTradOrChar)
        {
            await KnownWord.RemoveFromList(keyTradOrChar, keyTradOrChar);
        }

        /// <summary>
        ///  Overload that supplies a char instead of a string
        /// </summary>
        /// <returns></returns>
        public static async Task RemoveFromList(char key)
        {
            await KnownWord.RemoveFromList(key.ToString(), key.ToString());
        }

        /// <summary>
        ///  More convenient to package with this object instead of making somebody change calls to KnownWordsList.DefInst.RemoveFromList().
        ///  keySimpl should never be null, because the filter only checks for Simplified if keyTrad.Length === 1.
        /// </summary>
        /// <returns></returns>
        public static async Task RemoveFromList(string keyTrad, string keySimpl)
        {
            string key = keyTrad;
            // Only a single character in Simplified mode is looked up by keySimpl; every other
            // word is looked up by keyTrad, and Delete still gets both keys.
            if (Settings.Simplified && key.Length == 1)
                key = keySimpl;

            bool isInList = await KnownWordsList.DefInst.IsInListAsync(key);
            if (isInList)
                await KnownWordsList.DefInst.Delete(keyTrad, keySimpl);

            // A single character is removed from Settings' known characters even when it was not
            // in the list, using the lookup key chosen above.
            if (keyTrad.Length == 1)
                await Settings.RemoveKnownChar(key);
        }


        /// <summary>
        ///  Returns False if new list membership is false.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ListToggle()
        {
            // Removing goes through RemoveFromList, so a single character also leaves the known
            // characters; adding uses the default addKnownChar of true.
            bool isInList = await KnownWordsList.DefInst.IsInListAsync(this.Key);
            if (isInList)
            {
                await KnownWord.RemoveFromList(this.Key, this.KeySimpl);
                return false;
            }
            else
            {
                await this.AddToList();
                return true;
            }
        }
    }
}
