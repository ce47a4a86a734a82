/*
 * Starred state of a word; the default is NotStarred, and Invisible is a third value.
 */
namespace TorlaDex.UI.CustomControls
{
	public enum StarredStates
	{
		NotStarred,
		Starred,
		Invisible
	}
}
