// Stands in for the PrivoVan engine's hand-writing part: PrivoVan.iOS.HandWrite.HandWriteViewController (the note and
// drawing input the reader puts over the page) and Widgets.HalloDrawView (the drawing canvas singleton), as 002 calls
// them. Plain: a note is text, a drawing is a list of strokes of points; finishing hands them to the scene's delegate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundation;
using CoreGraphics;
using UIKit;
using PrivoVan.iOS;

namespace PrivoVan.iOS.HandWrite
{
	/// <summary>The note (or drawing) input over the page. The user's acts: type into TextView and Save, draw (AddStroke)
	/// and Save, Delete the note being edited, or Cancel. Each ends by taking the view away.</summary>
	public class HandWriteViewController : UIViewController
	{
		readonly List<CGPoint[]> strokes = new List<CGPoint[]>();
		public HandWriteViewController() { }

		/// <summary>The reader controller that opened the input.</summary>
		public NSObject Delegate { get; set; }
		public PrivoVanScene Scene { get; set; }
		/// <summary>Places the view; called when the view appears.</summary>
		public Action UpdateFrame { get; set; }
		/// <summary>The annotation the input is for (from Scene.CreateAnnotation).</summary>
		public Annotation TempAnnotation { get; set; }
		/// <summary>False when an existing note is edited.</summary>
		public bool IsNewNote { get; set; } = true;
		/// <summary>True for drawing (the canvas covers the screen height).</summary>
		public bool IsFullScreenY { get; set; }
		/// <summary>The note's text field.</summary>
		public UITextField TextView { get; } = new UITextField();

		public override void LoadView()
		{
			View = new UIView(UIScreen.MainScreen.Bounds);
			View.AddSubview(TextView);
		}
		public override void ViewDidAppear(bool animated) { base.ViewDidAppear(animated); UpdateFrame?.Invoke(); }

		/// <summary>The user draws one stroke through the points.</summary>
		public void AddStroke(params CGPoint[] points) { if (points != null && points.Length > 0) strokes.Add(points); }

		/// <summary>The user saves: a drawing (Draw annotation) sends its strokes (Type 2), a note its text (Type 0).</summary>
		public void Save() => Save(TextView.Text);
		public void Save(string content)
		{
			var ann = TempAnnotation;
			bool draw = ann?.Type == CFAnnotationType.Draw;
			if (ann != null && !draw) ann.Content = content ?? "";
			var data = Data(draw ? 2 : 0);
			data["Content"] = new NSString(draw ? "" : content ?? "");
			if (draw)
			{
				var lines = new NSMutableArray();
				foreach (var s in strokes)
				{
					var line = new NSMutableArray();
					foreach (var p in s) line.Add(new NSString(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{{0}, {1}}}", (double)p.X, (double)p.Y)));
					lines.Add(line);
				}
				data["mPoints"] = lines;
			}
			Finish(data);
		}
		/// <summary>The user deletes the note: Type 1, the annotation leaves the scene.</summary>
		public void Delete()
		{
			if (TempAnnotation != null) Scene?.RemoveAnnotation(TempAnnotation);
			var data = Data(1);
			data["Content"] = new NSString(TempAnnotation?.Content ?? "");
			Finish(data);
		}
		/// <summary>The user cancels: a new annotation is dropped, nothing is saved.</summary>
		public void Cancel()
		{
			if (IsNewNote && TempAnnotation != null) Scene?.RemoveAnnotation(TempAnnotation);
			Close();
		}

		NSMutableDictionary Data(int type)
		{
			int page = TempAnnotation?.Page ?? Math.Max(0, Scene?.CurrentPage ?? 0);
			var d = new NSMutableDictionary();
			d["Type"] = NSNumber.FromInt32(type);
			d["Title"] = new NSString(TempAnnotation?.Text ?? "");
			d["CurrentPage"] = NSNumber.FromInt32(page);
			d["page"] = NSNumber.FromInt32(page);
			d["HtmlNumber"] = NSNumber.FromInt32(page);
			return d;
		}
		void Finish(NSMutableDictionary data)
		{
			Scene?.SaveAnnData(data);
			Close();
		}
		void Close()
		{
			strokes.Clear();
			if (IsViewLoaded) View.RemoveFromSuperview();
			RemoveFromParentViewController();
		}
	}
}

namespace Widgets
{
	/// <summary>The drawing canvas (one for the app): keeps the queue of drawn lines and writes it to a file.</summary>
	public class HalloDrawView : UIView
	{
		static readonly HalloDrawView instance = new HalloDrawView();
		readonly List<string> lines = new List<string>();
		public static HalloDrawView getInstance() => instance;

		/// <summary>Adds a drawing (its strokes as property-list text) to the queue.</summary>
		public void updateLinesQueueWithCutStatus(string linesText) { if (!string.IsNullOrEmpty(linesText)) lock (lines) lines.Add(linesText); }
		public void ResetDefaultWidthAlpha() { }
		/// <summary>Appends the queued drawings to the file, one a line, and empties the queue.</summary>
		public void SaveToFile(NSUrl url)
		{
			string[] all;
			lock (lines) { all = lines.ToArray(); lines.Clear(); }
			var path = url.Path;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)) ?? ".");
			File.AppendAllLines(path, all);
		}
	}
}
