/*
 * Supplies the table-based tabs of the contents view: the outline list, the bookmark list and the
 * note list. Each controller builds its UITableView, lazily or in its constructor, and gives it a
 * data source that reads the controller's array, so a tab shows new data only after that array is
 * replaced and the table reloaded. The outline and bookmark controllers take their rows from the
 * PrivoVan scene and the note controller from the database by book path; bookmarks also reload on
 * the RefreshBookmark message.
 */
using System;
using System.Collections.Generic;
using UIKit;
using Foundation;
using CoreGraphics;
using Xamarin.Forms;

using DorriRo.Database.Models;
using DorriRo.Localization;

using PrivoVan.iOS;

namespace DorriRo.iOS.BookViewer
{
    public partial class ReadingCatalogViewController
    {
        private PrivoVanScene scene;
        /// <summary>
        /// The row whose tool bar is open; -1 means none, so ToolBarIndexRow falls back to the
        /// reading position.
        /// </summary>
        private nint toolBarIndexRow = -1;
        private const int GENERATE_BUTTON_TAG = 2221;
        private const int CLEAR_BUTTON_TAG = 2222;
        private const int BACK_BUTTON_TAG = 3131;

        /// <summary>
        /// Setting the scene builds the table (rows are outlinesArray's "title"s), the outline buttons and Back.
        /// </summary>
        public PrivoVanScene Scene
        {
            get { return scene; }
            set
            {
                scene = value;
                // The data source indexes outlinesArray, so it must exist, even if empty, before
                // the table asks for rows.
                if (outlinesArray == null) outlinesArray = new NSMutableArray();
                // Builds the table and outline buttons if they are missing; it does not reload the
                // table, which the caller does.
                TableView();
            }
        }

        public override void LoadView()
        {
            View = new UIView(UIScreen.MainScreen.Bounds);
            // TableView() runs first because it is what creates generationButton and clearButton;
            // before that call they are still null.
            View.AddSubview(TableView());
            View.AddSubview(generationButton);
            View.AddSubview(clearButton);
            // Back sits at x 90, between the generate button (x 0 to 80) and the clear button at
            // the right edge.
            UIButton back = new UIButton(new CGRect(90, 0, 80, 44)) { Tag = BACK_BUTTON_TAG };
            back.TouchUpInside += delegate { Back(); };
            View.AddSubview(back);
        }

        public UITableView TableView()
        {
            if (tableView == null)
            {
                // The table starts 44 points down, under the row of buttons, and fills the rest of
                // the screen.
                tableView = new UITableView(new CGRect(0, 44, UIScreen.MainScreen.Bounds.Width, UIScreen.MainScreen.Bounds.Height - 44));
                tableView.DataSource = new CatalogTableviewDatasource(this);
                tableView.Delegate = new CatalogTableviewDelegate(this);
                generationButton = new UIButton(new CGRect(0, 0, 80, 44)) { Tag = GENERATE_BUTTON_TAG };
                generationButton.TouchUpInside += delegate { GenerateOutlines(); };
                clearButton = new UIButton(new CGRect(UIScreen.MainScreen.Bounds.Width - 80, 0, 80, 44)) { Tag = CLEAR_BUTTON_TAG };
                clearButton.TouchUpInside += delegate { ClearOutline(); };
            }
            return tableView;
        }

        public NSIndexPath CurrentIndexPath()
        {
            // Without a scene, the first row counts as current.
            nuint row = scene != null ? scene.GetCurrentReadingCatalogRow() : 0;
            return NSIndexPath.FromRowSection((nint)row, 0);
        }

        // The row whose tool bar is open, else the current row.
        public nint ToolBarIndexRow()
        {
            // For example, with no tool bar open (-1) and the reader in outline row 5, this
            // returns 5.
            return toolBarIndexRow >= 0 ? toolBarIndexRow : CurrentIndexPath().Row;
        }

        /// <summary>
        /// Opens the tool bar of the row, or closes it when it is already open there.
        /// </summary>
        public void ActionForToolBar(nint row)
        {
            // Toggles: calling with row 3 twice sets 3, then -1; the whole table reloads so both
            // the old and new rows redraw.
            toolBarIndexRow = toolBarIndexRow == row ? -1 : row;
            TableView().ReloadData();
        }

        public void ScrolltoCurrentIndexRow(nuint row)
        {
            this.ScrolltoRow();
        }

        public void ScrolltoCurrentIndexRow()
        {
            this.ScrolltoRow();
        }

        public partial class CatalogTableviewDatasource
        {
            public override nint RowsInSection(UITableView tableView, nint section)
            {
                // There are zero rows until outlines are assigned; after that the count is the
                // outline array's length.
                return catalogViewCon.outlinesArray != null ? (nint)catalogViewCon.outlinesArray.Count : 0;
            }

            public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
            {
                // Out-of-range rows give no cell, and cells are built fresh each time rather than
                // dequeued.
                if (indexPath.Row < 0 || indexPath.Row >= RowsInSection(tableView, 0)) return null;
                UITableViewCell cell = new UITableViewCell(UITableViewCellStyle.Default, "CatalogCell");
                // Each outline entry is a dictionary; a missing "title" leaves the label empty
                // because GetString then returns null.
                cell.TextLabel.Text = catalogViewCon.outlinesArray.GetItem<NSMutableDictionary>((nuint)indexPath.Row).GetString("title");
                return cell;
            }
        }
    }

    public partial class ReadingBookmarkViewController
    {
        /// <summary>
        /// Setting the scene builds the table (rows are bookmarksArray's "metaContent"s) and follows REFRESHBOOKMARK.
        /// </summary>
        public PrivoVanScene Scene { get; set; }

        public override void LoadView()
        {
            View = new UIView(UIScreen.MainScreen.Bounds);
            UIButton back = new UIButton(new CGRect(0, 0, 80, 44)) { Tag = BACK_BUTTON_TAG };
            // Back goes through bookmarkDelegate and does nothing when none is set.
            back.TouchUpInside += delegate { bookmarkDelegate?.Back(); };
            UIButton edit = new UIButton(new CGRect(UIScreen.MainScreen.Bounds.Width - 80, 0, 80, 44)) { Tag = EDIT_BUTTON_TAG };
            edit.SetTitle(LocaleManager.Instance["Nav_Disable_Editing"], UIControlState.Normal);
            edit.TouchUpInside += delegate { ActionEdit(edit); };
            View.AddSubview(back);
            View.AddSubview(edit);
            View.AddSubview(CreateTableView());
        }

        private UITableView CreateTableView()
        {
            if (tableView == null)
            {
                tableView = new UITableView(new CGRect(0, 44, UIScreen.MainScreen.Bounds.Width, UIScreen.MainScreen.Bounds.Height - 44));
                tableView.DataSource = new BookmarkTableviewDatasource(this);
                tableView.Delegate = new BookmarkTableViewDelegate(this);
                // Subscribing inside the null check ties the subscription to the table's one-time
                // creation, so repeated calls add no duplicate RefreshBookmark handlers; a message
                // from any sender triggers a full reread.
                MessagingCenter.Subscribe<string>(this, BookmarkNotificationMessage.RefreshBookmark, (e) => DidModifyBookmarks(null));
            }
            return tableView;
        }

        public void DeleteBookmarkViaIndex(int index)
        {
            // The scene deletes by list index, so the list is reread at once to keep the rows in
            // step with the scene.
            Scene.DeleteBookMark(index);
            DidModifyBookmarks(null);
        }

        /// <summary>
        /// Reads the bookmarks again and shows them.
        /// </summary>
        public void DidModifyBookmarks(NSMutableDictionary bookmark)
        {
            // Makes sure the table exists before RefreshData shows the new list.
            CreateTableView();
            // The delegate's bookmarks take precedence; the scene's own list is used only when no
            // delegate is set.
            bookmarksArray = bookmarkDelegate != null ? bookmarkDelegate.GetBookmarks() : Scene.GetAllBookmarks();
            RefreshData();
        }

        public partial class BookmarkTableviewDatasource
        {
            public override nint RowsInSection(UITableView tableView, nint section)
            {
                // The row count follows bookmarksArray and is zero before the first
                // DidModifyBookmarks.
                return bookmarkViewCon.bookmarksArray != null ? (nint)bookmarkViewCon.bookmarksArray.Count : 0;
            }

            public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
            {
                if (indexPath.Row < 0 || indexPath.Row >= RowsInSection(tableView, 0)) return null;
                UITableViewCell cell = new UITableViewCell(UITableViewCellStyle.Default, "BookmarkCell");
                // Each row shows the bookmark dictionary's "metaContent" text.
                cell.TextLabel.Text = bookmarkViewCon.bookmarksArray.GetItem<NSMutableDictionary>((nuint)indexPath.Row).GetString("metaContent");
                return cell;
            }
        }
    }

    /// <summary>
    /// The annotation tab: the book's notes from the catalogue's annotation table, one a row (its content).
    /// </summary>
    public class ReadingAnnotationViewController : UIViewController
    {
        public UITableView tableView;
        /// <summary>
        /// Starts empty, so the table shows no rows until ReloadData queries the database.
        /// </summary>
        public List<FileAnnotationsInfo> notes = new List<FileAnnotationsInfo>();
        private string bookPath;

        public ReadingAnnotationViewController(string bookPath)
        {
            this.bookPath = bookPath;
            // Built in the constructor rather than in LoadView, so ReloadData can fill it before
            // the view is shown, as GetAnnotationTableViewController does.
            tableView = new UITableView(new CGRect(0, 44, UIScreen.MainScreen.Bounds.Width, UIScreen.MainScreen.Bounds.Height - 44));
            tableView.DataSource = new AnnotationTableviewDatasource(this);
        }

        public override void LoadView()
        {
            View = new UIView(UIScreen.MainScreen.Bounds);
            View.AddSubview(tableView);
        }

        public void ReloadData()
        {
            // Replaces the whole list with the notes stored under bookPath, then redraws every
            // row.
            notes = DatabaseHandler.SelectNotes(bookPath);
            tableView.ReloadData();
        }

        public class AnnotationTableviewDatasource : UITableViewDataSource
        {
            private ReadingAnnotationViewController annViewCon;
            public AnnotationTableviewDatasource(ReadingAnnotationViewController con)
            {
                annViewCon = con;
            }

            public override nint RowsInSection(UITableView tableView, nint section)
            {
                return annViewCon.notes.Count;
            }

            public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
            {
                if (indexPath.Row < 0 || indexPath.Row >= annViewCon.notes.Count) return null;
                UITableViewCell cell = new UITableViewCell(UITableViewCellStyle.Default, "AnnotationCell");
                // Rows map one-to-one onto notes by index, and each shows the note's Content.
                cell.TextLabel.Text = annViewCon.notes[(int)indexPath.Row].Content;
                return cell;
            }
        }
    }
}
