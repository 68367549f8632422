// Stand-in for Xamarin.iOS's ObjCRuntime (Class, Selector, ArgumentSemantic) as the bindings call it. Class and
// Selector handles are stable ids per name; "/usr/lib/libobjc.dylib" is mapped to the native stand-in libobjcstub.so
// (native/objc.c), which records each objc_msgSend so Runtime.LastMessage can read it back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace ObjCRuntime
{
	public enum ArgumentSemantic { None = -1, Assign = 0, Copy = 1, Retain = 2, Weak = 3, Strong = 2, UnsafeUnretained = 0 }

	/// <summary>Interned handles per name (classes and selectors in separate ranges) and the libobjc mapping.</summary>
	internal static class Handles
	{
		static readonly object gate = new object();
		static readonly Dictionary<string, IntPtr> ids = new Dictionary<string, IntPtr>();
		static readonly Dictionary<IntPtr, string> names = new Dictionary<IntPtr, string>();
		const string LibObjc = "/usr/lib/libobjc.dylib";
		const string StubName = "libobjcstub.so";

		static Handles()
		{
			AssemblyLoadContext.Default.ResolvingUnmanagedDll += (asm, name) =>
				name == LibObjc || name == "libobjc.dylib" || name == "libobjcstub" ? LoadStub() : IntPtr.Zero;
		}

		internal static void EnsureRegistered() { }

		static IntPtr LoadStub()
		{
			foreach (var dir in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(Handles).Assembly.Location) })
			{
				var path = Path.Combine(dir ?? "", StubName);
				if (File.Exists(path)) return NativeLibrary.Load(path);
			}
			return IntPtr.Zero;
		}

		internal static IntPtr Get(string kind, string name)
		{
			if (name == null) throw new ArgumentNullException(nameof(name));
			lock (gate)
			{
				if (!ids.TryGetValue(kind + name, out var h))
				{
					h = (IntPtr)((kind == "class:" ? 0x10000 : 0x20000) + ids.Count + 1);
					ids[kind + name] = h;
					names[h] = name;
				}
				return h;
			}
		}

		internal static string NameOf(IntPtr handle) { lock (gate) return names.TryGetValue(handle, out var n) ? n : null; }
	}

	public class Class
	{
		public static IntPtr GetHandle(string name) => Handles.Get("class:", name);
	}

	public class Selector
	{
		static Selector() { Handles.EnsureRegistered(); }
		public Selector(string name) { Name = name; }
		public string Name { get; }
		public static IntPtr GetHandle(string name) => Handles.Get("sel:", name);
	}

	/// <summary>One message seen by the native stand-in of objc_msgSend.</summary>
	public sealed class ObjCMessage
	{
		public string Selector { get; internal set; }
		public nint Argument { get; internal set; }     // raw first argument (a BOOL reads as 0/1)
		public bool BoolArgument => (int)Argument != 0;
	}

	public static class Runtime
	{
		static Runtime() { Handles.EnsureRegistered(); }

		[DllImport("libobjcstub", EntryPoint = "objcstub_last_message")]
		static extern long LastMessageNative(out IntPtr receiver, out IntPtr selector, out IntPtr argument);

		/// <summary>The last objc_msgSend the stand-in library received, or null before any.</summary>
		public static ObjCMessage LastMessage
		{
			get
			{
				long count = LastMessageNative(out _, out var s, out var a);
				if (count == 0) return null;
				return new ObjCMessage { Argument = a, Selector = Handles.NameOf(s) };
			}
		}
	}
}
