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
    /// <summary>
    /// Single point of access to the SQLite catalogue; every query goes through one shared async
    /// connection.
    /// </summary>
    public class DatabaseOperate
    {
        /// <summary>
        /// Built on first use of GetInstance, so the database file and its tables are first touched
        /// then, not at app start.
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
        /// The constructor starts table creation for all four models before any query can be issued
        /// on this instance.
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
            // Deletes by primary key only, so FileID is the only field that matters. The file's
            // history and annotation rows are left in place.
            return await database.DeleteAsync(new FileInfo { FileID = FileID });
        }
        ///****************************  FileInfo相关  *************************///

        // 无条件的查询指定文件的信息
        public async Task<FileInfo> SelectFileByFileID(int FileID)
        {
            // Returns the first matching row, or null when none matches.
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
            // Titles are not unique, so with several matches only the first row found comes back.
            return await database.Table<FileInfo>().Where(f => f.Title == Title).ToListAsync()
                                 .ContinueWith(t => { return t.Result.Count > 0 ? t.Result[0] : null; });
        }
        // 单条数据的插入
        public async Task<int> InsertInformation(FileInfo item)
        {
            // Inserts only when no row has the same IDentifier. Returns the InsertAsync count (1
            // on success), or -11 when the identifier already exists.
            return await SelectFileByIDentifier(item.IDentifier)
                 .ContinueWith(async t =>
                 {
                     if (t.Result == null)
                     {
                         int result = await database.InsertAsync(item);
                         if (result == 1)
                         {
                             // Reads the row back to learn the FileID that SQLite assigned, then
                             // gives the file a history row that starts at progress 0.
                             await SelectFileByIDentifier(item.IDentifier).ContinueWith(a =>
                             {
                                 Debug.WriteLine("@@@@@@@:" + a.Result.FilePath);
                                 // 创建新的历史文件
                                 InsertFileHistoryInfoItem(new FileHistoryInfoItem { FileID = a.Result.FileID, LastReadingProgress = 0 });
                             });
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
            // Items whose IDentifier already exists are skipped. The method returns true whatever
            // happens to each item.
            foreach (var item in items)
            {
                await SelectFileByIDentifier(item.IDentifier)
                 .ContinueWith(t =>
                 {
                     if (t.Result == null)
                     {
                         database.InsertAsync(item).ContinueWith(r =>
                         {
                             if (r.Result == 1)
                             {
                                 SelectFileByIDentifier(item.IDentifier).ContinueWith(a =>
                                 {
                                     // 创建新的历史文件
                                     InsertFileHistoryInfoItem(new FileHistoryInfoItem { FileID = a.Result.FileID });
                                 });
                             }
                         });
                     }
                 });
            }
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

            // Type 1 is the ink (draw) kind in FileAnnotationsInfo.Type.
            return await database.Table<FileAnnotationsInfo>().Where(f => f.FileID == FileID && f.Type == 1).ToListAsync();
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

        ///****************************  FileHistoryInfoItem相关  *************************///
        // 无条件的查询指定历史文件的信息
        public async Task<FileHistoryInfoItem> SelectFileHistoryInfoItemByFileID(int FileID)
        {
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
            // Returns the first stored user row, or null when the table is empty.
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
            // Keyed on ID, so this also inserts when no row with that ID exists yet.
            return await database.InsertOrReplaceAsync(information);
        }

        ///****************************  D other相关  *************************///
        // 查询所有文件的历史数据
        public async Task<int> FlushAllFileHistoryInfoItemToDB(Action<List<FileHistoryInfoItem>> exeFun)
        {
            // Loads every history row and hands the whole list to exeFun. Returns 0 once exeFun
            // has run.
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
            // Adding a new model type here is what gives it a table on an existing install.
            CreateTableAsyncIfNotExists<FileInfo>();
            CreateTableAsyncIfNotExists<FileHistoryInfoItem>();
            CreateTableAsyncIfNotExists<FileAnnotationsInfo>();
            CreateTableAsyncIfNotExists<Information>();
        }
        // 创建数据表
        private void CreateTableAsyncIfNotExists<T>() where T : new()
        {
            // A separate synchronous connection, opened only to check whether the table exists.
            // The true argument makes it store DateTime values as ticks.
            using (SQLiteConnection conn = new SQLiteConnection(FilePath.DatabaseFileName, true))
            {
                var tableInfo = conn.GetTableInfo(typeof(T).Name);
                // An empty column list means the table does not exist yet, so it is created.
                if (tableInfo.Count == 0)
                {
                    database.CreateTableAsync<T>();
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
