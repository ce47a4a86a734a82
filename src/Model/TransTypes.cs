/*
 * When translations to the user's own language are shown, in the order of the settings picker:
 * never (English only), instead of English, in addition to English. The callers name the same
 * values in several ways, so several names share a value; the default NativeTranslation is "in
 * addition to English", which also shows English to English-language users.
 */
namespace TorlaDex.Model
{
	public enum TransTypes
	{
		NoTranslation = 0,
		NoTrans = 0,
		None = 0,
		English = 0,
		SysLang = 1,
		NativeTranslation = 2,
		Both = 2
	}
}
