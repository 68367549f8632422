/*
 * Declares the file and folder work the app needs behind one interface, so each platform can
 * supply its own. It creates, opens, closes, reads, sizes and deletes files, turns images into
 * Base64 strings, maps the stored paths of file items and covers, and clears or measures a cache.
 * Most members take a full path. The Get...Path pair takes a relative path instead, and the
 * file-item pair also takes a SourceType.
 */
using System.Threading.Tasks;

namespace DorriRo.FileIO
{
    public interface IFileIO
    {
        /// <summary>
        /// Streams and writers opened here can be released through CloseStream and CloseWriter, so
        /// closing also goes through this interface.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        System.IO.Stream CreateFileStream(string fileFullPath);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        System.IO.Stream OpenFile(string fileFullPath);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void CloseWriter(System.IO.StreamWriter sw);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void CloseStream(System.IO.Stream stream);

        /// <summary>
        /// Returns the whole file as one string, given its full path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetFileString(string fileFullPath);

        /// <summary>
        /// The size is a long, so a file larger than 2,147,483,647 bytes still fits.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        long GetFileSize(string fileFullPath);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetBase64ImageString(string fileFullPath);

        /// <summary>
        /// This variant's name adds compression to the Base64 encoding done by
        /// GetBase64ImageString. Both take one full path and return a string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetBase64AndCompressImageString(string fileFullPath);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void DeleteFile(string fileFullPath);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool IsFileExisted(string fileFullPath);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void CreateFolder(string folderFullPath);

        /// <summary>
        /// Takes a full path and the item's SourceType and returns a string path.
        /// GetFileItemFilePath goes the other way from a relative path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string SetFileItemFilePath(string fileFullPath, Database.Models.SourceType type);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetFileItemFilePath(string fileReletivePath, Database.Models.SourceType type);

        /// <summary>
        /// Covers use the same Set/Get pairing as file items, but without a SourceType.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string SetFileItemCoverPath(string coverFullPath);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetFileItemCoverPath(string coverReletivePath);

        /// <summary>
        /// Runs asynchronously and yields an int result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        Task<int> CleanAllCache();

        /// <summary>
        /// Yields a double, so the reported size can be fractional rather than a whole count.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        Task<double> GetCacheSize();

        /// <summary>
        /// Creates the named folder under the app's documents if missing and returns its full path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string CreateDirectoryIfNotExists(string folderName);

        /// <summary>
        /// Takes the folder's full path and the file name separately and returns nothing.
        /// CreateDirectoryIfNotExists instead takes only a name and returns the built path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void CreateFileIfNotExists(string folderFullPath, string fileName);

        /// <summary>
        /// Replaces the file's content with the text.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void WriteStringToFile(string content, string fileFullPath);

        /// <summary>
        /// Copies the file into AppPath, keeping its name; an existing copy is kept.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        Task CopyFileToAppPath(string fileFullPath);

        /// <summary>
        /// The folder books are copied into, ending with a separator.
        /// </summary>
        string AppPath { get; }
    }
}
