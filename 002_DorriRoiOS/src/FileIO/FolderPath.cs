using System;
using System.IO;
using DorriRo.FileIO;
using UIKit;
using DorriRo.iOS.Constants;
using BookShelf;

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
            string BookshelfDownloadDBPath = Path.Combine(documentFolder, PrivoVanConstants.BookCategoryFileName);
            // Only copies when the target is absent, so an existing database keeps its records.
            if (!File.Exists(BookshelfDownloadDBPath)) {
                var app = (UIApplication)UIApplication.SharedApplication;
                string BundlePath = app.Delegate.GetType().Assembly.Location;
                string AppPath = Path.GetDirectoryName(BundlePath);
                string appDownloadBookshelfDB = Path.Combine(AppPath, "DownloadBS.db");
                // Throws if the Database folder does not exist yet, since File.Copy does not
                // create directories.
                File.Copy (appDownloadBookshelfDB, BookshelfDownloadDBPath);
            }
        }
    }
}
