using System;
using UIKit;
using Foundation;
using CoreGraphics;
using Xamarin.Forms;

using PrivoVan.iOS;
using Search.iOS;

namespace DorriRo.iOS.BookViewer
{
    public partial class ReadingViewController
    {
        #region - 打开 -

        /// <summary>
        /// Opens the book file on this controller; the caller then presents it. The menu, the spinner and the
        /// contents view are built here; BeginOpenFile shows the spinner, and OpenBookAfter opens the book on a
        /// worker and sends EndOpenFile, then sets the theme or, on failure, shows a prompt whose buttons close the book.
        /// </summary>
        public void OpenBook(string bookFullPath)
        {
            this.bookPath = bookFullPath;
            this.bookTitle = DorriRo.Global.BookInfo.FileName(bookFullPath);
            this.Scene = PrivoVanScene.Open(bookFullPath);
            this.nslock = new NSLock();
            this.sceneDelegate = new ReadingSceneDelegate { viewCon = this };
            this.searchDelegate = new ReadingSearchDelegate(this);
            this.Scene.Delegate = this.sceneDelegate;
            this.Scene.SetResponder(this);
            this.Scene.SetPrivoVanViewFrame(this.View.Bounds);
            this.View.InsertSubview(this.Scene.View, 0);
            // Until it is presented, the view lies on a screen-sized root as a window would hold it.
            if (this.View.Superview == null) new UIView(UIScreen.MainScreen.Bounds).AddSubview(this.View);
            this.CreateWaitingView();
            this.CreateMainViewController();
            this.ChangeBackground();
            this.LoadBookSettings(Scene.DocType);
            this.readingContentsViewController = new ReadingContentsViewController();
            this.readingContentsViewController.contentDelegate = this;
            this.readingContentsViewController.Scene = this.Scene;
            MessagingCenter.Send<string>(bookFullPath, BookOpenMessages.BeginOpenFile);
            this.OpenBookAfter();
        }

        /// <summary>
        /// The core's EventBookOpened: a reader still open lets its scene go (CloseReadingView), and a new one opens
        /// the book over the app's root. Once that reader has closed its book, its engine book closes and it leaves the screen.
        /// </summary>
        public static void BookOpened(string bookFullPath, string identifier)
        {
            UIApplication.SharedApplication.InvokeOnMainThread(delegate
            {
                MessagingCenter.Send<string>(bookFullPath, BookOpenMessages.CloseReadingView);
                var rvc = new ReadingViewController();
                MessagingCenter.Subscribe<ReadingViewController, string>(rvc, BookOpenMessages.UIDocumentStateChanged, (sender, state) =>
                {
                    if (state != BookOpenMessages.Closed) return;
                    sender.RemoveScene();
                    sender.DismissViewController(true, null);
                }, rvc);
                rvc.OpenBook(bookFullPath);
                UIApplication.SharedApplication.KeyWindow.RootViewController.PresentViewController(rvc, true, null);
            });
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            // Disappearing unsubscribed the messages; subscribe them again once.
            UnsubscribeMessages();
            SubscribeMessages();
        }

        private void RemoveScene()
        {
            if (Scene == null) return;
            Scene.CloseBook(0);
            Scene = null;
        }

        #endregion

        #region - 菜单 -

        public nfloat WindowWidth
        {
            get { return this.View.Frame.Width; }
        }

        public nfloat WindowHeight
        {
            get { return this.View.Frame.Height; }
        }

        /// <summary>
        /// Builds the menu, hidden: top bar 7900 (close, title 4662, bookmark 7908), bottom bar 7899 (slider
        /// 7907, page labels 7904 and 7914-7916, catalogue and search), and panel 7901 above it (fixed/flow,
        /// day 7919, night 7920).
        /// </summary>
        private void CreateMainViewController()
        {
            nfloat width = this.View.Frame.Width;
            nfloat height = this.View.Frame.Height;

            UIView topBar = new UIView(new CGRect(0, -64, width, 64)) { Tag = 7900, Hidden = true };
            topBar.AddSubview(MenuButton(new CGRect(8, 20, 44, 44), "icon_back.png", delegate { CloseBook(); }));
            topBar.AddSubview(new UILabel(new CGRect(60, 20, width - 120, 44)) { Tag = 4662, Text = bookTitle });
            topBar.AddSubview(MenuButton(new CGRect(width - 52, 20, 44, 44), "icon_bookmark.png", delegate { AddBookMark(); }, 7908));

            UIView bottomBar = new UIView(new CGRect(0, height, width, 100)) { Tag = 7899, Hidden = true };
            UISlider slider = new UISlider(new CGRect(8, 5, width - 16, 30)) { Tag = 7907 };
            slider.AddTarget(delegate
            {
                Scene.JumpToPercent(slider.Value);
                ChangeProgress(slider.Value);
                SetBookmarkCheck();
            }, UIControlEvent.ValueChanged);
            bottomBar.AddSubview(slider);
            bottomBar.AddSubview(new UILabel(new CGRect(width / 2 - 60, 35, 120, 20)) { Tag = 7904 });
            for (int tag = 7914; tag <= 7916; tag++)
                bottomBar.AddSubview(new UILabel(new CGRect(8, 35, 20, 20)) { Tag = tag, Hidden = true });
            bottomBar.AddSubview(MenuButton(new CGRect(8, 56, 44, 44), "icon_catalog.png", delegate { OpenCatalog(); }));
            bottomBar.AddSubview(MenuButton(new CGRect(width - 52, 56, 44, 44), "icon_search.png", delegate { OpenSearch(); }));

            UIView panel = new UIView(new CGRect(0, height, width, 50)) { Tag = 7901, Hidden = true };
            panel.AddSubview(MenuButton(new CGRect(8, 3, 44, 44), "icon_fixedflow.png", delegate { ChangeFixedFlow(); }));
            panel.AddSubview(MenuButton(new CGRect(width - 52, 3, 44, 44), "icon_day.png", delegate
            {
                isNightMode = false;
                ChangeBackground();
            }, 7919));
            panel.AddSubview(MenuButton(new CGRect(width - 52, 3, 44, 44), "icon_night.png", delegate
            {
                isNightMode = true;
                ChangeBackground();
            }, 7920));

            this.View.AddSubview(topBar);
            this.View.AddSubview(bottomBar);
            this.View.AddSubview(panel);
        }

        private static UIButton MenuButton(CGRect frame, string image, EventHandler touchUpInside, nint tag = 0)
        {
            UIButton button = new UIButton(frame) { Tag = tag };
            button.SetImage(new UIImage(image), UIControlState.Normal);
            button.TouchUpInside += touchUpInside;
            return button;
        }

        private void OpenSearch()
        {
            if (this.searchViewController == null) this.searchViewController = new SearchViewController();
            ReadingSearch(SearchHelper.Instance.KeyWord);
            PresentViewController(this.searchViewController, true, null);
        }

        public void showHandView(UIView parentView, UIView handView, int height)
        {
            handView.Frame = new CGRect(0, 0, parentView.Frame.Width, Math.Abs(height));
            if (handView.Superview != parentView) parentView.AddSubview(handView);
        }

        /// <summary>
        /// An annotation is done: the menu is hidden (which also unlocks what showing it locked).
        /// </summary>
        public void DidAnnotated(nint type)
        {
            this.InvokeOnMainThread(delegate
            {
                ShowAndHideMenu(false);
            });
        }

        #endregion

        #region - IReadingContentsDelegate -

        public NSMutableArray GetBookmarks()
        {
            return Scene != null ? Scene.GetAllBookmarks() : new NSMutableArray();
        }

        public NSMutableArray GetOutline()
        {
            // A book not opened yet has no pages and so no outline.
            if (Scene == null || Scene.GetReadingProgress().GetInt("length") == 0) return new NSMutableArray();
            return Scene.GenerateOutline();
        }

        public string GetCurrentCatalogTitle()
        {
            NSMutableArray outlines = GetOutline();
            nuint row = Scene != null ? Scene.GetCurrentReadingCatalogRow() : 0;
            return row < outlines.Count ? outlines.GetItem<NSMutableDictionary>(row).GetString("title") : "";
        }

        public UIViewController GetAnnotationTableViewController()
        {
            ReadingAnnotationViewController annotations = new ReadingAnnotationViewController(BookInfo.BookPathOrganized(bookPath));
            annotations.ReloadData();
            return annotations;
        }

        #endregion

        public class BookMarkModel
        {
            public string Title;
            public int Page;
        }

        public partial class BookmarkModelCompare
        {
            public bool Equals(BookMarkModel x, BookMarkModel y)
            {
                return x?.Page == y?.Page && x?.Title == y?.Title;
            }

            public int GetHashCode(BookMarkModel obj)
            {
                return HashCode.Combine(obj.Page, obj.Title);
            }
        }
    }
}
