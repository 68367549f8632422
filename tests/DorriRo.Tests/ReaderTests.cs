/*
 * Opens catalogued books through the page's OpenBook call and drives the presented reader on the
 * main thread. It covers the menu, page turns, night mode, flow switching, memory warnings,
 * copying and closing, then checks what closing stores. Presented polls the root controller until
 * a reader for the book's path is up and its activity indicator has stopped. Close waits for the
 * reader's document-state message and then for the root to present nothing. Views are found by
 * fixed tags, and alerts through UIAlertView.Shown, which keeps every alert shown so far.
 */
using System.Reflection;
using CoreGraphics;
using DorriRo.iOS.BookViewer;
using DorriRo.JSInvoke;
using DorriRo.LocalBook;
using Foundation;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;

namespace DorriRo.Tests
{
    /// <summary>
    /// The reader screen as a person uses it: opened from the page, tapped through its tagged views and alerts, closed.
    /// </summary>
    public class ReaderTests
    {
        /// <summary>
        /// The key window's root, which presents each reader.
        /// </summary>
        static UIViewController Root => UIApplication.SharedApplication.KeyWindow.RootViewController;

        /// <summary>
        /// One empty catalogued book shared by the tests, added on first use.
        /// </summary>
        static readonly Lazy<string> EmptyBook = new Lazy<string>(() => AppHost.AddBook("reader-empty.cebx"));

        /// <summary>Adds a book of n pages (each naming the book, so each book is its own) under its folder.</summary>
        static string Book(string name, int n)
        {
            // Makes the folder part of names such as Skydrive/reader-sky.cebx first.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(AppHost.Home, name)));
            return AppHost.AddBook(name, Enumerable.Range(0, n).Select(i => name + " page " + i).ToArray());
        }

        /// <summary>Opens the book from the page; returns its reader once presented and done opening.</summary>
        static ReadingViewController Open(string id)
        {
            // The controller presented before the call is kept so that a reader still shown from
            // earlier is not taken for the new one.
            var before = Root.PresentedViewController;
            AppHost.Call("OpenBook", "{\"iDentifier\":\"" + id + "\"}", "DorriRo.Main.notifyOpenFile");
            return Presented(LocalBookMgr.GetInstance.QueryBookInfo(id).CebxFullPath, before);
        }

        static ReadingViewController Presented(string path, UIViewController before = null)
        {
            ReadingViewController rvc = null;
            // The assignment inside the condition keeps the latest reader seen; Single fails if
            // the view holds no activity indicator or more than one.
            AppHost.Until(() => (rvc = Root.PresentedViewController as ReadingViewController) != before && rvc?.Scene?.BookInfo.BookPath == path
                && !rvc.View.Subviews.OfType<UIActivityIndicatorView>().Single().IsAnimating);
            return rvc;
        }

        static void Tap(UIView control) => PageHost.RunOnMainThread(() => ((UIControl)control).SendActionForControlEvents(UIControlEvent.TouchUpInside));

        /// <summary>
        /// The close button and the flow button are each the first subview of the views tagged 7900
        /// and 7901.
        /// </summary>
        static UIView CloseButton(ReadingViewController rvc) => rvc.View.ViewWithTag(7900).Subviews[0];

        static UIView FlowButton(ReadingViewController rvc) => rvc.View.ViewWithTag(7901).Subviews[0];

        static string Text(ReadingViewController rvc, nint tag) => ((UILabel)rvc.View.ViewWithTag(tag)).Text;

        static string Background(ReadingViewController rvc) => rvc.View.BackgroundColor.PatternImage.FileName;

        static readonly string FailedSwitch = DorriRo.Localization.LocaleManager.Instance["BookOpenFails_Title"];

        /// <summary>Taps the button of the first alert, shown after the count given, whose title or message has the text.</summary>
        static void Answer(int shownBefore, string text, nint button)
        {
            UIAlertView alert = null;
            // Title and message are joined, so the text can be in either.
            AppHost.Until(() => (alert = UIAlertView.Shown.Skip(shownBefore).FirstOrDefault(a => (a.Title + a.Message).Contains(text))) != null);
            PageHost.RunOnMainThread(() => alert.DismissWithClickedButtonIndex(button, true));
        }

        /// <summary>The contents view the reader made when it opened the book (the one its close works on).</summary>
        static ReadingContentsViewController OpenedContents(ReadingViewController rvc) => (ReadingContentsViewController)typeof(ReadingViewController)
            .GetField("readingContentsViewController", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rvc);

        /// <summary>Set once the reader tells it has closed its book.</summary>
        static ManualResetEventSlim Closed(ReadingViewController rvc)
        {
            var closed = new ManualResetEventSlim();
            MessagingCenter.Subscribe<ReadingViewController, string>(closed, BookOpenMessages.UIDocumentStateChanged, (s, e) => closed.Set(), rvc);
            return closed;
        }

        /// <summary>Closes through the top bar's close button and waits until the close is done.</summary>
        static void Close(ReadingViewController rvc)
        {
            var closed = Closed(rvc);
            Tap(CloseButton(rvc));
            // Fails if the message does not arrive within ten seconds.
            Assert.True(closed.Wait(10000));
            AppHost.Until(() => Root.PresentedViewController == null);
        }

        [Fact]
        public void OpeningFromThePagePresentsTheReaderOnTheBooksScene()
        {
            string id = Book("reader-open.cebx", 2);
            var rvc = Open(id);
            Assert.True(rvc.Scene.IsOpen);
            // The scene's delegate points back at this reader through viewCon; once open, the
            // indicator is hidden and the day background is set.
            Assert.Same(rvc, ((ReadingViewController.ReadingSceneDelegate)rvc.Scene.Delegate).viewCon);
            Assert.True(rvc.View.Subviews.OfType<UIActivityIndicatorView>().Single().Hidden);
            Assert.Equal("reading_bg_day.png", Background(rvc));
            Close(rvc);
        }

        [Fact]
        public void AFailingOpenShowsThePromptWhoseButtonsCloseTheBook()
        {
            // Runs once for each of the alert's two buttons, and either button must close the
            // book.
            for (int button = 0; button < 2; button++)
            {
                string missing = Path.Combine(AppHost.Home, "reader-missing-" + button + ".cebx");
                int shown = UIAlertView.Shown.Count;
                // An opened event for a path with no file presents a reader whose open fails and
                // whose alert names the path.
                JSCallback.GetInstance.EventBookOpened(missing, "missing");
                var rvc = Presented(missing);
                var scene = rvc.Scene;
                var closed = Closed(rvc);
                Answer(shown, missing, button);
                Assert.True(closed.Wait(10000));
                Assert.True(scene.IsOpenDocFail);
                AppHost.Until(() => Root.PresentedViewController == null);
            }
        }

        [Fact]
        public void ATapTogglesTheMenuShowingTheProgressAndAPageTurnUpdatesTheBookmarkIcon()
        {
            string id = Book("reader-menu.cebx", 12);
            // The side file marks page 6 with the title marked.
            File.WriteAllText(LocalBookMgr.GetInstance.QueryBookInfo(id).CebxFullPath + ".bookmarks", "6\tmarked\n");
            var rvc = Open(id);
            // These four tagged views make up the menu, shown by one tap and hidden by the next.
            nint[] menu = { 7899, 7900, 7901, 4662 };
            UISlider slider = (UISlider)rvc.View.ViewWithTag(7907);
            rvc.Scene.SingleTap(new CGPoint(10, 10));
            Assert.All(menu, tag => Assert.False(rvc.View.ViewWithTag(tag).Hidden));
            // The slider holds (page + 1) / pages: 1 / 12 on page 0, and 7 / 12 after moving six
            // pages.
            Assert.Equal(1 / 12.0, slider.Value, 5);
            // On the first page the labels 7914 to 7916 read 0 1 2 and label 7904 is hidden; after
            // the move 7904 shows the one-based 7 / 12.
            Assert.Equal("0 1 2", Text(rvc, 7914) + " " + Text(rvc, 7915) + " " + Text(rvc, 7916));
            Assert.True(rvc.View.ViewWithTag(7904).Hidden);

            rvc.Scene.TouchMovingHorizontal(6, null);
            // Landing on marked page 6 switches the bookmark button to its selected image.
            Assert.Equal("icon_bookmark_sel.png", ((UIButton)rvc.View.ViewWithTag(7908)).CurrentImage.FileName);
            Assert.Equal("7 / 12", Text(rvc, 7904));
            Assert.Equal(7 / 12.0, slider.Value, 5);
            // Dragging the slider back to the start shows the first page again.
            PageHost.RunOnMainThread(() => { slider.Value = 0; slider.SendActionForControlEvents(UIControlEvent.ValueChanged); });
            Assert.Equal("0 1 2", Text(rvc, 7914) + " " + Text(rvc, 7915) + " " + Text(rvc, 7916));
            Assert.True(rvc.View.ViewWithTag(7904).Hidden);
            rvc.Scene.SingleTap(new CGPoint(10, 10));
            Assert.All(menu, tag => Assert.True(rvc.View.ViewWithTag(tag).Hidden));
            Close(rvc);
        }

        [Fact]
        public async Task ClosingSavesHistoryAndProgressGeneratesTheOutlineAndRemovesTheLinkFileKeys()
        {
            string id = Book("reader-close.cebx", 4);
            var rvc = Open(id);
            // Leaving the reader on page 2 makes the close save 2 as the last page and upload it
            // as OperationPage.
            rvc.Scene.TouchMovingHorizontal(2, null);
            var contents = OpenedContents(rvc);
            // Closing removes the LinkFile_ key and keeps the other.
            NSUserDefaults.StandardUserDefaults.SetString("a", "LinkFile_reader");
            NSUserDefaults.StandardUserDefaults.SetString("b", "reader-kept");
            // This bookmark is looked for again after reopening.
            rvc.Scene.BookMakeWithTitle("kept");
            Close(rvc);

            // The contents controller made at open holds the outline generated by the close, with
            // COMPLETE status and rows.
            Assert.Equal(GenerateOutline.COMPLETE, contents.catalogViewController.currentGenerateOutlineStatus);
            Assert.NotEqual(0u, (uint)contents.catalogViewController.outlinesArray.Count);
            Assert.Null(NSUserDefaults.StandardUserDefaults.StringForKey("LinkFile_reader"));
            Assert.Equal("b", NSUserDefaults.StandardUserDefaults.StringForKey("reader-kept"));
            var file = await AppHost.Database.SelectFileByIDentifier(id);
            // History and upload are polled until they appear.
            AppHost.Until(() => AppHost.Database.SelectFileHistoryInfoItemByFileID(file.FileID).Result.LastPageNumber == 2);
            AppHost.Until(() => AppHost.Server.Uploads.Any(u => u.Body.Contains(id) && u.Body.Contains("\"OperationPage\":\"2\"")));

            // Reopened, the book has its bookmark again.
            rvc = Open(id);
            Assert.Equal("kept", ((NSDictionary)rvc.Scene.GetAllBookmarks().Single()).GetString("metaContent"));
            Close(rvc);
        }

        [Fact]
        public void CopyPutsTheSelectionOnThePasteboardAndSelectAllSelectsThePage()
        {
            var rvc = Open(AppHost.AddBook("reader-copy.cebx", "copy this text"));
            UIPasteboard.General.String = "before";
            // Starting at character 5 with length 4 selects this.
            Assert.True(rvc.Scene.SelectText(5, 4));
            // The menu item's action goes to the first responder, the reader.
            PageHost.RunOnMainThread(() => rvc.CopyTextMenuItem(null));
            Assert.Equal("this", UIPasteboard.General.String);
            // Select all selects the whole page text.
            rvc.Scene.SelectAllTextItem(null);
            Assert.Equal("copy this text", rvc.Scene.SelectedText);
            Close(rvc);
        }

        [Fact]
        public void NightModeAndTheDayAndNightButtonsChangeTheBackground()
        {
            var rvc = Open(Book("reader-night.cebx", 2));
            // True switches to the night background and hides 7920; the views tagged 7919 and 7920
            // switch to day and to night.
            PageHost.RunOnMainThread(() => MessagingCenter.Send<string>("True", BookOpenMessages.UpdateIsNightMode));
            Assert.Equal("reading_bg_night.png", Background(rvc));
            Assert.True(rvc.View.ViewWithTag(7920).Hidden);
            Tap(rvc.View.ViewWithTag(7919));
            Assert.Equal("reading_bg_day.png", Background(rvc));
            Tap(rvc.View.ViewWithTag(7920));
            Assert.Equal("reading_bg_night.png", Background(rvc));
            PageHost.RunOnMainThread(() => MessagingCenter.Send<string>("False", BookOpenMessages.UpdateIsNightMode));
            Assert.Equal("reading_bg_day.png", Background(rvc));
            Close(rvc);
        }

        [Fact]
        public void FixedFlowKeepsThePositionAndAFailedSwitchAlertClosesTheBookThenOnAMemoryWarning()
        {
            var rvc = Open(Book("reader-flow.cebx", 8));
            rvc.Scene.TouchMovingHorizontal(5, null);
            // Leaving fixed flow keeps page 5.
            Tap(FlowButton(rvc));
            Assert.False(rvc.Scene.FixedFlow);
            Assert.Equal(5, rvc.Scene.CurrentPage);
            Close(rvc);

            rvc = Open(EmptyBook.Value);
            var closed = Closed(rvc);
            int shown = UIAlertView.Shown.Count;
            Tap(FlowButton(rvc));
            // On the empty book the switch fails; button 1 closes the scene, but the reader goes
            // away only on the memory warning that follows.
            Answer(shown, FailedSwitch, 1);
            Assert.False(rvc.Scene.IsOpen);
            PageHost.RunOnMainThread(rvc.DidReceiveMemoryWarning);
            Assert.True(closed.Wait(10000));
            AppHost.Until(() => Root.PresentedViewController == null);
        }

        [Fact]
        public void AMemoryWarningIsIgnoredOnceTheNextBookOpensUntilAFailedSwitchArmsItAgain()
        {
            var first = Open(EmptyBook.Value);
            var firstClosed = Closed(first);
            int shown = UIAlertView.Shown.Count;
            Tap(FlowButton(first));
            // Button 0 leaves the first reader presented.
            Answer(shown, FailedSwitch, 0);
            var second = Open(EmptyBook.Value);
            var secondClosed = Closed(second);
            // The second open disarms the warning, so this one closes nothing; after the next
            // failed switch a warning closes both readers.
            PageHost.RunOnMainThread(second.DidReceiveMemoryWarning);
            shown = UIAlertView.Shown.Count;
            Tap(FlowButton(second));
            Answer(shown, FailedSwitch, 0);
            Assert.False(firstClosed.IsSet);
            PageHost.RunOnMainThread(second.DidReceiveMemoryWarning);
            Assert.True(firstClosed.Wait(10000) && secondClosed.Wait(10000));
        }

        [Fact]
        public async Task ClosingOnTheFirstPageClearsTheOutlineAndDriveAndReportBooksAreLoggedOrSavedTwice()
        {
            var rvc = Open(Book("Skydrive/reader-sky.cebx", 3));
            string sky = rvc.Scene.BookInfo.BookPath;
            Close(rvc);
            // A book under Skydrive/ is recorded in UpdatedItems and logged with action 2 and no
            // extra; closed on page 0, its last page saves as 0.
            Assert.Contains(sky, Skydrive2.DbUtil.UpdatedItems);
            Assert.Contains(Skydrive2.SkydriveLog.Entries, e => e.BookPath == sky && e.Action == 2 && e.Extra == null);
            var file = await AppHost.Database.SelectFileByFilePath(sky);
            AppHost.Until(() => AppHost.Database.SelectFileHistoryInfoItemByFileID(file.FileID).Result.LastPageNumber == 0);

            rvc = Open(Book("TrialDrive/reader-trial.cebx", 3));
            var contents = OpenedContents(rvc);
            var table = contents.catalogViewController.tableView;
            // Generating gives the table a row, which closing on the first page clears.
            PageHost.RunOnMainThread(rvc.GenerateOutline);
            Assert.NotNull(table.CellAt(NSIndexPath.FromRowSection(0, 0)));
            string trial = rvc.Scene.BookInfo.BookPath;
            Close(rvc);
            // A book under TrialDrive/ is logged with action 1 and an empty extra.
            Assert.Contains(Skydrive2.SkydriveLog.Entries, e => e.BookPath == trial && e.Action == 1 && e.Extra == "");
            // The cleared outline's table was reloaded (on the main thread), so it shows no row.
            Assert.Equal((GenerateOutline.NONE, null), (contents.catalogViewController.currentGenerateOutlineStatus, table.CellAt(NSIndexPath.FromRowSection(0, 0))));

            // The report body's copy under Documents is the same book, kept as its own row.
            string copy = Path.Combine(AppHost.Home, "Documents/reader-report.cebx");
            // Registering the Documents copy as its own row makes the close save page 1 into both
            // rows, checked below.
            await AppHost.Database.InsertInformation(new Database.Models.FileInfo { IDentifier = "reader-report-copy", FilePath = copy });
            rvc = Open(Book("downloads/reporttext/reader-report.cebx", 2));
            rvc.Scene.TouchMovingHorizontal(1, null);
            Close(rvc);
            foreach (string folder in new[] { "downloads/reporttext/", "Documents/" })
            {
                var twin = await AppHost.Database.SelectFileByFilePath(Path.Combine(AppHost.Home, folder + "reader-report.cebx"));
                AppHost.Until(() => AppHost.Database.SelectFileHistoryInfoItemByFileID(twin.FileID).Result.LastPageNumber == 1);
            }
        }

        [Fact]
        public void TheReaderAnswersItsMessagesAfterTheContentsViewCloses()
        {
            var rvc = Open(Book("reader-contents.cebx", 3));
            // The first button in 7899 opens the contents, and Back dismisses it; the night-mode
            // message must still reach the reader afterwards.
            Tap(rvc.View.ViewWithTag(7899).Subviews.OfType<UIButton>().First());
            var contents = (ReadingContentsViewController)rvc.PresentedViewController;
            PageHost.RunOnMainThread(contents.catalogViewController.Back);
            Assert.Null(rvc.PresentedViewController);
            PageHost.RunOnMainThread(() => MessagingCenter.Send<string>("True", BookOpenMessages.UpdateIsNightMode));
            Assert.Equal("reading_bg_night.png", Background(rvc));
            Close(rvc);
        }
    }
}
