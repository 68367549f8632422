using System;
using System.IO;
using Xamarin.Forms;
using DorriRo.Database.Data;
using DorriRo.FileIO;

namespace DorriRo
{
    public class App : Application
    {
        static readonly Lazy<BookshelfDatabase> database = new Lazy<BookshelfDatabase>(() => new BookshelfDatabase(
            Path.Combine(DependencyService.Get<IFolderPath>().GetDatabaseFolderFullPath(), "DownloadBS.db")));

        /// <summary>
        /// The bookshelf download database.
        /// </summary>
        public static BookshelfDatabase Database
        {
            get { return database.Value; }
        }

        public App()
        {
            new Login.InformationMgr().Initialize();
            MainPage = new NavigationPage(new Xaml.MainPage());
        }

        /// <summary>
        /// Back to the main page, with nothing pushed over it.
        /// </summary>
        public static void Restart()
        {
            ((NavigationPage)Current.MainPage).PopToRootAsync(false);
        }
    }
}
