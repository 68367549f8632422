// Stand-in for the Xamarin.Forms iOS platform (Xamarin.Forms.Platform.iOS): Forms.Init, FormsApplicationDelegate
// and the host of the app's WebView. Nothing is rendered: the host plays the web page, handing each navigation to the
// WebView and collecting every script the app evaluates (PageHost).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Foundation;
using UIKit;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		/// <summary>Sets Device.PlatformServices (main thread, timers, assemblies) and registers the system resources.</summary>
		public static void Init()
		{
			if (IsInitialized) return;
			Device.PlatformServices = new Platform.iOS.IOSPlatformServices();
			Device.Info = new Platform.iOS.IOSDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, Platform.iOS.IOSSystemResourcesProvider>();
			IsInitialized = true;
		}
	}
}

namespace Xamarin.Forms.Platform.iOS
{
	public class FormsApplicationDelegate : UIApplicationDelegate
	{
		Application application;
		bool started;
		public UIWindow Window { get; set; }

		/// <summary>Makes the app current and attaches the page host to its WebView.</summary>
		protected void LoadApplication(Application application)
		{
			this.application = application ?? throw new ArgumentNullException(nameof(application));
			Application.SetCurrentApplication(application);
			PageHost.Attach(application);
		}

		public override bool FinishedLaunching(UIApplication uiApplication, NSDictionary launchOptions)
		{
			if (application == null) throw new InvalidOperationException("You MUST invoke LoadApplication () before calling base.FinishedLaunching ()!");
			// The main page's controller (nothing rendered) is the window's root, as Forms sets it.
			Window = new UIWindow(UIScreen.MainScreen.Bounds) { RootViewController = new UIViewController() };
			Window.MakeKeyAndVisible();
			EnsureStarted();
			return true;
		}

		internal void EnsureStarted()
		{
			if (application == null || started) return;
			started = true;
			application.SendStart();
		}
	}

	/// <summary>
	/// Plays the app's web page. The WebView is Application.Current.MainPage's (a NavigationPage's root) ContentPage
	/// content. Navigate hands it a navigation as the page would make it; every script the app evaluates
	/// (WebView.Eval) is collected in Scripts.
	/// </summary>
	public static class PageHost
	{
		static readonly object gate = new object();
		static readonly List<string> scripts = new List<string>();
		static readonly ConditionalWeakTable<WebView, object> attached = new ConditionalWeakTable<WebView, object>();
		static DateTime lastScript = DateTime.UtcNow;

		/// <summary>Raised (on the evaluating thread) for each script the app evaluates.</summary>
		public static event Action<string> ScriptEvaluated;

		/// <summary>All scripts evaluated so far (since the last Clear), in order.</summary>
		public static IReadOnlyList<string> Scripts { get { lock (gate) return scripts.ToArray(); } }

		public static void Clear() { lock (gate) scripts.Clear(); }

		/// <summary>The app's WebView, or null.</summary>
		public static WebView FindWebView()
		{
			Page page = Application.Current?.MainPage;
			if (page is NavigationPage nav) page = nav.RootPage ?? nav.CurrentPage;
			return page is ContentPage content ? Find(content.Content) : null;
		}

		static WebView Find(View view)
		{
			switch (view)
			{
				case WebView w: return w;
				case ContentView cv: return Find(cv.Content);
				case Layout layout: return layout.Children.OfType<View>().Select(Find).FirstOrDefault(w => w != null);
				default: return null;
			}
		}

		/// <summary>Makes the navigation on the main thread and returns whether the app cancelled it.</summary>
		public static bool Navigate(string url)
		{
			bool cancel = false;
			MainThread.Invoke(() =>
			{
				var webView = FindWebView() ?? throw new InvalidOperationException("The app shows no WebView (Application.Current.MainPage)");
				Attach(webView);
				var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, url);
				((IWebViewController)webView).SendNavigating(args);
				cancel = args.Cancel;
			});
			return cancel;
		}

		/// <summary>The first script seen (since the last Clear) that matches, waiting for one until the timeout; else null.</summary>
		public static string WaitForScript(Func<string, bool> match, TimeSpan timeout)
		{
			var deadline = DateTime.UtcNow + timeout;
			lock (gate)
			{
				int checkedCount = 0;
				while (true)
				{
					for (; checkedCount < scripts.Count; checkedCount++) if (match(scripts[checkedCount])) return scripts[checkedCount];
					var left = deadline - DateTime.UtcNow;
					if (left <= TimeSpan.Zero) return null;
					Monitor.Wait(gate, left);
				}
			}
		}

		/// <summary>
		/// Starts the app as UIApplication.Main does, without reading standard input: creates the delegate class
		/// (type or [Register] name, e.g. "AppDelegate"), sets UIApplication.SharedApplication.Delegate and runs
		/// FinishedLaunching on the main thread. Returns the delegate.
		/// </summary>
		public static UIApplicationDelegate Launch(string delegateClassName = "AppDelegate") => UIApplication.Launch(delegateClassName);

		/// <summary>Runs the action on the main thread and waits for it.</summary>
		public static void RunOnMainThread(Action action) => MainThread.Invoke(action);

		/// <summary>Waits until the main queue is idle and no script has come for the quiet time; false on timeout.</summary>
		public static bool WaitForQuiet(TimeSpan quiet, TimeSpan timeout)
		{
			var deadline = DateTime.UtcNow + timeout;
			var since = DateTime.UtcNow;
			while (DateTime.UtcNow < deadline)
			{
				if (!MainThread.IsIdle) since = DateTime.UtcNow;
				DateTime last;
				lock (gate) last = lastScript > since ? lastScript : since;
				if (DateTime.UtcNow - last >= quiet) return true;
				Thread.Sleep(50);
			}
			return false;
		}

		internal static void Attach(Application app)
		{
			app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) AttachCurrent(); };
			AttachCurrent();
		}

		static void AttachCurrent() { var w = FindWebView(); if (w != null) Attach(w); }

		static void Attach(WebView webView)
		{
			lock (gate)
			{
				if (attached.TryGetValue(webView, out _)) return;
				attached.Add(webView, null);
			}
			var controller = (IWebViewController)webView;
			controller.EvalRequested += (s, e) => Record(e.Script);
		}

		static void Record(string script)
		{
			lock (gate)
			{
				scripts.Add(script);
				lastScript = DateTime.UtcNow;
				Monitor.PulseAll(gate);
			}
			ScriptEvaluated?.Invoke(script);
		}

		/// <summary>Used by UIApplication.Main: scripts go to standard output, one a line; the app's console output to standard error.</summary>
		internal static void PrintScriptsToStandardOutput()
		{
			var output = Console.Out;
			Console.SetOut(Console.Error);
			ScriptEvaluated += script =>
			{
				lock (output) { output.WriteLine(script.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ')); output.Flush(); }
			};
		}
	}

	internal sealed class IOSPlatformServices : IPlatformServices
	{
		static readonly HttpClient http = new HttpClient();
		public bool IsInvokeRequired => !MainThread.IsMain;
		public OSAppTheme RequestedTheme => OSAppTheme.Light;
		public string RuntimePlatform => Device.iOS;
		public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);
		public Ticker CreateTicker() => new IOSTicker();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
		public string GetHash(string input) => GetMD5Hash(input);
		public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
		{
			NamedSize.Micro => 12, NamedSize.Small => 14, NamedSize.Large => 22, NamedSize.Header => 23, NamedSize.Title => 28,
			NamedSize.Subtitle => 22, NamedSize.Caption => 12, _ => 17,
		};
		public Color GetNamedColor(string name) => Color.Default;
		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The stand-in has no isolated storage (Application.Properties is not kept)");
		public void OpenUriAction(Uri uri) => Console.Error.WriteLine("OpenUri: " + uri);
		public void QuitApplication() => Console.Error.WriteLine("QuitApplication");
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

		/// <summary>Calls the callback on the main thread each interval while it returns true.</summary>
		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => MainThread.Post(() =>
			{
				if (!callback()) timer.Dispose();
				else timer.Change(interval, Timeout.InfiniteTimeSpan);
			}), null, Timeout.Infinite, Timeout.Infinite);
			timer.Change(interval, Timeout.InfiniteTimeSpan);
		}
	}

	/// <summary>Animation ticks about 60 times a second, delivered on the main thread.</summary>
	internal sealed class IOSTicker : Ticker
	{
		Timer timer;
		protected override void EnableTimer() => timer = new Timer(_ => MainThread.Post(() => SendSignals()), null, 16, 16);
		protected override void DisableTimer() { timer?.Dispose(); timer = null; }
	}

	internal sealed class IOSDeviceInfo : DeviceInfo
	{
		public override Size PixelScreenSize => new Size(1536, 2048);
		public override Size ScaledScreenSize => new Size(768, 1024);
		public override double ScalingFactor => 2;
	}

	internal sealed class IOSSystemResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}
}
