using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DorriRo.Database.Models;
using DorriRo.JSInvoke;
using DorriRo.KitOperator;

namespace DorriRo.LocalBook
{
    /// <summary>
    /// The page's synchronous queries. Each runs its database work on the thread pool, so a caller on
    /// the main thread does not wait on its own queue.
    /// </summary>
    public partial class LocalBookMgr
    {
        public LocalBookInfo QueryBookInfo(string iDentifier)
        {
            FileInfo file = Task.Run(() => databaseOp.SelectFileByIDentifier(iDentifier)).Result;
            if (file == null)
            {
                return null;
            }
            LocalBookInfo info = new LocalBookInfo
            {
                SourceType = file.FileSourceID,
                FileType = file.FileType,
                Identifier = file.IDentifier,
                BookTitle = file.Title,
                CebxFullPath = file.FilePath,
                // A bought or borrowed book opens through its licence, beside it unless its row names one.
                CvxFullPath = file.FileSourceID == SourceType.Local || !string.IsNullOrWhiteSpace(file.CvxFilePath)
                    ? file.CvxFilePath : System.IO.Path.ChangeExtension(file.FilePath, ".cvx")
            };
            // A downloaded book is stored as its CFX ticket, which names the book and licence files.
            if (string.Equals(System.IO.Path.GetExtension(file.FilePath), ".cfx", StringComparison.OrdinalIgnoreCase))
            {
                string identifier, cvxUrl, cebxPath, cvxPath;
                new DrmOperator().ParseCFX(file.FilePath, out identifier, out cvxUrl, out cebxPath, out cvxPath);
                info.CfxFullPath = file.FilePath;
                info.CebxFullPath = cebxPath;
                info.CvxFullPath = cvxPath;
            }
            return info;
        }

        public StatusType BookStatue(string iDentifier)
        {
            FileInfo file = Task.Run(() => databaseOp.SelectFileByIDentifier(iDentifier)).Result;
            return file == null ? StatusType.UnExisted : file.StatusID;
        }

        public async void UpdateBookOpenDate(string iDentifier)
        {
            int fileID = await databaseOp.SelectFileIdByIdentifier(iDentifier);
            FileHistoryInfoItem history = await databaseOp.SelectFileHistoryInfoItemByFileID(fileID);
            if (history != null)
            {
                history.LastReadingTime = DateTime.Now;
                await databaseOp.UpdateFileHistoryInfoItem(history);
            }
        }

        public void DeleteBook(string iDentifier)
        {
            Task.Run(async () =>
            {
                int fileID = await databaseOp.SelectFileIdByIdentifier(iDentifier);
                if (fileID != -1)
                {
                    await databaseOp.DeleteFileByID(fileID);
                }
            }).Wait();
        }

        /// <summary>
        /// Books whose title contains filter (all of them when it is null); returns their count.
        /// </summary>
        public int QueryBooks(string filter, out List<JSResultGetBookInformationParams> books)
        {
            List<FileInfo> files = Task.Run(() => databaseOp.SelectAllFileInfo()).Result;
            books = files.Where(f => filter == null || (f.Title ?? "").Contains(filter)).Select(JSCallback.ToBookInformation).ToList();
            return books.Count;
        }

        /// <summary>
        /// Registers the book the kit has just read (its CurrentInfo) under its identifier.
        /// </summary>
        public async Task<int> AddLocalCebxData(string iDentifier, string title, string authors, string publisher,
            DateTime publishDate, long fileSize, long archiveSize, DateTime lastWriteTime)
        {
            return await databaseOp.InsertInformation(new FileInfo
            {
                FilePath = iGetBookInfo.CurrentInfo.FullFilePath, IDentifier = iDentifier, Title = title, Author = authors,
                Publisher = publisher, PublishDate = publishDate, FileSize = (int)fileSize, DateAddes = lastWriteTime,
                TotalPage = iGetBookInfo.CurrentInfo.PageCount, FileType = FileType.Local, FileSourceID = SourceType.Local,
                StatusID = StatusType.Downloaded
            });
        }

        public async Task<int> AddDownloadedBookInfo(FileInfo fileInfo)
        {
            fileInfo.StatusID = StatusType.Downloaded;
            fileInfo.Title = fileInfo.Title ?? System.IO.Path.GetFileNameWithoutExtension(fileInfo.FileFullPath);
            return await databaseOp.InsertInformation(fileInfo);
        }
    }
}
