/*
 * Saves or unsaves a word together with its translation, which is kept in the inherited Sentence
 * field, through the shared GTWordsList.DefInst list. Membership is checked and removed by Key,
 * while inserting passes the whole word, so Key must be set before either method is called.
 */
using System;

namespace TorlaDex.Model
{
    /// <summary>
    /// Pocket Pronunciation's word that uses Google translate to retrieve The word's translation.
    /// </summary>
    public class GTWord : AWord
    {
        /// <summary>
        /// Создает экземпляр <see cref="GTWord"/>.
        /// </summary>
        public GTWord()
        {
            
        }

        /// <summary>
        /// Создает экземпляр <see cref="GTWord"/>.
        /// </summary>
        /// <param name="key">The word itself.</param>
        /// <param name="translation">Translation of the word.</param>
        public GTWord(string key, string translation) : base(key, translation)
        {
            
        }
        
        /// <summary>
        /// Translation of the word.
        /// </summary>
        public string Translation
        {
            // Translation has no storage of its own, so reading or writing it always reads or
            // writes Sentence.
            get { return Sentence; }
            set
            {
                Sentence = value;
            }
        }

        /// <summary>
        /// Add a word to the list with translations, thus counting it as saved.
        /// </summary>
        public async System.Threading.Tasks.Task AddToList()
        {
            // Inserts this whole object with its current Translation, so set Translation first;
            // ListToggle reuses this for its add branch.
            await GTWordsList.DefInst.Insert(this);
        }

        /// <summary>
        /// Add a word to the translations list if it's not there, remove from the list if it's already there.
        /// </summary>
        public async System.Threading.Tasks.Task ListToggle()
        {

            // The choice rests on Key alone, so a saved word with the same Key but a different
            // translation is removed, not updated.
            if (await GTWordsList.DefInst.IsInListAsync(Key))
            {
                await GTWordsList.DefInst.Delete(Key);
            }
            else
                await AddToList();
        }
    }
}
