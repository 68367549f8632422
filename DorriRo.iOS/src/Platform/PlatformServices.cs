/*
 * Provides the iOS implementations that shared code obtains through Xamarin.Forms
 * DependencyService, which the assembly Dependency attributes below register. These cover device
 * identity and screen data, console logging, a file browser page, and recording files received
 * into the download folder in the bookshelf database. FileHelper ties the download folder to
 * LocalBookMgr: it resolves IGetFile through DependencyResolver, looks up a file's stored record
 * by its full path, and deletes the book by that record's identifier.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UIKit;
using Xamarin.Forms;
using DorriRo.Database.Data;
using DorriRo.Database.Models;
using DorriRo.DebugLog;
using DorriRo.FileIO;
using DorriRo.LocalBook;

[assembly: Dependency(typeof(DorriRo.iOS.Platform.DeviceInfo))]
[assembly: Dependency(typeof(DorriRo.iOS.Platform.DeviceLogger))]
[assembly: Dependency(typeof(DorriRo.iOS.Platform.FileBrowserManager))]
[assembly: Dependency(typeof(DorriRo.iOS.FileIO.GetFile))]

namespace DorriRo.iOS.Platform
{
    public class DeviceInfo : DorriRo.DeviceInfo.IDeviceInfo
    {
        /// <summary>
        /// A random id made on first use and kept in the app's documents.
        /// </summary>
        public string GetDeviceID()
        {
            // Personal is the app's own documents folder, so the id file stays with this install.
            string idFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".deviceid");
            // The id is written only on the first call; each later call reads the same value,
            // until the file is removed.
            if (!File.Exists(idFile))
            {
                // The "N" format gives 32 hex digits with no hyphens.
                File.WriteAllText(idFile, Guid.NewGuid().ToString("N"));
            }
            return File.ReadAllText(idFile);
        }

        public string GetSystemInfo()
        {
            return "iOS " + Environment.OSVersion.Version;
        }

        public string GetResolution()
        {
            // Bounds are in points, so a 390 by 844 point screen gives "390*844".
            return UIScreen.MainScreen.Bounds.Width + "*" + UIScreen.MainScreen.Bounds.Height;
        }

        public string GetAppNameAndVersion()
        {
            // Name and version of the assembly that holds DeviceInfo, which is this iOS app.
            AssemblyName app = typeof(DeviceInfo).Assembly.GetName();
            return app.Name + " " + app.Version;
        }
    }

    public class DeviceLogger : ILog
    {
        public void LogInfo(string strName, string strInfo)
        {
            // A call with "Login" and "ok" prints "[Login] ok".
            Console.WriteLine("[" + strName + "] " + strInfo);
        }
    }

    /// <summary>
    /// Shows the download folder's files on a page over the main page.
    /// </summary>
    public class FileBrowserManager : IFileBrowserManager
    {
        public void StartFileBrowser()
        {
            // GetFiles lists only the top level of the download folder, and only the names are
            // kept for display.
            string[] files = Directory.GetFiles(DependencyService.Get<IFolderPath>().GetDownloadFolderFullPath()).Select(Path.GetFileName).ToArray();
            // Navigation changes have to happen on the main thread, and PushAsync needs the
            // NavigationPage that App sets as MainPage.
            Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(
                new ContentPage { Title = "Files", Content = new ListView { ItemsSource = files } }, true));
        }
    }
}

namespace DorriRo.iOS.Constants
{
    public static class PrivoVanConstants
    {
        /// <summary>
        /// The bookshelf download database, seeded from the app bundle.
        /// </summary>
        public static readonly string BookCategoryFileName = "DownloadBS.db";
    }
}

namespace DorriRo.iOS.FileIO
{
    public interface IGetFile
    {
        string GetDownloadFolder();

        void AddBook(string fileFullPath);
    }

    /// <summary>
    /// Files received over Wi-Fi: they land in the download folder and are recorded in the bookshelf database.
    /// </summary>
    public class GetFile : IGetFile
    {
        public string GetDownloadFolder()
        {
            return DependencyService.Get<IFolderPath>().GetDownloadFolderFullPath();
        }

        public void AddBook(string fileFullPath)
        {
            // Books is keyed by fullPath, so adding the same path again replaces its row.
            App.Database.InsertOrReplaceBook(new Books { fullPath = fileFullPath, fileType = (int)FileType.Local });
        }
    }
}

namespace DorriRo.UIHelper
{
    using DorriRo.iOS.FileIO;

    /// <summary>
    /// Keeps the local book list in step with the files in the download folder.
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        /// Instance is the single shared helper.
        /// </summary>
        public static FileHelper Instance { get; } = new FileHelper();

        public DependencyResolver ContainerResolver { get; } = new DependencyResolver();

        public void AddLocalFile(string fileFullPath)
        {
            string identifier;
            // The identifier that AddLocalCebxData reports is not kept here.
            LocalBookMgr.GetInstance.AddLocalCebxData(fileFullPath, out identifier);
        }

        public void DeleteLocalFile(string fileName)
        {
            // Only the file name is passed in, so it is joined to the download folder to rebuild
            // the full path the record was stored under.
            string fileFullPath = Path.Combine(ContainerResolver.Resolve<IGetFile>().GetDownloadFolder(), fileName);
            // Task.Run with Result blocks the caller until the lookup finishes.
            DorriRo.Database.Models.FileInfo file = Task.Run(() => DatabaseOperate.GetInstance.SelectFileByFilePath(fileFullPath)).Result;
            // A file with no stored record deletes nothing.
            if (file != null)
            {
                LocalBookMgr.GetInstance.DeleteBook(file.IDentifier);
            }
        }
    }

    public class DependencyResolver
    {
        public T Resolve<T>() where T : class
        {
            return DependencyService.Get<T>();
        }
    }
}
