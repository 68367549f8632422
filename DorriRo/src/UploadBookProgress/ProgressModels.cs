/*
 * Describes the reading-progress records sent to the server and holds back their upload.
 * ReadingProgress is one shared instance: each WaitForLock call counts itself and gets a task that
 * completes only at a later YieldNsLock, which frees every caller counted so far at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DorriRo.UploadBookProgress
{
    /// <summary>
    /// One reading-progress record as the server receives it.
    /// </summary>
    public class ProgressModel
    {
        public string UUID { get; set; }
        public string ResourceID { get; set; }
        public string ResourceName { get; set; }
        public string OperationType { get; set; }
        public int Download { get; set; }
        public int Subscription { get; set; }
        public string ResourceFormat { get; set; }
        public string TotalPage { get; set; }
        public string ReadPage { get; set; }
        public string OperationPage { get; set; }
        public string ResourceReadProgress { get; set; }
    }

    public class BookInfo
    {
        public string id;
        public string title;
        public int totalpage;
        public int currentpage;
    }

    public class HeaderModel
    {
        public string DeviceID { get; set; }
        public string AppInfo { get; set; }
        public string Time { get; set; }
    }

    public class ResourceModel
    {
    }

    /// <summary>
    /// Progress uploads wait here until the reader, having saved the closed book's progress, yields
    /// the lock.
    /// </summary>
    public class ReadingProgress
    {
        static readonly ReadingProgress instance = new ReadingProgress();
        /// <summary>
        /// Starts at zero, so every WaitAsync waits until YieldNsLock releases it.
        /// </summary>
        readonly SemaphoreSlim nsLock = new SemaphoreSlim(0);
        int waiting;

        public static ReadingProgress GetInstance()
        {
            return instance;
        }

        public Task WaitForLock()
        {
            // Counting before waiting means a yield that lands between these two lines still
            // leaves a slot for this caller, which WaitAsync then takes at once.
            Interlocked.Increment(ref waiting);
            return nsLock.WaitAsync();
        }

        public void YieldNsLock()
        {
            // Reads and resets the count in one step: three waiters give Release(3), and a later
            // WaitForLock waits for the next yield.
            int count = Interlocked.Exchange(ref waiting, 0);
            if (count > 0)
            {
                nsLock.Release(count);
            }
        }
    }
}
