/*
 * Stores and reads an e-reader's local data in one SQLite file: files, their reading history,
 * annotations, user settings, book metadata and outlines. A single lazily built instance holds one
 * async connection, and its constructor creates any missing tables before the first query can run.
 * Inserting a file first checks its identifier, then adds a matching history row, so every file
 * added through InsertInformation starts with a history entry keyed by the same FileID.
 * UpdateTableInfoField loads one book's summary into instance fields, which GetTableInfoField and
 * GetInfoTableTitle read later, so it must be awaited before those getters are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SQLite;
using System.Diagnostics;
using DorriRo.Common;
using DorriRo.Database.Models;
using DorriRo.FileIO;

namespace DorriRo.Database.Data
{
    public class DatabaseOperate
    {
        /// <summary>
        /// Lazy&lt;T&gt; is thread-safe by default, so concurrent first calls to GetInstance still
        /// build exactly one instance against the database file path.
        /// </summary>
        private static readonly Lazy<DatabaseOperate> lazy = new Lazy<DatabaseOperate>(()
                   => new DatabaseOperate(FilePath.DatabaseFileName));

        public static DatabaseOperate GetInstance
        {
            get { return lazy.Value; }
        }

        readonly SQLiteAsyncConnection database;
        readonly SQLitePCL.sqlite3 sqlite3;

        /// <summary>
        /// Table creation blocks inside the constructor, so the first access to GetInstance does
        /// synchronous disk work.
        /// </summary>
        private DatabaseOperate(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // 数据表初始化
            CreateTableInitialization();
        }

        // 删除指定FileID的文件
        public async Task<int> DeleteFileByID(int FileID)
        {
            // sqlite-net deletes by primary key, so a FileInfo holding only FileID is enough; the
            // result is the number of rows removed, 0 when the ID is absent.
            return await database.DeleteAsync(new FileInfo { FileID = FileID });
        }
        ///****************************  FileInfo相关  *************************///

        // 无条件的查询指定文件的信息
        public async Task<FileInfo> SelectFileByFileID(int FileID)
        {
            // ContinueWith picks the first matching row, or null when none match; if the query
            // faults, reading t.Result rethrows its error to the awaiting caller.
            return await database.Table<FileInfo>().Where(f => f.FileID == FileID).ToListAsync()
                                 .ContinueWith(t => { return t.Result.Count > 0 ? t.Result[0] : null; });
        }
        // 根据文件的唯一标识查询文件的信息。
        public async Task<FileInfo> SelectFileByIDentifier(string IDentifier)
        {
            return await database.Table<FileInfo>().Where(f => f.IDentifier == IDentifier).ToListAsync()
                                 .ContinueWith(t => { return t.Result.Count > 0 ? t.Result[0] : null; });
        }
        // 根据文件路径查询文件的信息。
        public async Task<FileInfo> SelectFileByFilePath(string FilePath)
        {
            return await database.Table<FileInfo>().Where(f => f.FilePath == FilePath).ToListAsync()
                                 .ContinueWith(t => { return t.Result.Count > 0 ? t.Result[0] : null; });
        }
        // 根据指定条件查询文件的信息，如根据文件名查询文件的信息。
        public async Task<FileInfo> SelectFileByTitle(string Title)
        {
            return await database.Table<FileInfo>().Where(f => f.Title == Title).ToListAsync()
                                 .ContinueWith(t => { return t.Result.Count > 0 ? t.Result[0] : null; });
        }
        // 单条数据的插入
        public async Task<int> InsertInformation(FileInfo item)
        {
            // The identifier lookup guards against duplicates: a new identifier is inserted and
            // returns 1, while an existing one writes nothing and returns -11.
            return await SelectFileByIDentifier(item.IDentifier)
                 .ContinueWith(async t =>
                 {
                     if (t.Result == null)
                     {
                         int result = await database.InsertAsync(item);
                         if (result == 1)
                         {
                             // The row is read back by identifier to get the FileID that SQLite
                             // assigned, which the new history row needs; it starts at progress 0.
                             await SelectFileByIDentifier(item.IDentifier).ContinueWith(a =>
                             {
                                 Debug.WriteLine("@@@@@@@:" + a.Result.FilePath);
                                 // 创建新的历史文件
                                 return InsertFileHistoryInfoItem(new FileHistoryInfoItem { FileID = a.Result.FileID, LastReadingProgress = 0 });
                             }).Unwrap();
                             return result;
                         }
                         return result;
                     }
                     return -11;
                 }).Unwrap();
        }
        // 多条数据的插入
        public async Task<bool> InsertAllFileInfo(IEnumerable<FileInfo> items)
        {
            // Items whose IDentifier already exists are skipped. Each item is inserted with its
            // history row before the next is looked up; a failed insert throws to the caller.
            foreach (var item in items)
            {
                await SelectFileByIDentifier(item.IDentifier)
                 .ContinueWith(async t =>
                 {
                     if (t.Result == null)
                     {
                         await database.InsertAsync(item).ContinueWith(async r =>
                         {
                             if (r.Result == 1)
                             {
                                 await SelectFileByIDentifier(item.IDentifier).ContinueWith(a =>
                                 {
                                     // 创建新的历史文件
                                     return InsertFileHistoryInfoItem(new FileHistoryInfoItem { FileID = a.Result.FileID });
                                 }).Unwrap();
                             }
                         }).Unwrap();
                     }
                 }).Unwrap();
            }
            // Returns true whenever the loop finishes, including when every item was skipped as a
            // duplicate.
            return true;
        }
        // 单条数据的更新
        public async Task<int> UpdateBook(FileInfo item)
        {
            return await database.UpdateAsync(item);
        }

        ///****************************  Annotations相关  *************************///
        // 单条批注数据的插入
        public async Task<int> InsertFileAnnotations(FileAnnotationsInfo items)
        {
            return await database.InsertAsync(items);
        }
        // 读取该FileID下的所有批注

        public async Task<List<FileAnnotationsInfo>> SelectAllFileAnnotationsByFileID(int FileID)
        {
            return await database.Table<FileAnnotationsInfo>().Where(f => f.FileID == FileID).ToListAsync();
        }

        //读取所有画笔批注
        public async Task<List<FileAnnotationsInfo>> SelectAllFileToDraw(int FileID)
        {

            // Type 1 marks drawing annotations in FileAnnotationsInfo.
            return await database.Table<FileAnnotationsInfo>().Where(f => f.FileID == FileID && f.Type == 1).ToListAsync();
        }

        // 所有批注中最大的AnnID，没有批注时为0
        public async Task<int> SelectMaxAnnID()
        {
            return (await database.Table<FileAnnotationsInfo>().OrderByDescending(f => f.AnnID).FirstOrDefaultAsync())?.AnnID ?? 0;
        }

        // 根据指定条件查询文件批注的信息。
        public async Task<List<FileAnnotationsInfo>> SelectFileAnnotationsBy(int FileID)
        {
            return await database.Table<FileAnnotationsInfo>().Where(f => f.FileID == FileID).ToListAsync();
        }

        // 单条批注数据的更新
        public async Task<int> UpdateFileAnnotations(FileAnnotationsInfo items)
        {
            return await database.UpdateAsync(items);
        }

        // 单条批注数据的删除（按 AnnID）
        public async Task<int> DeleteFileAnnotations(FileAnnotationsInfo items)
        {
            return await database.DeleteAsync(items);
        }

        ///****************************  FileHistoryInfoItem相关  *************************///
        // 无条件的查询指定历史文件的信息
        public async Task<FileHistoryInfoItem> SelectFileHistoryInfoItemByFileID(int FileID)
        {
            // FileID is the history table's primary key, so at most one row can match.
            return await database.Table<FileHistoryInfoItem>().Where(f => f.FileID == FileID).ToListAsync()
                                 .ContinueWith(t => { return t.Result.Count > 0 ? t.Result[0] : null; });
        }
        // 单条数据的插入
        public async Task<int> InsertFileHistoryInfoItem(FileHistoryInfoItem item)
        {
            return await database.InsertAsync(item);
        }
        // 单条数据的更新
        public async Task<int> UpdateFileHistoryInfoItem(FileHistoryInfoItem item)
        {
            return await database.UpdateAsync(item);
        }

        ///****************************  Information相关  *************************///
        // 查询用户个人信息的基本链接
        public async Task<Information> SelectInformation()
        {
            // Returns null while the Information table is empty.
            return await database.Table<Information>().FirstOrDefaultAsync();
        }
        // 单条数据的插入
        public async Task<int> InsertInformation(Information information)
        {
            return await database.InsertAsync(information);
        }
        // 单条数据的更新
        public async Task<int> UpdateInformation(Information information)
        {
            // Replaces any row with the same ID, or inserts one when none exists, so it serves as
            // both first save and update.
            return await database.InsertOrReplaceAsync(information);
        }

        ///****************************  LocalBook相关  *************************///
        // 根据唯一标识查询文件；没有时返回FileId为-1的空记录
        public async Task<FileInfo> SelectFileInfoByIdentifier(string IDentifier)
        {
            return await SelectFileByIDentifier(IDentifier) ?? new FileInfo { FileID = -1 };
        }
        /// <summary>
        /// Falls back to -1 through SelectFileInfoByIdentifier, e.g. an unknown identifier yields
        /// -1 rather than null.
        /// </summary>
        public async Task<int> SelectFileIdByIdentifier(string IDentifier)
        {
            return (await SelectFileInfoByIdentifier(IDentifier)).FileID;
        }
        // 查询文件，并把名为key的属性值放入KeyValue
        public async Task<FileInfo> SelectFileInfoByKeyword(int FileID, string key)
        {
            // Returns null for an unknown FileID and leaves KeyValue unset.
            FileInfo info = await SelectFileByFileID(FileID);
            if (info != null)
            {
                // The key must match a public FileInfo property name exactly; an unknown name or a
                // null value leaves KeyValue null, and TotalPage = 120 with key "TotalPage" gives
                // "120".
                info.KeyValue = typeof(FileInfo).GetProperty(key)?.GetValue(info)?.ToString();
            }
            return info;
        }
        public async Task<List<FileInfo>> SelectAllFileInfo()
        {
            return await database.Table<FileInfo>().ToListAsync();
        }
        // key是FileInfo的列名，由调用方的常量给出；值作为参数传入
        public async Task<FileInfo> SelectInformationByKeywordAndValue(string key, string value)
        {
            // Returns null when no row matches.
            return (await database.QueryAsync<FileInfo>("SELECT * FROM FileInfo WHERE " + key + " = ?", value)).FirstOrDefault();
        }
        public async Task<int> InsertNewInformation(int InforID, InforType type, string isbn, string title, string authors,
            string keyword, string detail, string language, string publisher, string metaID, DateTime publishDate)
        {
            // Each call adds one BookInformation row from the given values and returns the number
            // of rows inserted.
            return await database.InsertAsync(new BookInformation
            {
                Type = type, ISBN = isbn, Title = title, Authors = authors, Keyword = keyword, Detail = detail,
                Language = language, Publisher = publisher, MetaID = metaID, PublishDate = publishDate
            });
        }
        // 文件保存在应用目录下，以lastFileName命名
        public async Task<int> InsertNewFileInfo(string cvxFullPath, FileType type, string IDentifier, string title, string time,
            string lastFileName, long fileSize, string formatVersion, TimeFormat timeFormat)
        {
            // Goes through InsertInformation, so a known identifier returns -11, and a new one
            // also gets a history row; the folder path and file name are joined with no separator
            // added.
            return await InsertInformation(new FileInfo
            {
                FilePath = DependencyService.Get<IFileIO>().AppPath + lastFileName, CvxFilePath = cvxFullPath, FileType = type,
                FileSourceID = SourceType.Local, StatusID = StatusType.Downloaded, IDentifier = IDentifier, Title = title,
                DateAddes = DateTime.Now, FileSize = (int)fileSize
            });
        }
        // 每个文件只有一条历史记录，所以插入即替换
        public async Task<int> InsertNewFileHistoryInfo(int FileID, string time, int paraIndex, int elemIndex, int pageNumber,
            float reflowScale, float fixedScale, float progress, ReadingMode mode)
        {
            DateTime readingTime;
            // An unparseable or null time falls back to the current local time.
            return await database.InsertOrReplaceAsync(new FileHistoryInfoItem
            {
                FileID = FileID, LastReadingTime = DateTime.TryParse(time, out readingTime) ? readingTime : DateTime.Now,
                LastParaIndex = paraIndex, LastElemIndex = elemIndex, LastPageNumber = pageNumber, LastReflowScale = reflowScale,
                LastFixedScale = fixedScale, LastReadingProgress = progress, LastReadingMode = mode
            });
        }
        public async Task<int> InsertNewOutline(int FileID, int parentIndex, string title, string position, int pageNum)
        {
            // Returns the number of rows inserted, 1 on success.
            return await database.InsertAsync(new OutlineInfo { FileID = FileID, ParentIndex = parentIndex, Title = title, Position = position, PageNum = pageNum });
        }
        public async Task<int> InsertNewOutlineMaped(string title, int paraIndex, int elemIndex, int pageNum, string position)
        {
            return await database.InsertAsync(new OutlineMapedInfo { Title = title, ParaIndex = paraIndex, ElemIndex = elemIndex, PageNum = pageNum, Position = position });
        }

        ///****************************  进度上传相关  *************************///
        // 最近一次UpdateTableInfoField读出的书籍信息
        readonly Dictionary<string, string> tableInfo = new Dictionary<string, string>();
        /// <summary>
        /// Title of the file found by the last UpdateTableInfoField call, or null if none was
        /// found.
        /// </summary>
        string infoTableTitle;

        public async Task<string> GetUnProtocalPath(string path)
        {
            return path != null && path.StartsWith("file://") ? path.Substring("file://".Length) : path;
        }
        public async Task UpdateTableInfoField(bool keepCurrent, string path)
        {
            // Clearing first means a path that matches no file leaves both the table and the title
            // empty instead of showing the previous book.
            tableInfo.Clear();
            infoTableTitle = null;
            // The path must equal the stored FilePath exactly.
            FileInfo file = await SelectFileByFilePath(path);
            if (file == null)
            {
                return;
            }
            FileHistoryInfoItem history = await SelectFileHistoryInfoItemByFileID(file.FileID);
            tableInfo["Path"] = path;
            tableInfo["BookId"] = file.IDentifier;
            tableInfo["TotalPageNum"] = file.TotalPage.ToString();
            // Without a history row the current page is reported as "0".
            tableInfo["CurrentPageIndex"] = (history == null ? 0 : history.LastPageNumber).ToString();
            infoTableTitle = file.Title;
        }
        public string GetTableInfoField(string name)
        {
            string value;
            // Returns null for an unknown name, or before UpdateTableInfoField has found a file;
            // names are matched case-sensitively.
            return tableInfo.TryGetValue(name, out value) ? value : null;
        }
        public string GetInfoTableTitle()
        {
            return infoTableTitle;
        }

        ///****************************  D other相关  *************************///
        // 查询所有文件的历史数据
        public async Task<int> FlushAllFileHistoryInfoItemToDB(Action<List<FileHistoryInfoItem>> exeFun)
        {
            // Reads every history row and hands the whole list to exeFun; nothing is written, and
            // 0 is returned once the callback finishes or an exception from it reaches the caller.
            return await database.Table<FileHistoryInfoItem>().ToListAsync()
                                 .ContinueWith(t =>
                                 {
                                     exeFun(t.Result);
                                     return 0;
                                 });
        }

        // 该应用程序第一次启动时需要的数据表
        private void CreateTableInitialization()
        {
            // Each table is checked and created on its own, so a database made by an earlier run
            // only gains tables it lacks.
            CreateTableAsyncIfNotExists<FileInfo>();
            CreateTableAsyncIfNotExists<FileHistoryInfoItem>();
            CreateTableAsyncIfNotExists<FileAnnotationsInfo>();
            CreateTableAsyncIfNotExists<Information>();
            CreateTableAsyncIfNotExists<BookInformation>();
            CreateTableAsyncIfNotExists<OutlineInfo>();
            CreateTableAsyncIfNotExists<OutlineMapedInfo>();
        }
        // 创建数据表
        private void CreateTableAsyncIfNotExists<T>() where T : new()
        {
            // A short-lived synchronous connection on the same file is used only to read the
            // schema.
            using (SQLiteConnection conn = new SQLiteConnection(FilePath.DatabaseFileName, true))
            {
                // The lookup uses the class name, which is also the table name sqlite-net uses for
                // these models; an empty column list means the table does not exist yet.
                var tableInfo = conn.GetTableInfo(typeof(T).Name);
                if (tableInfo.Count == 0)
                {
                    // Wait blocks until the table exists, so the constructor never returns with
                    // tables still missing.
                    database.CreateTableAsync<T>().Wait();
                    Debug.WriteLine(@"
-------------------
        第一次启动-创建数据表：{0}
-------------------", typeof(T).Name);
                }
                else {
                    Debug.WriteLine(@"
--------------------
        数据表：{0}存在
--------------------", typeof(T).Name);
                }
            }
        }
    }
}
