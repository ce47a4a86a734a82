/*
 * Stands in for ClipboardServiceDroid and the phone's clipboard: the text is kept in memory, and the
 * host's `clip <text>` command puts text there as if copied in another app.
 */
namespace TorlaDex.AndroidHost
{
	public class ClipboardServiceHost : IClipboardService
	{
		public static string Text { get; set; }

		public string GetClipboard() => Text ?? "";

		public void SetClipboard(string text) => Text = text;
	}
}
