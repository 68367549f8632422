using Foundation;
using CoreFoundation;
using ObjCRuntime;
using UIKit;
using Security;
using CoreImage;
using CoreGraphics;
using CoreText;
using CoreAnimation;
using CoreLocation;
using CoreMedia;
using AVFoundation;

namespace PrivoVan.iOS
{
	// @interface PrivoVanView
	[BaseType(typeof(UIView))]
	interface PrivoVanView {
	}
}
