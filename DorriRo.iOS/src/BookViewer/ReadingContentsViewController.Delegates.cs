/*
 * Wires the scene into the contents view and answers the callbacks of its outline and bookmark
 * tabs. Setting Scene builds the tabs, picks the starting one and pushes the scene, the delegate's
 * outline and the bookmarks into them; the other members forward to the scene or to
 * contentDelegate, with empty fallbacks.
 */
using System;
using Foundation;
using UIKit;
using CoreGraphics;
using PrivoVan.iOS;

namespace DorriRo.iOS.BookViewer
{
	public partial class ReadingContentsViewController
	{
		PrivoVanScene scene;

		// The tab to open on: NavTypeViewController.NavTypeCatalog or NavTypeBookmark.
		public int NavType { get; set; }

		/// <summary>
		/// Set after contentDelegate and NavType: builds the tabs, selects the NavType one and gives the catalogue and the
		/// bookmarks the scene and its lists.
		/// </summary>
		public PrivoVanScene Scene
		{
			get { return scene; }
			set {
				scene = value;
				InitViewController ();
				// Only NavTypeBookmark opens the second tab; any other NavType value opens the
				// outline tab.
				tabBarController.SelectedIndex = NavType == NavTypeViewController.NavTypeBookmark ? 1 : 0;
				// This is set before outlinesArray or tableView is touched, because the outline
				// tab's setter creates both when they are missing.
				catalogViewController.Scene = value;
				NSMutableArray outlines = contentDelegate != null ? contentDelegate.GetOutline () : null;
				// Outlines are copied only while the outline tab has none of its own in progress:
				// for example, 12 entries with status NONE become its list and mark it COMPLETE,
				// while any other status keeps its own list.
				if (outlines != null && outlines.Count > 0 && catalogViewController.currentGenerateOutlineStatus == BookViewer.GenerateOutline.NONE) {
					catalogViewController.outlinesArray = outlines;
					catalogViewController.currentGenerateOutlineStatus = BookViewer.GenerateOutline.COMPLETE;
				}
				catalogViewController.tableView.ReloadData ();
				bookmarkViewController.Scene = value;
				bookmarkViewController.DidModifyBookmarks (null);
			}
		}

		/// <summary>
		/// Draws the line under the tabs again.
		/// </summary>
		public void creatLine()
		{
			// The line is found by tag and reused, so repeated calls only resize it to the current
			// width.
			UIView line = View.ViewWithTag (BACKGROUND_TAG);
			if (line == null) {
				line = new UIView { Tag = BACKGROUND_TAG, BackgroundColor = UIColor.FromRGBA (0.8f, 0.8f, 0.8f, 1) };
				View.AddSubview (line);
			}
			line.Frame = new CGRect (0, 44, View.Frame.Width, 1);
		}

		public void ReloadData()
		{
			// Each part is refreshed only once it has been built, and notes only when the
			// annotation list is on top of its navigation stack.
			if (catalogViewController != null && catalogViewController.tableView != null)
				catalogViewController.tableView.ReloadData ();
			if (bookmarkViewController != null && bookmarkViewController.Scene != null)
				bookmarkViewController.DidModifyBookmarks (null);
			if (annViewController != null && annViewController.TopViewController is ReadingAnnotationViewController)
				((ReadingAnnotationViewController)annViewController.TopViewController).ReloadData ();
		}

		#region ICatalogDelegate, IBookmarkDelegate Members
		/// <summary>
		/// Goes to the outline entry of the row and returns the reading progress there.
		/// </summary>
		public NSMutableDictionary GetOutline(NSMutableArray outlines, GenerateOutline status, NSIndexPath indexPath)
		{
			// Returns null for a missing list or a row outside it.
			if (outlines == null || indexPath.Row < 0 || (nuint)indexPath.Row >= outlines.Count)
				return null;
			NSMutableDictionary outline = outlines.GetItem<NSMutableDictionary> ((nuint)indexPath.Row);
			if (scene == null)
				return outline;
			// A missing or non-numeric "page" reads as 0 through GetInt, so the jump then goes to
			// page index 0.
			scene.JumpToPageIndex (outline.GetInt ("page"));
			return scene.GetReadingProgress ();
		}

		public String GetCurrentCatalogTitle()
		{
			return contentDelegate != null ? contentDelegate.GetCurrentCatalogTitle () : "";
		}

		public PrivovanDocType GetDocType()
		{
			return scene != null ? scene.DocType : docType;
		}

		public NSMutableArray GetBookmarks()
		{
			return contentDelegate != null ? contentDelegate.GetBookmarks () : new NSMutableArray ();
		}

		public void SetCurrentProgress(NSMutableDictionary dic)
		{
			if (contentDelegate != null && dic != null) {
				contentDelegate.DidSelectPage (dic);
			}
		}

		public void DismissReadingContents()
		{
			Dismiss ();
		}

		public void StopGeneratingOutline()
		{
			if (scene != null) {
				scene.CancelGenerateCatalog ();
			}
			// The status is reset even without a scene, so the next Scene assignment can load
			// outlines again through the NONE check.
			catalogViewController.currentGenerateOutlineStatus = BookViewer.GenerateOutline.NONE;
		}
		#endregion
	}
}
