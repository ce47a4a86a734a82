/*
 * Which translations to the user's own language are shown, in the order of the settings picker:
 * dictionary and sentence translation, or sentence translation only.
 */
namespace TorlaDex.Model
{
	public enum TransDetails
	{
		Simple,
		Sent
	}
}
