/*
 * Hosts a PrivoVanScene reader. It shows a loading indicator while a book opens, slides tagged
 * menu bars in and out, and routes copy, annotation, bookmark, catalogue and search actions to the
 * scene. MessagingCenter messages drive open and close: OpenBookAfter runs the scene's open off
 * the main thread and posts EndOpenFile, whose handler stops the indicator and hides the menu.
 * ShowAndHideMenu takes nslock when it shows the menu and releases it when it hides it, and the
 * annotation handlers release it the same way. CloseBook saves history, progress and the outline
 * on a worker thread, then resets state on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Linq;
using UIKit;
using Foundation;
using ObjCRuntime;
using CoreFoundation;
using CoreGraphics;
using CoreAnimation;
using Xamarin.Forms;

using DorriRo.Localization;
using DorriRo.iOS;
using DorriRo.Database.Models;
using DorriRo.UploadBookProgress;

using PrivoVan.iOS;
using PrivoVan.iOS.HandWrite;
using Search.iOS;

namespace DorriRo.iOS.BookViewer
{
    public partial class ReadingViewController : UIViewController, IReadingContentsDelegate
    {
        public string bookTitle { get; private set; }

        /// <summary>
        /// The reader engine every action goes through; most methods dereference it without a null
        /// check, so a book must be loaded first.
        /// </summary>
        public PrivoVanScene Scene { get; private set; }

        /// <summary>
        /// Created by CreateWaitingView; the start and stop methods dereference it, so it must
        /// exist before BeginOpenFile or EndOpenFile arrives. CloseBook sets it to null.
        /// </summary>
        private UIActivityIndicatorView activityIndicator;

        /// <summary>
        /// Receives the SearchText built in ReadingSearch and is driven by ReadingSearchDelegate;
        /// CloseBook clears it.
        /// </summary>
        SearchViewController searchViewController;

        /// <summary>
        /// Created on demand by OpenCatalog. DeleteBookmark, GenerateOutline,
        /// EditingBookMarkOldTitle and SaveAnnData reach through it, and CloseBook clears it.
        /// </summary>
        ReadingContentsViewController readingContentsViewController;

        /// <summary>
        /// Passed to SearchText and to LoopFindMatchesFromCallback; CloseBook sets it to null.
        /// </summary>
        ReadingSceneDelegate sceneDelegate;

        ReadingSearchDelegate searchDelegate;

        /// <summary>
        /// Set from the UpdateIsNightMode message; it picks the background image and decides which
        /// of the day and night buttons shows.
        /// </summary>
        private bool isNightMode = false;

        private bool isNeedChangeProgress = false;

        /// <summary>
        /// Sent as the payload of EndOpenFile after the scene opens; CloseBook resets it to empty.
        /// </summary>
        private string bookPath = "";

        private string relPath = "";

        /// <summary>
        /// True while the menu bars are shown. SingleTap toggles from it, and the annotation
        /// handlers check it to decide whether nslock must be released.
        /// </summary>
        private bool isShowMenu = false;

        /// <summary>
        /// Held while the menu is shown: locked by ShowAndHideMenu(true) and unlocked by
        /// ShowAndHideMenu(false) or by the annotation handlers.
        /// </summary>
        private NSLock nslock;

        public ReadingViewController()
        {

        }

        /// <summary>
        /// Subscriptions start here and end in ViewWillDisappear, which OpenCatalog and CloseBook
        /// also call directly.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            SubscribeMessages();
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
            UnsubscribeMessages();
        }

        /// <summary>
        /// Notifies CFObserverManage under the "MEMORY" key, the same key under which
        /// CloseBookCallback registers a block that calls CloseBook.
        /// </summary>
        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
            CFObserverManage.GetInstance().Notify("MEMORY");
        }

        /// <summary>
        /// Runs Scene.BeforeOpenBook on a thread-pool thread and resumes when it returns. A
        /// non-zero result shows the scene's error text, or a fixed fallback message when that text
        /// is empty, and both prompt buttons close the book. A zero result applies the theme. As an
        /// async void method, only the try here catches its exceptions.
        /// </summary>
        [Export("OpenBookAfter")]
        public async void OpenBookAfter()
        {
            try
            {
                // Puts "MEMORY" on the observer's ignore list while the book opens;
                // CloseBookCallback takes it off again with IgnoreRemove.
                CFObserverManage.GetInstance().AddIgnore("MEMORY");

                int openResult = await Task.Run<int>(() => {
                    return Scene.BeforeOpenBook();
                });
                // Sent whatever the result, so the loading indicator stops even when opening
                // fails.
                MessagingCenter.Send<string>(bookPath, BookOpenMessages.EndOpenFile);
                if (openResult != 0)
                {
                    PromptView.ShowPromptInfo(this.View, string.IsNullOrEmpty(Scene.ErrorContent) ? "打开失败" : Scene.ErrorContent, delegate { CloseBook(); }, delegate { CloseBook(); });
                    return;
                }
                //更新阅读器主题（10.1.2.5需求）
                SetReadingTheme();
                Console.WriteLine("OpenBookAfter");
            }
            catch (Exception e)
            {
                Console.WriteLine("OpenBookAfter_Exception:" + e.ToString());
            }
        }

        /// <summary>
        /// All four handlers take a string payload; UpdateIsNightMode expects "True" or "False",
        /// because bool.Parse throws on anything else.
        /// </summary>
        private void SubscribeMessages()
        {
            MessagingCenter.Subscribe<string>(this, BookOpenMessages.BeginOpenFile, (e) =>
            {
                StartWaitingForLoading();
            });

            MessagingCenter.Subscribe<string>(this, BookOpenMessages.EndOpenFile, (e) =>
            {
                StopWaitingForLoading();
                ShowAndHideMenu(false);
            });
            // The close handler removes the scene and then drops its own subscription and the
            // EndOpenFile one, so a later close message is not handled by this controller.
            MessagingCenter.Subscribe<string>(this, BookOpenMessages.CloseReadingView, (e) =>
            {
                RemoveScene();
                MessagingCenter.Unsubscribe<string>(this, BookOpenMessages.CloseReadingView);
                MessagingCenter.Unsubscribe<string>(this, BookOpenMessages.EndOpenFile);
            });
            MessagingCenter.Subscribe<string>(this, BookOpenMessages.UpdateIsNightMode, (e) =>
            {
                isNightMode = bool.Parse(e);
                ChangeBackground();
            });
        }

        /// <summary>
        /// Removes all four subscriptions made in SubscribeMessages; it runs from
        /// ViewWillDisappear, including the direct calls in OpenCatalog and CloseBook.
        /// </summary>
        private void UnsubscribeMessages()
        {
            MessagingCenter.Unsubscribe<string>(this, BookOpenMessages.BeginOpenFile);
            MessagingCenter.Unsubscribe<string>(this, BookOpenMessages.EndOpenFile);
            MessagingCenter.Unsubscribe<string>(this, BookOpenMessages.CloseReadingView);
            MessagingCenter.Unsubscribe<string>(this, BookOpenMessages.UpdateIsNightMode);
        }

        /// <summary>
        /// Closes in two phases. On a worker thread it records the file in history, writes the
        /// behaviour record and, if the document opened, stores the reading progress and rebuilds
        /// or clears the outline. Back on the main thread it removes every user-defaults key
        /// containing "LinkFile", updates drive records or resets the controller's fields,
        /// announces the close and drops subscriptions. Exceptions from the worker phase are
        /// logged, and the later steps still run.
        /// </summary>
        private async void CloseBook()
        {
            try
            {
                await Task.Run<bool>(() => {
                    //添加书签，上传进度
                    if (Scene != null)
                    {
                        var category = (int)this.Scene.DocType;
                        DorriRo.iPad.Database.HistoryService.InsertFileHistory(Scene.BookInfo.BookPath, Scene.BookInfo.BookName, category);
                        GenerateUserBehavior();
                        if (Scene.IsOpenDocFail == false)
                        {
                            var progress = Scene.GetReadingProgress();
                            //之前第一页会取出第0个元素位置，导致添加书签不对
                            string page = progress.GetValue("page").ToString();
                            // Page "-1" or "-2" saves nothing. Page "0" saves the progress and
                            // clears the outline. Any other page saves the progress and builds the
                            // outline.
                            if (!(page == "-2" || page == "-1"))
                            {
                                if (progress.GetString("page") == "0")
                                {
                                    UploadBookProgress.ProgressUpload.SetInitProgress(Scene.BookInfo.BookPath,
                                        progress.GetString("percent"), progress.GetString("page"), progress.GetString("length"));
                                    DeleteOutline();
                                }
                                else
                                {
                                    UploadBookProgress.ProgressUpload.SetInitProgress(Scene.BookInfo.BookPath,
                                        progress.GetString("percent"), progress.GetString("page"), progress.GetString("length"));
                                    //过检报告正文有书签
                                    if (Scene.BookInfo.BookPath.Contains(@"/downloads/reporttext/"))
                                    {
                                        // Report text also stores the same progress under the
                                        // matching Documents path, so
                                        // ".../downloads/reporttext/a.txt" is also saved as
                                        // ".../Documents/a.txt".
                                        UploadBookProgress.ProgressUpload.SetInitProgress(Scene.BookInfo.BookPath.Replace(@"/downloads/reporttext/", "/Documents/")
                                            , progress.GetString("percent"), progress.GetString("page"), progress.GetString("length"));
                                    }
                                    GenerateOutline();
                                }
                            }
                        }
                    }
                    return true;
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("CloseBook：" + e.ToString());
            }
            // Reached whether the worker task finished or threw, because the catch above handles
            // the exception.
            UploadBookProgress.ReadingProgress.GetInstance().YieldNsLock();
            this.InvokeOnMainThread(delegate
            {
                // Every user-defaults key whose name contains "LinkFile" is removed on close; the
                // keys are first copied into an array of strings.
                string[] keys = NSUserDefaults.StandardUserDefaults.ToDictionary().Keys.Select((k) => k.ToString()).ToArray();
                keys.Where((w) =>
                {
                    if (w.Contains("LinkFile")) return true;
                    else return false;
                }).ToList().ForEach((f) =>
                {
                    NSUserDefaults.StandardUserDefaults.RemoveObject(f);
                });

                if (Scene != null)
                {
                    string path = Scene.BookInfo.BookPath;
                    // Books under /Skydrive/ log a history action chosen by type: 2 for Apabi, 3
                    // for Wisdomcor or UmdBook, and 1 otherwise. Books under /TrialDrive/ always
                    // log 1 with an empty string.
                    if (path.Contains(@"/Skydrive/"))
                    {
                        Skydrive2.DbUtil.UpdateItem(path);
                        var hisAction = 1;
                        if (Scene.DocType == PrivovanDocType.Apabi)
                        {
                            hisAction = 2;
                        }
                        else if (Scene.DocType == PrivovanDocType.Wisdomcor ||
                            Scene.DocType == PrivovanDocType.UmdBook)
                        {
                            hisAction = 3;
                        }
                        Skydrive2.SkydriveLog.UploadLog(Scene.BookInfo.BookPath, hisAction);
                    }
                    else if (path.Contains(@"/TrialDrive/"))
                    {
                        Skydrive2.DbUtil.UpdateItem(path);
                        Skydrive2.SkydriveLog.UploadLog(Scene.BookInfo.BookPath, 1, "");
                    }
                    else
                    {
                        // Only books outside both drive folders, or a null scene, reset the
                        // controller's fields here; drive books keep them.
                        this.sceneDelegate = null;
                        this.searchDelegate = null;
                        this.readingContentsViewController = null;
                        this.isNeedChangeProgress = false;
                        this.bookPath = "";
                        this.relPath = "";
                        this.isShowMenu = false;
                        this.searchViewController = null;
                        this.activityIndicator = null;
                    }
                }
                else
                {
                    this.sceneDelegate = null;
                    this.searchDelegate = null;
                    this.readingContentsViewController = null;
                    this.isNeedChangeProgress = false;
                    this.bookPath = "";
                    this.relPath = "";
                    this.isShowMenu = false;
                    this.searchViewController = null;
                    this.activityIndicator = null;
                }
                MessagingCenter.Send(this, BookOpenMessages.UIDocumentStateChanged, BookOpenMessages.Closed);
                // Called directly so the MessagingCenter subscriptions are dropped once the book
                // is closed.
                ViewWillDisappear(true);

                this.InvokeOnMainThread(delegate
                {
                    System.Threading.Thread.Sleep(1000);

                    GC.Collect();
                });
            });
            MessagingCenter.Send(this, HomeItemMessages.CloseHomeMenu, "1");
        }

        /// <summary>
        /// Takes "MEMORY" off the ignore list and registers a block that calls CloseBook under that
        /// key, the same key DidReceiveMemoryWarning notifies.
        /// </summary>
        private void CloseBookCallback()
        {
            CFObserverManage.GetInstance().IgnoreRemove("MEMORY");
            CFObserverManage.GetInstance().AddBlock(delegate { CloseBook(); }, "MEMORY");
        }

        /// <summary>
        /// Writes one close record, and only for a document that opened: its full path, "fixed" or
        /// "flow" from Scene.FixedFlow, and the local time in round-trip ("o") format.
        /// </summary>
        private void GenerateUserBehavior()
        {
            if (Scene != null)
            {
                if (Scene.IsOpenDocFail == false)
                {
                    int recommendRate = Scene.RecommendRate;
                    PlatformOperation.bookFullPath = Scene.BookInfo.BookPath;
                    new BehaviorStatistics.BehaviorUpload().WriteAndUploadJson(new BehaviorStatistics.BookViewerData
                    {
                        fileFullPath = Scene.BookInfo.BookPath,
                        stratergy = Scene.FixedFlow ? "fixed" : "flow",
                        closeTime = DateTime.Now.ToString("o")
                    });
                }
            }
        }

        #region - UI操作 -

        /// <summary>
        /// Replaces any earlier indicator with a 20x20 one centred in the view. On a 768-wide,
        /// 1024-high view its origin is (374, 502).
        /// </summary>
        private void CreateWaitingView()
        {
            if (activityIndicator != null) activityIndicator.RemoveFromSuperview();
            this.activityIndicator = new UIActivityIndicatorView(new RectangleF((float)(this.View.Frame.Size.Width / 2.0 - 10.0), (float)(this.View.Frame.Size.Height / 2.0 - 10.0), 20, 20));
            this.activityIndicator.BackgroundColor = UIColor.Clear;
            this.activityIndicator.Alpha = (nfloat)0.8;
            this.activityIndicator.Layer.CornerRadius = 7;
            this.activityIndicator.Layer.MasksToBounds = true;
            this.activityIndicator.ActivityIndicatorViewStyle = UIActivityIndicatorViewStyle.WhiteLarge;
            this.View.AddSubview(this.activityIndicator);
        }

        private void StartWaitingForLoading()
        {
            // Start the activity indicator
            this.activityIndicator.Hidden = false;
            this.activityIndicator.StartAnimating();
        }

        private void StopWaitingForLoading()
        {
            // Stop the activity indicator
            this.activityIndicator.Hidden = true;
            this.activityIndicator.StopAnimating();
        }

        /// <summary>
        /// Sets the same background as ChangeBackground but leaves the day and night buttons alone.
        /// </summary>
        private void SetReadingTheme()
        {
            this.View.BackgroundColor = UIColor.FromPatternImage(UIImage.FromFile(Utils.GetBackgroundImage(isNightMode)));
        }

        /// <summary>
        /// Only Apabi and UmdBook documents get a music storage key: the music manager's storage
        /// string followed by the hash of the book path.
        /// </summary>
        private void LoadBookSettings(PrivovanDocType docType)
        {
            if (docType == PrivovanDocType.Apabi || docType == PrivovanDocType.UmdBook)
            {
                Scene.ListenMusic_storage = new MusicManager().GetStorage() + Scene.BookInfo.BookPath.GetHashCode().ToString();
            }
        }

        /// <summary>
        /// Sets the title to the book's file name. pos, when given, is used instead of the scene's
        /// current progress, as DidSelectPage does with a selected position. The "percent" entry
        /// must be an NSNumber.
        /// </summary>
        private void SetMenuProgressAndBookmark(NSMutableDictionary pos = null)
        {
            this.Title = DorriRo.Global.BookInfo.FileName(Scene.BookInfo.BookPath);
            //本地进度
            NSMutableDictionary progress = pos != null ? pos : Scene.GetReadingProgress();

            int posPercent = (progress.ObjectForKey((NSString)"percent") as NSNumber).Int32Value;
            double percent = posPercent / 100.0;
            this.SetCurrentInfoView();
        }

        /// <summary>
        /// For Apabi, UmdBook and Wisdomcor the chapter is made one-based, so index 0 becomes 1,
        /// and subtracting 1 gives the zero-based index back for the page-count query.
        /// </summary>
        private void SetCurrentInfoView()
        {
            var doc = Scene.GetDocument();
            var doctype = doc.DocumentType;
            if (doctype == PrivovanDocType.Apabi ||
                doctype == PrivovanDocType.UmdBook ||
                doctype == PrivovanDocType.Wisdomcor)
            {
                int chapter = doc.CurrentChapterIndex + 1;
                int page = doc.CurrentPageIndex;
                int pages = doc.GetChapterPageCountWithApabiDocument(chapter - 1);
            }
            else
            {
                int page = doc.CurrentPageIndex;
            }
        }

        /// <summary>
        /// Shows or hides the views tagged 7899 (bottom bar), 7900 (top bar) and 7901 (above the
        /// bottom bar), plus 4662 when present, and creates them through CreateMainViewController
        /// on first use. Showing takes nslock, refreshes the slider and title from the scene's
        /// progress and slides the bars in over 0.4 seconds. Hiding releases nslock first and
        /// slides the bars off-screen.
        /// </summary>
        private void ShowAndHideMenu(bool bShowMenu)
        {
            isShowMenu = bShowMenu;
            if (!bShowMenu)
            {
                nslock.Unlock();
            }

            if (this.View.ViewWithTag(7899) == null) CreateMainViewController();
            this.View.ViewWithTag(7899).Hidden = !bShowMenu;
            this.View.ViewWithTag(7900).Hidden = !bShowMenu;
            this.View.ViewWithTag(7901).Hidden = !bShowMenu;
            if (this.View.ViewWithTag(4662) != null) this.View.ViewWithTag(4662).Hidden = !bShowMenu;
            if (bShowMenu)
            {
                nslock.Lock();
                var pos = Scene.GetReadingProgress();
                // The stored percent runs from 0 to 100, while ChangeProgress takes a 0 to 1
                // fraction, so 50 becomes 0.5.
                this.ChangeProgress(pos.GetFloat("percent") / 100);
                this.SetMenuProgressAndBookmark();
                var height = this.View.Frame.Height;
                var width = this.View.Frame.Width;
                UIView.Animate(0.4, () =>
                {
                    this.View.ViewWithTag(7899).Frame = new CGRect(
                        0,
                        height - this.View.ViewWithTag(7899).Frame.Height,
                        width,
                        this.View.ViewWithTag(7899).Frame.Height
                    );
                    this.View.ViewWithTag(7900).Frame = new CGRect(
                        0,
                        0,
                        width,
                        this.View.ViewWithTag(7900).Frame.Height
                    );
                    // 7901 sits directly above 7899: in a 1024-high view with a 60-high bottom bar
                    // and a 40-high 7901, its y is 924.
                    this.View.ViewWithTag(7901).Frame = new CGRect(
                        0,
                        height - this.View.ViewWithTag(7899).Frame.Height - this.View.ViewWithTag(7901).Frame.Height,
                        width,
                        this.View.ViewWithTag(7901).Frame.Height);
                });
            }
            else
            {
                UIView.Animate(0.4, () =>
                {
                    this.View.ViewWithTag(7899).Frame = new CGRect(
                        0,
                        this.View.Frame.Height,
                        this.View.Frame.Width,
                        this.View.ViewWithTag(7899).Frame.Height
                    );
                    this.View.ViewWithTag(7900).Frame = new CGRect(
                        0,
                        -(this.View.ViewWithTag(7900).Frame.Height),
                        this.View.Frame.Width,
                        this.View.ViewWithTag(7900).Frame.Height
                    );
                    this.View.ViewWithTag(7901).Frame = new CGRect(
                        0,
                        this.View.Frame.Height,
                        this.View.Frame.Width,
                        this.View.ViewWithTag(7901).Frame.Height
                    );
                    // Tag 4662 may be missing, so it is checked before each use; when the menu
                    // shows it is unhidden but not moved.
                    if (this.View.ViewWithTag(4662) != null) this.View.ViewWithTag(4662).Frame = new CGRect(
                        0,
                        -(this.View.ViewWithTag(4662).Frame.Height),
                        this.View.Frame.Width,
                        this.View.ViewWithTag(4662).Frame.Height
                    );
                });
            }
        }

        /// <summary>
        /// Sets the add-bookmark button (tag 7908) image according to whether the current page
        /// already has a bookmark.
        /// </summary>
        private void SetBookmarkCheck()
        {
            var hasBookmark = Scene.GetCurrentHasBookmark();
            UIButton btnAddBookmark = (UIButton)this.View.ViewWithTag(7908);
            if (hasBookmark)
            {
                btnAddBookmark.SetImage(new UIImage("icon_bookmark_sel.png"), UIControlState.Normal);
            }
            else
            {
                btnAddBookmark.SetImage(new UIImage("icon_bookmark.png"), UIControlState.Normal);
            }

        }

        /// <summary>
        /// Switches between fixed and flowing layout and keeps the reading position. The percent is
        /// read in the current mode's terms before FixedFlow flips, then the layout reloads and the
        /// scene jumps to that fraction, so a stored 37 jumps to 0.37.
        /// </summary>
        private void ChangeFixedFlow()
        {
            activityIndicator.Hidden = false;
            activityIndicator.StartAnimating();
            double percent = Scene.FixedFlow ?
                double.Parse(Scene.GetReadingProgress().ObjectForKey((NSString)"percent").ToString()) / 100.0f
                : double.Parse(Scene.GetReadingProgressWithPageMode().ObjectForKey((NSString)"percent").ToString()) / 100.0f;
            Scene.FixedFlow ^= true;
            Scene.ReloadLayout();
            Scene.JumpToPercent((float)percent);
            SetMenuProgressAndBookmark(null);
            activityIndicator.Hidden = true;
            activityIndicator.StopAnimating();
        }

        /// <summary>
        /// Tag 7919 is the day button and shows at night; 7920 is the night button and shows by
        /// day, so each one offers the other mode.
        /// </summary>
        private void ChangeBackground()
        {
            this.View.BackgroundColor = UIColor.FromPatternImage(UIImage.FromFile(Utils.GetBackgroundImage(isNightMode)));
            UIButton btnSwitchDay = (UIButton)this.View.ViewWithTag(7919);
            UIButton btnSwitchNight = (UIButton)this.View.ViewWithTag(7920);
            if (isNightMode)
            {
                btnSwitchDay.Hidden = false;
                btnSwitchNight.Hidden = true;
            }
            else
            {
                btnSwitchDay.Hidden = true;
                btnSwitchNight.Hidden = false;
            }
        }

        /// <summary>
        /// Sets the slider to percent (0 to 1) and updates the page labels from it.
        /// </summary>
        private void ChangeProgress(double percent)
        {
            var length = Scene.GetReadingProgress().GetInt("length");
            // value is the page number for the slider percent, to the nearest page. For length 200 at 0.5 it is 100.
            var value = (int)Math.Round(length * percent);
            UISlider slider = (UISlider)this.View.ViewWithTag(7907);
            slider.SetValue((float)percent, true);
            // Pages 1 and 5 to length pass this test, but the next block also covers pages 1 to 5
            // and overrides it, so only pages 6 to length end with the single "value / length"
            // label. Value 0 changes no label.
            if ((5 <= value && value <= length) || value == 1)
            {
                (View.ViewWithTag(7904) as UILabel).Hidden = false;
                (View.ViewWithTag(7904) as UILabel).Text = value.ToString() + " / " + length.ToString();

                (View.ViewWithTag(7914) as UILabel).Hidden = true;
                (View.ViewWithTag(7915) as UILabel).Hidden = true;
                (View.ViewWithTag(7916) as UILabel).Hidden = true;
            }

            // For small pages, three labels show value-1, value and value+1 side by side, 20 points
            // apart, moving 20 points per page. Value 3 puts the middle one at x=48.
            if (1 <= value && value <= 5)
            {
                (View.ViewWithTag(7904) as UILabel).Hidden = true;

                (View.ViewWithTag(7914) as UILabel).Hidden = false;
                (View.ViewWithTag(7915) as UILabel).Hidden = false;
                (View.ViewWithTag(7916) as UILabel).Hidden = false;
                (View.ViewWithTag(7914) as UILabel).Frame = new CGRect(new nfloat((value - 2) * 20 + 8), 35, 20, 20);
                (View.ViewWithTag(7915) as UILabel).Frame = new CGRect(new nfloat((value - 1) * 20 + 8), 35, 20, 20);
                (View.ViewWithTag(7916) as UILabel).Frame = new CGRect(new nfloat(value * 20 + 8), 35, 20, 20);
                (View.ViewWithTag(7914) as UILabel).Text = (value - 1).ToString();
                (View.ViewWithTag(7915) as UILabel).Text = value.ToString();
                (View.ViewWithTag(7916) as UILabel).Text = (value + 1).ToString();
            }
        }

        // 进入阅读器搜索状态
        private void ReadingSearch(string str)
        {
            Scene.GetReadingProgress();
            var searchResult = new SearchResult();
            searchResult.DelegateObj = this;

            // Builds a SearchText over the scene with this controller's scene and search delegates
            // and shares it through ReadingSearchHelper. Only Apabi, Wisdomcor and UmdBook
            // documents hand it to the search view; other types pass null.
            var searchText = new SearchText(Scene, this.sceneDelegate, this.searchDelegate, searchResult);
            ReadingSearchHelper.SearchText = searchText;
            searchText.ReadingContentsViewController = this.readingContentsViewController;
            searchText.ReadingMainViewController = this;
            searchText.searchViewController = this.searchViewController;
            this.searchViewController.SearchText = (Scene.DocType == PrivovanDocType.Apabi || Scene.DocType == PrivovanDocType.Wisdomcor || Scene.DocType == PrivovanDocType.UmdBook) ? searchText : null;
            // 把收藏的搜索词存进本地文件
            UserProfileManager.SetSearchKeyInFile(str);
        }

        #endregion

        #region - 自定义事件 -

        /// <summary>
        /// 打开目录
        /// </summary>
        private void OpenCatalog()
        {
            // A new contents controller is made when none exists or its view was never loaded; a
            // loaded one is reused with its state.
            if (readingContentsViewController == null || readingContentsViewController.IsViewLoaded == false)
            {
                readingContentsViewController = new ReadingContentsViewController();
            }
            nuint row = 0;
            if (this.Scene != null)
                row = this.Scene.GetCurrentReadingCatalogRow();
            if (row >= 0)
                readingContentsViewController.NavType = NavTypeViewController.NavTypeCatalog;
            else
                readingContentsViewController.NavType = NavTypeViewController.NavTypeBookmark;
            readingContentsViewController.contentDelegate = this;
            readingContentsViewController.Scene = this.Scene;
            // While the contents view is shown, its catalogue hears the outline's progress (ReadingSceneDelegate posts it).
            NSNotificationCenter.DefaultCenter.AddObserver(readingContentsViewController.catalogViewController, new Selector("ProcessingOutline:"), new NSString(CatalogNotificationMessage.ProcessingCatalogNotification), null);
            NSNotificationCenter.DefaultCenter.AddObserver(readingContentsViewController.catalogViewController, new Selector("CompleteGeneratingOutline"), new NSString(CatalogNotificationMessage.CompletingCatalogNotification), null);
            readingContentsViewController.catalogViewController.ScrolltoCurrentIndexRow(row);

            //progress通过监视器获得
            readingContentsViewController.catalogViewController.process = this.Scene.GetReadingProgress().GetFloat("percent");

            // ViewWillDisappear is called directly after presenting, which drops the
            // MessagingCenter subscriptions made in ViewDidLoad while the contents are up.
            PresentViewController(readingContentsViewController, true, null);
            this.ViewWillDisappear(true);
        }
        /// <summary>
        /// 添加书签
        /// </summary>
        private void AddBookMark()
        {
            // bugfix mantis:7837 书签数量限制
            nuint bookMarkCount = Scene.GetAllBookmarks().Count;
            // At 300 or more bookmarks an alert is shown and nothing is added.
            if (bookMarkCount >= 300)
            {
                UIAlertView alertView = new UIAlertView(LocaleManager.Instance["Reading_Prompt"],
                    LocaleManager.Instance["Bookmark_Count_MAX"], null, LocaleManager.Instance["Alert_OK"]);
                alertView.DismissWithClickedButtonIndex(0, true);
                alertView.Show();

                return;
            }

            // The text field starts with Scene.IsBookMark and selects all on first edit, so typing
            // replaces it. OK (button 0) with empty text shows a warning and adds nothing. OK with
            // text creates the bookmark and sends RefreshBookmark. The other button does nothing.
            UIAlertView alert = new UIAlertView(LocaleManager.Instance["Reading_BookMark"], LocaleManager.Instance["reading_bookmark_add_tip"], null, LocaleManager.Instance["Reading_OK"], LocaleManager.Instance["Reading_Cancel_Bookmark"]);
            alert.AlertViewStyle = UIAlertViewStyle.PlainTextInput;
            alert.GetTextField(0).Text = Scene.IsBookMark;
            alert.GetTextField(0).EditingDidBegin += new EventHandler(delegate
            {
                alert.GetTextField(0).SelectAll(this);
            });
            alert.Clicked += new EventHandler<UIButtonEventArgs>(delegate(object sender, UIButtonEventArgs e)
            {
                if (0 == e.ButtonIndex && alert.GetTextField(0).Text.Length == 0)
                {
                    UIAlertView alertView = new UIAlertView(LocaleManager.Instance["Reading_BookMark"],
                           LocaleManager.Instance["Bookmark_uninput"], null, LocaleManager.Instance["Alert_OK"]);
                    alertView.Show();
                    return;
                }
                //生成书签Item添加到书签管理显示列表
                if (e.ButtonIndex == 0)
                {
                    string title_BookMark = alert.GetTextField(0).Text;
                    NSMutableDictionary bookmarkInfo = Scene.BookMakeWithTitle(title_BookMark);
                    /* 书签通知更新中心，适应多个View 需要更新数据的问题 */
                    MessagingCenter.Send(BookmarkNotificationMessage.RefreshBookmark, BookmarkNotificationMessage.RefreshBookmark);
                }
            });
            // Runs now, while the prompt is being set up, before the user has answered it.
            this.InvokeOnMainThread(delegate
            {
                SetBookmarkCheck();
            });

            // With no bookmarks yet, a guide alert comes first, and the bookmark prompt shows from
            // that alert's Clicked handler.
            if (bookMarkCount <= 0)
            {

                UIAlertView alertViewGuide = new UIAlertView(LocaleManager.Instance["Reading_Prompt"],
                    LocaleManager.Instance["Bookmark_Count_Guide"], null, LocaleManager.Instance["Alert_OK"]);
                alertViewGuide.Clicked += new EventHandler<UIButtonEventArgs>(delegate
                {
                    InvokeOnMainThread(delegate
                    {
                        alert.Show();
                    });
                });
                alertViewGuide.DismissWithClickedButtonIndex(0, true);
                alertViewGuide.Show();
            }
            else
            {
                alert.Show();
            }
        }
        #endregion

        #region － 邮件右键菜单 －

        /// <summary>
        /// Returning true lets this controller become first responder, which UIMenuController needs
        /// before it shows the custom items exported below.
        /// </summary>
        public override bool CanBecomeFirstResponder
        {
            get
            {
                return true;
            }
        }
        [Export("copyTextMenuItem:")]
        public void CopyTextMenuItem(NSObject sender)
        {
            string selectedText = Scene.SelectedText;
            UIPasteboard.General.String = selectedText;
        }

        //menuItem 添加的全选
        [Export("selectAllTextItem:")]
        public void SelectAllTextItem(NSObject sender)
        {
            Scene.SelectAll();
        }
        //menuItem添加批注
        [Export("noteMenuItem:")]
        public void NoteMenuItem(NSObject sender)
        {
            // Creates a note annotation at the selection and docks a 200-high handwriting panel at
            // the bottom of the window. When the panel asks for a frame update, it moves to just
            // below the top bar: 44 points down in landscape and 64 in portrait.
            HandWriteViewController hand_write_view = new HandWriteViewController();

            Annotation annotation = Scene.CreateAnnotation(CFAnnotationType.Note);
            hand_write_view.Delegate = this;
            hand_write_view.Scene = this.Scene;
            hand_write_view.UpdateFrame = delegate
            {
                nfloat offset = 0;
                if (this.InterfaceOrientation == UIInterfaceOrientation.LandscapeRight || this.InterfaceOrientation == UIInterfaceOrientation.LandscapeLeft)
                    offset = 44;
                else
                    offset = 64;
                hand_write_view.View.Frame = new CGRect(0, offset, hand_write_view.View.Bounds.Size.Width, hand_write_view.View.Bounds.Size.Height);
            };
            hand_write_view.TempAnnotation = annotation;
            var size = new CGSize(WindowWidth, 200);
            hand_write_view.View.Frame = new CGRect(new CGPoint(0, this.WindowHeight - 200), size);

            // The top and bottom menu bars move off-screen without animation, and the menu is
            // marked hidden; the lock a shown menu holds is released.
            this.View.ViewWithTag(7900).Frame =
                new CGRect(
                    this.View.ViewWithTag(7900).Frame.X,
                    -(this.View.ViewWithTag(7900).Frame.Height),
                    this.View.ViewWithTag(7900).Frame.Width,
                    this.View.ViewWithTag(7900).Frame.Height);

            this.View.ViewWithTag(7901).Frame =
                new CGRect(
                    this.View.ViewWithTag(7901).Frame.X,
                    this.View.Frame.Height,
                    this.View.ViewWithTag(7901).Frame.Width,
                    this.View.ViewWithTag(7901).Frame.Height);

            // Unlocks only when the menu was shown, since only then was nslock taken.
            if (isShowMenu) nslock.Unlock();
            isShowMenu = false;
            // The panel's controller joins this controller's children before its view is inserted.
            this.AddChildViewController(hand_write_view);
            this.View.InsertSubview(hand_write_view.View, this.View.Superview.Subviews.Length - 1);
        }

        //书签
        [Export("backMainMenuItem:")]
        public void BackMainMenuItem(NSObject sender)
        {
            Scene.BookMarkFlush();
        }
        [Export("highlightMenuItem:")]
        public void HighlightMenuItem(NSObject sender)
        {
            Scene.CreateAnnotation(CFAnnotationType.Underline);
        }
        [Export("crosslineMenuItem:")]
        public void CrosslineMenuItem(NSObject sender)
        {
            // Of the annotation items, only strike-through also hides the menu after annotating.
            Scene.CreateAnnotation(CFAnnotationType.Delete);
            ShowAndHideMenu(false);
        }
        [Export("underlineMenuItem:")]
        public void UnderlineMenuItem(NSObject Sender)
        {
            Scene.CreateAnnotation(CFAnnotationType.Underline);
        }
        [Export("annMenuItem:")]
        public void AnnMenuItem(NSObject sender)
        {
            // An empty selection returns at once. Only the first selected annotation is used, and
            // only a note opens the editor; other types do nothing here.
            var anns = Scene.GetSelectedAnnotations() as NSMutableArray;
            if (anns.Count == 0) return;
            var type = Scene.GetAnnotationUpdateType(anns.GetItem<Annotation>(0));
            if (type == CFAnnotationType.Note)
            {
                HandWriteViewController hand_write_view = new HandWriteViewController();
                hand_write_view.IsNewNote = false;
                // The selected note itself is edited; IsNewNote=false marks this as an edit.
                Annotation annotation = anns.GetItem<Annotation>(0);
                hand_write_view.Delegate = this;
                hand_write_view.Scene = this.Scene;
                hand_write_view.UpdateFrame = delegate
                {
                    nfloat offset = 0;
                    if (this.InterfaceOrientation == UIInterfaceOrientation.LandscapeRight || this.InterfaceOrientation == UIInterfaceOrientation.LandscapeLeft)
                        offset = 44;
                    else
                        offset = 64;
                    hand_write_view.View.Frame = new CGRect(0, offset, hand_write_view.View.Bounds.Size.Width, hand_write_view.View.Bounds.Size.Height);
                };
                hand_write_view.TempAnnotation = annotation;
                var size = new CGSize(WindowWidth, 200);
                hand_write_view.View.Frame = new CGRect(new CGPoint(0, this.WindowHeight - 200), size);

                this.View.ViewWithTag(7900).Frame =
                    new CGRect(
                        this.View.ViewWithTag(7900).Frame.X,
                        -(this.View.ViewWithTag(7900).Frame.Height),
                        this.View.ViewWithTag(7900).Frame.Width,
                        this.View.ViewWithTag(7900).Frame.Height);

                this.View.ViewWithTag(7901).Frame =
                    new CGRect(
                        this.View.ViewWithTag(7901).Frame.X,
                        this.View.Frame.Height,
                        this.View.ViewWithTag(7901).Frame.Width,
                        this.View.ViewWithTag(7901).Frame.Height);

                if (isShowMenu) nslock.Unlock();
                isShowMenu = false;
                this.AddChildViewController(hand_write_view);
                this.View.InsertSubview(hand_write_view.View, this.View.Superview.Subviews.Length - 1);
            }
        }
        [Export("drawMenuItem:")]
        public void DrawMenuItem(NSObject sender)
        {
            HandWriteViewController hand_write_view = new HandWriteViewController();

            // Works like the note item but for freehand drawing. The panel is flagged full-screen
            // in Y, and its frame updates go through showHandView with the screen height.
            Annotation annotation = Scene.CreateAnnotation(CFAnnotationType.Draw);

            hand_write_view.Delegate = this;
            hand_write_view.Scene = this.Scene;
            hand_write_view.UpdateFrame = delegate
            {
                //ios9中getFrame的值与旧版本不一样，取绝对值修复
                var handheight = UIScreen.MainScreen.Bounds.Size.Height;
                this.showHandView(this.View, hand_write_view.View, (int)handheight);
            };
            hand_write_view.TempAnnotation = annotation;
            var size = new CGSize(WindowWidth, 200);
            hand_write_view.View.Frame = new CGRect(new CGPoint(0, this.WindowHeight - 200), size);

            this.View.ViewWithTag(7900).Frame =
                new CGRect(
                    this.View.ViewWithTag(7900).Frame.X,
                    -(this.View.ViewWithTag(7900).Frame.Height),
                    this.View.ViewWithTag(7900).Frame.Width,
                    this.View.ViewWithTag(7900).Frame.Height);

            this.View.ViewWithTag(7901).Frame =
                new CGRect(
                    this.View.ViewWithTag(7901).Frame.X,
                    this.View.Frame.Height,
                    this.View.ViewWithTag(7901).Frame.Width,
                    this.View.ViewWithTag(7901).Frame.Height);

            if (isShowMenu) nslock.Unlock();
            isShowMenu = false;
            hand_write_view.IsFullScreenY = true;
            this.AddChildViewController(hand_write_view);
            this.View.InsertSubview(hand_write_view.View, this.View.Superview.Subviews.Length - 1);
        }

        [Export("selectSearchItem:")]
        public void SelectSearchItem(NSObject sender)
        {

        }


        #endregion

        #region - 书签 -

        //书签位置索引
        public void DeleteBookmark(int index)
        {
            // Deletes through the contents' bookmark list and then redraws with creatLine;
            // readingContentsViewController must exist, which happens only after OpenCatalog.
            this.readingContentsViewController.bookmarkViewController.DeleteBookmarkViaIndex(index);
            readingContentsViewController.creatLine();
        }

        public partial class BookmarkModelCompare : IEqualityComparer<BookMarkModel>
        {
        }

        #endregion

        #region - 目录 -
        /// <summary>
        /// 生成目录
        /// </summary>
        public void GenerateOutline()
        {
            // Runs only from the NONE state, so one build is in flight at a time. It marks
            // PROCESSING and builds the outline on the calling thread, which is a worker thread
            // when called from CloseBook. Then, on the main thread, it stores the result, marks
            // COMPLETE and refreshes the catalogue. With no contents controller nothing is built.
            if (this.readingContentsViewController != null)
            {
                if (this.readingContentsViewController.catalogViewController.currentGenerateOutlineStatus == BookViewer.GenerateOutline.NONE)
                {
                    this.readingContentsViewController.catalogViewController.currentGenerateOutlineStatus = BookViewer.GenerateOutline.PROCESSING;
                    NSMutableArray arr = this.Scene.GenerateOutline();

                    this.InvokeOnMainThread(delegate
                    {
                        // An empty result keeps the previous outline list but is still marked
                        // COMPLETE.
                        if (arr.Count > 0)
                            this.readingContentsViewController.catalogViewController.outlinesArray = arr;
                        this.readingContentsViewController.catalogViewController.currentGenerateOutlineStatus = BookViewer.GenerateOutline.COMPLETE;
                        this.readingContentsViewController.catalogViewController.NavigationItem.RightBarButtonItem = null;
                        this.readingContentsViewController.catalogViewController.tableView.ReloadData();
                        this.readingContentsViewController.catalogViewController.ScrolltoCurrentIndexRow();
                    });
                }
            }
        }
        /// <summary>
        /// 清除目录
        /// </summary>
        public void DeleteOutline()
        {
            // Resets the status to NONE, so the next GenerateOutline builds again; with no
            // contents controller the scene's outline is left as is.
            if (this.readingContentsViewController != null)
            {
                this.Scene.ClearOutline();
                this.readingContentsViewController.catalogViewController.outlinesArray = new NSMutableArray();
                this.readingContentsViewController.catalogViewController.currentGenerateOutlineStatus = BookViewer.GenerateOutline.NONE;
                // The close calls this on a worker thread, so the table reloads on the main thread.
                this.InvokeOnMainThread(delegate { this.readingContentsViewController.catalogViewController.tableView.ReloadData(); });
            }
        }

        public void DidSelectPage(NSMutableDictionary dic)
        {
            // The reader moves to the selected bookmark or catalogue position.
            if (dic != null) this.Scene.GotoPosition(dic);
            // dic may be null, in which case SetMenuProgressAndBookmark reads the scene's own
            // progress.
            this.SetMenuProgressAndBookmark(dic);
        }

        public void DismissReadingContents()
        {
            // Removes the catalogue's notification observations, including the two OpenCatalog
            // registered, before dismissing.
            NSNotificationCenter.DefaultCenter.RemoveObserver(readingContentsViewController?.catalogViewController);
            this.DismissViewController(false, null);
            // Called directly, matching the direct ViewWillDisappear call in OpenCatalog.
            ViewWillAppear(true);
        }

        #endregion

        #region - 收藏界面回调作者编辑界面书签Title -

        /// <summary>
        /// Uses the same prompt rules as AddBookMark: OK with empty text warns and changes nothing,
        /// and OK with text renames the bookmark at nIndex and tells the bookmark list to refresh.
        /// </summary>
        public void EditingBookMarkOldTitle(string oldTitle, int nIndex)
        {
            UIAlertView alert = new UIAlertView(LocaleManager.Instance["Reading_BookMark"], LocaleManager.Instance["reading_bookmark_add_tip"], null, LocaleManager.Instance["Reading_OK"], LocaleManager.Instance["Reading_Cancel_Bookmark"]);
            alert.AlertViewStyle = UIAlertViewStyle.PlainTextInput;
            alert.GetTextField(0).Text = oldTitle;
            alert.GetTextField(0).EditingDidBegin += new EventHandler(delegate
            {
                alert.GetTextField(0).SelectAll(this);
            });
            alert.Clicked += new EventHandler<UIButtonEventArgs>(delegate(object sender, UIButtonEventArgs e)
            {
                if (0 == e.ButtonIndex && alert.GetTextField(0).Text.Length == 0)
                {
                    UIAlertView alertView = new UIAlertView(LocaleManager.Instance["Reading_BookMark"],
                           LocaleManager.Instance["Bookmark_uninput"], null, LocaleManager.Instance["Alert_OK"]);
                    alertView.Show();
                    return;
                }
                //生成书签Item添加到书签管理显示列表
                if (e.ButtonIndex == 0)
                {
                    string title_BookMark = alert.GetTextField(0).Text;
                    // The prompt starts with oldTitle; the bookmark at nIndex takes the entered title.
                    Scene.EditingBookMarkOldTitle(title_BookMark, nIndex);
                    /* 书签通知更新中心，适应多个View 需要更新数据的问题 */
                    readingContentsViewController.bookmarkViewController.DidModifyBookmarks(null);
                }
            });
            alert.Show();
        }

        #endregion

        /// <summary>
        /// Receives scene events and turns them into controller actions; viewCon must be set before
        /// the scene calls back, because every handler uses it.
        /// </summary>
        public class ReadingSceneDelegate : PrivoVanSceneDelegate
        {
            public ReadingViewController viewCon;

            public override void SingleTap(CGPoint pt)
            {
                // A single tap toggles the menu based on its current state.
                viewCon.ShowAndHideMenu(!viewCon.isShowMenu);
                return;
            }

            public override void DidTurnPage()
            {
                // The bookmark icon and slider are updated through Utils.InvokeOnMainThread,
                // converting the 0 to 100 percent to a fraction.
                Utils.InvokeOnMainThread(viewCon, delegate
                {
                    viewCon.SetBookmarkCheck();
                    viewCon.ChangeProgress(viewCon.Scene.GetReadingProgress().GetFloat("percent") / 100.0);
                });
                return;
            }
            public override void PopAnnotationViewController()
            {

            }

            /// <summary>
            /// Any finished annotation hides the menu and releases nslock.
            /// </summary>
            public override void DidAnnotated(nint type)
            {
                viewCon.ShowAndHideMenu(false);
            }

            // The outline's progress and completion go to the catalogue as its notifications.
            public override void ProcessingCatalog(nfloat percent)
            {
                NSMutableDictionary info = new NSMutableDictionary();
                info[CatalogNotificationMessage.ProcessingCatalogNotification] = NSNumber.FromFloat((float)percent);
                NSNotificationCenter.DefaultCenter.PostNotificationName(CatalogNotificationMessage.ProcessingCatalogNotification, info);
            }

            public override void CompletedCatalog()
            {
                NSNotificationCenter.DefaultCenter.PostNotificationName(CatalogNotificationMessage.CompletingCatalogNotification, null);
            }

            /// <summary>
            /// Hides the menu and, if the view is loaded, shows an alert whose delegate closes the
            /// scene with code 0 and then calls CloseBookCallback.
            /// </summary>
            public override void ChangedStrategy()
            {
                Utils.InvokeOnMainThread(viewCon, delegate
                {
                    viewCon.ShowAndHideMenu(false);
                    if (viewCon.IsViewLoaded)
                    {
                        UIAlertView alert = new UIAlertView();
                        alert.Delegate = new DorriRo.Common.AlertViewDelegate<ReadingViewController>(viewCon, delegate(ReadingViewController viewController)
                        {
                            viewController.Scene.CloseBook(0);
                            viewController.CloseBookCallback();
                        });
                        alert.Title = LocaleManager.Instance["BookOpenFails_Title"];
                        alert.Message = LocaleManager.Instance["BookOpenFails_Message"];
                        // 修改提示文字
                        alert.AddButton(LocaleManager.Instance["BookOpenFails_Open_New_Book"]);
                        alert.AddButton(LocaleManager.Instance["BookOpenFails_Close"]);
                        alert.Show();
                    }
                });
            }

            [Export("saveLightDegree:")]
            public void SaveLightDegree(nfloat degress)
            {
                UserProfileManager.SetDegreeLight(degress);
            }
            /// <summary>
            /// Turns a saved annotation dictionary into stored records. Type 0 inserts a note into
            /// the database and UserNote. Type 2 saves the drawing's points to the book's
            /// handwriting file and adds a draw item. Any other type removes the note from UserNote
            /// and the database. Notes take their page from "CurrentPage", replaced by
            /// "mHeaderPageNumber" when that key is present and non-null.
            /// </summary>
            [Export("saveAnnData:")]
            public void SaveAnnData(NSMutableDictionary dict)
            {
                nint type = dict.ObjectForKey(new NSString("Type")).ToString().ToInt32();
                viewCon.DidAnnotated(type);
                string content = dict.ObjectForKey(new NSString("Content")).ToString();
                UserNotefulItem noteItem = new UserNotefulItem();
                noteItem.Title = dict.ObjectForKey(new NSString("Title")).ToString();
                noteItem.Page = dict.ObjectForKey(new NSString("CurrentPage")).ToString().ToInt32();
                if (dict.ContainsKey(new NSString("mHeaderPageNumber")))
                {
                    if (dict.ObjectForKey(new NSString("mHeaderPageNumber")) != null)
                    {
                        noteItem.Page = dict.ObjectForKey(new NSString("mHeaderPageNumber")).ToString().ToInt32();
                    }
                }
                noteItem.Content = content;
                // A title longer than Constants.NOTE_PLACE is cut to that many characters; shorter
                // titles stay whole.
                noteItem.TitleShow = noteItem.Title.Length > Constants.NOTE_PLACE ? noteItem.Title.Substring(0, Constants.NOTE_PLACE) : noteItem.Title;
                noteItem.BookPath = BookInfo.BookPathOrganized(viewCon.Scene.BookInfo.BookPath);
                noteItem.RetailerID = BookInfo.RetailerID(viewCon.Scene.BookInfo.BookPath);
                if (type == 0)
                {
                    nint noteIndex = DatabaseHandler.InsertNote(noteItem);
                    noteItem.Index_In_Db = noteIndex;
                    UserNote.GetInstance().AddNote(noteItem);
                    // add local digest/book;
                    viewCon.readingContentsViewController.ReloadData();
                    MessagingCenter.Send(noteItem, HandWriteViewMessages.AnnotationCreated, HandWriteViewMessages.Annotated);
                }
                else if (type == 2)
                {
                    var points = dict.ObjectForKey(new NSString("mPoints"));

                    // The point array is serialized to an XML property list string for the draw view
                    // (the OpenStep format can be read but not written).
                    string pointsPlist = new Foundation.NSString(NSPropertyListSerialization.DataFromPropertyList(points as NSMutableArray, NSPropertyListFormat.Xml, out NSError error), NSStringEncoding.UTF8);
                    Widgets.HalloDrawView.getInstance().updateLinesQueueWithCutStatus(pointsPlist);

                    Widgets.HalloDrawView.getInstance().ResetDefaultWidthAlpha();

                    // The drawing is saved to the book's handwriting data URL, and that path is
                    // stored on the draw item.
                    var docurl = PrivoVan.iOS.DataUtil.handWriteDataUrl(viewCon.Scene.BookInfo.BookPath);
                    Widgets.HalloDrawView.getInstance().SaveToFile(docurl);
                    UserNotefulItem drawItem = new UserNotefulItem();
                    drawItem.Page = dict.ObjectForKey(new NSString("page")).ToString().ToInt32();
                    drawItem.DocUrl = docurl.Path;
                    drawItem.RetailerID = BookInfo.RetailerID(viewCon.Scene.BookInfo.BookPath);
                    drawItem.BookPath = BookInfo.BookPathOrganized(viewCon.Scene.BookInfo.BookPath);
                    // Epub drawings take their page from "HtmlNumber" instead of "page".
                    if (viewCon.Scene.DocType == PrivovanDocType.Epub)
                    {
                        drawItem.Page = dict.ObjectForKey(new NSString("HtmlNumber")).ToString().ToInt32();
                    }
                    UserNote.GetInstance().AddDraw(drawItem);
                    MessagingCenter.Send(drawItem, HandWriteViewMessages.AnnotationCreated, HandWriteViewMessages.Drawed);
                }
                else
                {
                    noteItem.DocUrl = "0";
                    UserNote.GetInstance().RemoveNote(noteItem);
                    DatabaseHandler.DeleteNote(noteItem);
                    Utils.InvokeOnMainThread(viewCon, () =>
                    {
                       viewCon.readingContentsViewController.ReloadData();
                    });
                    // bugfix mantis:4832
                    viewCon.readingContentsViewController.ReloadData();
                    // send annotation notify.
                    MessagingCenter.Send(noteItem, HandWriteViewMessages.AnnotationDeleted);
                }

            }
        }

        /// <summary>
        /// Relays search events between the scene and searchViewController. The reader view is
        /// hidden while searching and shown again when the search ends or a result is picked.
        /// </summary>
        public class ReadingSearchDelegate : SearchTextDelegate
        {
            private ReadingViewController readCon;

            public ReadingSearchDelegate(ReadingViewController con)
            {
                readCon = con;
            }

            // 停止搜索
            public override void StopSearch()
            {
                // 结束搜索
                readCon.Scene.StopSearch();
                readCon.View.Hidden = false;

                // An empty result array clears the list before dismissing, and the keyword match
                // positions are cleared as well.
                readCon.searchViewController.SearchResultArray = new SearchResultArray();

                readCon.searchViewController.HiddenNotificationView();
                readCon.DismissViewController(false, null);
                SearchHelper.Instance.KeyWordMatchedPositions.Clear();
            }

            // 选择搜索结果
            public override void DidSelectResult(NSMutableDictionary resultDic)
            {
                // 跳转到搜索到的地方
                readCon.Scene.GotoSearchPosition(resultDic);
                readCon.Scene.UpdateSearch();
                // 标示搜索词
                readCon.Scene.MarkResult();

                // 收起搜索界面
                readCon.searchViewController.View.Hidden = true;

                readCon.View.Hidden = false;
            }

            // 正在搜索的结果
            public override void SearchingFor(NSMutableDictionary pos)
            {
                // 跳转到搜索到的结果
                readCon.Scene.GotoSearchPosition(pos, true);
            }

            // 返回阅读界面
            public override void BackToRead()
            {
                // 结束搜索
                readCon.Scene.StopSearch();
                readCon.View.Hidden = false;
            }

            public override void BeginSearch()
            {
                // 搜索搜索字符串
                readCon.Scene.BeginSearch();

                // The scene's search has already run on the calling thread. This block hands the
                // results to the list on the main thread and starts a one-shot 500 ms timer that
                // calls LoopFindMatchesFromCallback with the scene delegate.
                Action mainaction = () =>
                {
                    // 搜索结果列表展示
                    readCon.searchViewController.SearchResultArray = readCon.Scene.ResultArray;
                    readCon.searchViewController.Table.ReloadData();
                    NSTimer.CreateScheduledTimer(TimeSpan.FromMilliseconds(500), delegate
                    {
                        readCon.Scene.LoopFindMatchesFromCallback(readCon.sceneDelegate);
                    });
                };
                Utils.InvokeOnMainThread(readCon, mainaction);

                // 结束搜索
                readCon.Scene.StopSearch();
            }

            public override void SearchDoneWithHeight(nfloat height)
            {
                // Selects the first result when there is at least one, and index -1 when the list
                // is empty, both on the main thread.
                if (readCon.searchViewController.SearchResultArray.Count != 0)
                {
                    Utils.InvokeOnMainThread(readCon, () =>
                    {
                        readCon.searchViewController.HiddenNotificationView();
                        readCon.searchViewController.SearchOverlayViewcontroller.SetSelectedIndex(0);
                    });
                }
                else if (readCon.searchViewController.SearchResultArray.Count == 0)
                {
                    Utils.InvokeOnMainThread(readCon, () =>
                        readCon.searchViewController.SearchOverlayViewcontroller.SetSelectedIndex(-1));
                }
            }

            public override void WillSearch()
            {
                // 隐藏搜索无结果提示界面
                readCon.searchViewController.HiddenNotificationView();
                readCon.View.Hidden = true;
            }

            public override void SearchloopDone()
            {
                return;
            }
            public override void RotateSearching(UIInterfaceOrientation toInterfaceOrientation)
            {
                // Utils.ChangeScreenArg works out whether the new orientation is landscape, and
                // the scene is told the result.
                Utils.ChangeScreenArg(toInterfaceOrientation, out bool isLand);
                readCon.Scene.SetIsLand(isLand);
            }

            public override void ClickCancelSearhingbutton()
            {
                readCon.Scene.ClickCancelSearhingbutton();
            }
        }
    }
}
