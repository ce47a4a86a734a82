/*
 * Sort choices: Alphabetical is 0 and DateOpened is 1; Text, Frequency and HSK are the vocabulary
 * picker positions 0 to 2.
 */
namespace TorlaDex
{
	public enum SortOrder
	{
		Alphabetical,
		DateOpened,
		Text = 0,
		Frequency,
		HSK,
	}
}
