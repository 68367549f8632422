/*
 * Shows a book's bookmarks in a table and passes deletion, selection and title edits to an
 * IBookmarkDelegate. The nested data source and table delegate keep a reference back to the
 * controller and index bookmarksArray by row number. Each entry is a dictionary whose
 * "metaContent" key holds the title. ActionEdit toggles the table's edit mode, and that mode
 * decides whether tapping a row opens the bookmark or starts a title edit. RefreshData reloads the
 * table on the main thread.
 */
using System;
using UIKit;
using Foundation;
using CoreGraphics;

using DorriRo;
using DorriRo.Database.Models;
using DorriRo.Localization;
using DorriRo.UploadBookProgress;

using PrivoVan.iOS;


namespace DorriRo.iOS.BookViewer
{
    /// <summary>
    /// Text field that carries the row it edits; TextFieldChanging reads nIndex to pick the
    /// matching entry in bookmarksArray.
    /// </summary>
    public class BookmarkTitle : UITextField
    {
        public int nIndex;
        public BookmarkTitle()
        { }
    }
    public class BookmarkNotificationMessage
    {
        /// <summary>
        /// MessagingCenter key that ReadingViewController sends after adding a bookmark, so that
        /// views listing bookmarks can refresh.
        /// </summary>
        public const string RefreshBookmark = "REFRESHBOOKMARK";
    }

    public partial class ReadingBookmarkViewController : UIViewController
    {
        /// <summary>
        /// Each item is an NSMutableDictionary with the title under "metaContent"; table row i is
        /// item i.
        /// </summary>
        public NSMutableArray bookmarksArray;
        public UITableView tableView;
        public PrivovanDocType docType;
        /// <summary>
        /// Null until assigned, and every forwarding call dereferences it, so it must be set before
        /// the table is used.
        /// </summary>
        public IBookmarkDelegate bookmarkDelegate = null;
        private int editingIndex;
        private string tempBookmarkTitle;

        #region - Constants -

        private const int EDIT_BUTTON_TAG = 2121;
        private const int BACK_BUTTON_TAG = 3131;
        #endregion

        public ReadingBookmarkViewController()
        {
        }

        /// <summary>
        /// Reloads each time the view comes on screen, so changes made elsewhere show up; tableView
        /// must already exist.
        /// </summary>
        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            this.tableView.ReloadData();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        public class CellTextFieldDelegate : UITextFieldDelegate
        {
            private ReadingBookmarkViewController bookmarkViewCon;

            public CellTextFieldDelegate(ReadingBookmarkViewController con)
            {
                bookmarkViewCon = con;
            }
        }

        public partial class BookmarkTableviewDatasource : UITableViewDataSource
        {
            private ReadingBookmarkViewController bookmarkViewCon;
            public BookmarkTableviewDatasource(ReadingBookmarkViewController con)
            {
                bookmarkViewCon = con;
            }

            /// <summary>
            /// Only deletion is handled here. The row index goes to the delegate, which owns the
            /// removal; nothing here removes the row from the table or from bookmarksArray.
            /// </summary>
            public override void CommitEditingStyle(UITableView tableView, UITableViewCellEditingStyle editingStyle, NSIndexPath indexPath)
            {
                if(editingStyle == UITableViewCellEditingStyle.Delete)
                {
                    bookmarkViewCon.bookmarkDelegate.DeleteBookmark((int)indexPath.Row);
                }
            }
        }

        public class BookmarkTableViewDelegate : UITableViewDelegate
        {
            private ReadingBookmarkViewController bookmarkViewCon;

            public BookmarkTableViewDelegate(ReadingBookmarkViewController con)
            {
                bookmarkViewCon = con;
            }

            public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
            {
                // The row index picks an entry from bookmarksArray, so the table must show
                // bookmarksArray in order. While the list is edited, the row's title is edited instead.
                if (tableView.Editing)
                {
                    bookmarkViewCon.bookmarkDelegate.EditingBookmarkOldTitle(bookmarkViewCon.bookmarksArray.GetItem<NSMutableDictionary>((nuint)indexPath.Row).GetString("metaContent"), (int)indexPath.Row);
                    return;
                }
                bookmarkViewCon.bookmarkDelegate.DidSelectBookmark(bookmarkViewCon.bookmarksArray.GetItem<NSMutableDictionary>((nuint)indexPath.Row));
            }
        }

        public override void DidReceiveMemoryWarning()
        {
            // Releases the view if it doesn't have a superview.
            base.DidReceiveMemoryWarning();
            // Release any cached data, images, etc that aren't in use.
        }

        #region - Selectors -


        /// <summary>
        /// Flips the table's edit mode with animation, then retitles the button tagged
        /// EDIT_BUTTON_TAG from the new state; the cast assumes that view is a UIButton.
        /// </summary>
        [Export("ActionEdit:")]
        private void ActionEdit(NSObject sender)
        {
            this.tableView.SetEditing(!(this.tableView.Editing), true);
            if (this.tableView.Editing == true)
                (View.ViewWithTag(EDIT_BUTTON_TAG) as UIButton).SetTitle(LocaleManager.Instance["Reading_Bookmarkxitz"], UIControlState.Normal);
            else
                (View.ViewWithTag(EDIT_BUTTON_TAG) as UIButton).SetTitle(LocaleManager.Instance["Nav_Disable_Editing"], UIControlState.Normal);
        }

        #region - Notification Events -

        /// <summary>
        /// Exported so it can serve as a notification selector; InvokeOnMainThread keeps the reload
        /// on the main thread whatever thread calls it.
        /// </summary>
        [Export("RefreshData")]
        private void RefreshData()
        {
            InvokeOnMainThread(() =>
            {
                this.tableView.ReloadData();
                ScrollToBottom();
            });
        }

        [Export("BackToPrevious")]
        private void BackToPrevious()
        {
            this.NavigationController.PopViewController(true);
        }

        #endregion

        /// <summary>
        /// Copies the field's current text into the title of the bookmark at nIndex, so the stored
        /// dictionary follows each keystroke; nIndex must lie within bookmarksArray.
        /// </summary>
        [Export("TextFieldChanging:")]
        private void TextFieldChanging(BookmarkTitle textField)
        {
            int i = textField.nIndex;
            NSMutableDictionary dict = bookmarksArray.GetItem<NSMutableDictionary>((nuint)i);
            dict["metaContent"] = new NSString(textField.Text);
        }

        #endregion

        private void ScrollToBottom()
        {
        }
    }
}
