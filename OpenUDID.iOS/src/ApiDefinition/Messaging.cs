/*
 * Binds the Objective-C runtime's objc_msgSend through P/Invoke. Each overload fixes one native
 * call shape, so managed code can send a selector to a receiver handle with no argument, a
 * by-reference nint, or a bool.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ObjCRuntime;

namespace ApiDefinition {
	internal sealed class Messaging {
		internal static System.Reflection.Assembly this_assembly;

		[DllImport ("/usr/lib/libobjc.dylib", EntryPoint="objc_msgSend")]
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static extern nint objc_msgSend (nint receiever, nint selector);

		/// <summary>
		/// The ref parameter is marshalled as a pointer, so the native method receives the address
		/// of the caller's nint.
		/// </summary>
		[DllImport ("/usr/lib/libobjc.dylib", EntryPoint="objc_msgSend")]
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static extern nint objc_msgSend (nint receiver, nint selector, ref nint arg1);

		/// <summary>
		/// This is the shape SetOptOut uses to pass its flag when no return value is read.
		/// </summary>
		[DllImport ("/usr/lib/libobjc.dylib", EntryPoint="objc_msgSend")]
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static extern void objc_msgSend (nint receiver, nint selector, bool arg1);
	} /* class Messaging */
} /* namespace ApiDefinition */
