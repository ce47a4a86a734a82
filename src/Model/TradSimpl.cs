/*
 * Character set of the texts (simplified or traditional) and whether the dictionary shows the
 * other set too. SimpOnly and Both are the names two flashcard views use for SimplOnly and SimplBoth.
 */
namespace TorlaDex.Model
{
	public enum TradSimpl
	{
		SimplOnly,
		SimplBoth,
		TradOnly,
		TradBoth,
		SimpOnly = SimplOnly,
		Both = SimplBoth
	}
}
