/*
 * String constants for the bridge between native code and the web page. They cover the prefixes
 * that mark a native call on each platform, the dotted names of page functions that native code
 * calls with results, and the error messages logged when a bridge call fails. The class also
 * resolves the cache folder through the platform's folder service each time it is read.
 */
using System.Runtime.CompilerServices;
using DorriRo.FileIO;
using Xamarin.Forms;
using Debug = System.Diagnostics.Debug;

namespace DorriRo.JSInvoke
{
    public class JSDefines
    {
        
        private static IFileIO fileIO;
        /// <summary>
        /// Prefixes that mark calls from the page: a URL scheme on Android and a name prefix on
        /// iOS.
        /// </summary>
        public static readonly string JavaScriptFunction_Droid = "xfunc://";
        public static readonly string JavaScriptFunction_iOS = "function_";

        // Call javascript callback function error.
        public static readonly string strCallBackError = "CallBack_ERROR";

        // JS callback ------ Native to Javascript
        private static readonly string strJSCallbackInitializedFuncName = "DorriRo.Main.onInitialized";
        /// <summary>
        /// Each name is the dotted path of a function the page must define under DorriRo.Main. If a
        /// name differs from the page, the page never receives that result. DownloadBook also uses
        /// this one to report no network or a failure, with zeroed fields.
        /// </summary>
        public static readonly string strJSCallbackDownloadingProgressFuncName = "DorriRo.Main.notifyDownloadingProgress";
        /// <summary>
        /// Receives one book's identifier, title and status.
        /// </summary>
        public static readonly string strJSCallbackGetBookInformationFuncName = "DorriRo.Main.getBookInformation";
        /// <summary>
        /// Receives the book list with its count. GetAllLocalBookInformation calls it only when at
        /// least one book exists.
        /// </summary>
        public static readonly string strJSCallbackGetAllBookInformationFuncName = "DorriRo.Main.notifyBookList";
        public static readonly string strJSCallbackGetReadingProgressFuncName = "DorriRo.Main.notifyReadingProgress";
        /// <summary>
        /// Spelled notifyBookStatue. The page must define exactly that name.
        /// </summary>
        public static readonly string strJSCallbackGetBookStatusFuncName = "DorriRo.Main.notifyBookStatue";
        public static readonly string strJSCallbackImagePickerFuncName = "DorriRo.Main.notifyOpenImagePicker";
        /// <summary>
        /// Receives an object whose _bool is the current connection state.
        /// </summary>
        public static readonly string strJSCallbackGetWifiStateFuncName = "DorriRo.Main.notifyWifiState";
        private static readonly string strJSCallbackLocalBookUpdatedFuncName = "DorriRo.Main.notifyLocalBookUpdate";
        /// <summary>
        /// Receives _bool true only when the DRM operator built a request and the post succeeded.
        /// </summary>
        public static readonly string strJSCallbackRenewBookFuncName = "DorriRo.Main.notifyRenewBook";
        /// <summary>
        /// Called through ObjectToJSCallbackWithDefaultParameters with the identifier, a zero, and
        /// whether the return succeeded.
        /// </summary>
        public static readonly string strJSCallbackReturnBookFuncName = "DorriRo.Main.notifyReturnBook";
        /// <summary>
        /// OpenBook also uses this to tell the page to close when the book's files are gone or
        /// formatting fails.
        /// </summary>
        public static readonly string strJSCallbackCloseBookFuncName = "DorriRo.Main.notifyCloseBook";
        public static readonly string strJSCallbackOpenFileManagerFuncName = "DorriRo.Main.notifyOpenFileManager";
        public static readonly string strJSCallbackOpenWifiTransmitterFuncName = "DorriRo.Main.notifyOpenWifiTransmitter";
        /// <summary>
        /// Receives status 1 and a formatted size on success, or status 0 with "0KB" on failure. An
        /// absent folder reports status 1 with "0KB".
        /// </summary>
        public static readonly string strJSCallbackGetCacheSizeFuncName = "DorriRo.Main.notifyGetCacheSize";
        /// <summary>
        /// Receives status 1 when the folder is deleted or already absent, and 0 when an exception
        /// occurs.
        /// </summary>
        public static readonly string strJSCallbackCleanAllCacheFuncName = "DorriRo.Main.notifyCleanCache";
        private static readonly string strJSCallbackErrorFuncName = "DorriRo.Main.notifyFormattedCVxError";
        private static readonly string strJSCallbackErrorFuncName2 = "DorriRo.Main.onError";

        // error message
        public static readonly string strErrorMessageOpenFileManager = "open file manager error!";
        /// <summary>
        /// These messages are written to debug output, with a stack trace, only in DEBUG builds.
        /// The page never receives them.
        /// </summary>
        public static readonly string strErrorMessageOpenImagePicker = "open  image picker error!";
        public static readonly string strErrorMessageOpenWifiTransmitter = "open wifi transmitter error";
        public static readonly string strErrorMessageGetAllLocalBookInformation = "get all local book information error!";
        public static readonly string strErrorMessageCleanAllCache = "clear all cache error!";
        public static readonly string strErrorMessageGetCacheSize = "get all cache size error!";
        public static readonly string strErrorMessageGetBookStatus = "get book status error!";
        public static readonly string strErrorMessageGetReadingProgress = "get reading progress error!";
        public static readonly string strErrorMessageRenewBook = "renew book error!";
        public static readonly string strErrorMessageDeleteBook = "delete book error!";
        public static readonly string strErrorMessageOpenBook = "open book error!";
        public static readonly string strErrorMessageDownloadBook = "download book error!";
        public static readonly string strErrorMessageReturnBook = "return book error!";
        public static readonly string strErrorMessageGetBookInformation = "get book information error!";

        /// <summary>
        /// Receives a DisplayContent for a formatted book: its file type, a zero, and the formatted
        /// cvx temp directory.
        /// </summary>
        public static readonly string strJSCallbackOpenFileFuncName = "DorriRo.Main.notifyOpenFile";

        /// <summary>
        /// The cache folder, where books are formatted for display.
        /// </summary>
        public static string FullPathCacheDirectory
        {
            // Looked up through DependencyService on every read rather than cached, and
            // CleanAllCache and GetCacheSize read it more than once per call.
            get { return DependencyService.Get<IFolderPath>().GetCacheFolderFullPath(); }
        }



    }
}
