/*
 * Stands in for TextToSpeechDroid and the phone's speech engine: speaking prints
 * "speak: <text> @<speed>", and a moment later the utterance completes and OnCompleted runs on the UI
 * thread, unless Stop or another Speak came first.
 */
using System;
using Xamarin.Forms;

namespace TorlaDex.AndroidHost
{
	public class TextToSpeechHost : IAudioPlayer
	{
		int utterance;

		public Action OnCompleted { get; set; }

		public bool Speak(string text, float speed)
		{
			int id = ++utterance;
			Console.WriteLine($"speak: {text?.Trim()} @{speed}");
			Device.StartTimer(TimeSpan.FromMilliseconds(100), () => {
				if (id == utterance)
					OnCompleted?.Invoke();
				return false;
			});
			return true;
		}

		public void Stop() => utterance++;
	}
}
