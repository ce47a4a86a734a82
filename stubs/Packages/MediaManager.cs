// Stand-in for Plugin.MediaManager: an audio player that prints what it plays and at which speed.
// A track plays for a moment, then ends in Paused as a finished track does; a missing file fails;
// Stop ends in Stopped. StateChanged is raised only when the state changes.
using System;
using System.IO;
using System.Threading.Tasks;
using MediaManager.Playback;
using MediaManager.Player;

namespace MediaManager.Player
{
	public enum MediaPlayerState { Stopped, Playing, Paused, Failed }
}

namespace MediaManager.Playback
{
	public class StateChangedEventArgs : EventArgs
	{
		public StateChangedEventArgs(MediaPlayerState state)
		{
			State = state;
		}

		public MediaPlayerState State { get; }
	}
}

namespace MediaManager
{
	public interface IMediaManager
	{
		float Speed { get; set; }
		event EventHandler<StateChangedEventArgs> StateChanged;
		Task Play(string uri);
		Task Play(FileInfo file);
		Task Stop();
	}

	public static class CrossMediaManager
	{
		public static IMediaManager Current { get; } = new PrintingMediaManager();
	}

	class PrintingMediaManager : IMediaManager
	{
		readonly object sync = new object();
		MediaPlayerState state = MediaPlayerState.Stopped;
		int track;

		public float Speed { get; set; } = 1;

		public event EventHandler<StateChangedEventArgs> StateChanged;

		public Task Play(string uri) => Start(uri, true);

		public Task Play(FileInfo file) => Start(file.FullName, file.Exists);

		public Task Stop()
		{
			Console.WriteLine("stop");
			lock (sync) track++;
			SetState(MediaPlayerState.Stopped);
			return Task.CompletedTask;
		}

		Task Start(string what, bool playable)
		{
			Console.WriteLine("play: " + what + " @" + Speed.ToString(System.Globalization.CultureInfo.InvariantCulture));
			int thisTrack;
			lock (sync) thisTrack = ++track;
			if (!playable)
			{
				SetState(MediaPlayerState.Failed);
				return Task.CompletedTask;
			}
			SetState(MediaPlayerState.Playing);
			// A later Play or Stop replaces this track before it ends.
			Task.Delay(100).ContinueWith(t =>
			{
				lock (sync) if (thisTrack != track) return;
				SetState(MediaPlayerState.Paused);
			});
			return Task.CompletedTask;
		}

		void SetState(MediaPlayerState newState)
		{
			lock (sync)
			{
				if (state == newState) return;
				state = newState;
			}
			StateChanged?.Invoke(this, new StateChangedEventArgs(newState));
		}
	}
}
