/*
 * Keeps the starred list in StarredWordsList.DefInst and keeps it apart from the known list,
 * because adding a word here also removes it from the known words through
 * KnownWord.RemoveFromList.
 */
namespace TorlaDex.Model
{
    using System.Threading.Tasks;

    /// <summary>
    ///  List of words the user considers particularly important and wants to keep track of.
    ///  This is more or less a copy of KnownWords (q.v.) but we wanted to make clear distinction between the types of words
    ///  and the UI.
    /// </summary>
    public class StarredWord : AWord
    {
        public StarredWord() { }
        public StarredWord(string keyTrad, string keySimpl, string sentence) : base(keyTrad, keySimpl, sentence) { }

        /// <summary>
        ///  Refactored out from ListToggle due to the need to insert a complex word from kanjiTranscriber from its list
        /// </summary>
        public async Task AddToList()
        {
            // Inserts without checking membership first, so ListToggle does that check before it
            // calls this. The known-list removal that follows also clears a single-character key
            // from Settings' known characters.
            await StarredWordsList.DefInst.Insert(this);
            // Removes it from KnownWords - personal convention: a word can't be in more than one list at a time.
            await KnownWord.RemoveFromList(this.Key, this.KeySimpl);
        }

        /// <summary>
        ///  Returns False if new list membership is false.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ListToggle()
        {
            // Membership is looked up by Key alone, but Delete is given both Key and KeySimpl.
            bool isInList = await StarredWordsList.DefInst.IsInListAsync(this.Key);
            if (isInList)
            {
                await StarredWordsList.DefInst.Delete(this.Key, this.KeySimpl);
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
