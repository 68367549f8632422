// Stands in for the PrivoVan engine binding's small types: the enums (001's missing StructsAndEnums),
// the IPrivoVanSceneDelegate protocol interface, the PrivoVanSceneDelegate model class (virtual members),
// Annotation, DataUtil, PrivoVanCropsInfo and PrivoVanView. Plain values, written from 001's definitions and 002's calls.
using System;
using System.IO;
using Foundation;
using CoreGraphics;
using UIKit;

namespace PrivoVan.iOS
{
	/// <summary>The document's format; 002 casts it to int as the history category.</summary>
	public enum PrivovanDocType { EBK3 = 0, Apabi = 1, UmdBook = 2, Wisdomcor = 3, Epub = 4 }

	/// <summary>The kind of an annotation made on the selection.</summary>
	public enum CFAnnotationType { Note = 0, Underline = 1, Delete = 2, Draw = 3 }

	public enum PrivovanDocStrategy { Fixed = 0, Flow = 1 }
	public enum PrivovanHyphenationLang { None = 0, English = 1 }
	public enum PrivovanBlanklineStrategy { Keep = 0, Remove = 1, Merge = 2 }
	public enum PrivoVanAnnObjectStyle { Default = 0, Solid = 1, Wave = 2 }
	public enum PrivovanPageAnimation { None = 0, Curl = 1, Slide = 2 }
	public enum PrivovanTextAlign { Left = 0, Justify = 1, Center = 2 }
	public enum PrivovanViewLayout { SinglePage = 0, DoublePage = 1, Scroll = 2 }

	/// <summary>Page crop margins given to SetCropsInfo.</summary>
	public class PrivoVanCropsInfo : NSObject
	{
	}

	/// <summary>The protocol interface the binding generator makes from [Protocol] PrivoVanSceneDelegate (no required members).</summary>
	public interface IPrivoVanSceneDelegate { }

	/// <summary>The scene's delegate (a [Model]): every member is virtual and does nothing until overridden.</summary>
	public class PrivoVanSceneDelegate : NSObject, IPrivoVanSceneDelegate
	{
		[Export("didTurnPage")] public virtual void DidTurnPage() { }
		[Export("singleTap:")] public virtual void SingleTap(CGPoint pt) { }
		[Export("popAnnotationViewController")] public virtual void PopAnnotationViewController() { }
		[Export("didAnnotated:")] public virtual void DidAnnotated(nint type) { }
		[Export("changedStrategy")] public virtual void ChangedStrategy() { }
		[Export("processingCatalog:")] public virtual void ProcessingCatalog(nfloat percent) { }
		[Export("completedCatalog")] public virtual void CompletedCatalog() { }
	}

	/// <summary>One annotation made by the scene on a selection (kept in the scene's annotation list).</summary>
	public class Annotation : NSObject
	{
		public CFAnnotationType Type { get; set; }
		/// <summary>0-based page (line) the annotation is on.</summary>
		public int Page { get; set; }
		/// <summary>Character offset of the annotated text in the page, and the text itself.</summary>
		public int Start { get; set; }
		public string Text { get; set; } = "";
		/// <summary>The note's content (Note) once written.</summary>
		public string Content { get; set; } = "";
		public override string Description => "<Annotation " + Type + " p" + Page + " \"" + Text + "\">";
	}

	public static class DataUtil
	{
		/// <summary>Where the drawing data of a book is kept: "&lt;book path&gt;.hwd" beside the book, as a file URL.</summary>
		public static NSUrl handWriteDataUrl(string bookPath) =>
			NSUrl.FromFilename(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(bookPath)) ?? ".", Path.GetFileName(bookPath) + ".hwd"));
	}

	/// <summary>The engine's page view (empty in 001): the scene's view in the responder's view.</summary>
	public class PrivoVanView : UIView
	{
		public PrivoVanView() { }
		public PrivoVanView(CGRect frame) : base(frame) { }
	}
}
