using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using DorriRo.Database.Data;
using DorriRo.Database.Models;

namespace DorriRo.JSInvoke
{
    /// <summary>
    /// LocalBookMgr's results: to the page through JSHelper, and to the reading view through
    /// MessagingCenter.
    /// </summary>
    public class JSCallback
    {
        private static readonly Lazy<JSCallback> lazy = new Lazy<JSCallback>(() => new JSCallback());

        public static JSCallback GetInstance
        {
            get { return lazy.Value; }
        }

        /// <summary>
        /// Sent with the book's full path as the sender and its identifier as the argument.
        /// </summary>
        public static readonly string BookOpenedMessage = "EventBookOpened";

        public void EventBookOpened(string fileFullPath, string identifier)
        {
            MessagingCenter.Send<string, string>(fileFullPath, BookOpenedMessage, identifier);
        }

        public void AllBookInfoLoaded(List<FileInfo> infoList)
        {
            JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackGetAllBookInformationFuncName, new JSCallbackGetAllLocalBookInformation
            {
                totalBooks = infoList.Count,
                bookInformationArray = infoList.Select(ToBookInformation).ToList()
            });
        }

        public void BookInfoLoaded(FileInfo fileInfo)
        {
            JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackGetBookInformationFuncName, ToBookInformation(fileInfo));
        }

        public void BookStatusLoaded(string status)
        {
            JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackGetBookStatusFuncName, new { status });
        }

        /// <summary>
        /// keyValue is the book's full path; the page gets the identifier stored with it.
        /// </summary>
        public void BookReadingProgressLoaded(string keyValue, int pageNumber, float readingProgress)
        {
            FileInfo file = Task.Run(() => DatabaseOperate.GetInstance.SelectFileByFilePath(keyValue)).Result;
            JSHelper.ObjectToJSCallbackWithDefaultParameters(JSDefines.strJSCallbackGetReadingProgressFuncName, file?.IDentifier,
                file?.FileSourceID ?? SourceType.Local, file?.FileType ?? FileType.UnKnown, keyValue, 0,
                (int)(readingProgress * 100), pageNumber, 0, 0, readingProgress.ToString());
        }

        internal static JSResultGetBookInformationParams ToBookInformation(FileInfo fileInfo)
        {
            return new JSResultGetBookInformationParams
            {
                iDentifier = fileInfo.IDentifier,
                bookTitle = fileInfo.Title,
                status = (int)fileInfo.StatusID
            };
        }
    }

    /// <summary>
    /// Formats a book into its temp directory for display: a CEBX is unpacked page by page; a book with a
    /// CVX, or named by a CFX ticket, only through its licence from the kit.
    /// </summary>
    public static class XftTransfer
    {
        public static bool GetFormattedCvxFile(string cebxFullPath, string cvxFullPath, string cfxFullPath, string identifier)
        {
            string directory = JSHelper.GetFormattedCvxTempDirectory(identifier);
            if (!string.IsNullOrWhiteSpace(cvxFullPath) || !string.IsNullOrWhiteSpace(cfxFullPath))
            {
                return CebxKit.License.DecryptCvx(cvxFullPath, directory);
            }
            if (string.IsNullOrWhiteSpace(cebxFullPath) || !System.IO.File.Exists(cebxFullPath))
            {
                return false;
            }
            CebxKit.CebxDocument.Unpack(cebxFullPath, directory);
            return true;
        }
    }
}
