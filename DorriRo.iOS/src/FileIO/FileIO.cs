/*
 * Implements the shared file-system interface on iOS and registers it with the Xamarin.Forms
 * dependency service. Book files are stored as paths relative to one of two roots: AppPath, a
 * Books folder under the Personal special folder, or the download folder supplied by IFolderPath.
 * Covers are stored relative to the cache folder. Each Set/Get pair converts between the stored
 * relative form and the full form. The cache helpers count, measure and empty that same cache
 * folder. Most other members are thin System.IO wrappers, so exceptions from missing or locked
 * files reach the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using DorriRo.FileIO;
using DorriRo.Database.Models;

[assembly: Dependency(typeof(DorriRo.iOS.FileIO.FileIO))]

namespace DorriRo.iOS.FileIO
{
    public class FileIO : IFileIO
    {
        public void CloseWriter(StreamWriter sw)
        {
            sw.Close();
        }

        public void CloseStream(Stream stream)
        {
            stream.Close();
        }

        /// <summary>
        /// Missing files are skipped, so repeated deletes do not throw.
        /// </summary>
        public void DeleteFile(string fileFullPath)
        {
            if (File.Exists(fileFullPath))
            {
                File.Delete(fileFullPath);
            }
        }

        /// <summary>
        /// Safe to call repeatedly; an existing folder is left as is.
        /// </summary>
        public void CreateFolder(string folderFullPath)
        {
            if (!Directory.Exists(folderFullPath))
            {
                Directory.CreateDirectory(folderFullPath);
            }
        }

        /// <summary>
        /// Existing targets are never overwritten; a missing source still makes File.Copy throw.
        /// </summary>
        public void CopyFileIfNotExisted(String sourceFullPath, String aimFullPath)
        {
            if (!File.Exists(aimFullPath))
            {
                File.Copy(sourceFullPath, aimFullPath);
            }
        }

        /// <summary>
        /// This is the root under which CreateDirectoryIfNotExists, and through it AppPath, places
        /// its folders.
        /// </summary>
        static string Documents
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
        }

        static IFolderPath Folders
        {
            // The service is resolved again on every access rather than cached.
            get { return DependencyService.Get<IFolderPath>(); }
        }

        public string AppPath
        {
            // Each read creates the Books folder if it is missing. The trailing separator lets
            // callers append a bare file name, as CopyFileToAppPath does.
            get { return CreateDirectoryIfNotExists("Books") + Path.DirectorySeparatorChar; }
        }

        public Stream CreateFileStream(string fileFullPath)
        {
            return File.Create(fileFullPath);
        }

        public Stream OpenFile(string fileFullPath)
        {
            return File.OpenRead(fileFullPath);
        }

        public string GetFileString(string fileFullPath)
        {
            return File.ReadAllText(fileFullPath);
        }

        public long GetFileSize(string fileFullPath)
        {
            return new System.IO.FileInfo(fileFullPath).Length;
        }

        public string GetBase64ImageString(string fileFullPath)
        {
            return Convert.ToBase64String(File.ReadAllBytes(fileFullPath));
        }

        public string GetBase64AndCompressImageString(string fileFullPath)
        {
            // ToArray copies every byte whatever the stream position, so the result is base64 of
            // the gzip data, not of the raw image.
            return Convert.ToBase64String(new FileGZipCompress().GZipCompress(fileFullPath).ToArray());
        }

        public bool IsFileExisted(string fileFullPath)
        {
            return File.Exists(fileFullPath);
        }

        /// <summary>
        /// Local books are kept relative to AppPath, downloaded ones relative to the download folder.
        /// </summary>
        public string SetFileItemFilePath(string fileFullPath, SourceType type)
        {
            // Example: with AppPath "/docs/Books/" and full path "/docs/Books/a/b.epub", a Local
            // item stores "a/b.epub", and GetFileItemFilePath joins it back onto the same root.
            return Relative(type == SourceType.Local ? AppPath : Folders.GetDownloadFolderFullPath(), fileFullPath);
        }

        public string GetFileItemFilePath(string fileReletivePath, SourceType type)
        {
            return Path.Combine(type == SourceType.Local ? AppPath : Folders.GetDownloadFolderFullPath(), fileReletivePath);
        }

        public string SetFileItemCoverPath(string coverFullPath)
        {
            return Relative(Folders.GetCacheFolderFullPath(), coverFullPath);
        }

        public string GetFileItemCoverPath(string coverReletivePath)
        {
            return Path.Combine(Folders.GetCacheFolderFullPath(), coverReletivePath);
        }

        static string Relative(string root, string fullPath)
        {
            // A full path that lies outside root comes back with leading ".." segments rather than
            // an error.
            return Path.GetRelativePath(root, fullPath);
        }

        /// <summary>
        /// Empties the cache folder; returns how many entries it removed.
        /// </summary>
        public async Task<int> CleanAllCache()
        {
            DirectoryInfo cache = new DirectoryInfo(Folders.GetCacheFolderFullPath());
            // Only top-level entries are listed and subfolders are deleted recursively, so the
            // returned count covers top-level files and folders, not their contents.
            FileSystemInfo[] entries = cache.GetFileSystemInfos();
            foreach (FileSystemInfo entry in entries)
            {
                if (entry is DirectoryInfo folder)
                {
                    folder.Delete(true);
                }
                else
                {
                    entry.Delete();
                }
            }
            return entries.Length;
        }

        /// <summary>
        /// The cache folder's size in bytes.
        /// </summary>
        public async Task<double> GetCacheSize()
        {
            // Counts every file in all subfolders, and each length is cast to double before
            // summing.
            return new DirectoryInfo(Folders.GetCacheFolderFullPath()).GetFiles("*", SearchOption.AllDirectories).Sum(f => (double)f.Length);
        }

        public string CreateDirectoryIfNotExists(string folderName)
        {
            // A nested name such as "a/b" also works, because CreateDirectory creates every
            // missing level.
            string folderFullPath = Path.Combine(Documents, folderName);
            CreateFolder(folderFullPath);
            return folderFullPath;
        }

        public void CreateFileIfNotExists(string folderFullPath, string fileName)
        {
            CreateFolder(folderFullPath);
            string fileFullPath = Path.Combine(folderFullPath, fileName);
            if (!File.Exists(fileFullPath))
            {
                // File.Create returns an open stream; disposing it at once leaves an empty file
                // and releases the handle.
                File.Create(fileFullPath).Dispose();
            }
        }

        public void WriteStringToFile(string content, string fileFullPath)
        {
            // Replaces any existing content, and the containing folder must already exist.
            File.WriteAllText(fileFullPath, content);
        }

        public async Task CopyFileToAppPath(string fileFullPath)
        {
            // If a file of the same name is already in AppPath, nothing is copied, even when the
            // contents differ.
            CopyFileIfNotExisted(fileFullPath, AppPath + Path.GetFileName(fileFullPath));
        }
    }
}
