using Newtonsoft.Json;
using SQLite;
using DorriRo.Database.Models;

namespace DorriRo.Database.Data
{
    /// <summary>
    /// The bookshelf download database (DownloadBS.db): one Books row per download, keyed by the
    /// file it is saved to.
    /// </summary>
    public class BookshelfDatabase
    {
        readonly SQLiteConnection connection;

        public BookshelfDatabase(string dbPath)
        {
            connection = new SQLiteConnection(dbPath);
        }

        public int InsertOrReplaceBook(Books book)
        {
            return connection.InsertOrReplace(book);
        }

        // 返回该路径下载记录的JSON，没有时为"null"
        public string QueryBooksByFullPath(string fullPath)
        {
            return JsonConvert.SerializeObject(connection.Find<Books>(fullPath));
        }
    }
}
