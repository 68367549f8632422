using System;
using SQLite;

namespace DorriRo.Database.Models
{
    /// <summary>
    /// Kind of book file. UnKnown is what the page gets when nothing is known.
    /// </summary>
    public enum FileType : int
    {
        UnKnown = 0,
        Cebx = 1,
        Local = 2
    }

    public enum InforType : int
    {
        BookInfo = 0
    }

    public enum TimeFormat : int
    {
        millisecond = 0
    }

    /// <summary>
    /// One book's descriptive data as the kit reads it, one row per import.
    /// </summary>
    public class BookInformation
    {
        [PrimaryKey, AutoIncrement]
        public int InforID { get; set; }
        public InforType Type { get; set; }
        public string ISBN { get; set; }
        public string Title { get; set; }
        public string Authors { get; set; }
        public string Keyword { get; set; }
        public string Detail { get; set; }
        public string Language { get; set; }
        public string Publisher { get; set; }
        public string MetaID { get; set; }
        public DateTime PublishDate { get; set; }
    }

    /// <summary>
    /// One outline (catalogue) entry of a book.
    /// </summary>
    public class OutlineInfo
    {
        [PrimaryKey, AutoIncrement]
        public int OutlineID { get; set; }
        public int FileID { get; set; }
        public int ParentIndex { get; set; }
        public string Title { get; set; }
        public string Position { get; set; }
        public int PageNum { get; set; }
    }

    /// <summary>
    /// Maps an outline entry to its place in the reflowed text.
    /// </summary>
    public class OutlineMapedInfo
    {
        [PrimaryKey, AutoIncrement]
        public int MapID { get; set; }
        public string Title { get; set; }
        public int ParaIndex { get; set; }
        public int ElemIndex { get; set; }
        public int PageNum { get; set; }
        public string Position { get; set; }
    }

    /// <summary>
    /// A download the bookshelf database records: its target file, its identifier and kind.
    /// </summary>
    public class Books
    {
        [PrimaryKey]
        public string fullPath { get; set; }
        public string identifier { get; set; }
        public int fileType { get; set; }
    }
}
