// Stand-in for Apple's CoreGraphics geometry (CGRect, CGSize, CGPoint) and CoreAnimation's CALayer as the app calls
// them, plus the namespaces that are only imported (CoreFoundation and the ones 001 names); plain values, no drawing.
using System.Drawing;

namespace CoreGraphics
{
	public struct CGPoint
	{
		public nfloat X, Y;
		public CGPoint(nfloat x, nfloat y) { X = x; Y = y; }
	}

	public struct CGSize
	{
		public nfloat Width, Height;
		public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
	}

	public struct CGRect
	{
		public nfloat X, Y, Width, Height;
		public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
		public CGRect(CGPoint location, CGSize size) : this(location.X, location.Y, size.Width, size.Height) { }
		public CGSize Size { get => new CGSize(Width, Height); set { Width = value.Width; Height = value.Height; } }

		public static implicit operator CGRect(RectangleF r) => new CGRect(r.X, r.Y, r.Width, r.Height);
	}
}

namespace CoreAnimation
{
	/// <summary>The layer behind a view: stores its corner radius and clipping flag.</summary>
	public class CALayer : Foundation.NSObject
	{
		public nfloat CornerRadius { get; set; }
		public bool MasksToBounds { get; set; }
	}
}

// Imported namespaces with no type in use: one internal placeholder each, so the `using` resolves.
namespace CoreFoundation { internal static class Placeholder { } }
namespace Security { internal static class Placeholder { } }
namespace CoreImage { internal static class Placeholder { } }
namespace CoreText { internal static class Placeholder { } }
namespace CoreLocation { internal static class Placeholder { } }
namespace CoreMedia { internal static class Placeholder { } }
namespace AVFoundation { internal static class Placeholder { } }
