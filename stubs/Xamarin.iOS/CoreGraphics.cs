// Stand-in for Apple's CoreGraphics geometry (CGRect, CGSize, CGPoint) and CoreAnimation's CALayer as the app calls
// them, plus the namespaces that are only imported (CoreFoundation and the ones 001 names); plain values, no drawing.
using System;
using System.Drawing;

namespace CoreGraphics
{
	public struct CGPoint : IEquatable<CGPoint>
	{
		public nfloat X, Y;
		public CGPoint(nfloat x, nfloat y) { X = x; Y = y; }
		public bool Equals(CGPoint o) => X == o.X && Y == o.Y;
		public override bool Equals(object o) => o is CGPoint p && Equals(p);
		public override int GetHashCode() => HashCode.Combine(X, Y);
		public static bool operator ==(CGPoint a, CGPoint b) => a.Equals(b);
		public static bool operator !=(CGPoint a, CGPoint b) => !a.Equals(b);
		public override string ToString() => $"{{X={X}, Y={Y}}}";
	}

	public struct CGSize : IEquatable<CGSize>
	{
		public nfloat Width, Height;
		public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
		public bool Equals(CGSize o) => Width == o.Width && Height == o.Height;
		public override bool Equals(object o) => o is CGSize s && Equals(s);
		public override int GetHashCode() => HashCode.Combine(Width, Height);
		public static bool operator ==(CGSize a, CGSize b) => a.Equals(b);
		public static bool operator !=(CGSize a, CGSize b) => !a.Equals(b);
		public override string ToString() => $"{{Width={Width}, Height={Height}}}";
	}

	public struct CGRect : IEquatable<CGRect>
	{
		public nfloat X, Y, Width, Height;
		public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
		public CGRect(CGPoint location, CGSize size) : this(location.X, location.Y, size.Width, size.Height) { }
		public static readonly CGRect Empty;
		public CGPoint Location { get => new CGPoint(X, Y); set { X = value.X; Y = value.Y; } }
		public CGSize Size { get => new CGSize(Width, Height); set { Width = value.Width; Height = value.Height; } }

		public static explicit operator RectangleF(CGRect r) => new RectangleF((float)r.X, (float)r.Y, (float)r.Width, (float)r.Height);
		public static implicit operator CGRect(RectangleF r) => new CGRect(r.X, r.Y, r.Width, r.Height);

		public bool Equals(CGRect o) => X == o.X && Y == o.Y && Width == o.Width && Height == o.Height;
		public override bool Equals(object o) => o is CGRect r && Equals(r);
		public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
		public static bool operator ==(CGRect a, CGRect b) => a.Equals(b);
		public static bool operator !=(CGRect a, CGRect b) => !a.Equals(b);
		public override string ToString() => $"{{X={X}, Y={Y}, Width={Width}, Height={Height}}}";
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
