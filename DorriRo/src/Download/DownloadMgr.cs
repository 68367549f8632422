/*
 * Singleton that runs book downloads and loan actions, and reports the results to the web page
 * through JSHelper callbacks. Download connects a Progress reporter to ProgressChanged.
 * ProgressChanged forwards each update to the page; once the file is finished, it either turns a
 * CFX ticket into a book through DownloadCebxBook or records the file through LocalBookMgr.
 * ProgressChanged reads the current identifier, type and path fields rather than the report, so
 * those fields must describe the download in flight. RenewBook and ReturnBook find the stored
 * file, parse its CFX to get the cvx path, have the DRM operator build a request, post it, and
 * report the outcome.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using DorriRo.Database.Models;
using System.Net.Http;
using Newtonsoft.Json;
using DorriRo.LocalBook;
using DorriRo.KitOperator;

using System.Runtime.CompilerServices;
using Debug = System.Diagnostics.Debug;

namespace DorriRo.Download
{
    public partial class DownloadMgr
    {
        /// <summary>
        /// Lazy with a factory defaults to thread-safe creation, so concurrent first reads of
        /// GetInstance still build only one instance.
        /// </summary>
        private static readonly Lazy<DownloadMgr> lazy = new Lazy<DownloadMgr>(()=>new DownloadMgr());
        LocalBookMgr localBookManager = LocalBookMgr.GetInstance;
        IDrmOperator iDrmOp = new DrmOperator();

        [MethodImpl (MethodImplOptions.NoInlining)]
        private DownloadMgr ()
        {

        }

        public static DownloadMgr GetInstance
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get
            {
                return lazy.Value;
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void DownloadTest()
        {
            // Runs test on a thread-pool thread so the caller is not blocked. The returned task is
            // dropped, so the caller never observes its exceptions.
            var downloadThreadStart = new Action(this.test);
            Task.Run(downloadThreadStart);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Download(string url, string metaID)
        {
            Debug.WriteLine("**Download\n");
            // Progress raises ProgressChanged on the synchronization context captured when it is
            // constructed here, or on the thread pool if there is none.
            var progessReporter = new Progress<DownloadBytesProgress>();
            progessReporter.ProgressChanged += ProgressChanged;
            // The default token can never be cancelled, so this download cannot be stopped through
            // it.
            CancellationToken token = default(CancellationToken);
            DownloadHelper.DownloadHttpResource(url, token, metaID, progessReporter);
        }


        [MethodImpl (MethodImplOptions.NoInlining)]
        async void ProgressChanged(object sender, DownloadBytesProgress e)
        {
            Debug.WriteLine ("**ProgressChanged");
            // The percent is truncated to an int, so 0.257 becomes 25. The status becomes
            // Downloaded only once IsFinished holds.
            JSInvoke.JSHelper.ObjectToJSCallbackWithDefaultParameters(JSInvoke.JSDefines.strJSCallbackDownloadingProgressFuncName, currentIdentifier,
                currentSourceType, currentFileType, currentFullPath, (int)(e.IsFinished ? StatusType.Downloaded : StatusType.Downloading),
                (int)(e.PercentComplete * 100), 0, 0, 0);
            if (!e.IsFinished)
            {
                return;
            }
            // The finished file becomes a book: a CFX through its ticket, any other file as it is.
            if (e.IsCfx)
            {
                DownloadCebxBook(currentFullPath);
            }
            else
            {
                // Exceptions from AddDownloadedBookInfo are not caught in this handler.
                await localBookManager.AddDownloadedBookInfo(new FileInfo { Identifier = currentIdentifier, FileType = currentFileType,
                    FileSourceID = currentSourceType, FileFullPath = currentFullPath, CreateUtcDateTime = DateTime.Now.ToUniversalTime() });
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void DownloadCFX(string url)
        {
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public async void DownloadCebxBook(string cfxFullPath)
        {
            try
            {
                // A null or empty path returns without reporting anything to the page.
                if (string.IsNullOrEmpty(cfxFullPath))
                {
                    return;
                }

                // Always true, so the cvx request below is always fetched.
                bool flowFlag = true;
                int fileType = (int)FileType.Cebx;
                string identifier;
                string cvxFullPath;
                string cebxFileFullPath;

                DrmOperator drmop = new DrmOperator();

                string cvxUrl;
                // Fills the identifier, the URL the cvx request goes to, and the cebx and cvx
                // paths, all read from the CFX ticket.
                drmop.ParseCFX(cfxFullPath, out identifier, out cvxUrl, out cebxFileFullPath, out cvxFullPath);
                if (flowFlag)
                {//flow cebx
                    string cvxRequest = await drmop.GetCVXRequest(cfxFullPath);
                    DownloadHelper.GetCvxRequest(cvxUrl, cvxRequest);
                }

                // The stored row for this CFX path arrives as JSON. Its file type and identifier
                // replace the values ParseCFX gave. If reading or deserializing throws, the empty
                // catch below swallows it and no book info is added.
                Database.Models.Books book = JsonConvert.DeserializeObject<Database.Models.Books>(App.Database.QueryBooksByFullPath(cfxFullPath));
                fileType = book.fileType;
                identifier = book.identifier;

                // FileFullPath is the CFX path, not the cebx path, so the saved record points at
                // the ticket.
                FileInfo fileInfo = new FileInfo
                {
                    Identifier = identifier,
                    FileType = (FileType)fileType,
                    FileFullPath = cfxFullPath,
                    CreateUtcDateTime = DateTime.Now.ToUniversalTime()
                };
                var result = await localBookManager.AddDownloadedBookInfo(fileInfo);
            }
            catch 
            {

            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public async void RenewBook(string iDentifier)
        {
            // Returns without notifying the page when no stored file has this identifier.
            FileInfo fileInfo = await Database.Data.DatabaseOperate.GetInstance.SelectFileByIDentifier(iDentifier);
            if (fileInfo == null)
            {
                return ;
            }
            string cebxFullPath = "", cvxFullPath = "", request, url;
            // Only the cvx path is used afterwards. Parsing overwrites iDentifier, which is not
            // read again.
            await iDrmOp.ParseCFX(fileInfo.FileFullPath, out iDentifier, out _, out cebxFullPath, out cvxFullPath);
            // The && short-circuits. When the DRM operator cannot build a request, nothing is
            // posted and the page receives false.
            bool renewed = iDrmOp.RenewBook(cvxFullPath, out request, out url) && await Http.HttpHelper.PostResultJsonAsync(url, request);
            JSInvoke.JSHelper.ObjectToJSCallback(JSInvoke.JSDefines.strJSCallbackRenewBookFuncName, new { _bool = renewed });
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public async void ReturnBook(string iDentifier)
        {
            FileInfo fileInfo = await Database.Data.DatabaseOperate.GetInstance.SelectFileByIDentifier(iDentifier);
            if (fileInfo == null)
            {
                return;
            }
            string cebxFullPath = "", cvxFullPath = "", request, url;
            await iDrmOp.ParseCFX(fileInfo.FileFullPath, out iDentifier, out _, out cebxFullPath, out cvxFullPath);
            // Same short-circuit as RenewBook: no post is sent unless the DRM operator built a
            // return request.
            bool returned = iDrmOp.ReturnBook(cvxFullPath, out request, out url) && await Http.HttpHelper.PostResultJsonAsync(url, request);
            // Reports with the stored record's IDentifier, because ParseCFX overwrote the
            // parameter.
            JSInvoke.JSHelper.ObjectToJSCallbackWithDefaultParameters(JSInvoke.JSDefines.strJSCallbackReturnBookFuncName, fileInfo.IDentifier, 0, returned);
        }
    }
}
