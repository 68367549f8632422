// Stands in for the Skydrive2 cloud-drive kit (an outside kit, not rebuilt here): it only records
// the calls the reader makes when it closes a Skydrive or TrialDrive book.
using System.Collections.Generic;

namespace Skydrive2
{
    public static class DbUtil
    {
        /// <summary>Every path passed to <see cref="UpdateItem"/>, in order.</summary>
        public static readonly List<string> UpdatedItems = new List<string>();

        public static void UpdateItem(string path)
        {
            lock (UpdatedItems) UpdatedItems.Add(path);
        }
    }

    /// <summary>One recorded <see cref="SkydriveLog.UploadLog(string,int,string)"/> call.</summary>
    public sealed class SkydriveLogEntry
    {
        public SkydriveLogEntry(string bookPath, int action, string extra)
        {
            BookPath = bookPath;
            Action = action;
            Extra = extra;
        }

        public string BookPath { get; }
        public int Action { get; }
        /// <summary>The third argument; null for the two-argument overload.</summary>
        public string Extra { get; }
    }

    public static class SkydriveLog
    {
        public static readonly List<SkydriveLogEntry> Entries = new List<SkydriveLogEntry>();

        public static void UploadLog(string bookPath, int action)
        {
            lock (Entries) Entries.Add(new SkydriveLogEntry(bookPath, action, null));
        }

        public static void UploadLog(string bookPath, int action, string extra)
        {
            lock (Entries) Entries.Add(new SkydriveLogEntry(bookPath, action, extra));
        }
    }
}
