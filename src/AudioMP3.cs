/*
 * Plays a sentence's MP3 through CrossMediaManager a configured number of times and stores
 * recordings in a folder per text. Play builds OnFinished with one callback per repeat: every
 * entry except the last replays the sentence through PlayHelper, and the last is the caller's.
 * Current_StateChanged counts Playing events in HasStartedPlayingMaxIdx. On Paused it runs and
 * clears every callback up to that index, and on Failed it clears them and runs OnFailed. After
 * starting, sentences are prefetched in the background, all of them on WiFi and only the next few
 * otherwise, and the static Downloading flag lets just one prefetch loop run at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using MediaManager;
using TorlaDex;
using System.Collections.Generic;
using Xamarin.Essentials;
using System.Linq;
using MediaManager.Playback;
using MediaManager.Player;

//Audio that is prepared in MP3 is usually "cleaner" than what speech synthethizers provide so we do the downloading and stuff in advance and when it's not playing anymore

[assembly: Xamarin.Forms.Dependency(typeof(AudioMP3))]
namespace TorlaDex
{
	public class AudioMP3
	{
		public static AudioMP3 _defInst;
		/// <summary>
		/// The single instance is created on first access. Its constructor subscribes to player
		/// state changes.
		/// </summary>
		public static AudioMP3 DefInst
		{
			get
			{
				if (_defInst == null)
				{
					_defInst = new AudioMP3();
				}
				return _defInst;
			}
		}

		public List<Action> OnFinished;
		public Action OnFailed;
		static bool Downloading { get; set; }
		/// <summary>
		/// -1 means nothing has started yet. Each Playing state raises it by one, and Play resets
		/// it.
		/// </summary>
		public int HasStartedPlayingMaxIdx = -1;

		public AudioMP3()
		{
			CrossMediaManager.Current.StateChanged += Current_StateChanged;
		}

		private void Current_StateChanged(object sender, MediaManager.Playback.StateChangedEventArgs e)
		{
			try
			{
				if (e.State == MediaPlayerState.Playing)
				{
					// Because of this count, a later Paused runs the callbacks of every play
					// started so far. Nulling each entry after it runs keeps it from running
					// twice.
					HasStartedPlayingMaxIdx++;
				}
				else if (e.State == MediaPlayerState.Paused)
				{
					for (int i = 0; i <= HasStartedPlayingMaxIdx; i++)
					{
						OnFinished[i]?.Invoke();
						OnFinished[i] = null;
					}
					OnFailed = null;
				}
				else if (e.State == MediaPlayerState.Failed)
				{
					for (int i = 0; i <= HasStartedPlayingMaxIdx; i++)
					{
						OnFinished[i] = null;
					}
					OnFailed?.Invoke();
					OnFailed = null;
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, nameof(Current_StateChanged));
			}
		}

		/// <summary>
		/// Does nothing until a play has started. It drops the pending finish callbacks and invokes
		/// OnFailed before stopping, so Audio.PlaySentence's caller still gets its onCompleted.
		/// </summary>
		public async Task Stop()
		{
			try
			{
			if (HasStartedPlayingMaxIdx >= 0)
			{
				for (int i = 0; i <= HasStartedPlayingMaxIdx; i++)
				{
					OnFinished[i] = null;
				}
				OnFailed?.Invoke();
				OnFailed = null;
				await CrossMediaManager.Current.Stop();
			}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, nameof(Stop));
			}
		}

		public async Task Play(int sentIdx, string link, Action onFinished, Action onFailed)
		{
			try
			{
				HasStartedPlayingMaxIdx = -1;
				Action onFinishedX = async () =>
				{
					await PlayHelper(sentIdx, link);
				};
				OnFinished = new List<Action>();
				// With AudioPlayCnt 3 the list becomes [replay, replay, onFinished].
				for (int i = 0; i < Settings.AudioPlayCnt - 1; i++)
				{
					OnFinished.Add(onFinishedX);
				}
				OnFinished.Add(onFinished);
				this.OnFailed = onFailed;

				//to remedy having to clear the Queue after each setting Source - we use a silent audio file before the sentence we need to play.
				await PlayHelper(sentIdx, link);

				// The prefetch task is not awaited, so Play returns as soon as playback has
				// started.
				if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
				{
					Task.Run(async () => DownloadAll());
				}
				else
				{
					Task.Run(async () => DownloadTheNextFew());
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, nameof(Play));
			}
		}
		private async Task PlayHelper(int sentIdx, string link)
		{
			try
			{
				// The index is -1 on the first call, so the speed comes from
				// GetAudioSpeedValForMP3(1). Once one play has started it becomes 2.
				float speed = Settings.GetAudioSpeedValForMP3(HasStartedPlayingMaxIdx + 2);
				CrossMediaManager.Current.Speed = speed;
				await CrossMediaManager.Current.Stop();
				CrossMediaManager.Current.Speed = speed;
				await DownloadIfNecessary(link, sentIdx);
				await DownloadEmptyMP3IfNecessary();
				try
				{
					await CrossMediaManager.Current.Stop();
				}
				catch (Exception)
				{
					//No log here...
				}
				CrossMediaManager.Current.Speed = speed;
				// Only replays play the silent file first, while the very first play goes straight
				// to the sentence.
				if (HasStartedPlayingMaxIdx >= 0)
				{
					await CrossMediaManager.Current.Play(EmptyMp3File);
				}
				CrossMediaManager.Current.Speed = speed;
				// DownloadMP3s decides between playing the stored file and streaming from the
				// link.
				if (Settings.DownloadMP3s)
				{
					await CrossMediaManager.Current.Play(new FileInfo(GetMP3FileFullPath(sentIdx)));
				}
				else
				{
					await CrossMediaManager.Current.Play(link);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, nameof(PlayHelper));
			}
		}
		/// <summary>
		/// Creates both directories on every call. For example, sentIdx 7 yields
		/// "&lt;MP3FilesPath&gt;/&lt;title&gt;/0007.mp3".
		/// </summary>
		private string GetMP3FileFullPath(int sentIdx)
		{
			//Save the mp3 file in foldername from text an filename from sentIdx
			string dirName = Settings.MP3FilesPath;
			Directory.CreateDirectory(dirName);
			string folderName = $"{dirName}/{Annotation.SavedText.Title}";
			Directory.CreateDirectory(folderName);
			return folderName + "/" + sentIdx.ToString("0000") + ".mp3";
		}

		public async Task DownloadAll()
		{
			// A call made while another loop is running returns at once without waiting for it.
			if (Downloading)
				return;
			Downloading = true;
			for (int i = 0; i < Annotation.Sentences.Length; i++)
			{
				await DownloadIfNecessary(Annotation.DsText.Links[i], i);
			}
			Downloading = false;
		}

		public async Task DownloadTheNextFew()
		{
			if (Downloading)
				return;
			Downloading = true;
			// With CurrSentenceIdx 10 this fetches sentences 11 to 14, and stops earlier if the
			// text has fewer sentences.
			for (int i = Annotation.CurrSentenceIdx + 1;
				i < Math.Min(Annotation.CurrSentenceIdx + 5, Annotation.Sentences.Length);
				i++)
			{
				await DownloadIfNecessary(Annotation.DsText.Links[i], i);
			}
			Downloading = false;
		}

		private string EmptyMp3File => OsDepHelpers.GetExternalFilesDir() + "/empty.mp3";

		private async Task DownloadEmptyMP3IfNecessary()
		{
			try
			{
				using (WebClient wc = new WebClient())
				{
					const string httpEmptyMp3 = "https://downloads.example/empty.mp3";
					// The silent file is fetched once and then reused from the external files
					// directory.
					if (!File.Exists(EmptyMp3File))
					{
						await wc.DownloadFileTaskAsync(new Uri(httpEmptyMp3), EmptyMp3File);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, nameof(DownloadEmptyMP3IfNecessary));
			}
		}

		/// <summary>
		/// Skips files that already exist. Errors are logged and swallowed, so a failed sentence
		/// does not stop the prefetch loops.
		/// </summary>
		private async Task DownloadIfNecessary(string url, int sentIdx)
		{
			try
			{
				using (WebClient wc = new WebClient())
				{
					string fullPath = GetMP3FileFullPath(sentIdx);
					if (!File.Exists(fullPath))
					{
						await wc.DownloadFileTaskAsync(new Uri(url), fullPath);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, nameof(DownloadIfNecessary));
			}
		}
	}
}
