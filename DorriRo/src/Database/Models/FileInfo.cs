/*
 * Describes one stored file: its location, status, source, metadata and identifier. SQLite assigns
 * FileID on insert. The properties marked Ignore give other names for existing columns, plus one
 * transient value, and none of them are saved.
 */
using System;
using SQLite;

namespace DorriRo.Database.Models
{
    public class FileInfo
    {
        /// <summary>
        /// DatabaseOperate reads the row back by IDentifier after insert to learn this generated
        /// value.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int FileID { get; set; }     //文件id
        public string FilePath { get; set; }
        public StatusType StatusID { get; set; }
        public SourceType FileSourceID { get; set; }
        /// <summary>
        ///   获取或设置当前实例的 <see cref="DateTime"/> 值。
        /// </summary>
        public DateTime DateAddes { get; set; }
        public string Title { get; set; }   //文件名
        public string Author { get; set; }
        public string Publisher { get; set; }
        public DateTime PublishDate { get; set; }
        /// <summary>
        /// Copied as text into the progress summary as TotalPageNum.
        /// </summary>
        public int TotalPage { get; set; }
        public int FileSize { get; set; }           
        public string CoverPath { get; set; }
        /// <summary>
        /// 文件的唯一标识
        /// </summary>
        public string IDentifier { get; set; }
        public FileType FileType { get; set; }
        public string CvxFilePath { get; set; }

        [Ignore]
        public int FileId { get { return FileID; } set { FileID = value; } }
        [Ignore]
        public string Identifier { get { return IDentifier; } set { IDentifier = value; } }
        [Ignore]
        public string FileFullPath { get { return FilePath; } set { FilePath = value; } }
        [Ignore]
        public DateTime CreateUtcDateTime { get { return DateAddes; } set { DateAddes = value; } }
        /// <summary>
        /// The value of the column that SelectFileInfoByKeyword was asked for.
        /// </summary>
        [Ignore]
        public string KeyValue { get; set; }
    }
}
