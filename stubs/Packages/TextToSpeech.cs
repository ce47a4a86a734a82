// Stand-in for Plugin.TextToSpeech: a speech engine with Mandarin (China, Taiwan) and Cantonese (Hong Kong)
// installed that prints what it speaks and at which rate; the speech ends a moment later.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.TextToSpeech.Abstractions;

namespace Plugin.TextToSpeech.Abstractions
{
	public struct CrossLocale
	{
		public string Language { get; set; }
		public string Country { get; set; }
	}

	public interface ITextToSpeech
	{
		Task<IEnumerable<CrossLocale>> GetInstalledLanguages();
		Task Speak(string text, CrossLocale? crossLocale = null, float? pitch = null, float? speakRate = null, float? volume = null, CancellationToken cancelToken = default);
	}
}

namespace Plugin.TextToSpeech
{
	public static class CrossTextToSpeech
	{
		public static ITextToSpeech Current { get; } = new PrintingTextToSpeech();
	}

	class PrintingTextToSpeech : ITextToSpeech
	{
		public Task<IEnumerable<CrossLocale>> GetInstalledLanguages() => Task.FromResult<IEnumerable<CrossLocale>>(new[]
		{
			new CrossLocale { Language = "zh", Country = "CN" },
			new CrossLocale { Language = "zh", Country = "TW" },
			new CrossLocale { Language = "yue", Country = "HK" },
		});

		public Task Speak(string text, CrossLocale? crossLocale = null, float? pitch = null, float? speakRate = null, float? volume = null, CancellationToken cancelToken = default)
		{
			cancelToken.ThrowIfCancellationRequested();
			Console.WriteLine("speak: " + text + " @" + (speakRate ?? 1).ToString(CultureInfo.InvariantCulture));
			return Task.Delay(100, cancelToken);
		}
	}
}
