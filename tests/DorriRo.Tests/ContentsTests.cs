/*
 * Exercises the reader's contents as a person would: bookmarks, the outline catalogue, annotations
 * made through the engine's menu, and search. Every UIKit call goes through the main thread. Books
 * are plain text files from AppHost.WriteBook. AppHost.AddBook is used when a database row is
 * needed. Open waits until the scene reports the book open. Every test ends with Close, which
 * waits for the reader's document-state message before the test returns. Alerts are read through
 * UIAlertView.Visible and UIAlertView.Shown, and table rows through each table's own data source
 * and delegate.
 */
using CoreGraphics;
using DorriRo.iOS.BookViewer;
using DorriRo.Localization;
using Foundation;
using PrivoVan.iOS;
using PrivoVan.iOS.HandWrite;
using Search.iOS;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;

namespace DorriRo.Tests
{
    // The reader's contents as a person uses them: bookmarks, catalogue, annotations and search (jobs 25-28).
    public class ContentsTests
    {
        /// <summary>
        /// The tests read their results right after this returns.
        /// </summary>
        static void Main(Action action) => PageHost.RunOnMainThread(action);

        /// <summary>
        /// The document type is overridden only after the scene is open, so the open itself is not
        /// affected; only the catalogue and search steps that follow see the chosen type.
        /// </summary>
        static ReadingViewController Open(string path, PrivovanDocType? docType = null)
        {
            ReadingViewController rvc = null;
            Main(() => { rvc = new ReadingViewController(); rvc.OpenBook(path); });
            AppHost.Until(() => rvc.Scene.IsOpen);
            if (docType != null) rvc.Scene.DocType = docType.Value;
            return rvc;
        }

        static void Tap(UIView control) => Main(() => ((UIControl)control).SendActionForControlEvents(UIControlEvent.TouchUpInside));

        // A button of the reader's menu bars, by its image.
        static UIButton MenuButton(ReadingViewController rvc, string image) =>
            rvc.View.Subviews.SelectMany(v => v.Subviews).OfType<UIButton>().Single(b => b.CurrentImage?.FileName == image);

        // Types the title (if any) into the alert shown and presses its first button.
        static void Answer(string title) => Main(() =>
        {
            // A null title skips the text field, for alerts whose button is all that is needed.
            if (title != null) UIAlertView.Visible.GetTextField(0).Text = title;
            UIAlertView.Visible.DismissWithClickedButtonIndex(0, true);
        });

        /// <summary>
        /// The cast expects the contents controller to be presented as soon as the catalog button's
        /// tap returns.
        /// </summary>
        static ReadingContentsViewController OpenContents(ReadingViewController rvc)
        {
            Tap(MenuButton(rvc, "icon_catalog.png"));
            return (ReadingContentsViewController)rvc.PresentedViewController;
        }

        /// <summary>
        /// Builds a cell through the data source for each row of section 0, so it reads the rows
        /// the data source holds now, without waiting for the table to lay them out.
        /// </summary>
        static string[] Rows(UITableView table) => Enumerable.Range(0, (int)table.DataSource.RowsInSection(table, 0))
            .Select(i => table.DataSource.GetCell(table, NSIndexPath.FromRowSection(i, 0)).TextLabel.Text).ToArray();

        /// <summary>
        /// Calls the delegate's RowSelected directly, in place of a touch on the row.
        /// </summary>
        static void Select(UITableView table, int row) => Main(() => table.Delegate.RowSelected(table, NSIndexPath.FromRowSection(row, 0)));

        /// <summary>
        /// A bookmark's title is read from its metaContent entry.
        /// </summary>
        static string[] Titles(PrivoVanScene scene) => scene.GetAllBookmarks().Select(b => ((NSDictionary)b).GetString("metaContent")).ToArray();

        // The reader's close button; waits until the reader says it closed.
        static void Close(ReadingViewController rvc)
        {
            bool closed = false;
            // A fresh object is the subscriber, so the unsubscribe removes only this wait's
            // handler; the subscription is filtered to messages sent by this reader.
            var subscriber = new object();
            MessagingCenter.Subscribe<ReadingViewController, string>(subscriber, BookOpenMessages.UIDocumentStateChanged, (s, e) => closed = true, rvc);
            Tap(MenuButton(rvc, "icon_back.png"));
            AppHost.Until(() => closed);
            MessagingCenter.Unsubscribe<ReadingViewController, string>(subscriber, BookOpenMessages.UIDocumentStateChanged);
        }

        [Fact]
        public void BookmarksAreAddedWithTheirTitleListedInOrderSelectedEditedAndDeleted()
        {
            var rvc = Open(AppHost.WriteBook("marks.txt", "one", "two", "three", "four", "five"));
            var scene = rvc.Scene;
            // From the first page, moving two pages forward puts the bookmark on page 2, which the
            // later selection is checked to return to.
            Main(() => scene.TouchMovingHorizontal(2, null));

            // The first bookmark: the guide, then the title prompt.
            Tap(rvc.View.ViewWithTag(7908));
            Assert.Equal(LocaleManager.Instance["Bookmark_Count_Guide"], UIAlertView.Visible.Message);
            Answer(null);
            // The first tap shows the count guide and then the title prompt, so two answers are
            // needed; a later tap goes straight to the prompt.
            Answer("Whale");
            Assert.Equal(new[] { "Whale" }, Titles(scene));

            // Going back two pages means that reaching page 2 below can only come from selecting
            // the row; the selection also dismisses the contents, so nothing is presented
            // afterwards.
            Main(() => scene.TouchMovingHorizontal(-2, null));
            var bookmarks = OpenContents(rvc).bookmarkViewController;
            Assert.Equal(new[] { "Whale" }, Rows(bookmarks.tableView));
            Select(bookmarks.tableView, 0);
            Assert.Equal((2, null), (scene.CurrentPage, rvc.PresentedViewController));

            // A later one: the prompt at once; the list already made hears the refresh.
            Main(() => scene.TouchMovingHorizontal(-2, null));
            // This mark is made back on the first page, so in page order it comes before Whale;
            // the old list's rows are polled because it updates through a refresh rather than at
            // once.
            Tap(rvc.View.ViewWithTag(7908));
            Assert.Equal(LocaleManager.Instance["reading_bookmark_add_tip"], UIAlertView.Visible.Message);
            Answer("Start");
            AppHost.Until(() => Rows(bookmarks.tableView).SequenceEqual(new[] { "Start", "Whale" }));

            // Editing: the row's prompt starts with its title.
            bookmarks = OpenContents(rvc).bookmarkViewController;
            // A new contents controller is opened because the selection dismissed the earlier one;
            // after the view tagged 2121 is tapped, selecting a row prompts with its title instead
            // of going to its page.
            Tap(bookmarks.View.ViewWithTag(2121));
            Select(bookmarks.tableView, 1);
            Assert.Equal("Whale", UIAlertView.Visible.GetTextField(0).Text);
            Answer("Harpoon");
            Assert.Equal(new[] { "Start", "Harpoon" }, Titles(scene));

            // Committing a delete on row 0 (Start) through the data source also removes that
            // bookmark from the scene.
            Main(() => bookmarks.tableView.DataSource.CommitEditingStyle(bookmarks.tableView, UITableViewCellEditingStyle.Delete, NSIndexPath.FromRowSection(0, 0)));
            Assert.Equal(new[] { "Harpoon" }, Titles(scene));
            // The view tagged 3131 dismisses the contents before the reader is closed.
            Tap(bookmarks.View.ViewWithTag(3131));
            Close(rvc);
        }

        [Fact]
        public void AnEmptyTitleAndABookmarkPast300AreRefusedWithANotice()
        {
            var rvc = Open(AppHost.WriteBook("empty-title.txt", "one", "two", "three"));
            Tap(rvc.View.ViewWithTag(7908));
            Answer(null);
            // An empty title brings the Bookmark_uninput notice instead of a bookmark, and
            // dismissing that notice leaves the scene with none.
            Answer("");
            Assert.Equal(LocaleManager.Instance["Bookmark_uninput"], UIAlertView.Visible.Message);
            Answer(null);
            Assert.Empty(rvc.Scene.GetAllBookmarks());
            Close(rvc);

            // The side file beside the book, one page number and title per line separated by a
            // tab, preloads 300 bookmarks, so the next tap meets the limit.
            var pages = Enumerable.Range(0, 300);
            string book = AppHost.WriteBook("full.txt", pages.Select(i => "page " + i).ToArray());
            File.WriteAllLines(book + ".bookmarks", pages.Select(i => i + "\tmark " + i));
            rvc = Open(book);
            // Shown keeps every alert shown so far, so skipping the earlier count isolates this
            // tap's alerts: exactly one, the limit notice, while the count stays at 300.
            int shown = UIAlertView.Shown.Count;
            Tap(rvc.View.ViewWithTag(7908));
            Assert.Equal(LocaleManager.Instance["Bookmark_Count_MAX"], Assert.Single(UIAlertView.Shown.Skip(shown)).Message);
            Assert.Equal(300, (int)rvc.Scene.GetAllBookmarks().Count);
            Close(rvc);
        }

        [Fact]
        public void TheCatalogueTabShowsTheOutlineWhichIsDeletedGeneratedWithProgressAndSelected()
        {
            var rvc = Open(AppHost.WriteBook("outline.txt", "one", "two", "three", "four", "five"));
            var contents = OpenContents(rvc);
            // Three tabs, tagged 20001 to 20003 with the three titles in that order, and the
            // contents opens on the catalogue tab.
            Assert.Equal(new nint[] { 20001, 20002, 20003 }, contents.tabBarController.ChildViewControllers.Select(c => c.TabBarItem.Tag));
            Assert.Equal(new[] { "目录", "书签", "批注" }, contents.tabBarController.ChildViewControllers.Select(c => c.TabBarItem.Title));
            Assert.Equal(NavTypeViewController.NavTypeCatalog, (int)contents.tabBarController.SelectedViewController.TabBarItem.Tag);
            var catalog = contents.catalogViewController;
            // With no outline in the book, the five rows are the five page texts.
            Assert.Equal(new[] { "one", "two", "three", "four", "five" }, Rows(catalog.tableView));

            var prompts = new List<string>();
            NSObject observer = null;
            Main(() =>
            {
                // Each processing notification records the catalogue's navigation prompt at that
                // moment; the observer is registered before the delete tap so no notification is
                // missed.
                observer = NSNotificationCenter.DefaultCenter.AddObserver(new NSString(CatalogNotificationMessage.ProcessingCatalogNotification), n => prompts.Add(catalog.NavigationItem.Prompt));
                ((UIControl)catalog.View.ViewWithTag(2222)).SendActionForControlEvents(UIControlEvent.TouchUpInside);
            });
            // Tapping 2222 deleted the outline, leaving no rows and the NONE status.
            Assert.Equal((0, GenerateOutline.NONE), (Rows(catalog.tableView).Length, catalog.currentGenerateOutlineStatus));

            // Tapping 2221 starts a generation that sends one notification per page, five in all.
            // The second reads 2 of 5 pages, shown as 40%.
            Tap(catalog.View.ViewWithTag(2221));
            AppHost.Until(() => prompts.Count == 5);
            NSNotificationCenter.DefaultCenter.RemoveObserver(observer);
            Assert.Equal(LocaleManager.Instance["Reading_Catalog_Processing"] + "40%", prompts[1]);
            Assert.Equal((GenerateOutline.COMPLETE, 5), (catalog.currentGenerateOutlineStatus, Rows(catalog.tableView).Length));

            // Selecting row 3 goes to page 3 and dismisses the contents.
            Select(catalog.tableView, 3);
            Assert.Equal((3, null), (rvc.Scene.CurrentPage, rvc.PresentedViewController));
            Close(rvc);

            // The engine reports a generation at 50%: the progress overlay shows, then goes once the outline is loaded.
            rvc = Open(AppHost.WriteBook("outline-half.txt", "one", "two"));
            catalog = OpenContents(rvc).catalogViewController;
            Tap(catalog.View.ViewWithTag(2222));
            // After the outline is deleted, a report of 50 through the scene delegate loads the
            // outline: the status becomes COMPLETE with both page rows, and the progress HUD is
            // gone from the view.
            Main(() => rvc.Scene.Delegate.ProcessingCatalog(50));
            Assert.Equal((GenerateOutline.COMPLETE, 2), (catalog.currentGenerateOutlineStatus, Rows(catalog.tableView).Length));
            Assert.Empty(catalog.View.Subviews.OfType<MBProgressHUDXamarin.MBProgressHUD>());
            Tap(catalog.View.ViewWithTag(3131));
            Close(rvc);
        }

        [Theory]
        [InlineData(PrivovanDocType.Apabi, 5, 0)]
        [InlineData(PrivovanDocType.UmdBook, 5, 0)]
        [InlineData(PrivovanDocType.Wisdomcor, 5, 0)]
        [InlineData(PrivovanDocType.EBK3, 2, 2)]
        public void ACatalogueRowGoesToItsChapterForChapterBooksAndIsThePageOtherwise(PrivovanDocType docType, int page, int lastPageId)
        {
            // Lines starting with # open chapters, so row 2 is the third chapter, which starts on
            // page 5. Apabi, UmdBook and Wisdomcor books go there and Last_Page_Id reads 0. An
            // EBK3 book goes to page 2, the row index, and stores 2 under Last_Page_Id.
            var rvc = Open(AppHost.WriteBook("chapters-" + docType + ".txt", "# One", "a", "b", "# Two", "c", "# Three", "d"), docType);
            var catalog = OpenContents(rvc).catalogViewController;
            Select(catalog.tableView, 2);
            Assert.Equal((page, lastPageId), (rvc.Scene.CurrentPage, (int)NSUserDefaults.StandardUserDefaults.IntForKey("Last_Page_Id")));
            Close(rvc);
        }

        [Fact]
        public void BackStopsAGenerationInProgress()
        {
            var rvc = Open(AppHost.WriteBook("back.txt", "one", "two", "three"));
            var catalog = OpenContents(rvc).catalogViewController;
            // As a generation still running on a worker leaves it.
            Main(() => catalog.currentGenerateOutlineStatus = GenerateOutline.PROCESSING);
            // Back on a catalogue marked PROCESSING resets it to NONE as well as dismissing the
            // contents.
            Tap(catalog.View.ViewWithTag(3131));
            Assert.Equal((GenerateOutline.NONE, null), (catalog.currentGenerateOutlineStatus, rvc.PresentedViewController));
            Close(rvc);
        }

        /// <summary>
        /// The reader opens the catalogued copy at its stored FilePath, so annotations can be
        /// looked up by the scene's BookPath.
        /// </summary>
        static ReadingViewController OpenCatalogued(string name, params string[] pages)
        {
            string id = AppHost.AddBook(name, pages);
            return Open(AppHost.Database.SelectFileByIDentifier(id).Result.FilePath);
        }

        /// <summary>
        /// Single fails if an earlier handwriting controller is still a child, so each note must be
        /// saved, cancelled or deleted before the next is begun.
        /// </summary>
        static HandWriteViewController HandWriting(ReadingViewController rvc, Action<PrivoVanScene> menu)
        {
            Main(() => menu(rvc.Scene));
            return rvc.ChildViewControllers.OfType<HandWriteViewController>().Single();
        }

        [Fact]
        public void TheEnginesMenuReachesTheReaderAndANoteIsStoredAndListed()
        {
            var rvc = OpenCatalogued("menu-notes.cebx", "Call me Ishmael some years ago", "never mind how long");
            var scene = rvc.Scene;
            Main(() =>
            {
                // Selections are a start and a length in characters. Crossline is stored as Delete
                // and highlight as Underline, in the order checked below.
                scene.SelectText(0, 4); scene.UnderlineMenuItem(null);
                scene.SelectText(5, 2); scene.CrosslineMenuItem(null);
                scene.SelectText(8, 7); scene.HighlightMenuItem(null);
            });
            Assert.Equal(new[] { CFAnnotationType.Underline, CFAnnotationType.Delete, CFAnnotationType.Underline }, scene.Annotations.Select(a => a.Type));

            // Select, open the handwriting controller from the note menu and save, all in one
            // main-thread step.
            Main(() => { scene.SelectText(16, 4); HandWriting(rvc, s => s.NoteMenuItem(null)).Save("a fine note"); });

            // The annotation tab is a navigation controller whose top controller holds the list;
            // only the note is a row, not the underline, delete or highlight marks.
            var ann = (ReadingAnnotationViewController)OpenContents(rvc).annViewController.TopViewController;
            Assert.Equal(new[] { "a fine note" }, Rows(ann.tableView));
            Tap(((ReadingContentsViewController)rvc.PresentedViewController).catalogViewController.View.ViewWithTag(3131));
            Close(rvc);
        }

        [Fact]
        public void SaveAnnDataStoresANoteSavesADrawingAndDeletesByType()
        {
            var rvc = OpenCatalogued("ann-types.cebx", "first page text", "second page text");
            var scene = rvc.Scene;
            // The menu was shown (it holds the lock) when the note is begun and cancelled.
            var tap = new CGPoint(10, 10);
            Main(() => { scene.SingleTap(tap); scene.SelectText(0, 5); HandWriting(rvc, s => s.NoteMenuItem(null)).Cancel(); });
            // The second tap runs from a worker and must finish within five seconds; if the menu's
            // lock were still held after the cancelled note, the tap would block and Wait would
            // return false.
            Assert.True(Task.Run(() => Main(() => scene.SingleTap(tap))).Wait(5000), "the menu's lock is still held");

            foreach (var (start, text) in new[] { (0, "kept"), (6, "gone") })
                Main(() => { scene.SelectText(start, 4); HandWriting(rvc, s => s.NoteMenuItem(null)).Save(text); });
            // Two notes are saved, at characters 0 and 6. The annotation menu on a selection at 6
            // opens the second note, and Delete removes it, leaving only kept.
            Main(() => { scene.SelectText(6, 2); HandWriting(rvc, s => s.AnnMenuItem(null)).Delete(); });
            Assert.Equal(new[] { "kept" }, DatabaseHandler.SelectNotes(scene.BookInfo.BookPath).Select(n => n.Content));

            // Drawings are written as a file at handWriteDataUrl, not to the notes table: the
            // stroke's first point appears as the string {1, 2}, and the note count stays at one.
            string drawings = DataUtil.handWriteDataUrl(scene.BookInfo.BookPath).Path;
            var draw = HandWriting(rvc, s => s.DrawMenuItem(null));
            draw.AddStroke(new CGPoint(1, 2), new CGPoint(3, 4));
            Main(() => draw.Save());
            Assert.Contains("<string>{1, 2}</string>", File.ReadAllText(drawings));
            Assert.Single(DatabaseHandler.SelectNotes(scene.BookInfo.BookPath));
            Close(rvc);
        }

        [Fact]
        public void SearchListsTheHitsGoesToTheSelectedOneAndReturnsToTheReader()
        {
            // Four pages, with whale on pages 0 and 2; while results are listed, the reader's view
            // is hidden.
            var rvc = Open(AppHost.WriteBook("search.umd", "a whale here", "nothing", "another whale", "end"));
            var scene = rvc.Scene;
            Tap(MenuButton(rvc, "icon_search.png"));
            var search = (SearchViewController)rvc.PresentedViewController;
            search.Search("whale");
            Assert.Equal((2, true), ((int)search.SearchResultArray.Count, rvc.View.Hidden));

            // Selecting result 1, the hit on page 2, marks it in the scene, selects the word and
            // shows the reader again.
            search.SelectResult(1);
            Assert.Same(search.SearchResultArray[1], scene.MarkedResult);
            Assert.Equal((2, "whale", false), (scene.CurrentPage, scene.SelectedText, rvc.View.Hidden));

            // Close dismisses the search and leaves the reader visible.
            search.Close();
            Assert.Equal((null, false), (rvc.PresentedViewController, rvc.View.Hidden));

            // The search key is kept when the search opens again; going back shows the reader.
            Tap(MenuButton(rvc, "icon_search.png"));
            // The last key searched is the first line of SearchKeys.txt in the Personal folder.
            Assert.Equal("whale", File.ReadLines(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SearchKeys.txt")).First());
            search = (SearchViewController)rvc.PresentedViewController;
            search.Search("another");
            search.BackToRead();
            Assert.False(rvc.View.Hidden);
            Close(rvc);
        }

        [Theory]
        [InlineData(PrivovanDocType.Apabi, true)]
        [InlineData(PrivovanDocType.Wisdomcor, true)]
        [InlineData(PrivovanDocType.UmdBook, true)]
        [InlineData(PrivovanDocType.EBK3, false)]
        public void OnlyApabiWisdomcorAndUmdBooksAreSearched(PrivovanDocType docType, bool searched)
        {
            // Both pages hold whale, so a searched type finds 2 hits; for EBK3 the search does not
            // run, leaving SearchText null and no results.
            var rvc = Open(AppHost.WriteBook("searched-" + docType + ".txt", "a whale", "a whale"), docType);
            Tap(MenuButton(rvc, "icon_search.png"));
            var search = (SearchViewController)rvc.PresentedViewController;
            search.Search("whale");
            Assert.Equal((searched, searched ? 2 : 0), (search.SearchText != null, (int)search.SearchResultArray.Count));
            search.Close();
            Close(rvc);
        }
    }
}
