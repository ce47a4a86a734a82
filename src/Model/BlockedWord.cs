/*
 * Keeps the blocked list, where each word is stored with an empty KeySimpl. Unlike the known and
 * starred lists, adding a word here leaves the other lists unchanged.
 */
namespace TorlaDex.Model
{
    using System.Threading.Tasks;

    /// <summary>
    ///  Words the user knows well enough that he doesn't want to encounter them on the flashcard loop.
    ///  Annoying to keep clicking the same words over and over.  This list blocks a word from causing new flashcards.
    /// </summary>
    public class BlockedWord : AWord
    {
        public BlockedWord() { }
        public BlockedWord(string key) : base(key, "") { }

        public async Task AddToList()
        {
            // Looking the key up first means that adding a word that is already blocked returns
            // without inserting it again.
            bool isInList = await BlockedWordsList.DefInst.IsInListAsync(this.Key);
            if (isInList)
                return;

            await BlockedWordsList.DefInst.Insert(this);
        }
    }
}
