/*
 * Flashcard groups numbered 0 to 4 in declared order, from Pinyin to Sentences.
 */
namespace TorlaDex.UI.Flashcards
{
	public enum FlashcardGroups
	{
		Pinyin,
		Radicals,
		Hanzi,
		Words,
		Sentences
	}
}
