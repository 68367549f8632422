/*
 * Handles Wi-Fi file-transfer callbacks by updating the app's local files.
 * StartFileWifiTransmitter passes this object to the transfer library as its done delegate. Added
 * file names are combined with the download folder, and a file is registered with both helpers
 * only if its path stays inside that folder. Deletions are passed on by name.
 */
using System;
using System.IO;
using DorriRo.FileIO;
using WifiTransfer.iOS;
using DorriRo.iOS.Constants;
using DorriRo.Database.Models;
using Xamarin.Forms;

[assembly: Dependency(typeof(DorriRo.iOS.FileIO.FileWifiTransmitter))]

namespace DorriRo.iOS.FileIO
{
    public class FileWifiTransmitter : WifiTransferDoneDelegate, IFileWifiTransmitter
    {
        bool needFreshFile = false;

        public FileWifiTransmitter()
        {
        }

        public void StartFileWifiTransmitter()
        {
            WifiTransfer.iOS.WifiTransfer.StartWifiTransumitter(WifiTransfer.iOS.WifiTransfer.AutoSelectAPPSide("DorriRo"), this);
        }

        public override void HandleAddFile(string fileName)
        {
            IGetFile getFile = DorriRo.UIHelper.FileHelper.Instance.ContainerResolver.Resolve<IGetFile>();

            string downloadFolder = getFile.GetDownloadFolder();
            string filePath = Path.Combine(downloadFolder, fileName);

            // This rejects names that climb out of the folder; for example, "../x.ebk" resolves
            // outside it and returns before anything is added.
            if (!IsInsideFolder(downloadFolder, filePath))
            {
                return;
            }

            getFile.AddBook(filePath);

            DorriRo.UIHelper.FileHelper.Instance.AddLocalFile(filePath);
        }

        public override void HandleDeleteFile(string fileName)
        {
            DorriRo.UIHelper.FileHelper.Instance.DeleteLocalFile (fileName);
        }

        public override void RefreshFile()
        {
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator stops a sibling folder such as "/dl2" from matching a base of
            // "/dl" by prefix.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            // The comparison is ordinal, so a path that differs only in letter case counts as
            // outside.
            return full.StartsWith(baseFull, StringComparison.Ordinal);
        }

    }
}
