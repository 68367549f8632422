// Stands in for the PrivoVan engine's PrivoVanScene (001 src/PrivoVanScene.cs) with the members 002 calls on it.
// A book is a UTF-8 text file, one page a line. The scene keeps the current page, bookmarks, the catalogue,
// annotations, the selection and search hits, all computed from those lines, and reports to its delegate on the
// main thread as the engine does. Stand-in extras (no counterpart in 001/002) are marked "stand-in".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Foundation;
using CoreGraphics;
using UIKit;

namespace PrivoVan.iOS
{
	/// <summary>The open book's identity (Scene.BookInfo).</summary>
	public class PrivoVanBookInfo : NSObject
	{
		public string BookPath { get; set; }
		public string BookName { get; set; }
	}

	/// <summary>The document behind the scene (Scene.GetDocument()). Chapters are the catalogue's chapters.</summary>
	public class PrivoVanDocument : NSObject
	{
		readonly PrivoVanScene scene;
		internal PrivoVanDocument(PrivoVanScene scene) { this.scene = scene; }
		public PrivovanDocType DocumentType => scene.DocType;
		/// <summary>0-based chapter holding the current page.</summary>
		public int CurrentChapterIndex => scene.ChapterOf(scene.CurrentPage);
		/// <summary>0-based page: in its chapter for Apabi, UmdBook and Wisdomcor; in the book otherwise.</summary>
		public int CurrentPageIndex => scene.ChapterDocument ? scene.CurrentPage - scene.ChapterStarts()[CurrentChapterIndex] : scene.CurrentPage;
		public int GetChapterPageCountWithApabiDocument(int chapter)
		{
			var starts = scene.ChapterStarts();
			if (chapter < 0 || chapter >= starts.Count) return 0;
			return (chapter + 1 < starts.Count ? starts[chapter + 1] : scene.PageCount) - starts[chapter];
		}
	}

	public class PrivoVanScene : NSObject, IPrivoVanSceneDelegate
	{
		const int ChapterPages = 10; // a chapter every 10 pages when a chapter book has no "#" headings
		readonly object gate = new object();
		string[] pages = new string[0];
		int current = -1;
		readonly HashSet<int> visited = new HashSet<int>();
		readonly List<NSMutableDictionary> bookmarks = new List<NSMutableDictionary>();
		readonly List<Annotation> annotations = new List<Annotation>();
		NSMutableArray outline;
		int selStart = -1, selLength;
		bool fixedFlow = true, opened, closed;
		UIViewController responder;

		public PrivoVanScene(string bookPath)
		{
			BookInfo = new PrivoVanBookInfo { BookPath = bookPath, BookName = Path.GetFileNameWithoutExtension(bookPath ?? "") };
			DocType = (Path.GetExtension(bookPath ?? "").ToLowerInvariant()) switch
			{
				".epub" => PrivovanDocType.Epub,
				".umd" => PrivovanDocType.UmdBook,
				".cebx" or ".ceb" or ".apabi" => PrivovanDocType.Apabi,
				_ => PrivovanDocType.EBK3,
			};
			View = new PrivoVanView();
		}

		/// <summary>stand-in: the engine's way to open a book file into a scene; call BeforeOpenBook() next to load it.</summary>
		public static PrivoVanScene Open(string bookPath) => new PrivoVanScene(bookPath);

		#region book
		public PrivoVanBookInfo BookInfo { get; }
		public PrivovanDocType DocType { get; set; }
		public string ErrorContent { get; private set; } = "";
		public bool IsOpenDocFail { get; private set; }
		/// <summary>stand-in: true once the book is loaded, until it is closed.</summary>
		public bool IsOpen { get { lock (gate) return opened && !closed; } }
		public string ListenMusic_storage { get; set; }
		/// <summary>stand-in: the page view (002 puts it in the reader's view; SetPrivoVanViewFrame sets its frame).</summary>
		public PrivoVanView View { get; }
		/// <summary>stand-in: the pages (lines) of the book.</summary>
		public string[] Pages { get { lock (gate) return (string[])pages.Clone(); } }
		public int PageCount { get { lock (gate) return pages.Length; } }
		/// <summary>stand-in: 0-based current page, -1 when the book has no page.</summary>
		public int CurrentPage { get { lock (gate) return current; } }
		/// <summary>Share of the pages shown so far, 0-100.</summary>
		public int RecommendRate { get { lock (gate) return pages.Length == 0 ? 0 : visited.Count * 100 / pages.Length; } }

		/// <summary>Loads the book file: 0 on success; 1 (missing) or 2 (unreadable) with ErrorContent and IsOpenDocFail set.</summary>
		public int BeforeOpenBook()
		{
			string path = BookInfo.BookPath;
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) return Fail(1, "Book file not found: " + path);
			string[] lines;
			try { lines = File.ReadAllLines(path); }
			catch (Exception e) { return Fail(2, "Book file cannot be read: " + e.Message); }
			lock (gate)
			{
				pages = lines; opened = true; closed = false; IsOpenDocFail = false; ErrorContent = "";
				current = pages.Length > 0 ? 0 : -1;
				if (current >= 0) visited.Add(current);
				bookmarks.Clear();
				bookmarks.AddRange(ReadBookmarks());
			}
			return 0;
		}

		int Fail(int code, string message)
		{
			lock (gate) { IsOpenDocFail = true; ErrorContent = message; opened = false; }
			return code;
		}

		public PrivoVanDocument GetDocument() => new PrivoVanDocument(this);

		/// <summary>Ends the scene: writes the bookmarks. Once only.</summary>
		public void CloseBook(int reason)
		{
			lock (gate) { if (closed) return; closed = true; }
			BookMarkFlush();
		}
		#endregion

		#region delegate, responder, view
		[Export("setDelegate:")] public NSObject WeakDelegate { get; set; }
		public PrivoVanSceneDelegate Delegate { get => WeakDelegate as PrivoVanSceneDelegate; set => WeakDelegate = value; }
		[Export("setResponder:")] public void SetResponder(UIViewController responder) { lock (gate) this.responder = responder; }
		[Export("setPrivoVanViewFrame:")] public void SetPrivoVanViewFrame(CGRect frame) => View.Frame = frame;
		[Export("updateView")] public void UpdateView() { }
		/// <summary>Lays the pages out again (same pages, same current page).</summary>
		public void ReloadLayout() => UpdateView();

		/// <summary>Calls the delegate on the main thread (inline there, else waits for it).</summary>
		void Notify(Action<PrivoVanSceneDelegate> call)
		{
			var d = Delegate;
			if (d != null) d.InvokeOnMainThread(() => call(d));
		}
		/// <summary>Queues a delegate call on the main thread (catalogue progress, which may run while the main thread waits).</summary>
		void Post(Action<PrivoVanSceneDelegate> call)
		{
			var d = Delegate;
			if (d != null) d.BeginInvokeOnMainThread(() => call(d));
		}

		/// <summary>Calls the responder's method exported as the selector, on the main thread; false if it has none.</summary>
		bool CallResponder(string selector, NSObject sender)
		{
			UIViewController r;
			lock (gate) r = responder;
			var m = r?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(x => x.GetCustomAttributes<ExportAttribute>().Any(e => e.Selector == selector));
			if (m == null) return false;
			r.InvokeOnMainThread(() =>
			{
				try { m.Invoke(r, m.GetParameters().Length == 1 ? new object[] { sender } : null); }
				catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			});
			return true;
		}

		// The page view's gestures, as the user makes them (the scene is its view's delegate).
		[Export("singleTap:")] public void SingleTap(CGPoint pt) => Notify(d => d.SingleTap(pt));
		/// <summary>A horizontal swipe: count &gt; 0 turns forward count pages, count &lt; 0 back.</summary>
		[Export("touchMovingHorizontal:withPoints:")]
		public void TouchMovingHorizontal(nint count, NSMutableArray array)
		{
			if (count != 0) GotoPage(CurrentPage + (int)count);
		}
		#endregion

		#region pages and progress
		/// <summary>Moves to the page (clamped); on a change clears the selection and calls DidTurnPage.</summary>
		bool GotoPage(int page)
		{
			lock (gate)
			{
				if (pages.Length == 0) return false;
				page = Math.Clamp(page, 0, pages.Length - 1);
				if (page == current) return false;
				current = page; visited.Add(page); selStart = -1; selLength = 0;
			}
			Notify(d => d.DidTurnPage());
			return true;
		}

		/// <summary>A position: "page" (0-based, -1 for none), "percent" (0-100, (page+1)/length*100), "length" (page count); NSNumbers.</summary>
		NSMutableDictionary Position(int page)
		{
			int n = PageCount;
			var d = new NSMutableDictionary();
			d["page"] = NSNumber.FromInt32(n == 0 ? -1 : page);
			d["percent"] = NSNumber.FromDouble(n == 0 ? 0 : (page + 1) * 100.0 / n);
			d["length"] = NSNumber.FromInt32(n);
			return d;
		}

		public NSMutableDictionary GetReadingProgress() => Position(CurrentPage);
		/// <summary>The same pages in both layouts, so the same as GetReadingProgress.</summary>
		public NSMutableDictionary GetReadingProgressWithPageMode() => GetReadingProgress();

		/// <summary>Jumps to a share of the book, 0..1: page round(percent * length) - 1.</summary>
		public void JumpToPercent(float percent) => GotoPage((int)Math.Round(percent * PageCount) - 1);
		public void JumpToPageIndex(int index) => GotoPage(index);

		/// <summary>Goes to a position dictionary: its "page", else its "percent" (0-100).</summary>
		[Export("gotoPosition:")]
		public void GotoPosition(NSMutableDictionary pos)
		{
			int? page = Number(pos, "page");
			if (page.HasValue) GotoPage(page.Value);
			else if (pos?["percent"] != null) JumpToPercent((float)(Double(pos["percent"]) / 100));
		}

		static double Double(NSObject o) => o is NSNumber num ? num.DoubleValue : double.TryParse(o?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
		static int? Number(NSDictionary d, string key) => d?[key] is NSObject o ? (int)Double(o) : (int?)null;

		/// <summary>Fixed (true, the default) or flow layout, same pages either way. A book with no page cannot be laid out
		/// again: the switch then fails, the value stays, and the delegate hears ChangedStrategy.</summary>
		public bool FixedFlow
		{
			get { lock (gate) return fixedFlow; }
			set
			{
				bool failed;
				lock (gate) { failed = value != fixedFlow && (!opened || closed || pages.Length == 0); if (!failed) fixedFlow = value; }
				if (failed) Notify(d => d.ChangedStrategy());
			}
		}
		#endregion

		#region bookmarks
		// A bookmark is a position dictionary plus "metaContent", its title.
		string BookmarkFile => BookInfo.BookPath + ".bookmarks";

		public NSMutableArray GetAllBookmarks()
		{
			var a = new NSMutableArray();
			lock (gate) foreach (var b in bookmarks) a.Add(b);
			return a;
		}
		NSMutableDictionary CurrentBookmark() { lock (gate) return bookmarks.FirstOrDefault(b => Number(b, "page") == current); }
		public bool GetCurrentHasBookmark() => CurrentBookmark() != null;
		/// <summary>The current page's bookmark title, else "" (002 shows it as the title to edit).</summary>
		public string IsBookMark => CurrentBookmark()?["metaContent"]?.ToString() ?? "";

		/// <summary>Bookmarks the current page with the title (retitles its bookmark if it has one); null with no page.</summary>
		public NSMutableDictionary BookMakeWithTitle(string title)
		{
			lock (gate)
			{
				if (current < 0) return null;
				var b = CurrentBookmark();
				if (b == null)
				{
					b = Position(current);
					bookmarks.Add(b);
					bookmarks.Sort((x, y) => (Number(x, "page") ?? 0).CompareTo(Number(y, "page") ?? 0));
				}
				b["metaContent"] = new NSString(title ?? "");
				return b;
			}
		}
		[Export("editingBookMarkOldTitle:withIndex:")]
		public void EditingBookMarkOldTitle(string oldTitle, nint nIndex)
		{
			lock (gate) if (nIndex >= 0 && nIndex < bookmarks.Count) bookmarks[(int)nIndex]["metaContent"] = new NSString(oldTitle ?? "");
		}
		[Export("deleteBookMark:")]
		public void DeleteBookMark(nint index) { lock (gate) if (index >= 0 && index < bookmarks.Count) bookmarks.RemoveAt((int)index); }

		/// <summary>Writes the bookmarks to "&lt;book&gt;.bookmarks" (a line "page TAB title" each); read back on open.</summary>
		public void BookMarkFlush()
		{
			string[] lines;
			lock (gate) { if (!opened) return; lines = bookmarks.Select(b => Number(b, "page") + "\t" + b["metaContent"]).ToArray(); }
			try { File.WriteAllLines(BookmarkFile, lines); } catch (Exception e) { Console.Error.WriteLine("PrivoVan: bookmarks not written: " + e.Message); }
		}
		List<NSMutableDictionary> ReadBookmarks()
		{
			var list = new List<NSMutableDictionary>();
			try
			{
				if (!File.Exists(BookmarkFile)) return list;
				foreach (var line in File.ReadAllLines(BookmarkFile))
				{
					var parts = line.Split('\t', 2);
					if (parts.Length < 2 || !int.TryParse(parts[0], out int p) || p < 0 || p >= pages.Length) continue;
					var b = Position(p);
					b["metaContent"] = new NSString(parts[1]);
					list.Add(b);
				}
			}
			catch (Exception e) { Console.Error.WriteLine("PrivoVan: bookmarks not read: " + e.Message); }
			return list;
		}
		#endregion

		#region catalogue
		/// <summary>Apabi, UmdBook and Wisdomcor are read by chapter; EBK3 and Epub by page.</summary>
		internal bool ChapterDocument => DocType == PrivovanDocType.Apabi || DocType == PrivovanDocType.UmdBook || DocType == PrivovanDocType.Wisdomcor;

		/// <summary>First pages of the chapters: pages starting with "#" (and page 0), else every 10 pages.</summary>
		internal List<int> ChapterStarts()
		{
			var p = Pages;
			var starts = Enumerable.Range(0, p.Length).Where(i => p[i].TrimStart().StartsWith("#")).ToList();
			if (starts.Count == 0) starts = Enumerable.Range(0, (p.Length + ChapterPages - 1) / ChapterPages).Select(i => i * ChapterPages).ToList();
			if (starts.Count == 0 || starts[0] != 0) starts.Insert(0, 0);
			return starts;
		}
		internal int ChapterOf(int page) { var s = ChapterStarts(); int i = s.FindLastIndex(x => x <= page); return Math.Max(0, i); }

		static string Title(string line, int page)
		{
			string t = line.Trim().TrimStart('#').Trim();
			if (t.Length == 0) t = "Page " + (page + 1);
			return t.Length > 30 ? t.Substring(0, 30) : t;
		}

		/// <summary>The catalogue: a position dictionary plus "title" per row. EBK3 and Epub: one row a page (the row is the
		/// page index); chapter books: one row a chapter. Builds it here (reporting progress) unless already built.</summary>
		public NSMutableArray GenerateOutline()
		{
			lock (gate) if (outline != null) return outline;
			return Build();
		}

		NSMutableArray Build()
		{
			var p = Pages;
			var rows = ChapterDocument ? ChapterStarts() : Enumerable.Range(0, p.Length).ToList();
			var result = new NSMutableArray();
			int lastReported = -1;
			for (int i = 0; i < rows.Count; i++)
			{
				var e = Position(rows[i]);
				e["title"] = new NSString(Title(p[rows[i]], rows[i]));
				result.Add(e);
				int pct = (i + 1) * 100 / rows.Count;
				if (pct / 10 != lastReported / 10 || pct == 100) { lastReported = pct; Post(d => d.ProcessingCatalog(pct)); }
			}
			lock (gate) outline = result;
			Post(d => d.CompletedCatalog());
			return result;
		}

		[Export("cancelGenerateCatalog")] public void CancelGenerateCatalog() { }
		[Export("deleteCatalog")] public void DeleteCatalog() { lock (gate) { outline = null; } }
		public void ClearOutline() => DeleteCatalog();

		/// <summary>The catalogue row holding the current page.</summary>
		public nuint GetCurrentReadingCatalogRow()
		{
			int page = Math.Max(0, CurrentPage);
			return (nuint)(ChapterDocument ? ChapterOf(page) : page);
		}
		#endregion

		#region selection, copy, annotations, menu
		/// <summary>stand-in: selects text of the current page (a long press and drag); false if out of range.</summary>
		public bool SelectText(int start, int length)
		{
			lock (gate)
			{
				if (current < 0 || start < 0 || length <= 0 || start + length > pages[current].Length) return false;
				selStart = start; selLength = length; return true;
			}
		}
		public void SelectAll() { lock (gate) if (current >= 0) { selStart = 0; selLength = pages[current].Length; } }
		/// <summary>The selected text of the current page, "" when nothing is selected.</summary>
		public string SelectedText { get { lock (gate) return selStart < 0 ? "" : pages[current].Substring(selStart, selLength); } }

		/// <summary>Annotates the selection (nothing selected: the page start, empty text); the selection is cleared.</summary>
		public Annotation CreateAnnotation(CFAnnotationType type)
		{
			lock (gate)
			{
				if (current < 0) return null;
				var a = new Annotation { Type = type, Page = current, Start = Math.Max(0, selStart), Text = selStart < 0 ? "" : pages[current].Substring(selStart, selLength) };
				annotations.Add(a);
				selStart = -1; selLength = 0;
				return a;
			}
		}
		/// <summary>stand-in: every annotation made, in order.</summary>
		public Annotation[] Annotations { get { lock (gate) return annotations.ToArray(); } }

		/// <summary>The current page's annotations that the selection touches (an NSMutableArray of Annotation).</summary>
		public NSObject GetSelectedAnnotations()
		{
			var a = new NSMutableArray();
			lock (gate)
				if (selStart >= 0)
					foreach (var x in annotations.Where(x => x.Page == current && x.Start < selStart + selLength && selStart < x.Start + Math.Max(1, x.Text.Length))) a.Add(x);
			return a;
		}
		public CFAnnotationType GetAnnotationUpdateType(Annotation annotation) => annotation?.Type ?? CFAnnotationType.Note;

		/// <summary>Hands a finished annotation to the delegate's "saveAnnData:" export (keys Type: 0 note, 2 drawing,
		/// 1 delete; Content, Title, CurrentPage, page, HtmlNumber, mPoints). Used by HandWriteViewController.</summary>
		public void SaveAnnData(NSMutableDictionary data)
		{
			var d = WeakDelegate;
			var m = d?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(x => x.GetCustomAttributes<ExportAttribute>().Any(e => e.Selector == "saveAnnData:"));
			if (m != null) d.InvokeOnMainThread(() =>
			{
				try { m.Invoke(d, new object[] { data }); }
				catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			});
		}
		internal void RemoveAnnotation(Annotation a) { lock (gate) annotations.Remove(a); }

		// The selection menu's items: each calls the responder's method with the same selector, as the engine's menu
		// does; without such a method the engine does the job itself.
		[Export("copyTextMenuItem:")]
		public void CopyTextMenuItem(NSObject sender)
		{
			if (SelectedText.Length > 0) UIPasteboard.General.String = SelectedText;
			CallResponder("copyTextMenuItem:", sender);
		}
		[Export("selectAllTextItem:")] public void SelectAllTextItem(NSObject sender) { if (!CallResponder("selectAllTextItem:", sender)) SelectAll(); }
		[Export("noteMenuItem:")] public void NoteMenuItem(NSObject sender) { if (!CallResponder("noteMenuItem:", sender)) CreateAnnotation(CFAnnotationType.Note); }
		[Export("drawMenuItem:")] public void DrawMenuItem(NSObject sender) { if (!CallResponder("drawMenuItem:", sender)) CreateAnnotation(CFAnnotationType.Draw); }
		[Export("underlineMenuItem:")] public void UnderlineMenuItem(NSObject sender) { if (!CallResponder("underlineMenuItem:", sender)) CreateAnnotation(CFAnnotationType.Underline); }
		[Export("highlightMenuItem:")] public void HighlightMenuItem(NSObject sender) { if (!CallResponder("highlightMenuItem:", sender)) CreateAnnotation(CFAnnotationType.Underline); }
		[Export("crosslineMenuItem:")] public void CrosslineMenuItem(NSObject sender) { if (!CallResponder("crosslineMenuItem:", sender)) CreateAnnotation(CFAnnotationType.Delete); }
		[Export("annMenuItem:")] public void AnnMenuItem(NSObject sender) => CallResponder("annMenuItem:", sender);
		[Export("backMainMenuItem:")] public void BackMainMenuItem(NSObject sender) { if (!CallResponder("backMainMenuItem:", sender)) BookMarkFlush(); }
		#endregion

		#region search
		NSMutableArray results = new NSMutableArray();
		/// <summary>stand-in: the keyword BeginSearch looks for (set by the search view).</summary>
		public string SearchKeyword { get; set; } = "";
		/// <summary>The hits of the last search: a position dictionary plus "keyword", "offset" (in the page) and "text" (the words around it).</summary>
		public NSMutableArray ResultArray { get { lock (gate) return results; } }
		/// <summary>stand-in: the hit last gone to, the hit MarkResult marked.</summary>
		public NSMutableDictionary CurrentSearchResult { get; private set; }
		public NSMutableDictionary MarkedResult { get; private set; }

		/// <summary>Finds every (case-insensitive) match of SearchKeyword into a new ResultArray.</summary>
		public void BeginSearch()
		{
			string key = SearchKeyword ?? "";
			var found = new NSMutableArray();
			lock (gate)
			{
				for (int p = 0; key.Length > 0 && p < pages.Length; p++)
					for (int i = pages[p].IndexOf(key, StringComparison.OrdinalIgnoreCase); i >= 0; i = pages[p].IndexOf(key, i + key.Length, StringComparison.OrdinalIgnoreCase))
					{
						var hit = Position(p);
						hit["keyword"] = new NSString(key);
						hit["offset"] = NSNumber.FromInt32(i);
						int from = Math.Max(0, i - 20), to = Math.Min(pages[p].Length, i + key.Length + 20);
						hit["text"] = new NSString(pages[p].Substring(from, to - from));
						found.Add(hit);
					}
				results = found;
				CurrentSearchResult = null; MarkedResult = null;
			}
		}
		/// <summary>Goes on finding matches after BeginSearch's first batch; BeginSearch finds them all, so none are left.</summary>
		public void LoopFindMatchesFromCallback(PrivoVanSceneDelegate callback) { }

		/// <summary>Goes to the hit's page; with highlight the hit is marked at once.</summary>
		public void GotoSearchPosition(NSMutableDictionary pos, bool highlight = false)
		{
			CurrentSearchResult = pos;
			GotoPosition(pos);
			if (highlight) MarkResult();
		}
		/// <summary>Marks the hits of the current page (no page is drawn here, so nothing to mark).</summary>
		public void UpdateSearch() { }
		/// <summary>Marks the current hit and selects its text (so copy takes it).</summary>
		public void MarkResult()
		{
			var hit = CurrentSearchResult;
			MarkedResult = hit;
			if (hit != null && Number(hit, "page") == CurrentPage) SelectText(Number(hit, "offset") ?? 0, hit["keyword"]?.ToString().Length ?? 0);
		}
		public void StopSearch() { }
		public void SetIsLand(bool isLand) { }
		/// <summary>The search view's cancel button: stops and takes the marks away.</summary>
		public void ClickCancelSearhingbutton()
		{
			StopSearch();
			lock (gate) { MarkedResult = null; CurrentSearchResult = null; }
		}
		#endregion
	}
}
