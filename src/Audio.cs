/*
 * Chooses one of three ways to speak a sentence: a prepared MP3 through AudioMP3, the
 * cross-platform text-to-speech plugin (the "new" method), or the speech instance from Globals
 * (the "old" method). PlaySentence uses MP3 only on a TextPage when MP3 is enabled and a link
 * exists. Otherwise PlayText tries the new method once per configured repeat and falls back to the
 * old one if it throws or the user says they heard nothing. StopPlaying stops whichever path the
 * current settings select, and the static CancellationTokenSrc lets it cancel only the most recent
 * PlayNew.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorlaDex.UI.CustomControls;
using Xamarin.Essentials;
using Plugin.TextToSpeech.Abstractions;
using Plugin.TextToSpeech;
using TorlaDex.UI.TextPageAndHelpers;
using TorlaDex.UI;
using MediaManager;
using MediaManager.Playback;
using XLabs;

namespace TorlaDex
{
	public static class Audio
	{
		/// <summary>
		/// PlayText trims these characters from both ends and speaks nothing if the result is
		/// empty, so a sentence made only of punctuation such as "。！" is skipped.
		/// </summary>
		public const string SOUNDLESS_CHARS = "' „”'\"\t'（）()　　“…。，、：？！:!?\n、 .,-";

		private static bool _audioIsPlaying;
		public static bool Finished { get; set; }
		public static bool PausedByDict { get; set; } = false;

		public static bool IsPlaying
		{
			get { return _audioIsPlaying; }
			// Setting the flag either way also resets PausedByDict and Finished to false.
			set
			{
				_audioIsPlaying = value;
				PausedByDict = false;
				Finished = false;
			}
		}

		public static async Task PlaySentence(int sentIdx, string link, TextPageToolbar toolbar, Action onCompleted, PELMETRAContentPage page)
		{
			// The MP3 path needs all three conditions. Anything else speaks
			// Annotation.Sentences[sentIdx] through text-to-speech.
			bool condition_playTheMP3File = page is TextPage && Settings.UseMP3Audio && !string.IsNullOrEmpty(link);
			toolbar?.ShowStopButton();
			if (condition_playTheMP3File)
			{
				if (await PELMETRAPermissions.AssertStoragePermissions(page))
				{
					// onCompleted is passed as both the finish and the failure callback, so the
					// caller hears back either way.
					await AudioMP3.DefInst.Play(sentIdx, link, onCompleted, onCompleted);
				}
				else
				{
					// Without storage permission the play button comes back and onCompleted is
					// never invoked.
					toolbar?.ShowPlayButton();
					return;
				}
			}
			else
			{
				await PlayText(Annotation.Sentences[sentIdx], onCompleted, page);
			}
		}

		public static async Task PlayText(string text, Action onCompleted, PELMETRAContentPage page)
		{
			bool shouldPlayOld = false;
			// A soundless text leaves shouldPlayOld false, so onCompleted still runs below.
			if (text.Trim(SOUNDLESS_CHARS.ToCharArray()) != "")
			{
				shouldPlayOld = !Settings.UseNewAudioMethod;
				if (Settings.UseNewAudioMethod)
				{
					// Each round i uses the speed from GetAudioSpeedVal(i). A failed round breaks
					// the loop, and the old method then plays once at round 1's speed.
					for (int i = 1; i <= Settings.AudioPlayCnt; i++)
					{
						shouldPlayOld = !await PlayNew(text, Settings.GetAudioSpeedVal(i), page);
						if (shouldPlayOld)
						{
							break;
						}
					}
				}
				if (shouldPlayOld)
				{
					await PlayOld(text, Settings.GetAudioSpeedVal(1), onCompleted, page);
				}
			}

			// The old method reports completion through its speech instance's OnCompleted, so
			// onCompleted is invoked here only when that method was not used.
			if (!shouldPlayOld)
			{
				onCompleted?.Invoke();
			}
		}

		public static bool DisplayingAudioQuestion;
		static CancellationTokenSource CancellationTokenSrc;
		/// <summary>
		/// Returns true when speech finished or was cancelled. Returns false on an exception or
		/// when the user answers "No", which makes PlayText fall back to the old method.
		/// </summary>
		private static async Task<bool> PlayNew(string text, float speed, PELMETRAContentPage page)
		{
			IEnumerable<CrossLocale> locales = await CrossTextToSpeech.Current.GetInstalledLanguages();
			CrossLocale[] items = locales.ToArray();
			CrossLocale[] localesList;
			if (Settings.AudioDialect == Settings.AudioDialects.MandarinTaiwan)
			{
				// If no installed locale matches the dialect, locale is null and is passed to
				// Speak as it is.
				localesList = items.Where(n => n.Language == "zh" && n.Country == "TW").ToArray();
			}
			else if (Settings.AudioDialect == Settings.AudioDialects.Cantonese)
			{
				localesList = items.Where(n => n.Language == "yue" && n.Country == "HK").ToArray();
			}
			else
			{
				localesList = items.Where(n => n.Language == "zh" && n.Country == "CN").ToArray();
			}
			CrossLocale locale = localesList.FirstOrDefault();
			// Replacing the shared source means StopPlaying can cancel only this latest playback.
			CancellationTokenSrc = new CancellationTokenSource();
			try
			{
				if (Globals.OnIOS)
				{
					// On iOS the requested speed is halved, so 1.0 becomes 0.5.
					speed = speed / 2;
				}
				await CrossTextToSpeech.Current.Speak(text, locale, null, speed, null, CancellationTokenSrc.Token);
				// DisplayingAudioQuestion keeps a second dialog from opening while one is showing.
				// Answering "Yes" stops all future asking.
				if (Settings.AskAboutAudioNewMethod && !DisplayingAudioQuestion && page != null)
				{
					DisplayingAudioQuestion = true;
					if (await page.DisplayAlert("Audio working?", "Did you hear the spoken audio?", "Yes", "No"))
					{
						Settings.AskAboutAudioNewMethod = false;
						DisplayingAudioQuestion = false;
					}
					else
					{
						DisplayingAudioQuestion = false;
						return false;
					}
				}
			}
			catch (OperationCanceledException) { } //This just means the user cancelled the audio
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, nameof(PlayNew));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Wraps the caller's callback so that, after it runs, the user is asked on the main thread
		/// whether this method is audible.
		/// </summary>
		private static async Task PlayOld(string text, float speed, Action OnCompleted, PELMETRAContentPage page)
		{
			var ts = Globals.GetTextToSpeechSentenceInst(true);

			Action OnCompleted2 = () =>
			{
				OnCompleted?.Invoke();
				ThreadHelper.DoOnMainThread(async () =>
				{
					if (Settings.AskAboutAudioNewMethod && page != null)
					{
						if (await page.DisplayAlert("Audio working?",
								"Trying another method of playing audio. Can you hear it now?", "Yes", "No"))
						{
							// A "Yes" here makes the old method permanent by switching
							// UseNewAudioMethod off.
							Settings.AskAboutAudioNewMethod = false;
							Settings.UseNewAudioMethod = false;
						}
						else
						{
							// A "No" offers to open system settings and then to close the app.
							// Either way it logs whether settings were opened.
							bool opened = false;
							if (await page.DisplayAlert("Fixing audio",
									"Audio errors can usually be fixed by setting Google Text-to-speech as your default text-to-speech engine, installing Chinese (China) package and then restarting the app. (If that doesn't help please check the FAQ for further infos.)",
									"Do it now", "Cancel"))
							{
								OsDepHelpers.OpenSettings();
								opened = true;
								if (await page.DisplayAlert("Restart",
										"If you've changed the setting you will have to restart the app for audio to start working. Close the app now?",
										"Close App", "Cancel"))
								{
									OsDepHelpers.CloseApp();
								}
							}

							Logger.LogIssue("Audio error",
								"Audio error msg shown to user - Settings " + (opened ? "" : "NOT") + " opened", false);
						}
					}
				});
			};

			ts.OnCompleted = OnCompleted2;

			// Speaking is started through Globals.StartDelayed with a delay of 100 instead of
			// directly.
			Globals.StartDelayed(() => { ts.Speak(text, speed); }, 100);
		}

		public static async Task PlayText(string text, PELMETRAContentPage parent) { await PlayText(text, null, parent); }

		public static async Task PlaySampleSentence()
		{
			await PlayText("这是一个测试。", null);
		}

		/// <summary>
		/// Because this is async void, callers cannot await it, and every exception is swallowed.
		/// On the old path the speech instance is stopped only while _audioIsPlaying is true.
		/// </summary>
		public static async void StopPlaying()
		{
			try
			{
				if (Settings.UseMP3Audio)
				{
					await AudioMP3.DefInst.Stop();
				}
				else
				{
					if (Settings.UseNewAudioMethod)
					{
						CancellationTokenSrc?.Cancel();
					}
					else if(_audioIsPlaying)
					{
						var ts = Globals.GetTextToSpeechSentenceInst(false);
						if (ts != null)
						{
							ThreadHelper.DoOnMainThread(() =>
							{
								ts.Stop();
							});
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The play button is always restored, while playback is stopped only when stopImmediately
		/// is true.
		/// </summary>
		public static void StopPlaying(bool stopImmediately, TextPageToolbar toolbar)
		{
			if (stopImmediately)
			{
				StopPlaying();
			}
			toolbar.ShowPlayButton();
		}

	}
}
