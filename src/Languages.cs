/*
 * Interface languages, numbered from zero in declared order: Indonesian is 0 and Spanish is 5.
 */
namespace TorlaDex
{
	public enum Languages
	{
		Indonesian,
		German,
		Russian,
		Vietnamese,
		English,
		Spanish
	}
}
