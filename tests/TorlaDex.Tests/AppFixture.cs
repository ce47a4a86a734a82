using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using TorlaDex.AndroidHost;
using TorlaDex.Model;
using Xamarin.Forms;
using Xunit;

namespace TorlaDex.Tests
{
	/// <summary>
	/// The app as the host starts it, once for all tests, with a fresh data folder: Forms with the
	/// host's platform on a UI thread of its own, new App(), its start, then the first-run set-up of
	/// the dictionary and the built-in texts as SetupPage does it. Tests run their steps on that
	/// thread through Run.
	/// </summary>
	public sealed class AppFixture : IDisposable
	{
		readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
		readonly Thread uiThread;
		readonly ConcurrentQueue<Exception> crashes = new ConcurrentQueue<Exception>();

		public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "torladex-tests-" + Guid.NewGuid().ToString("N"));

		public App App { get; private set; }

		public AppFixture()
		{
			Environment.SetEnvironmentVariable("TORLADEX_DATA", DataDir);
			uiThread = new Thread(() => {
				HostPlatform.Init(DataDir);
				HostPlatform.Loop.OnError = exc => crashes.Enqueue(exc);
				foreach (Action action in work.GetConsumingEnumerable())
					action();
			}) { IsBackground = true, Name = "UI" };
			uiThread.Start();
			Run(() => {
				App = new App();
				App.SendStart();
				return Task.CompletedTask;
			});
			Run(async () => {
				await new FileCEDict().CreateSQLiteDBCCCE();
				await SavedText.InitializeDB();
			});
		}

		/// <summary>
		/// Runs the step on the UI thread and lets the app's posts, timers and background work
		/// settle after it; rethrows what the step throws or what the app's posted work throws (it
		/// would end the app on a phone), and fails when the step doesn't end in time.
		/// </summary>
		public void Run(Func<Task> step, int timeoutMs = 60000)
		{
			ExceptionDispatchInfo error = null;
			var done = new ManualResetEventSlim();
			work.Add(() => {
				try {
					Task task = null;
					HostPlatform.Loop.Enqueue(() => {
						try {
							task = step();
						} catch (Exception exc) {
							task = Task.FromException(exc);
						}
					});
					var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
					do
						HostPlatform.RunUntilIdle(100, timeoutMs);
					while ((task == null || !task.IsCompleted) && DateTime.UtcNow < deadline);
					if (task == null || !task.IsCompleted)
						throw new TimeoutException("the step did not end within " + timeoutMs + " ms");
					task.GetAwaiter().GetResult();
					if (crashes.TryDequeue(out Exception crash))
						throw new InvalidOperationException("the app crashed", crash);
				} catch (Exception exc) {
					error = ExceptionDispatchInfo.Capture(exc);
				} finally {
					done.Set();
				}
			});
			done.Wait();
			error?.Throw();
		}

		public void Dispose()
		{
			Run(() => {
				App?.SendSleep();
				return Task.CompletedTask;
			});
			work.CompleteAdding();
			try {
				Directory.Delete(DataDir, true);
			} catch (IOException) {
			}
		}
	}

	/// <summary>The tests that share the App's static state: one at a time.</summary>
	[CollectionDefinition(Name)]
	public class AppCollection : ICollectionFixture<AppFixture>
	{
		public const string Name = "App";
	}
}
