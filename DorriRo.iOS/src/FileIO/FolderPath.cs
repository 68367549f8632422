/*
 * Supplies the app's fixed folder locations under the Personal special folder. Each lookup creates
 * the folder, so callers always receive an existing directory. The download, database, cache and
 * library paths all go through one helper that joins the names and calls
 * Directory.CreateDirectory, which leaves existing folders untouched. Construction also prepares
 * the Database folder and its seed file before any lookup runs.
 */
using System;
using System.IO;
using DorriRo.FileIO;
using UIKit;
using Xamarin.Forms;
using DorriRo.iOS.Constants;

[assembly: Dependency(typeof(DorriRo.iOS.FileIO.FolderPath))]

namespace DorriRo.iOS.FileIO
{
    public class FolderPath : IFolderPath
    {
        private readonly string DownloadFolderName = "InkDLBK2";

        private readonly string DatabaseFolderName = "DBBIG";
        /// <summary>
        /// Seeds the bookshelf download database from the bundled DownloadBS.db on first
        /// construction.
        /// </summary>
        public FolderPath()
        {
            string documentFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            documentFolder = Path.Combine(documentFolder, "Database");
            Directory.CreateDirectory(documentFolder);
            string BookshelfDownloadDBPath = Path.Combine(documentFolder, PrivoVanConstants.BookCategoryFileName);
            // Only copies when the target is absent, so an existing database keeps its records.
            if (!File.Exists(BookshelfDownloadDBPath)) {
                var app = UIApplication.SharedApplication;
                // The bundled copy is looked for in the directory of the assembly that defines the
                // app delegate's type.
                string BundlePath = app.Delegate.GetType().Assembly.Location;
                string AppPath = Path.GetDirectoryName(BundlePath);
                string appDownloadBookshelfDB = Path.Combine(AppPath, PrivoVanConstants.BookCategoryFileName);
                // File.Copy does not create directories, so the Database folder is made first.
                File.Copy (appDownloadBookshelfDB, BookshelfDownloadDBPath);
            }
        }

        static string Folder(params string[] names)
        {
            // Path.Combine(names) joins the parts in order; for example ("Library", "Caches")
            // becomes Library/Caches beneath the Personal folder.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Path.Combine(names));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public string GetCacheFolderFullPath()
        {
            return Folder("Library", "Caches");
        }

        public string GetDatabaseFolderFullPath()
        {
            // This is the same Database folder the constructor creates and seeds.
            return Folder("Database");
        }

        public string GetDownloadFolderFullPath()
        {
            return Folder(DownloadFolderName);
        }

        public string LocalApplicationFolder
        {
            // Resolves to Library joined with DatabaseFolderName, a different folder from the one
            // GetDatabaseFolderFullPath returns.
            get { return Folder("Library", DatabaseFolderName); }
        }
    }
}
