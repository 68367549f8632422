using System;
using System.Runtime.CompilerServices;
using DorriRo.Database.Models;

namespace DorriRo.Download
{
    /// <summary>
    /// The page's download: the book is recorded in the bookshelf database, then fetched with its
    /// progress reported to the page. One download runs at a time.
    /// </summary>
    public partial class DownloadMgr
    {
        string currentIdentifier;
        SourceType currentSourceType;
        FileType currentFileType;
        string currentFullPath;

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void StartDownload(string identifier, string fileType, short sourceType, short compressedViewSupport, string description,
            string fullPath, string purchaseUrl, string borrowUrl, string downloadURL, string imageURL, string metaId)
        {
            FileType type;
            currentIdentifier = identifier;
            currentSourceType = (SourceType)sourceType;
            currentFileType = Enum.TryParse(fileType, true, out type) ? type : FileType.Cebx;
            currentFullPath = DownloadHelper.GetDownloadFileFullPath(downloadURL);
            App.Database.InsertOrReplaceBook(new Books { fullPath = currentFullPath, identifier = identifier, fileType = (int)currentFileType });
            Download(downloadURL, metaId);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void test()
        {
            Download(DownloadHelper.ImageToDownload, "");
        }
    }
}
