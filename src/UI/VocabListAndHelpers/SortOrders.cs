/*
 * Vocabulary sort keys numbered 0 to 2 as Text, Frequency and HSK; Text is the default value.
 */
namespace TorlaDex.UI.VocabListAndHelpers
{
	public enum SortOrders
	{
		Text,
		Frequency,
		HSK
	}
}
