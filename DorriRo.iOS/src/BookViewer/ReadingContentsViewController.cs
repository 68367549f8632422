using System;
using System.CodeDom.Compiler;
using Foundation;
using UIKit;
using PrivoVan.iOS;
using DorriRo.iOS.Constants;
using DorriRo.Localization;

namespace DorriRo.iOS.BookViewer
{	
	public enum GenerateOutline
	{
		NONE,
		PROCESSING,
		COMPLETE,
	}

	public interface ICatalogDelegate
	{
		void Back();
		NSMutableDictionary GetOutline(NSMutableArray outlines, GenerateOutline status, NSIndexPath indexPath);
		String GetCurrentCatalogTitle();
		PrivovanDocType GetDocType();
		NSMutableArray GenerateOutline();
		void DeleteOutline();
		void DidSelectPage(NSMutableDictionary dic);
		void SetCurrentProgress(NSMutableDictionary dic);
		void DismissReadingContents();
		void StopGeneratingOutline();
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
		public ReadingCatalogViewController catalogViewController;
		public ReadingBookmarkViewController bookmarkViewController;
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
				catalogViewController = new ReadingCatalogViewController ();
				catalogViewController.TabBarItem = new UITabBarItem(
					LocaleManager.Instance["Localized_ReadingContent_Catalog_Title"],
					DorriRo.UIHelper.ImageFactory.Instance.GetImage("content/outline"), 
					CATALOG_TAG);
				UINavigationController catalogNavigationController = new UINavigationController { NavigationBarHidden = true, TabBarItem = catalogViewController.TabBarItem };
				catalogViewController.catalogDelegate = this;
				catalogNavigationController.ViewControllers = new UIViewController[]{ catalogViewController };
				this.tabBarController.AddChildViewController (catalogNavigationController);
			}
			if (bookmarkViewController == null) {
				bookmarkViewController = new ReadingBookmarkViewController ();
				bookmarkViewController.TabBarItem = new UITabBarItem (
					LocaleManager.Instance["Localized_ReadingContent_Bookmarks_Title"],
					DorriRo.UIHelper.ImageFactory.Instance.GetImage ("content/bookmark"),
					BOOKMARK_TAG);
				UINavigationController bookmarkNavigationController = new UINavigationController { NavigationBarHidden = true, TabBarItem = bookmarkViewController.TabBarItem };
				bookmarkViewController.bookmarkDelegate = this;
				bookmarkNavigationController.ViewControllers = new UIViewController[]{ bookmarkViewController };
				this.tabBarController.AddChildViewController (bookmarkNavigationController);
			}
			if (annViewController == null) {
				annViewController = new UINavigationController ();
				annViewController.TabBarItem = new UITabBarItem (
					LocaleManager.Instance["Localized_ReadingContent_Annot_Title"],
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
			tabBarController.SelectedIndex = 2;
		}

		[Export ("ShowBookmarkView:")]
		private void ShowBookmarkView(UIButton sender)
		{
			tabBarController.SelectedIndex = 1;
		}

		[Export ("ShowCatalogView:")]
		private void ShowCatalogView(UIButton sender)
		{
			tabBarController.SelectedIndex = 0;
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

		public NSMutableArray GenerateOutline()
		{
			if (contentDelegate != null) {
				contentDelegate.GenerateOutline ();
			}
			return contentDelegate != null ? contentDelegate.GetOutline () : new NSMutableArray ();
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
