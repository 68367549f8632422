using System;
using System.CodeDom.Compiler;
using Foundation;
using UIKit;
using PrivoVan.iOS;
using DorriRo.iOS.Constants;

namespace DorriRo.iOS.BookViewer
{	
	public enum GenerateOutline
	{
		GenerateOutline_NotYet,
		GenerateOutline_Processing,
		GenerateOutline_Exist,
	}

	public interface ICatalogDelegate
	{
		void Back();
		NSMutableArray GetOutline();
		String GetCurrentCatalogTitle();
		PrivovanDocType GetDocType();
		void GenerateOutline();
		void DeleteOutline();
		void DidSelectPage(NSMutableDictionary dic);
	}

	public interface IBookmarkDelegate
	{
		void Back();
		void DidSelectBookmark(NSMutableDictionary bookmarkDictionary);
		NSMutableArray GetBookmarks();
		void EditingBookmarkOldTitle(string oldTitle, int nIndex);
		void DeleteBookmark(int nIndex);
	}

	public interface IReadingContentsDelegate
	{
		void DeleteBookmark(int index);
		NSMutableArray GetBookmarks();
		NSMutableArray GetOutline();
		String GetCurrentCatalogTitle();
		void GenerateOutline();
		void DeleteOutline();
		void DidSelectPage(NSMutableDictionary dic);
		void DismissReadingContents();
		void EditingBookMarkOldTitle(string oldTitle, int nIndex);
		UIViewController GetAnnotationTableViewController();
	}

	[Register ("ReadingContentsViewController")]
	public partial class ReadingContentsViewController : UIViewController, ICatalogDelegate, IBookmarkDelegate
	{
		UIButton catalogButton;
		UIButton annButton;
		UIButton bookmarkButton;
		const int CATALOG_TAG = 20001;
		const int BOOKMARK_TAG = 20002;
		const int ANN_TAG = 20003;
		const int BACKGROUND_TAG = 20009;
		public PrivovanDocType docType;
		public IReadingContentsDelegate contentDelegate;

		public UITabBarController tabBarController;
		public UINavigationController catalogViewController;
		public UINavigationController bookmarkViewController;
		public UINavigationController annViewController;

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UIImageView bottomView { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UIImageView middleView { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UIImageView topView { get; set; }

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			InitViewController();
		}

		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
		}

		private void InitViewController()
		{
			docType = PrivovanDocType.EBK3;
			if (UIDevice.CurrentDevice.UserInterfaceIdiom == UIUserInterfaceIdiom.Pad) {
				InitViewForiPad ();
			} else {
				InitViewForiPhone ();
			}
		}

		private void InitViewForiPhone()
		{
			if (tabBarController == null) {
				tabBarController = new UITabBarController ();
				AddChildViewController (tabBarController);
			}
			if (catalogViewController == null) {
				catalogViewController = new UINavigationController();
				catalogViewController.TabBarItem = new UITabBarItem(
					"Localized_ReadingContent_Catalog_Title".ToString(),
					DorriRo.UIHelper.ImageFactory.Instance.GetImage("content/outline"), 
					CATALOG_TAG);
				catalogViewController.NavigationBarHidden = true;
				ContentCatalogueViewController contentCatalogueViewController = this.Storyboard.InstantiateViewController ("ContentCatalogueViewController") as ContentCatalogueViewController;
				catalogViewController.ViewControllers = new UIViewController[]{ contentCatalogueViewController };
				this.tabBarController.AddChildViewController (this.catalogViewController);
			}
			if (bookmarkViewController == null) {
				bookmarkViewController = new UINavigationController ();
				bookmarkViewController.TabBarItem = new UITabBarItem (
					"Localized_ReadingContent_Bookmarks_Title".ToString (),
					DorriRo.UIHelper.ImageFactory.Instance.GetImage ("content/bookmark"),
					BOOKMARK_TAG);
				bookmarkViewController.NavigationBarHidden = true;
				ContentBookmarkViewController contentBookmarkViewController = this.Storyboard.InstantiateViewController ("ContentBookmarkViewController") as ContentBookmarkViewController;
				bookmarkViewController.ViewControllers = new UIViewController[]{ contentBookmarkViewController };
				this.tabBarController.AddChildViewController (bookmarkViewController);
			}
			if (annViewController == null) {
				annViewController = new UINavigationController ();
				annViewController.TabBarItem = new UITabBarItem (
					"Localized_ReadingContent_Annot_Title".ToString (),
					DorriRo.UIHelper.ImageFactory.Instance.GetImage ("content/annotation"),
					ANN_TAG);
				annViewController.NavigationBarHidden = true;
				UIViewController contentAnnViewController = contentDelegate.GetAnnotationTableViewController();
				annViewController.ViewControllers = new UIViewController[]{ contentAnnViewController };
				this.tabBarController.AddChildViewController (annViewController);
			}
		}

		private void InitViewForiPad()
		{

		}
		[Export ("ShowAnnView:")]
		private void ShowAnnView(UIButton sender)
		{
			Dismiss ();
		}

		[Export ("ShowBookmarkView:")]
		private void ShowBookmarkView(UIButton sender)
		{
			Dismiss ();
		}

		[Export ("ShowCatalogView:")]
		private void ShowCatalogView(UIButton sender)
		{
			Dismiss ();
		}

		public void Back()
		{
			Dismiss ();			
		}

		[Export ("DismissAnnView")]
		private void DismissAnnView ()
		{
			Dismiss ();
		}

		#region ICatalogDelegate Members
		public void DidSelectBookmark(NSMutableDictionary bookmarkDictionary)
		{
			Dismiss ();
			if (contentDelegate != null) {
				contentDelegate.DidSelectPage (bookmarkDictionary);
			}
		}

		public void EditingBookmarkOldTitle(string oldTitle, int nIndex)
		{
			contentDelegate.EditingBookMarkOldTitle (oldTitle, nIndex);
		}

		public void DeleteBookmark(int nIndex)
		{
			contentDelegate.DeleteBookmark (nIndex);
		}

		public void GenerateOutline()
		{
			if (contentDelegate != null) {
				contentDelegate.GenerateOutline ();
			}
		}

		public void DeleteOutline()
		{
			if (contentDelegate != null) {
				contentDelegate.DeleteOutline ();
			}
		}

		public void DidSelectPage(NSMutableDictionary dic)
		{
			Dismiss ();
			if (contentDelegate != null) {
				contentDelegate.DidSelectPage (dic);
			}
		}
		#endregion

		[Export ("DidSelectAnnotationView")]
		private void DidSelectAnnotationView()
		{
			Dismiss ();
		}

		private void Dismiss()
		{
			if (this.contentDelegate != null) {
				this.contentDelegate.DismissReadingContents ();
			} else {
				this.DismissViewController (true, null);
			}
		}

		void ReleaseDesignerOutlets ()
		{
			if (bottomView != null) {
				bottomView.Dispose ();
				bottomView = null;
			}
			if (middleView != null) {
				middleView.Dispose ();
				middleView = null;
			}
			if (topView != null) {
				topView.Dispose ();
				topView = null;
			}
		}
	}
}
