/*
 * The Chinese dictionaries. The names build the dictionary file names (e.g. CCCEDB.db3) and the
 * value is stored as int; the first three are in the order of the dictionary picker
 * (CEDict, HanDeDict, CFDict).
 */
namespace TorlaDex
{
	public enum Dicts
	{
		CCCE,
		HanDe,
		CF,
		PlecoHD,
		DD,
		ShuangDianSimp
	}
}
