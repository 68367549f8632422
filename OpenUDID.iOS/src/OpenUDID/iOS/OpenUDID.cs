/*
 * Exposes the native OpenUDID class to C# and forwards the static opt-out setter to it through the
 * Messaging binding.
 */
using System;
using System.Runtime.CompilerServices;
using ApiDefinition;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace OpenUDID.iOS
{
	// @interface OpenUDID : NSObject
	[Register ("OpenUDID", true)]
	public sealed class OpenUDID : NSObject
	{
		// +(void)setOptOut:(BOOL)optOutValue;
		[MethodImpl (MethodImplOptions.NoInlining)]
		[Export ("setOptOut:")]
		public static void SetOptOut (bool optOutValue)
		{
			// The message goes to the class object itself because setOptOut: is a class method.
			Messaging.objc_msgSend (Class.GetHandle ("OpenUDID"), Selector.GetHandle ("setOptOut:"), optOutValue);
		}
	}
}
