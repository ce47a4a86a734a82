/*
 * Known state of a word; the default is NotKnown, and Invisible is a third value.
 */
namespace TorlaDex.UI.CustomControls
{
	public enum KnownStates
	{
		NotKnown,
		Known,
		Invisible
	}
}
