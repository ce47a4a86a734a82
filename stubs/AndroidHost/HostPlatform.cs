/*
 * Stands in for the Android platform under Xamarin.Forms (what Forms.Init sets up on a phone):
 * one UI thread with a message loop, the device's screen and named sizes, a plain estimate of the
 * native size of text views so layouts get sizes, and the system resources. Tests reuse it to
 * create pages: HostPlatform.Init(dataDir), then HostPlatform.RunUntilIdle() to let posted work run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorlaDex.AndroidHost
{
	public static class HostPlatform
	{
		/// <summary>The screen of a common phone, in device-independent units.</summary>
		public static readonly Size ScreenSize = new Size(411, 731);

		public static UiLoop Loop { get; private set; }

		static bool initialized;

		public static string DataDir { get; private set; }

		/// <summary>
		/// Makes the calling thread the UI thread, gives Forms its platform and registers the
		/// services that src/Droid provides, with the app's files under dataDir.
		/// </summary>
		public static void Init(string dataDir)
		{
			DataDir = Path.GetFullPath(dataDir);
			Directory.CreateDirectory(DataDir);
			Loop = new UiLoop();
			SynchronizationContext.SetSynchronizationContext(Loop);
			HostServices.Register(DataDir);
			if (initialized)
				return;
			initialized = true;
			// A phone always has a system language; under LANG=C (invariant culture) it is English
			if (CultureInfo.CurrentCulture.Equals(CultureInfo.InvariantCulture))
				CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
			// Android's runtime knows the Chinese code pages ("gbk") that the file reader asks for
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			Device.PlatformServices = new HostPlatformServices();
			Device.Info = new HostDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, HostSystemResourcesProvider>();
		}

		/// <summary>Runs posted work and timers until nothing has run for quietMs (at most maxMs); returns how many ran.</summary>
		public static int RunUntilIdle(int quietMs = 300, int maxMs = 60000) => Loop.RunUntilIdle(quietMs, maxMs);

		/// <summary>
		/// Marks an element and everything below it as shown by the platform: Forms lays out, measures
		/// and sends alerts only for such elements.
		/// </summary>
		public static void EnableTree(Element element)
		{
			if (element is VisualElement visual && !visual.IsPlatformEnabled)
				visual.IsPlatformEnabled = true;
			foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
				EnableTree(child);
		}

		/// <summary>Shows each element that joins the app's pages, as renderers are made on a phone.</summary>
		public static void Show(Application app)
		{
			app.DescendantAdded += (sender, e) => EnableTree(e.Element);
			EnableTree(app);
		}

		/// <summary>Gives the page the whole screen, as the activity window does.</summary>
		public static void LayOut(Page page)
		{
			EnableTree(page);
			foreach (var flyout in Descendants(page).OfType<MasterDetailPage>()) {
				((IMasterDetailPageController)flyout).MasterBounds = new Rectangle(0, 0, ScreenSize.Width * 0.8, ScreenSize.Height);
				((IMasterDetailPageController)flyout).DetailBounds = new Rectangle(Point.Zero, ScreenSize);
			}
			page.Layout(new Rectangle(Point.Zero, ScreenSize));
		}

		static IEnumerable<Element> Descendants(Element element)
		{
			yield return element;
			foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
				foreach (Element descendant in Descendants(child))
					yield return descendant;
		}
	}

	/// <summary>
	/// The UI thread's message loop: posts (BeginInvokeOnMainThread, await continuations) and
	/// timers (Device.StartTimer) run one at a time on the thread that pumps it.
	/// </summary>
	public class UiLoop : SynchronizationContext
	{
		readonly Queue<Action> posts = new Queue<Action>();
		readonly List<(long due, TimeSpan interval, Func<bool> callback)> timers = new List<(long, TimeSpan, Func<bool>)>();
		readonly Stopwatch clock = Stopwatch.StartNew();
		readonly AutoResetEvent signal = new AutoResetEvent(false);

		public int ThreadId { get; } = Environment.CurrentManagedThreadId;

		/// <summary>Called with each exception that a posted action or timer throws.</summary>
		public Action<Exception> OnError { get; set; } = exc => Console.WriteLine("crash: " + exc);

		public bool IsUiThread => Environment.CurrentManagedThreadId == ThreadId;

		public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (IsUiThread) {
				d(state);
				return;
			}
			var done = new ManualResetEventSlim();
			Enqueue(() => { try { d(state); } finally { done.Set(); } });
			done.Wait();
		}

		public override SynchronizationContext CreateCopy() => this;

		public void Enqueue(Action action)
		{
			lock (posts)
				posts.Enqueue(action);
			signal.Set();
		}

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			lock (posts)
				timers.Add((clock.ElapsedMilliseconds + (long)interval.TotalMilliseconds, interval, callback));
			signal.Set();
		}

		/// <summary>Runs one posted action, else one timer that is due; false when there was none.</summary>
		public bool RunOne()
		{
			Action action = null;
			lock (posts) {
				if (posts.Count > 0) {
					action = posts.Dequeue();
				} else {
					int i = timers.FindIndex(t => t.due <= clock.ElapsedMilliseconds);
					if (i >= 0) {
						var timer = timers[i];
						timers.RemoveAt(i);
						action = () => {
							if (timer.callback())
								StartTimer(timer.interval, timer.callback);
						};
					}
				}
			}
			if (action == null)
				return false;
			var previous = Current;
			SetSynchronizationContext(this);
			try {
				action();
			} catch (Exception exc) {
				OnError(exc);
			} finally {
				SetSynchronizationContext(previous);
			}
			return true;
		}

		/// <summary>
		/// Pumps until nothing ran for quietMs while no thread-pool work was pending or running, or
		/// until maxMs have passed.
		/// </summary>
		public int RunUntilIdle(int quietMs = 300, int maxMs = 60000)
		{
			long start = clock.ElapsedMilliseconds, lastWork = start;
			int ran = 0;
			while (clock.ElapsedMilliseconds - start < maxMs) {
				if (RunOne()) {
					ran++;
					lastWork = clock.ElapsedMilliseconds;
					continue;
				}
				if (ThreadPoolBusy())
					lastWork = clock.ElapsedMilliseconds;
				else if (clock.ElapsedMilliseconds - lastWork >= quietMs)
					return ran;
				signal.WaitOne(10);
			}
			return ran;
		}

		static bool ThreadPoolBusy()
		{
			ThreadPool.GetAvailableThreads(out int available, out _);
			ThreadPool.GetMaxThreads(out int max, out _);
			return ThreadPool.PendingWorkItemCount > 0 || max - available > (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
		}
	}

	/// <summary>The app's isolated storage (Forms keeps the image cache of Uri pictures there): a folder.</summary>
	public class HostStorageFile : IIsolatedStorageFile
	{
		readonly string root;

		public HostStorageFile(string root)
		{
			this.root = root;
			Directory.CreateDirectory(root);
		}

		public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(root, path)));

		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(root, path)));

		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(root, path)));

		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access, share));
	}

	/// <summary>Device.PlatformServices: what Forms asks of the platform.</summary>
	public class HostPlatformServices : IPlatformServices
	{
		static readonly HttpClient http = new HttpClient();

		public bool IsInvokeRequired => !HostPlatform.Loop.IsUiThread;

		public string RuntimePlatform => Device.Android;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => HostPlatform.Loop.Enqueue(action);

		public void StartTimer(TimeSpan interval, Func<bool> callback) => HostPlatform.Loop.StartTimer(interval, callback);

		public Ticker CreateTicker() => new HostTicker();

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

		/// <summary>Android's text sizes in device-independent units.</summary>
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size) {
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 96;
				case NamedSize.Title: return 24;
				case NamedSize.Subtitle: return 16;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

		public IIsolatedStorageFile GetUserStoreForApplication() => new HostStorageFile(Path.Combine(HostPlatform.DataDir, "isolated"));

		public void OpenUriAction(Uri uri) => Console.WriteLine("open: " + uri);

		public void QuitApplication() => HostServices.CloseApp();

		/// <summary>
		/// A plain estimate in place of the native views' measuring: text is as wide as its
		/// characters (a Chinese character a full font size, others about half) and wraps at the
		/// width given; input views, switches and pictures get the usual phone sizes.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			double fontSize = view.GetType().GetProperty("FontSize")?.GetValue(view) is double f && f > 0 ? f : 14;
			double maxWidth = double.IsInfinity(widthConstraint) ? HostPlatform.ScreenSize.Width : widthConstraint;
			string text;
			switch (view) {
				case Label label: text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text; break;
				case Button button: text = button.Text; break;
				case Entry _: case Editor _: case SearchBar _: case Picker _: case DatePicker _: case TimePicker _:
					return new SizeRequest(new Size(maxWidth, view is Editor ? 80 : 40));
				case Switch _: return new SizeRequest(new Size(50, 30));
				case CheckBox _: return new SizeRequest(new Size(32, 32));
				case Slider _: case Stepper _: case ProgressBar _: return new SizeRequest(new Size(maxWidth, 32));
				case ListView _: case WebView _: return new SizeRequest(new Size(maxWidth, double.IsInfinity(heightConstraint) ? 400 : heightConstraint));
				default: return new SizeRequest(new Size(40, 40));
			}
			double width = 0, height = 0;
			foreach (string line in (text ?? "").Split('\n')) {
				double lineWidth = line.Sum(c => c >= 0x2E80 ? fontSize : fontSize * 0.55);
				width = Math.Max(width, Math.Min(lineWidth, maxWidth));
				height += (maxWidth > 0 ? Math.Max(1, Math.Ceiling(lineWidth / maxWidth)) : 1) * fontSize * 1.3;
			}
			if (view is Button)
				return new SizeRequest(new Size(Math.Min(width + 32, maxWidth), Math.Max(height + 16, 40)));
			return new SizeRequest(new Size(width, height));
		}
	}

	/// <summary>
	/// The animation clock. With the system's animations off (as a phone in power saving), Forms
	/// runs each animation straight to its end.
	/// </summary>
	public class HostTicker : Ticker
	{
		public override bool SystemEnabled => false;

		protected override void EnableTimer()
		{
		}

		protected override void DisableTimer()
		{
		}
	}

	public class HostDeviceInfo : DeviceInfo
	{
		public override Size PixelScreenSize => new Size(HostPlatform.ScreenSize.Width * ScalingFactor, HostPlatform.ScreenSize.Height * ScalingFactor);

		public override Size ScaledScreenSize => HostPlatform.ScreenSize;

		public override double ScalingFactor => 2.625;
	}

	/// <summary>The platform's own styles and resources: none here.</summary>
	public class HostSystemResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}
}
