/*
 * Connects the shared code to the web page and gathers helper types for it. JSHelper turns each
 * result into a script call, serializing the payload to JSON and passing the script text to
 * CallBackFunc, which the hosting view sets. DrmHelper reaches the platform file browser and the
 * cache through DependencyService and formats sizes for display. The classes at the end are the
 * request and result shapes whose JSON the page sends or receives.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using DorriRo.Database.Models;
using DorriRo.FileIO;

namespace DorriRo.JSInvoke
{
    /// <summary>
    /// Sends results to the page: each callback is the script "funcName(json)" handed to CallBackFunc.
    /// </summary>
    public static class JSHelper
    {
        /// <summary>
        /// While this is null, every callback is dropped without error.
        /// </summary>
        public static Action<string> CallBackFunc { get; set; }

        public static void ObjectToJSCallback(string funcName, object payload)
        {
            // ObjectToJSCallback("f", new { status = "ok" }) produces f({"status":"ok"}).
            CallBackFunc?.Invoke(funcName + "(" + JsonConvert.SerializeObject(payload) + ")");
        }

        /// <summary>
        /// The enums are sent as their numbers, and readingProgress defaults to an empty string.
        /// </summary>
        public static void ObjectToJSCallbackWithDefaultParameters(string funcName, string identifier, SourceType sourceType,
            FileType fileType, string fullPath, int status, int percent, int pageNumber, int paraIndex, int elemIndex,
            string readingProgress = "")
        {
            ObjectToJSCallback(funcName, new
            {
                identifier, sourceType = (int)sourceType, fileType = (int)fileType, fullPath, status, percent,
                pageNumber, paraIndex, elemIndex, readingProgress
            });
        }

        /// <summary>
        /// The flag goes out under the JSON key "_bool".
        /// </summary>
        public static void ObjectToJSCallbackWithDefaultParameters(string funcName, string identifier, int status, bool _bool)
        {
            ObjectToJSCallback(funcName, new { identifier, status, _bool });
        }

        /// <summary>
        /// A book is formatted into its own folder under the cache folder.
        /// </summary>
        public static string GetFormattedCvxTempDirectory(string identifier)
        {
            // Each identifier gets its own folder under the cache folder.
            return Path.Combine(JSDefines.FullPathCacheDirectory, identifier);
        }
    }

    public static class JsonHelper
    {
        public static T ParseJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    public static class DrmHelper
    {
        /// <summary>
        /// Returns false when no IFileBrowserManager is registered; otherwise it opens the browser
        /// and returns true.
        /// </summary>
        public static bool OpenFileManager()
        {
            IFileBrowserManager browser = DependencyService.Get<IFileBrowserManager>();
            if (browser == null)
            {
                return false;
            }
            browser.StartFileBrowser();
            return true;
        }

        public static bool IsFolderExisted(string folderFullPath)
        {
            return Directory.Exists(folderFullPath);
        }

        // The folder is the cache folder, which IFileIO cleans.
        public static Task DeleteFolder(string folderFullPath)
        {
            return DependencyService.Get<IFileIO>().CleanAllCache();
        }

        public static Task<double> GetFolderSize(string folderFullPath)
        {
            return DependencyService.Get<IFileIO>().GetCacheSize();
        }

        // 字节数格式化为KB/MB/GB
        public static string FormatDataValue(double size)
        {
            string[] units = { "KB", "MB", "GB" };
            // size is in bytes, so it is divided once to start in KB; 500 bytes gives 0.49KB.
            double value = size / 1024;
            int unit = 0;
            // Each step divides by 1024 until the value is under 1024 or GB is reached: 1,572,864
            // bytes becomes 1536 KB, then "1.5MB"; larger sizes stay in GB, such as "5120GB".
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            // The value is rounded to two places and written with no space before the unit.
            return Math.Round(value, 2) + units[unit];
        }
    }

    /// <summary>
    /// Holds a file kind, a status and a directory together.
    /// </summary>
    public class DisplayContent
    {
        public FileType fileType;
        public int status;
        public string directory;

        public DisplayContent(FileType fileType, int status, string directory)
        {
            this.fileType = fileType;
            this.status = status;
            this.directory = directory;
        }
    }

    /// <summary>
    /// Holds one local book's source, its CEBX, CVX and CFX paths, its kind, identifier and title.
    /// </summary>
    public class LocalBookInfo
    {
        public SourceType SourceType { get; set; }
        public string CebxFullPath { get; set; }
        public string CvxFullPath { get; set; }
        public string CfxFullPath { get; set; }
        public FileType FileType { get; set; }
        public string Identifier { get; set; }
        public string BookTitle { get; set; }
    }

    public static class JSImplementDefines
    {
        /// <summary>
        /// The server base URL that URIConfig and the other server addresses read.
        /// </summary>
        public static string BaseUrl
        {
            // The value is read from Settings each time, so a change made through this setter
            // reaches every address URIConfig builds afterwards.
            get { return Properties.Settings.BaseUrl; }
            set { Properties.Settings.BaseUrl = value; }
        }
    }

    #region page requests and results
    /// <summary>
    /// The field names, and their case as in iDentifier and identifier, are the JSON keys exchanged
    /// with the page.
    /// </summary>
    public class JSRequestGetReadingProgressOrBookStatusParams { public string identifier; }
    public class JSResultGetBookStatusFuncParams { public string iDentifier; public int status; }
    public class JSRequestOpenBookParams { public string iDentifier; }
    public class JSRequestDeleteBookParams { public string identifier; }
    public class JSCallbackGetAllLocalBookInformation
    {
        public int totalBooks;
        public System.Collections.Generic.List<JSResultGetBookInformationParams> bookInformationArray;
    }
    public class JSRequestGetBookInformationParams { public string identifier; }
    public class JSResultGetBookInformationParams { public string iDentifier; public string bookTitle; public int status; }
    public class JSResultGetWifiStateFuncParams { public bool _bool; }
    public class JSRequestRenewBookParams { public string identifier; }
    public class JSRequestReturnBookParams { public string identifier; }
    public class JSRequestSetBaseUrlParams { public string url; }
    public class JSRequestSetUserIdParams { public string userId; }
    #endregion
}
