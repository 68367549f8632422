// Stand-in for Apple's Foundation (as bound by Xamarin.iOS) as the app calls it: NSObject and the main thread,
// strings, numbers, dictionaries, arrays, user defaults, notifications, timers, property lists. Plain and in memory.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ObjCRuntime;

namespace Foundation
{
	/// <summary>The one main (UI) thread: a dedicated thread running queued calls in order.</summary>
	internal static class MainThread
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static readonly Thread thread;
		static int busy; // posted and not yet finished

		static MainThread()
		{
			thread = new Thread(Loop) { IsBackground = true, Name = "Main thread (UIKit stand-in)" };
			thread.Start();
		}

		sealed class Context : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => MainThread.Invoke(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new Context());
			foreach (var action in queue.GetConsumingEnumerable())
			{
				// An exception escaping a queued call is written to standard error and the loop
				// goes on to the next call, whereas an unhandled exception on the iOS main thread
				// ends the app.
				try { action(); }
				catch (Exception e) { Console.Error.WriteLine("Unhandled exception on the main thread: " + e); }
				finally { Interlocked.Decrement(ref busy); }
			}
		}

		public static bool IsMain => Thread.CurrentThread == thread;
		public static bool IsIdle => Volatile.Read(ref busy) == 0;

		public static void Post(Action action)
		{
			if (action == null) throw new ArgumentNullException(nameof(action));
			Interlocked.Increment(ref busy);
			queue.Add(action);
		}

		/// <summary>Runs inline on the main thread; from elsewhere posts, waits, and rethrows what it threw.</summary>
		public static void Invoke(Action action)
		{
			if (action == null) throw new ArgumentNullException(nameof(action));
			if (IsMain) { action(); return; }
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() => { try { action(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); } });
				done.Wait();
			}
			error?.Throw();
		}
	}

	public class NSObject : IDisposable, IEquatable<NSObject>
	{
		public NSObject() { }
		public void InvokeOnMainThread(Action action) => MainThread.Invoke(action);
		public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);
		/// <summary>
		/// Only suppresses finalization; there is no native object here, so nothing is released as
		/// NSObject.Dispose does in Xamarin.iOS.
		/// </summary>
		public void Dispose() { GC.SuppressFinalize(this); }
		public virtual bool Equals(NSObject other) => ReferenceEquals(this, other);
		public override bool Equals(object obj) => obj is NSObject o && Equals(o);
		public override int GetHashCode() => base.GetHashCode();
		public virtual string Description => "<" + GetType().Name + ">";
		public override string ToString() => Description;
	}

	public enum NSStringEncoding : ulong { ASCIIStringEncoding = 1, UTF8 = 4, Unicode = 10 }
	public enum NSPropertyListFormat : ulong { OpenStep = 1, Xml = 100, Binary = 200 }

	public sealed class NSString : NSObject
	{
		readonly string value;
		public NSString(string str) { value = str ?? throw new ArgumentNullException(nameof(str)); }
		public NSString(NSData data, NSStringEncoding encoding)
		{
			var bytes = data?.ToArray() ?? Array.Empty<byte>();
			value = encoding == NSStringEncoding.Unicode ? Encoding.Unicode.GetString(bytes)
				: encoding == NSStringEncoding.ASCIIStringEncoding ? Encoding.ASCII.GetString(bytes) : Encoding.UTF8.GetString(bytes);
		}
		public static explicit operator NSString(string str) => str == null ? null : new NSString(str);
		public static implicit operator string(NSString str) => str?.value;
		public override bool Equals(NSObject other) => other is NSString s && s.value == value;
		public override int GetHashCode() => value.GetHashCode();
		public override string Description => value;
	}

	public sealed class NSNumber : NSObject
	{
		readonly object value; // int, long, float, double or bool
		NSNumber(object v) { value = v; }
		public NSNumber(int value) : this((object)value) { }
		public NSNumber(nint value) : this((object)(long)value) { }
		public NSNumber(float value) : this((object)value) { }
		public NSNumber(double value) : this((object)value) { }
		public NSNumber(bool value) : this((object)value) { }
		public static NSNumber FromInt32(int value) => new NSNumber(value);
		public static NSNumber FromNInt(nint value) => new NSNumber(value);
		public static NSNumber FromFloat(float value) => new NSNumber(value);
		public static NSNumber FromDouble(double value) => new NSNumber(value);
		public static NSNumber FromBoolean(bool value) => new NSNumber(value);
		double AsDouble => value is bool b ? (b ? 1 : 0) : Convert.ToDouble(value, CultureInfo.InvariantCulture);
		public int Int32Value => value is bool b ? (b ? 1 : 0) : value is float || value is double ? (int)AsDouble : Convert.ToInt32(value);
		public long Int64Value => value is bool b ? (b ? 1 : 0) : value is float || value is double ? (long)AsDouble : Convert.ToInt64(value);
		public nint NIntValue => (nint)Int64Value;
		public float FloatValue => (float)AsDouble;
		public double DoubleValue => AsDouble;
		// Like NSNumber's description: integers plain, booleans 1/0, floats shortest, invariant culture.
		public override string Description => value switch
		{
			bool b => b ? "1" : "0",
			float f => f.ToString(CultureInfo.InvariantCulture),
			double d => d.ToString(CultureInfo.InvariantCulture),
			_ => Convert.ToString(value, CultureInfo.InvariantCulture),
		};
	}

	public class NSData : NSObject
	{
		readonly byte[] bytes;
		NSData(byte[] b) { bytes = b; }
		public static NSData FromString(string s) => new NSData(Encoding.UTF8.GetBytes(s));
		public byte[] ToArray() => (byte[])bytes.Clone();
	}

	public class NSError : NSObject
	{
		public NSError(string description) { LocalizedDescription = description; }
		public string LocalizedDescription { get; }
		public override string Description => LocalizedDescription ?? base.Description;
	}

	public class NSUrl : NSObject
	{
		readonly string url;
		public NSUrl(string path, bool isDir) { url = new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri + (isDir && !path.EndsWith("/") ? "/" : ""); }
		public static NSUrl FromFilename(string path) => new NSUrl(path, false);
		public string Path => Uri.TryCreate(url, UriKind.Absolute, out var u) ? (u.IsFile ? u.LocalPath.TrimEnd('/') : Uri.UnescapeDataString(u.AbsolutePath)) : url;
		public override bool Equals(NSObject other) => other is NSUrl u && u.url == url;
		public override int GetHashCode() => url.GetHashCode();
		public override string Description => url;
	}

	/// <summary>A lock that, like NSLock, only warns when unlocked while not locked.</summary>
	public class NSLock : NSObject
	{
		readonly object gate = new object();
		bool locked;
		public void Lock() { lock (gate) { while (locked) Monitor.Wait(gate); locked = true; } }
		public void Unlock()
		{
			lock (gate)
			{
				if (!locked) { Console.Error.WriteLine("*** -[NSLock unlock]: lock unlocked when not locked"); return; }
				locked = false;
				Monitor.PulseAll(gate);
			}
		}
	}

	public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
	{
		protected readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject>();
		public NSDictionary() { }
		public NSObject[] Keys => items.Keys.ToArray();
		public NSObject ObjectForKey(NSObject key) => key != null && items.TryGetValue(key, out var v) ? v : null;
		public bool ContainsKey(NSObject key) => key != null && items.ContainsKey(key);
		public virtual NSObject this[NSObject key] { get => ObjectForKey(key); set => throw new NotSupportedException("NSDictionary is immutable"); }
		public virtual NSObject this[string key] { get => ObjectForKey(new NSString(key)); set => throw new NotSupportedException("NSDictionary is immutable"); }
		public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => items.ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class NSMutableDictionary : NSDictionary
	{
		public NSMutableDictionary() { }
		public override NSObject this[NSObject key] { get => ObjectForKey(key); set => Store(key, value); }
		public override NSObject this[string key] { get => ObjectForKey(new NSString(key)); set => Store(new NSString(key), value); }
		void Store(NSObject key, NSObject value)
		{
			if (key == null) throw new ArgumentNullException(nameof(key));
			if (value == null) items.Remove(key); else items[key] = value;
		}
	}

	public class NSArray : NSObject, IEnumerable<NSObject>
	{
		protected readonly List<NSObject> items = new List<NSObject>();
		public NSArray() { }
		public nuint Count => (nuint)items.Count;
		public T GetItem<T>(nuint index) where T : NSObject => (T)items[checked((int)index)];
		public IEnumerator<NSObject> GetEnumerator() => items.ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class NSMutableArray : NSArray
	{
		public NSMutableArray() { }
		public void Add(NSObject obj) => items.Add(obj ?? throw new ArgumentNullException(nameof(obj)));
	}

	public class NSIndexPath : NSObject
	{
		NSIndexPath(nint row, nint section) { Row = row; Section = section; }
		public static NSIndexPath FromRowSection(nint row, nint section) => new NSIndexPath(row, section);
		public nint Row { get; }
		public nint Section { get; }
		public override bool Equals(NSObject other) => other is NSIndexPath p && p.Row == Row && p.Section == Section;
		public override int GetHashCode() => HashCode.Combine(Row, Section);
	}

	/// <summary>User defaults kept in memory for the life of the process.</summary>
	public class NSUserDefaults : NSObject
	{
		readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject>();
		public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();
		void Set(string key, NSObject value) { lock (values) values[key] = value; }
		public void SetBool(bool value, string defaultName) => Set(defaultName, NSNumber.FromBoolean(value));
		public void SetInt(nint value, string defaultName) => Set(defaultName, NSNumber.FromNInt(value));
		public void SetString(string value, string defaultName) => Set(defaultName, new NSString(value));
		public NSObject ValueForKey(NSString key) { lock (values) return values.TryGetValue(key, out var v) ? v : null; }
		/// <summary>
		/// A string value yields 0 here, whereas NSUserDefaults integerForKey converts a numeric
		/// string to its number.
		/// </summary>
		public nint IntForKey(string defaultName) => (ValueForKey(new NSString(defaultName)) as NSNumber)?.NIntValue ?? 0;
		public string StringForKey(string defaultName) => ValueForKey(new NSString(defaultName))?.ToString();
		public void RemoveObject(string defaultName) { lock (values) values.Remove(defaultName); }
		public NSDictionary ToDictionary()
		{
			var d = new NSMutableDictionary();
			lock (values) foreach (var kv in values) d[kv.Key] = kv.Value;
			return d;
		}
		/// <summary>
		/// Returns true without writing anything, so values set in one run are gone in the next,
		/// unlike user defaults on iOS.
		/// </summary>
		public bool Synchronize() => true;
	}

	public class NSNotification : NSObject
	{
		public NSNotification(NSObject obj) { Object = obj; }
		public NSObject Object { get; }
	}

	/// <summary>Delivers posted notifications synchronously, on the posting thread, to blocks or exported selectors.</summary>
	public class NSNotificationCenter : NSObject
	{
		sealed class Entry { public NSObject Observer; public string Name; public NSObject Sender; public Action<NSNotification> Action; }
		readonly List<Entry> entries = new List<Entry>();
		public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

		public NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject = null)
		{
			var token = new NSObject();
			lock (entries) entries.Add(new Entry { Observer = token, Name = aName, Sender = fromObject, Action = notify });
			return token;
		}

		/// <summary>Selector form: calls the observer's method carrying [Export(selector)], with the notification if it takes one.</summary>
		public void AddObserver(NSObject observer, Selector aSelector, NSString aName, NSObject anObject)
		{
			var method = observer.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(m => m.GetCustomAttributes<ExportAttribute>().Any(e => e.Selector == aSelector.Name))
				?? throw new ArgumentException("No method exports selector " + aSelector.Name);
			Action<NSNotification> call = n => method.Invoke(observer, method.GetParameters().Length == 1 ? new object[] { n } : null);
			lock (entries) entries.Add(new Entry { Observer = observer, Name = aName, Sender = anObject, Action = call });
		}

		public void PostNotificationName(string aName, NSObject anObject)
		{
			var notification = new NSNotification(anObject);
			Entry[] targets;
			lock (entries) targets = entries.Where(e => (e.Name == null || e.Name == aName) && (e.Sender == null || ReferenceEquals(e.Sender, anObject))).ToArray();
			foreach (var e in targets) e.Action(notification);
		}

		public void RemoveObserver(NSObject observer) { lock (entries) entries.RemoveAll(e => ReferenceEquals(e.Observer, observer)); }
	}

	public class NSTimer : NSObject
	{
		Timer timer;
		volatile bool valid = true;
		NSTimer() { }

		/// <summary>Runs the action once on the main thread after the delay.</summary>
		public static NSTimer CreateScheduledTimer(TimeSpan when, Action<NSTimer> action)
		{
			var t = new NSTimer();
			// The callback is posted to the main thread whatever thread created the timer, whereas
			// a Foundation scheduled timer fires on the run loop of the thread that scheduled it.
			t.timer = new Timer(_ => MainThread.Post(() => { if (!t.valid) return; t.Invalidate(); action(t); }),
				null, when < TimeSpan.Zero ? TimeSpan.Zero : when, Timeout.InfiniteTimeSpan);
			return t;
		}
		public void Invalidate() { valid = false; timer?.Dispose(); }
	}

	public static class NSPropertyListSerialization
	{
		/// <summary>Writes dictionaries, arrays, strings and numbers as an XML property list. As on iOS, the OpenStep
		/// format can be read but not written: it gives null and an error (the binary format is not stood in).</summary>
		public static NSData DataFromPropertyList(NSObject plist, NSPropertyListFormat format, out NSError error)
		{
			error = null;
			if (plist == null) { error = new NSError("Property list is nil"); return null; }
			if (format != NSPropertyListFormat.Xml) { error = new NSError("Property list format " + format + " is not supported for writing"); return null; }
			return NSData.FromString("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + new XElement("plist", new XAttribute("version", "1.0"), Xml(plist)));
		}

		/// <summary>
		/// A boolean NSNumber comes out as an integer element holding 1 or 0, and a whole-valued
		/// double such as 2.0 as integer 2 because its text has no point; Foundation writes true or
		/// false elements for booleans and real for floating values.
		/// </summary>
		static XElement Xml(NSObject o) => o switch
		{
			NSDictionary d => new XElement("dict", d.SelectMany(kv => new[] { new XElement("key", kv.Key.ToString()), Xml(kv.Value) })),
			NSArray a => new XElement("array", a.Select(Xml)),
			NSNumber n => new XElement(n.ToString().Contains('.') ? "real" : "integer", n.ToString()),
			_ => new XElement("string", o?.ToString() ?? ""),
		};
	}
}
