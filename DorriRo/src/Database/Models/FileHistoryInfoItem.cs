/*
 * Holds the saved reading position and scales for each file, at most one row per file, because
 * FileID is the key. The two properties marked Ignore only rename stored columns, and SQLite does
 * not save them.
 */
using System;

using Newtonsoft.Json;

namespace DorriRo.Database.Models {
    public class FileHistoryInfoItem
    {
        /// <summary>
        /// Not auto-incremented: the value is copied from FileInfo.FileID, which lets
        /// InsertOrReplace overwrite a file's existing row.
        /// </summary>
        [SQLite.PrimaryKeyAttribute]
        public int FileID { get; set; }
        public ReadingMode LastReadingMode { get; set; }
        public int LastParaIndex { get; set; }
        public int LastElemIndex { get; set; }
        public int LastPageNumber { get; set; }
        public float LastReflowScale { get; set; }
        public float LastFixedScale { get; set; }
        public DateTime LastReadingTime { get; set; }       // 用于计算阅读时间
        /// 阅读进度
        public float LastReadingProgress { get; set; }

        [SQLite.Ignore]
        public int PageNumber { get { return LastPageNumber; } set { LastPageNumber = value; } }
        [SQLite.Ignore]
        public float ReadingProgress { get { return LastReadingProgress; } set { LastReadingProgress = value; } }
    }
}
