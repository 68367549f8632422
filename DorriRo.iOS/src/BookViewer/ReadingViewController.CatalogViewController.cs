/*
 * Shows a book's outline in a table and follows its generation through two NSNotificationCenter
 * messages. Processing updates put the percent in the navigation prompt; at 50% the outline is
 * loaded with a progress HUD, and at 100% the status becomes COMPLETE. Row taps record the jump in
 * NSUserDefaults, move the reader through catalogDelegate or Scene, then dismiss the contents.
 * outlinesArray and currentGenerateOutlineStatus are shared state: this class writes them, and so
 * do ReadingViewController's GenerateOutline and DeleteOutline. Back stops a generation that is
 * still PROCESSING before it leaves.
 */
using System;
using System.Threading;
using UIKit;
using Foundation;
using CoreGraphics;

using DorriRo.Localization;
using DorriRo;

using PrivoVan.iOS;

using MBProgressHUDXamarin;

namespace DorriRo.iOS.BookViewer
{
    /// <summary>
    /// Each name is used both as the notification name and, for processing, as the key under which
    /// the percent NSNumber is stored in the notification's object dictionary.
    /// </summary>
    public class CatalogNotificationMessage
    {
        // Posted when catalog has been generated.
        public const string CompletingCatalogNotification = "CompletingCatalogNotification";

        // Posted While catalog is being generated.
        public const string ProcessingCatalogNotification = "ProcessingCatalogNotification";
    }

    public partial class ReadingCatalogViewController : UIViewController
    {
        //自定义目录功能
        private UIButton generationButton;
        private UIButton clearButton;
        public ICatalogDelegate catalogDelegate;
        public NSMutableArray outlinesArray;
        /// <summary>
        /// Moves from NONE to PROCESSING to COMPLETE. DeleteOutline in the reading controller
        /// resets it to NONE so the outline can be generated again.
        /// </summary>
        public GenerateOutline currentGenerateOutlineStatus;
        public UITableView tableView;
        public UIView backgroundView;
        /// <summary>
        /// OpenCatalog sets this to the scene's reading percent, which is on a 0–100 scale.
        /// </summary>
        public double process;

        public ReadingCatalogViewController()
        { }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        public override void ViewDidUnload()
        {
            // Observers are removed first, so no outline notification reaches this controller
            // after its table is gone.
            NSNotificationCenter.DefaultCenter.RemoveObserver(this);
            // Runs once per section, but disposes the same table each time.
            for (nint i = 0; i < tableView.NumberOfSections(); i++)
            {
                //reduce the use of memory
                this.TableView().DataSource = null;
                Utils.DisposeView(tableView);
            }

            // tableView must still be set on entry, since the loop above calls NumberOfSections on
            // it.
            tableView = null;
            generationButton = null;
            clearButton = null;
            outlinesArray = null;
            base.ViewDidUnload();
        }

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
        }
        public partial class CatalogTableviewDatasource : UITableViewDataSource
        {
            private ReadingCatalogViewController catalogViewCon;
            public CatalogTableviewDatasource(ReadingCatalogViewController con)
            {
                catalogViewCon = con;
            }
        }
        public class CatalogTableviewDelegate : UITableViewDelegate
        {
            private ReadingCatalogViewController catalogViewCon;
            public CatalogTableviewDelegate(ReadingCatalogViewController con)
            {
                catalogViewCon = con;
            }
            public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
            {
                NSUserDefaults NSUD = NSUserDefaults.StandardUserDefaults;
                // Marks that the jump came from the contents view, and saves it at once.
                NSUD.SetBool(true, @"FromContent");
                NSUD.Synchronize();
                // Apabi, UmdBook and Wisdomcor go through the outline. Other types jump to the row
                // as a page index and store that row as Last_Page_Id; the outline path stores 0.
                if (catalogViewCon.Scene.DocType == PrivovanDocType.Apabi || catalogViewCon.Scene.DocType == PrivovanDocType.UmdBook || catalogViewCon.Scene.DocType == PrivovanDocType.Wisdomcor)
                {
                    // The delegate turns the tapped row into a position dictionary, using
                    // outlinesArray and the generation status. DidSelectPage then opens that
                    // position and refreshes the menu progress.
                    NSMutableDictionary dic = catalogViewCon.catalogDelegate.GetOutline(catalogViewCon.outlinesArray, catalogViewCon.currentGenerateOutlineStatus, indexPath);
                    catalogViewCon.catalogDelegate.DidSelectPage(dic);
                    NSUD.SetInt(0, @"Last_Page_Id");
                }
                else
                {
                    //epub umd
                    int row = (int)indexPath.Row;
                    catalogViewCon.Scene.JumpToPageIndex(row);
                    // Progress is read after the jump, so the stored progress matches the new
                    // page.
                    catalogViewCon.catalogDelegate.SetCurrentProgress(catalogViewCon.Scene.GetReadingProgress());
                    NSUD.SetInt(row, @"Last_Page_Id");
                }
                // The second Synchronize saves Last_Page_Id before the contents view is dismissed.
                NSUD.Synchronize();
                catalogViewCon.catalogDelegate.DismissReadingContents();
            }
            public override void AccessoryButtonTapped(UITableView tableView, NSIndexPath indexPath)
            {
                // The row index is passed to ActionForToolBar unchanged.
                catalogViewCon.ActionForToolBar(indexPath.Row);
            }
        }


        #region - Selectors -

        #region - IBActions -

        public void Back()
        {
            // An outline still being generated is stopped before leaving.
            if (this.currentGenerateOutlineStatus == GenerateOutline.PROCESSING)
                this.catalogDelegate.StopGeneratingOutline();

            // The reading controller removes the catalogue's observers, dismisses the contents and
            // calls its own ViewWillAppear.
            this.catalogDelegate.DismissReadingContents();
        }

        [Export("AccessoryButtonTapped::")]
        private void AccessoryButtonTapped(UIControl button, UIEvent ev)
        {
            // Touches are turned off on the current row and on the toolbar row (section 0) before
            // the toolbar action runs, so neither cell reacts to taps while it runs.
            TableView().CellAt(this.CurrentIndexPath()).MultipleTouchEnabled = false;
            TableView().CellAt(this.CurrentIndexPath()).UserInteractionEnabled = false;
            NSIndexPath selectedIndex = NSIndexPath.FromRowSection(this.ToolBarIndexRow(), 0);
            TableView().CellAt(selectedIndex).MultipleTouchEnabled = false;
            TableView().CellAt(selectedIndex).UserInteractionEnabled = false;
            this.ActionForToolBar(this.ToolBarIndexRow());
        }

        private void ScrolltoRow()
        {
            if (this.Scene != null)
            {
                nuint row = this.Scene.GetCurrentReadingCatalogRow();
                // An empty list never scrolls. A row past the end scrolls to the last row.
                if (outlinesArray.Count == 0)
                { }
                else if (row >= outlinesArray.Count)
                {
                    // Example: with 10 entries and a current row of 15, this scrolls to row 9.
                    NSIndexPath indexPath = NSIndexPath.FromRowSection((nint)(outlinesArray.Count - 1), 0);
                    this.tableView.ScrollToRow(indexPath, UITableViewScrollPosition.Top, false);
                }
                else
                {
                    NSIndexPath indexPath = NSIndexPath.FromRowSection((int)row, 0);
                    this.tableView.ScrollToRow(indexPath, UITableViewScrollPosition.Top, false);
                }
            }
        }
        private void SwitchCatalogStatus()
        {

        }

        #endregion

        #region - Notifications -

        [Export("ProcessingOutline:")]
        private void ProcessingOutline(NSNotification sender)
        {
            // The object must be a dictionary that holds an NSNumber under the processing key, as
            // ReadingSceneDelegate.ProcessingCatalog posts it. The prompt appends the number's
            // string form and "%".
            NSNumber process = ((NSDictionary)sender.Object)[CatalogNotificationMessage.ProcessingCatalogNotification] as NSNumber;
            this.NavigationItem.Prompt = LocaleManager.Instance["Reading_Catalog_Processing"] + process.ToString() + "%";
            //原逻辑50%时添加一次
            if ((int)(process.FloatValue) == 50 && currentGenerateOutlineStatus != GenerateOutline.COMPLETE)
            {
                // The percent is truncated, so any value from 50.0 up to but not including 51
                // enters here. The outline is loaded, shown and scrolled to the current catalogue
                // row.
                this.outlinesArray = this.catalogDelegate.GenerateOutline();
                this.tableView.ReloadData();
                this.ScrolltoCurrentIndexRow(this.Scene.GetCurrentReadingCatalogRow());

                MBProgressHUD hud = new MBProgressHUD(this.View);
                this.View.AddSubview(hud);
                hud.LabelText = LocaleManager.Instance["Reading_Catalog_Processing"];
                hud.Mode = MBProgressHUDMode.AnnularDeterminate;
                hud.DetailsLabelText = process.Int32Value.ToString() + @"%";
                // The HUD expects 0–1, so 50 becomes 0.5.
                hud.Progress = process.FloatValue / 100;
                hud.AnimationType = MBProgressHUDAnimation.Zoom;
                hud.Show(true);

                // Blocks the calling thread for 2.5 seconds before loading the outline again.
                Thread.Sleep(2500);
                // The outline is fetched again after the pause. This time ScrolltoRow is used,
                // which clamps a row past the end and skips an empty list.
                this.outlinesArray = catalogDelegate.GenerateOutline();
                this.tableView.ReloadData();
                this.ScrolltoRow();
                hud.RemoveFromSuperview();
            }

            // 100% marks the outline as complete and clears the prompt.
            if ((int)process.FloatValue == 100)
            {
                // This check is separate from the 50% branch, so reaching 100 completes the
                // outline whether or not that branch ran.
                this.currentGenerateOutlineStatus = GenerateOutline.COMPLETE;
                this.NavigationItem.Prompt = "";
            }
        }

        [Export("CompleteGeneratingOutline")]
        private void CompleteGeneratingOutline()
        {
            // The notification can arrive off the main thread, so the prompt, status and table are
            // changed on the main thread.
            this.InvokeOnMainThread(delegate
            {
                this.NavigationItem.Prompt = "";
                // Completion is taken only when the outline list is non-empty. Otherwise the
                // status stays unchanged.
                if (this.outlinesArray != null && this.outlinesArray.Count > 0)
                {
                    this.currentGenerateOutlineStatus = GenerateOutline.COMPLETE;
                    // Removing the right bar button takes the generate and clear controls off the
                    // navigation bar once the outline exists.
                    this.NavigationItem.RightBarButtonItem = null;
                    this.tableView.ReloadData();
                    this.ScrolltoCurrentIndexRow(this.Scene.GetCurrentReadingCatalogRow());
                }
            });
        }

        [Export("GenerateOutlines")]
        private void GenerateOutlines()
        {
            // Generates the outline (and ClearOutline deletes it), only once the table exists.
            if (this.tableView != null)
                this.catalogDelegate.GenerateOutline();
        }

        [Export("ClearOutline")]
        private void ClearOutline()
        {
            // Like GenerateOutlines, nothing happens before the table exists.
            if (this.tableView != null)
                this.catalogDelegate.DeleteOutline();
        }

        [Export("BackToPrevious")]
        private void BackToPrevious()
        {
            // Pops this controller off its navigation stack with animation.
            this.NavigationController.PopViewController(true);
        }

        #endregion

        #endregion
    }
}
