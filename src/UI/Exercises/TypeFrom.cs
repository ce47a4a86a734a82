/*
 * Exercise sources: Audio is 0 and the default value, Sentence is 1.
 */
namespace TorlaDex.UI.Exercises
{
	public enum TypeFrom
	{
		Audio,
		Sentence
	}
}
