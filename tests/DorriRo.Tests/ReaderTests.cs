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
        static UIViewController Root => UIApplication.SharedApplication.KeyWindow.RootViewController;

        static string[] Pages(int n) => Enumerable.Range(0, n).Select(i => "page " + i).ToArray();

        /// <summary>Opens the book from the page; returns its reader once presented and done opening.</summary>
        static ReadingViewController Open(string id)
        {
            AppHost.Call("OpenBook", "{\"iDentifier\":\"" + id + "\"}", "DorriRo.Main.notifyOpenFile");
            return Presented(LocalBookMgr.GetInstance.QueryBookInfo(id).CebxFullPath);
        }

        static ReadingViewController Presented(string path)
        {
            ReadingViewController rvc = null;
            AppHost.Until(() => (rvc = Root.PresentedViewController as ReadingViewController)?.Scene?.BookInfo.BookPath == path
                && !rvc.View.Subviews.OfType<UIActivityIndicatorView>().Single().IsAnimating);
            return rvc;
        }

        static void Tap(UIView control) => PageHost.RunOnMainThread(() => ((UIControl)control).SendActionForControlEvents(UIControlEvent.TouchUpInside));

        static UIView CloseButton(ReadingViewController rvc) => rvc.View.ViewWithTag(7900).Subviews[0];

        static string Text(ReadingViewController rvc, nint tag) => ((UILabel)rvc.View.ViewWithTag(tag)).Text;

        static string Background(ReadingViewController rvc) => rvc.View.BackgroundColor.PatternImage.FileName;

        /// <summary>Answers the first alert shown after the count given.</summary>
        static UIAlertView Answer(int shownBefore, nint button)
        {
            AppHost.Until(() => UIAlertView.Shown.Count > shownBefore);
            UIAlertView alert = UIAlertView.Shown[shownBefore];
            PageHost.RunOnMainThread(() => alert.DismissWithClickedButtonIndex(button, true));
            return alert;
        }

        /// <summary>Set once the reader has closed its book (its last message).</summary>
        static ManualResetEventSlim Closed(ReadingViewController rvc)
        {
            var closed = new ManualResetEventSlim();
            MessagingCenter.Subscribe<ReadingViewController, string>(closed, HomeItemMessages.CloseHomeMenu, (s, e) => closed.Set(), rvc);
            return closed;
        }

        /// <summary>Closes through the top bar's close button and waits until the close is done.</summary>
        static void Close(ReadingViewController rvc)
        {
            var closed = Closed(rvc);
            Tap(CloseButton(rvc));
            Assert.True(closed.Wait(10000));
            Assert.Null(Root.PresentedViewController);
        }

        [Fact]
        public void OpeningFromThePagePresentsTheReaderOnTheBooksScene()
        {
            string id = AppHost.AddBook("reader-open.cebx", Pages(2));
            var rvc = Open(id);
            Assert.True(rvc.Scene.IsOpen);
            Assert.Same(rvc, ((ReadingViewController.ReadingSceneDelegate)rvc.Scene.Delegate).viewCon);
            Assert.True(rvc.View.Subviews.OfType<UIActivityIndicatorView>().Single().Hidden);
            Assert.Equal("reading_bg_day.png", Background(rvc));
            Close(rvc);
        }
    }
}
