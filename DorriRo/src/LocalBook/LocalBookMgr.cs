/*
 * Manages local book files for a JavaScript front end through one lazily created shared instance.
 * Opening a book copies it into the app's storage and reads its metadata. On a first open (no
 * stored file ID) it also unpacks the book and writes its book, file, history and outline rows
 * before notifying the JS side. The query methods look a book up by identifier, fetch its stored
 * rows and hand them to the JS callback, so results arrive through callbacks rather than return
 * values. Most public methods are async void, so callers cannot await them or catch their
 * exceptions.
 */
using System;
using System.Collections.Generic;

using DorriRo.Database.Models;
using DorriRo.FileIO;
using DorriRo.JSInvoke;
using DorriRo.KitOperator;

namespace DorriRo.LocalBook
{
    public partial class LocalBookMgr
    {

        #region RegionParameter

        /// <summary>
        /// Lazy&lt;T&gt; uses thread-safe initialization by default, so the private constructor
        /// runs at most once, on the first read of GetInstance.
        /// </summary>
        private static readonly Lazy<LocalBookMgr> lazy = new Lazy<LocalBookMgr>(() => new LocalBookMgr());

        private Database.Data.DatabaseOperate databaseOp;
        private IGetBookInfo iGetBookInfo;  
        private IFileIO fileIO;
        private JSCallback jsCallback;

        public static LocalBookMgr GetInstance
        {
            get
            {
                return lazy.Value;
            }
        }

        #endregion

        #region Initialize

        /// <summary>
        /// fileIO comes from the Xamarin.Forms DependencyService, so a platform IFileIO
        /// implementation has to be registered before GetInstance is first read.
        /// </summary>
        private LocalBookMgr()
        {
            databaseOp = Database.Data.DatabaseOperate.GetInstance;
            iGetBookInfo = CebxFile.CebxKitOperateor.GetInstance;
            fileIO = Xamarin.Forms.DependencyService.Get<IFileIO>();
            jsCallback = JSCallback.GetInstance;
        }

        #endregion

        #region OpenBook

        /// <summary>
        /// cvxFullPath is written only into the new file record on a first open; later opens do not
        /// use it.
        /// </summary>
        public async void OpenBook(string fileFullPath, string cvxFullPath)
        {
            // The copy finishes before metadata is read, and the book's identifier then decides
            // whether the book is already stored.
            await fileIO.CopyFileToAppPath(fileFullPath);       //copy file to app sandbox   

            var info = await iGetBookInfo.GetBookInfo(fileFullPath);     
            string identifier = info.IDentifier;

            var fileInfo = await databaseOp.SelectFileInfoByIdentifier(identifier);
            int fileID = fileInfo.FileId;

            // A FileId of -1 means no file row exists for this identifier, so this block writes
            // the book's initial rows.
            if (fileID == -1)      //first open book
            {
                // The stored path points at the copy in the app folder, not at fileFullPath:
                // AppPath "/data/app/" and LastFileName "a.cebx" give "/data/app/a.cebx".
                info.FullFilePath = fileIO.AppPath + info.LastFileName;

                iGetBookInfo.CurrentInfo = info;

                iGetBookInfo.UnzipCebxPackage(Convert.ToInt32(info.FileSize), fileFullPath);

                await databaseOp.InsertNewInformation(-1, InforType.BookInfo, info.ISBN, info.Title, info.Authors,
                    info.Keyword, info.Detail, info.Language, info.Publisher, "", info.PublishDate);

                await databaseOp.InsertNewFileInfo(cvxFullPath, FileType.Local, identifier, info.Title,
                    DateTime.Now.ToLongTimeString(), info.LastFileName, info.FileSize, info.FileFormatVersion, TimeFormat.millisecond);

                // The file row is read back to get its new FileId, which the history and outline
                // rows need.
                var fileInfoNew = await databaseOp.SelectFileInfoByIdentifier(identifier);

                // The history row starts with -1 placeholders for position and progress, in reflow
                // mode.
                await databaseOp.InsertNewFileHistoryInfo(fileInfoNew.FileId, DateTime.Now.ToLongTimeString(), -1, -1, -1, -1.0f, -1.0f, -1.0f, ReadingMode.ReflowMode);

                await databaseOp.InsertNewOutline(fileInfoNew.FileId, -1, "", "", 0);
                await databaseOp.InsertNewOutlineMaped("", 0, 0, 0, "");
            }
 
            // Runs for both new and existing books, so the JS side is told once per call.
            jsCallback.EventBookOpened(fileFullPath, identifier);
        }

        /// <summary>
        /// 打开已添加的书籍
        /// </summary>
        /// <param name="iDentifier"></param>
        public async void OpenBook(string iDentifier)
        {
            // The stored path is read from the file's CebxFullPathKey entry, and the book is
            // reopened with a single space as cvxFullPath. That call is not awaited, so this
            // method completes before the open does.
            int fileID = await databaseOp.SelectFileIdByIdentifier(iDentifier);
            var file = await databaseOp.SelectFileInfoByKeyword(fileID, CommonConstant.CebxFullPathKey);
            OpenBook(file.KeyValue, " ");
        }

        #endregion

        #region GetBookInfo

        /// <summary>
        /// Blocks on Result to read the identifier synchronously, then hands the rest to the
        /// private overload, which is not awaited.
        /// </summary>
        public void AddLocalCebxData(string fileFullPath, out string iDentifier)
        {
            iDentifier = "";
            var info = iGetBookInfo.GetBookInfo(fileFullPath).Result;
            iDentifier = info.IDentifier;

            // With two string arguments this resolves to the private overload, not back to this
            // method.
            AddLocalCebxData(iDentifier, fileFullPath);
        }

        private async void AddLocalCebxData(string iDentifier, string fileFullPath)
        {
            var info = await iGetBookInfo.GetBookInfo(fileFullPath);
            int fileID = await databaseOp.SelectFileIdByIdentifier(iDentifier);

            ArchiveInfo archiveInfo = await iGetBookInfo.GetBookArchiveInfo(fileFullPath);

            // The archive length is passed for two parameters, alongside the title, authors,
            // publisher and publish date from the book info.
            await AddLocalCebxData(iDentifier, info.Title, info.Authors, info.Publisher, info.PublishDate, archiveInfo.Length,
                archiveInfo.Length, archiveInfo.LastWriteTime);
        }

        /// <summary>
        /// get all book's info for js load
        /// </summary>
        public async void JSGetAllBookInfo()
        {
            // Every file row is sent to the JS side in one callback.
            List<FileInfo> infoList = await databaseOp.SelectAllFileInfo();

            jsCallback.AllBookInfoLoaded(infoList);
        }

        public async void JSGetBookInfo(string iDentifier)
        {
            int fileID = await databaseOp.SelectFileIdByIdentifier(iDentifier);
            FileInfo fileInfo = await databaseOp.SelectFileByFileID(fileID);

            jsCallback.BookInfoLoaded(fileInfo);
        }

        /// <summary>
        /// 跳转到具体阅读页
        /// </summary>
        /// <param name="iDentifier"></param>
        public async void JSGetBookStatus(string iDentifier)
        {
            int fileID = await databaseOp.SelectFileIdByIdentifier(iDentifier);
            FileInfo fileInfo = await databaseOp.SelectFileByFileID(fileID);

            // Only the file's KeyValue is passed to the JS side.
            jsCallback.BookStatusLoaded(fileInfo.KeyValue);
        }

        /// <summary>
        /// 加载书籍阅读进度
        /// </summary>
        /// <param name="iDentifier"></param>
        public async void JSGetBookReadingProgress(string iDentifier)
        {
            int fileID = await databaseOp.SelectFileIdByIdentifier(iDentifier);
            // Looking up the CebxFullPathKey entry makes KeyValue the book's path. Its FileId then
            // selects the history item whose page number and progress go to JS.
            FileInfo fileInfo = await databaseOp.SelectFileInfoByKeyword(fileID, CommonConstant.CebxFullPathKey);

            FileHistoryInfoItem historyItem = await databaseOp.SelectFileHistoryInfoItemByFileID(fileInfo.FileId);

            jsCallback.BookReadingProgressLoaded(fileInfo.KeyValue, historyItem.PageNumber, historyItem.ReadingProgress);
        }

        public async void UpdateBookReadServerProgress(string metaId, int pageNum, float readingProgress,
            int paraIndex, int elemIndex)
        {
            // metaId is matched against MetaIDKey information to find the book identifier, and
            // from that its file ID.
            var metainfo = await databaseOp.SelectInformationByKeywordAndValue(CommonConstant.MetaIDKey, metaId);
            var fileid = await databaseOp.SelectFileIdByIdentifier(metainfo.IDentifier);

            // Each call inserts a history row in fixed-layout mode with the current time, using
            // zero for the two unsupplied float values.
            await databaseOp.InsertNewFileHistoryInfo(fileid, DateTime.Now.ToLongTimeString(), paraIndex,
                elemIndex, pageNum, 0, 0, readingProgress, ReadingMode.FixedLayout);
        }

        #endregion

    }
}
