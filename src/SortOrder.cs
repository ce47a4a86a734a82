/*
 * Sort choices: Alphabetical is 0 and DateOpened is 1; the trailing comma adds no member.
 */
namespace TorlaDex
{
	public enum SortOrder
	{
		Alphabetical,
		DateOpened,
	}
}
