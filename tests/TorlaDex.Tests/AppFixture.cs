using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using TorlaDex.AndroidHost;
using TorlaDex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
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

		/// <summary>How the user answers an alert: true for its first (accept) button.</summary>
		public Func<AlertArguments, bool> AnswerAlert { get; set; } = alert => true;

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
				MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => alert.SetResult(AnswerAlert(alert)));
				App = new App();
				App.SendStart();
				Settings.ShowRateReminder = false; // else every 20th opened text asks to rate the app, and a Yes opens a page
				return Task.CompletedTask;
			});
			Run(async () => {
				await MeasureTextWidths();
				await new FileCEDict().CreateSQLiteDBCCCE();
				await SavedText.InitializeDB();
			}, 180000);
		}

		/// <summary>The tutorial's initialisation: the widths of pinyin and Latin text, measured by the platform.</summary>
		static async Task MeasureTextWidths()
		{
			var measuring = new InitializationView(true);
			var ended = new TaskCompletionSource<bool>();
			measuring.InitializationCompleted += (sender, e) => ended.TrySetResult(true);
			var page = new ContentPage { Content = measuring };
			page.DescendantAdded += (sender, e) => HostPlatform.EnableTree(e.Element);
			HostPlatform.LayOut(page);
			await ended.Task;
		}

		/// <summary>
		/// Runs the step on the UI thread and lets the app's posts, timers and background work
		/// settle after it; rethrows what the step throws or what the app's posted work throws (it
		/// would end the app on a phone), and fails when the step doesn't end in time.
		/// </summary>
		public void Run(Func<Task> step, int timeoutMs = 30000)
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
					Pump(() => task != null && task.IsCompleted, timeoutMs);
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

		/// <summary>
		/// Runs the UI thread's posts and timers until the step has ended and neither they nor the
		/// thread pool had work for a while, or for at most settleMs after the end. (The host's
		/// RunUntilIdle counts the test runner's own waiting pool threads as work, so it would
		/// always run to its limit here.)
		/// </summary>
		static void Pump(Func<bool> ended, int timeoutMs, int quietMs = 200, int settleMs = 3000)
		{
			var clock = Stopwatch.StartNew();
			long lastWork = 0, endedAt = -1;
			while (clock.ElapsedMilliseconds < timeoutMs) {
				if (endedAt < 0 && ended())
					endedAt = clock.ElapsedMilliseconds;
				if (endedAt >= 0 && clock.ElapsedMilliseconds - endedAt >= settleMs)
					return;
				if (HostPlatform.Loop.RunOne()) {
					lastWork = clock.ElapsedMilliseconds;
					continue;
				}
				if (ThreadPool.PendingWorkItemCount > 0)
					lastWork = clock.ElapsedMilliseconds;
				else if (endedAt >= 0 && clock.ElapsedMilliseconds - lastWork >= quietMs)
					return;
				Thread.Sleep(2);
			}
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

	/// <summary>What the tests read and tap on a page, as the host does.</summary>
	static class Views
	{
		/// <summary>The elements on screen: those of hidden views are left out.</summary>
		public static IEnumerable<Element> Shown(Element element) => element is VisualElement visual && !visual.IsVisible ? Enumerable.Empty<Element>()
			: Enumerable.Prepend(((IElementController)element).LogicalChildren.ToList().SelectMany(Shown), element);

		public static string Text(Label label) => label.FormattedText?.ToString() ?? label.Text;

		/// <summary>A tap as the phone gives it: to the element's own tap recognizers or else to those of the nearest view around it.</summary>
		public static void Tap(Element element)
		{
			if (element is Button button) {
				((IButtonController)button).SendClicked();
				return;
			}
			for (Element e = element; !(e is Page); e = e.Parent) {
				var recognizers = ((View)e).GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
				if (recognizers.Count > 0) {
					recognizers.ForEach(r => r.SendTapped((View)e));
					return;
				}
			}
			throw new InvalidOperationException("nothing reacts to a tap on " + element);
		}
	}
}
