/*
 * Checks the started app: that App is current, that page calls through the web view return a
 * callback script, that ordinary navigations are not intercepted, that IFileIO keeps files under
 * the app's folders, and that gzip output decompresses to its source.
 */
using System.IO.Compression;
using DorriRo.FileIO;
using Xamarin.Forms;

namespace DorriRo.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartedAppAnswersThePageThroughItsWebView()
        {
            Assert.IsType<App>(Xamarin.Forms.Application.Current);
            // A call with empty JSON arguments comes back as a script that invokes the named
            // callback with the result object.
            string script = AppHost.Call("GetWifiState", "{}", "DorriRo.Main.notifyWifiState");
            Assert.Equal("DorriRo.Main.notifyWifiState({\"_bool\":true})", script);
        }

        [Fact]
        public void NavigationsThatAreNotCallsAreLeftToTheWebView()
        {
            // False means the host did not handle the URL, so the web view loads it itself.
            Assert.False(Xamarin.Forms.Platform.iOS.PageHost.Navigate("https://example.invalid/index.html"));
        }

        [Fact]
        public void FileIOKeepsBooksCacheAndTextFilesUnderTheAppsFolders()
        {
            IFileIO fileIO = DependencyService.Get<IFileIO>();
            IFolderPath folders = DependencyService.Get<IFolderPath>();
            // Startup must already have created the database file.
            Assert.True(File.Exists(Path.Combine(folders.GetDatabaseFolderFullPath(), "DownloadBS.db")));

            string dir = fileIO.CreateDirectoryIfNotExists("FileIOTest");
            fileIO.CreateFileIfNotExists(dir, "a.json");
            string path = Path.Combine(dir, "a.json");
            fileIO.WriteStringToFile("{\"a\":1}", path);
            Assert.Equal("{\"a\":1}", fileIO.GetFileString(path));
            fileIO.DeleteFile(path);
            Assert.False(fileIO.IsFileExisted(path));

            string book = AppHost.WriteBook("copied.cebx", "one");
            fileIO.CopyFileToAppPath(book).Wait();
            Assert.True(File.Exists(fileIO.AppPath + "copied.cebx"));
            // For a local source, a path under AppPath is stored as the bare file name.
            Assert.Equal("copied.cebx", fileIO.SetFileItemFilePath(fileIO.AppPath + "copied.cebx", Database.Models.SourceType.Local));

            File.WriteAllText(Path.Combine(folders.GetCacheFolderFullPath(), "cached.txt"), new string('x', 2048));
            // At least 2048 bytes, since other cache files may also exist; cleaning must bring the
            // total to zero.
            Assert.True(fileIO.GetCacheSize().Result >= 2048);
            fileIO.CleanAllCache().Wait();
            Assert.Equal(0, fileIO.GetCacheSize().Result);
        }

        [Fact]
        public void GzipFileWritesARealGzipOfTheSource()
        {
            string source = AppHost.WriteBook("gzip-source.json", "{\"k\":\"v\"}");
            // GzipFile returns the path of the archive it wrote.
            string aim = DependencyService.Get<IFileGZipCompress>().GzipFile(source, source + ".gz").Result;
            using var gzip = new GZipStream(File.OpenRead(aim), CompressionMode.Decompress);
            Assert.Equal(File.ReadAllText(source), new StreamReader(gzip).ReadToEnd());
        }
    }
}
