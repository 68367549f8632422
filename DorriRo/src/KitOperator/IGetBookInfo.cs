/*
 * Reads a book's details through an open-book session. OpenBookToGetBookInfo opens a cebx file
 * with its cvx licence. The title, author, publisher, page-count and cover getters take no path,
 * so they read from that opened book, and CloseBook ends the session. Licence expiry and remaining
 * days are checked by separate calls. GetBookInfo must run before UnzipCebxPackage.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace DorriRo.KitOperator
{
    public interface IGetBookInfo
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool OpenBookToGetBookInfo(string cebxFullPath, string cvxFullPath);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetBookTitle();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetBookAuthor();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetBookPublisher();

        /// <summary>
        /// The count is unsigned 32-bit, so it is never negative and can reach 4,294,967,295.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        UInt32 GetPageCount();

        /// <summary>
        /// Returns the cover as a path string, not as image data.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetCoverPath();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void CloseBook();

        /// <summary>
        /// Needs only the cvx licence, while GetExpiredDays needs both the book and the licence.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool IsExpired(string cvxFullPath);

        /// <summary>
        /// The day count comes through an out Int32, and the bool return reports whether it was
        /// obtained.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool GetExpiredDays(string cebxFullPath, string cvxFullPath, out Int32 days);

        /// <summary>
        /// Reads the book's info; it also becomes CurrentInfo, the book the kit has open.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        System.Threading.Tasks.Task<CebxBookInfo> GetBookInfo(string cebxFullPath);

        /// <summary>
        /// CurrentInfo has a public setter, so code outside GetBookInfo can also replace the book
        /// the kit has open.
        /// </summary>
        CebxBookInfo CurrentInfo { get; set; }

        /// <summary>
        /// Unpacks the CurrentInfo book's package into its temp directory.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void UnzipCebxPackage(int fileSize, string cebxFullPath);

        /// <summary>
        /// Returns archive details asynchronously from the book path alone, without a licence path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        System.Threading.Tasks.Task<ArchiveInfo> GetBookArchiveInfo(string cebxFullPath);
    }
}
