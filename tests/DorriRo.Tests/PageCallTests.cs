/*
 * Calls the page's named native functions through AppHost.Call with a JSON argument. Each one
 * answers with a script that calls the named page callback, such as
 * DorriRo.Main.getBookInformation, with a JSON object. Books come from AppHost.AddBook or are
 * downloaded from AppHost.Server, and results are also checked in LocalBookMgr and the database.
 * The connectivity plugin and the base URL setting are replaced only inside try blocks whose
 * finally puts them back.
 */
using System.Net.Http;
using DorriRo.Database.Models;
using DorriRo.LocalBook;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms.Platform.iOS;

namespace DorriRo.Tests
{
    public class PageCallTests
    {
        /// <summary>
        /// Connectivity that always reports no connection, used to send DownloadBook down its
        /// offline path.
        /// </summary>
        class Offline : IConnectivity
        {
            public bool IsConnected => false;
        }

        /// <summary>
        /// True when the local book search by title finds at least one book.
        /// </summary>
        static bool Listed(string title) => LocalBookMgr.GetInstance.QueryBooks(title, out _) > 0;

        [Fact]
        public void BookListInformationAndStatusComeFromTheCatalogue()
        {
            string id = AppHost.AddBook("Listed Book.cebx", "listed one", "listed two");
            // The title is the file name without .cebx, so Listed Book.cebx is listed as Listed
            // Book.
            Assert.Contains("\"bookTitle\":\"Listed Book\"", AppHost.Call("GetAllLocalBookInformation", "{}", "DorriRo.Main.notifyBookList"));
            // An added book reports status 2 in both the information and the status callbacks.
            Assert.Equal("DorriRo.Main.getBookInformation({\"iDentifier\":\"" + id + "\",\"bookTitle\":\"Listed Book\",\"status\":2})",
                AppHost.Call("GetBookInformation", "{\"identifier\":\"" + id + "\"}", "DorriRo.Main.getBookInformation"));
            Assert.Equal("DorriRo.Main.notifyBookStatue({\"iDentifier\":\"" + id + "\",\"status\":2})",
                AppHost.Call("GetBookStatus", "{\"identifier\":\"" + id + "\"}", "DorriRo.Main.notifyBookStatue"));
            // For an unknown identifier GetBookInformation gives no script, while GetBookStatus
            // still answers, with status 0.
            Assert.Null(AppHost.Call("GetBookInformation", "{\"identifier\":\"unknown\"}", "DorriRo.Main.getBookInformation", 1));
            Assert.Contains("\"status\":0", AppHost.Call("GetBookStatus", "{\"identifier\":\"unknown\"}", "DorriRo.Main.notifyBookStatue"));
        }

        [Fact]
        public async Task ReadingProgressIsTheBooksHistory()
        {
            string id = AppHost.AddBook("progress.cebx", "p0", "p1", "p2", "p3");
            int fileId = await AppHost.Database.SelectFileIdByIdentifier(id);
            // History of page 3 at 0.75 comes back as percent 75, the fraction times 100, and
            // pageNumber 3.
            await AppHost.Database.InsertNewFileHistoryInfo(fileId, DateTime.Now.ToLongTimeString(), 0, 0, 3, 1, 1, 0.75f, ReadingMode.Fixed);
            string script = AppHost.Call("GetReadingProgress", "{\"identifier\":\"" + id + "\"}", "DorriRo.Main.notifyReadingProgress");
            Assert.Contains("\"identifier\":\"" + id + "\"", script);
            Assert.Contains("\"percent\":75,\"pageNumber\":3", script);
        }

        [Fact]
        public void OpenBookFormatsTheBookIntoItsTempDirectoryOrReportsItClosed()
        {
            string id = AppHost.AddBook("open.cebx", "first page", "second page");
            string script = AppHost.Call("OpenBook", "{\"iDentifier\":\"" + id + "\"}", "DorriRo.Main.notifyOpenFile");
            // The callback's argument is the text after the first ( with the trailing ) trimmed,
            // parsed as JSON; pages are formatted into one file each, numbered from 0, so
            // page1.txt holds the second page.
            string directory = Newtonsoft.Json.Linq.JObject.Parse(script.Substring(script.IndexOf('(') + 1).TrimEnd(')'))["directory"].ToString();
            Assert.Equal("second page", File.ReadAllText(Path.Combine(directory, "page1.txt")));

            // An empty identifier gets no script back.
            Assert.Null(AppHost.Call("OpenBook", "{\"iDentifier\":\"\"}", "DorriRo.Main.notify", 1));
            // With its CEBX deleted, opening the book answers through notifyCloseBook with its
            // identifier.
            File.Delete(LocalBookMgr.GetInstance.QueryBookInfo(id).CebxFullPath);
            Assert.Contains("\"identifier\":\"" + id + "\"", AppHost.Call("OpenBook", "{\"iDentifier\":\"" + id + "\"}", "DorriRo.Main.notifyCloseBook"));
        }

        [Fact]
        public void DeleteBookTakesItOutOfTheCatalogue()
        {
            string id = AppHost.AddBook("Deleted.cebx", "to be deleted");
            // DeleteBook's answer is not checked; the book is gone from both the identifier lookup
            // and the title search.
            AppHost.Call("DeleteBook", "{\"identifier\":\"" + id + "\"}", null);
            Assert.Null(LocalBookMgr.GetInstance.QueryBookInfo(id));
            Assert.False(Listed("Deleted"));
        }

        [Fact]
        public void DownloadBookReportsProgressAndRegistersTheFile()
        {
            File.WriteAllLines(Path.Combine(AppHost.ServerBooks, "served.cebx"), Enumerable.Range(0, 3000).Select(i => "page " + i));
            string request = "{\"identifier\":\"served\",\"fileType\":\"Cebx\",\"sourceType\":0,\"downloadURL\":\"" + AppHost.Server.BaseUrl + "/books/served.cebx\"}";
            AppHost.Call("DownloadBook", request, null);
            // Progress arrives as scripts; the download is finished when one carries status 2 at
            // 100%, within ten seconds.
            Assert.NotNull(PageHost.WaitForScript(s => s.Contains("notifyDownloadingProgress") && s.Contains("\"status\":2,\"percent\":100"), TimeSpan.FromSeconds(10)));
            // The request's Cebx file type is reported as fileType 1.
            Assert.Contains(PageHost.Scripts, s => s.Contains("\"identifier\":\"served\",\"sourceType\":0,\"fileType\":1"));
            AppHost.Until(() => LocalBookMgr.GetInstance.BookStatue("served") == StatusType.Downloaded);
            // Opening it finds the same book, not a new one.
            AppHost.Call("OpenBook", "{\"iDentifier\":\"served\"}", "DorriRo.Main.notifyOpenFile");
            Assert.Equal(1, LocalBookMgr.GetInstance.QueryBooks("served", out _));

            // Unparseable JSON gets an immediate answer with an empty identifier and path and
            // status 0.
            Assert.Contains("\"identifier\":\"\",\"sourceType\":0,\"fileType\":0,\"fullPath\":\"\",\"status\":0",
                AppHost.Call("DownloadBook", "{not json", "DorriRo.Main.notifyDownloadingProgress"));
            CrossConnectivity.Current = new Offline();
            try
            {
                // Offline, the request is answered with its identifier, status 0 and percent 0.
                Assert.Contains("\"identifier\":\"dl-2\",\"sourceType\":0,\"fileType\":0,\"fullPath\":\"\",\"status\":0,\"percent\":0",
                    AppHost.Call("DownloadBook", "{\"identifier\":\"dl-2\",\"downloadURL\":\"" + AppHost.Server.BaseUrl + "/books/served.cebx\"}", "DorriRo.Main.notifyDownloadingProgress"));
            }
            finally
            {
                CrossConnectivity.Current = new ConnectivityImplementation();
            }
        }

        [Fact]
        public void BorrowedAndCfxBooksAreRegisteredButTheirLicenceIsRefused()
        {
            // A borrowed book and a ticket's book, whose CEBX is there, open only with a licence.
            File.WriteAllLines(Path.Combine(AppHost.ServerBooks, "borrowed.cebx"), new[] { "page" });
            AppHost.Call("DownloadBook", "{\"identifier\":\"borrowed\",\"fileType\":\"Cebx\",\"sourceType\":2,\"downloadURL\":\"" + AppHost.Server.BaseUrl + "/books/borrowed.cebx\"}", null);
            // The plain borrowed CEBX, sourceType 2, is registered like any download.
            AppHost.Until(() => LocalBookMgr.GetInstance.BookStatue("borrowed") == StatusType.Downloaded);
            string lent = AppHost.WriteBook("lent.cebx", "page");
            // The .cfx file is key=value lines naming an identifier, a CEBX path and a CVX path;
            // downloading it registers lent-1 with the CEBX path it names, as checked below.
            File.WriteAllText(Path.Combine(AppHost.ServerBooks, "lent.cfx"), "identifier=lent-1\ncebxPath=" + lent + "\ncvxPath=/nowhere/lent.cvx\n");
            AppHost.Call("DownloadBook", "{\"identifier\":\"lent-1\",\"fileType\":\"Cebx\",\"sourceType\":2,\"downloadURL\":\"" + AppHost.Server.BaseUrl + "/books/lent.cfx\"}", null);
            AppHost.Until(() => LocalBookMgr.GetInstance.QueryBookInfo("lent-1") != null);
            foreach (string id in new[] { "borrowed", "lent-1" })
            {
                // With no licence, each book answers OpenBook through notifyCloseBook with its
                // identifier.
                Assert.Contains("\"identifier\":\"" + id + "\"", AppHost.Call("OpenBook", "{\"iDentifier\":\"" + id + "\"}", "DorriRo.Main.notifyCloseBook"));
            }
            Assert.Equal(lent, LocalBookMgr.GetInstance.QueryBookInfo("lent-1").CebxFullPath);

            // Renew and return are refused with _bool false; return also reports status 0, and
            // unparseable JSON on return is refused the same way.
            Assert.Equal("DorriRo.Main.notifyRenewBook({\"_bool\":false})",
                AppHost.Call("RenewBook", "{\"identifier\":\"lent-1\"}", "DorriRo.Main.notifyRenewBook"));
            Assert.Equal("DorriRo.Main.notifyReturnBook({\"identifier\":\"lent-1\",\"status\":0,\"_bool\":false})",
                AppHost.Call("ReturnBook", "{\"identifier\":\"lent-1\"}", "DorriRo.Main.notifyReturnBook"));
            Assert.Contains("\"_bool\":false", AppHost.Call("ReturnBook", "not json", "DorriRo.Main.notifyReturnBook"));
        }

        [Fact]
        public async Task WifiTransmitterTurnsPostedFilesIntoBooks()
        {
            Assert.Equal("DorriRo.Main.notifyOpenWifiTransmitter({\"_bool\":true})",
                AppHost.Call("OpenWifiTransmitter", "{}", "DorriRo.Main.notifyOpenWifiTransmitter"));
            // Opening the transmitter serves at WifiTransfer.Address. A file posted under files/
            // becomes a book listed by its name, and a delete by the same path takes it out; both
            // are polled until the listing changes.
            using var client = new HttpClient { BaseAddress = new Uri(WifiTransfer.iOS.WifiTransfer.Address) };
            (await client.PostAsync("files/Posted.cebx", new StringContent("posted page"))).EnsureSuccessStatusCode();
            AppHost.Until(() => Listed("Posted"));
            (await client.PostAsync("files/..%2FEscaped.cebx", new StringContent("escaped page"))).EnsureSuccessStatusCode();
            (await client.DeleteAsync("files/Posted.cebx")).EnsureSuccessStatusCode();
            AppHost.Until(() => !Listed("Posted"));
            // The post whose name carries an encoded slash succeeded, yet no book titled Escaped
            // is listed.
            Assert.False(Listed("Escaped"));
        }

        [Fact]
        public void FileManagerAndImagePickerAnswerThePage()
        {
            Assert.Equal("DorriRo.Main.notifyOpenFileManager({\"_bool\":true})",
                AppHost.Call("OpenFileManager", "{}", "DorriRo.Main.notifyOpenFileManager"));

            string photos = Path.Combine(AppHost.Home, "photos");
            Directory.CreateDirectory(photos);
            File.WriteAllBytes(Path.Combine(photos, "b.png"), new byte[] { 1, 2, 3 });
            // MEDIA_PICK_FOLDER points the picker at a folder with one file; its bytes 1, 2, 3
            // come back in Base64 as AQID.
            Environment.SetEnvironmentVariable("MEDIA_PICK_FOLDER", photos);
            Assert.Equal("DorriRo.Main.notifyOpenImagePicker({\"image\":\"AQID\"})",
                AppHost.Call("OpenImagePicker", "{}", "DorriRo.Main.notifyOpenImagePicker"));
        }

        [Fact]
        public void UserIdIsStoredAndBaseUrlIsWhatTheServerAddressesRead()
        {
            AppHost.Call("SetUserId", "{\"userId\":\"reader-7\"}", null);
            // The user id is read back from the single Information row, polled until it appears.
            AppHost.Until(() => AppHost.Database.SelectInformation().Result?.UserId == "reader-7");

            try
            {
                AppHost.Call("SetBaseUrl", "{\"url\":\"http://127.0.0.1:1\"}", null);
                // A given URL becomes the base of the server addresses, as /upload shows; an empty
                // one leaves the last base in place, so the renew address still starts with it.
                Assert.Equal("http://127.0.0.1:1/upload", URIConfig.PostJsonUriSchema);
                AppHost.Call("SetBaseUrl", "{\"url\":\"\"}", null);
                Assert.Equal("http://127.0.0.1:1/license/renew", URIConfig.LicenseRenewUri);
            }
            finally
            {
                DorriRo.Properties.Settings.BaseUrl = AppHost.Server.BaseUrl;
            }
        }

        [Fact]
        public void CacheSizeIsFormattedAndCleaningEmptiesIt()
        {
            // One 3000-character page; opening it writes its formatted copy, so the cache is not
            // 0KB until CleanAllCache reports status 1.
            string id = AppHost.AddBook("cached.cebx", new string('c', 3000));
            AppHost.Call("OpenBook", "{\"iDentifier\":\"" + id + "\"}", "DorriRo.Main.notifyOpenFile");
            Assert.DoesNotContain("\"cacheSize\":\"0KB\"", AppHost.Call("GetCacheSize", "{}", "DorriRo.Main.notifyGetCacheSize"));
            Assert.Equal("DorriRo.Main.notifyCleanCache({\"status\":1})", AppHost.Call("CleanAllCache", "{}", "DorriRo.Main.notifyCleanCache"));
            Assert.Equal("DorriRo.Main.notifyGetCacheSize({\"status\":1,\"cacheSize\":\"0KB\"})", AppHost.Call("GetCacheSize", "{}", "DorriRo.Main.notifyGetCacheSize"));
        }
    }
}
