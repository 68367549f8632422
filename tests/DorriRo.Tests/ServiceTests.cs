/*
 * Exercises the app's services end to end: opening local books, keeping and uploading reading
 * progress, writing and posting behaviour JSON, the HTTP helper, wifi broadcasts, the device log
 * and the OpenUDID opt-out. Most tests check results through AppHost.Server.Uploads, a record of
 * requests the server received, or through the app database, polling with AppHost.Until where the
 * app works asynchronously. Tests that subscribe through MessagingCenter, swap
 * CrossConnectivity.Current or redirect Console.Out undo that change so later tests see the normal
 * app state.
 */
using System.Collections.Concurrent;
using DorriRo.BehaviorStatistics;
using DorriRo.Database.Models;
using DorriRo.FileIO;
using DorriRo.JSInvoke;
using DorriRo.LocalBook;
using DorriRo.NetworkState;
using DorriRo.UploadBookProgress;
using Plugin.Connectivity;
using Xamarin.Forms;
using FileInfo = DorriRo.Database.Models.FileInfo;

namespace DorriRo.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Waits until an upload with this method whose body contains the text has been recorded,
        /// then returns that body.
        /// </summary>
        static string UploadWith(string method, string text, int seconds = 15)
        {
            string body = null;
            // The assignment inside the predicate keeps the matching body so it can be returned
            // once the wait ends.
            AppHost.Until(() => (body = AppHost.Server.Uploads.FirstOrDefault(u => u.Method == method && u.Body.Contains(text))?.Body) != null, seconds);
            return body;
        }

        [Fact]
        public async Task FirstOpenCopiesUnpacksAndRecordsTheBookThenTellsTheReader()
        {
            // The open message can arrive on another thread, so a blocking collection lets the
            // test wait up to ten seconds for each one, stored as "path|id".
            var opened = new BlockingCollection<string>();
            MessagingCenter.Subscribe<string, string>(this, JSCallback.BookOpenedMessage, (path, id) => opened.Add(path + "|" + id));
            string book = AppHost.WriteBook("first-open.cebx", "opening page", "next page");
            LocalBookMgr.GetInstance.OpenBook(book, " ");
            Assert.True(opened.TryTake(out string first, 10000));
            string id = first.Split('|')[1];

            FileInfo file = await AppHost.Database.SelectFileByIDentifier(id);
            Assert.Equal(DependencyService.Get<IFileIO>().AppPath + "first-open.cebx", file.FilePath);
            Assert.True(File.Exists(file.FilePath));
            // The book's second page, "next page", is expected in page1.txt, so unpacked pages are
            // numbered from zero.
            Assert.Equal("next page", File.ReadAllText(Path.Combine(JSHelper.GetFormattedCvxTempDirectory(id), "page1.txt")));
            // A newly recorded book starts with -1 as its last page number.
            Assert.Equal(-1, (await AppHost.Database.SelectFileHistoryInfoItemByFileID(file.FileID)).LastPageNumber);

            // Opening again by identifier must report the same copied path and must not add a
            // second FileInfo row.
            LocalBookMgr.GetInstance.OpenBook(id);
            Assert.True(opened.TryTake(out string again, 10000));
            Assert.Equal(file.FilePath + "|" + id, again);
            Assert.Equal(1, (await AppHost.Database.SelectAllFileInfo()).Count(f => f.IDentifier == id));

            // The progress write is asynchronous, so the test polls until page 1 is stored.
            LocalBookMgr.GetInstance.UpdateBookReadServerProgress(id, 1, 0.5f, 0, 0);
            AppHost.Until(() => AppHost.Database.SelectFileHistoryInfoItemByFileID(file.FileID).Result.LastPageNumber == 1);
            MessagingCenter.Unsubscribe<string, string>(this, JSCallback.BookOpenedMessage);
        }

        [Fact]
        public async Task ClosingABookKeepsItsProgressAndUploadsTheRecordOnceTheLockIsYielded()
        {
            string id = AppHost.AddBook("uploaded.cebx", "u0", "u1", "u2", "u3");
            FileInfo file = await AppHost.Database.SelectFileByIDentifier(id);
            // Progress 0.5, page 2 of 4 are passed as strings, and the book path is given as a
            // file URI.
            ProgressUpload.SetInitProgress("file://" + file.FilePath, "0.5", "2", "4");
            AppHost.Until(() => AppHost.Database.SelectFileHistoryInfoItemByFileID(file.FileID).Result.LastPageNumber == 2);
            // Progress is stored while the lock is held, but nothing for this book is uploaded
            // yet.
            Assert.DoesNotContain(AppHost.Server.Uploads, u => u.Body.Contains(id));

            // Once the lock is yielded, the upload carries the same values as JSON strings.
            ReadingProgress.GetInstance().YieldNsLock();
            string body = UploadWith("POST", id);
            Assert.Contains("\"TotalPage\":\"4\"", body);
            Assert.Contains("\"OperationPage\":\"2\"", body);
            Assert.Contains("\"ResourceReadProgress\":\"0.5\"", body);
        }

        [Fact]
        public void BehaviourIsWrittenAsJsonAndPostedGzippedPastItsSize()
        {
            var data = new BookViewerData { fileFullPath = "/books/behaviour.cebx", stratergy = "flow", openTime = "t-open", closeTime = "t-close" };
            string json = Path.Combine(AppHost.Home, "behaviour.json");
            new BehaviorGeneration().WriteToJsonFile(json, data);
            string written = File.ReadAllText(json);
            // Re-serialising without indentation lets the assertions match regardless of how the
            // file was formatted.
            string compact = Newtonsoft.Json.Linq.JToken.Parse(written).ToString(Newtonsoft.Json.Formatting.None);
            // The strategy is written under "fmt", and the close time appears as "on" beside an
            // "op" of "close".
            Assert.Contains("\"fmt\":\"flow\"", compact);
            Assert.Contains("\"on\":\"t-close\",\"op\":\"close\"", compact);

            // Without a licence the book has no raw info, so nothing is written.
            new BehaviorUpload().WriteAndUploadJson(data);
            Assert.Equal("", File.ReadAllText(FilePath.BehaviorJsonName));

            // The book path names the archive below, and a threshold of 0.0 makes any file count
            // as over size.
            PlatformOperation.bookFullPath = data.fileFullPath;
            // Only uploads recorded after this count are checked.
            int posted = AppHost.Server.Uploads.Count;
            new BehaviorUpload().PostJsonOverSize(json, 0.0);
            AppHost.Until(() => AppHost.Server.Uploads.Skip(posted).Any(u => u.Body == written));
            // The compressed copy is kept in the BehaviorStatistics folder as the book's file name
            // plus ".gz.part".
            string archive = Path.Combine(DependencyService.Get<IFileIO>().CreateDirectoryIfNotExists("BehaviorStatistics"), "behaviour.cebx.gz.part");
            using var gzip = new System.IO.Compression.GZipStream(File.OpenRead(archive), System.IO.Compression.CompressionMode.Decompress);
            Assert.Equal(written, new StreamReader(gzip).ReadToEnd());
        }

        [Fact]
        public async Task HttpHelperPutsGzipAndKeepsTheServerTimeOnOk()
        {
            // The recorded body equals the JSON sent, and a successful PUT must leave a server
            // time in Settings.
            Assert.True(await Http.HttpHelper.PutResultJsonAsync(AppHost.Server.BaseUrl + "/upload", "{\"put\":\"zipped\"}"));
            Assert.Equal("{\"put\":\"zipped\"}", UploadWith("PUT", "zipped"));
            Assert.NotNull(DorriRo.Properties.Settings.ServerTime);
            // The licence endpoints refuse requests: the POST reports false and the GET returns
            // the "REFUSED" text.
            Assert.False(await Http.HttpHelper.PostResultJsonAsync(URIConfig.LicenseCvxUri, "{}"));
            Assert.Equal("REFUSED", await Http.HttpHelper.Get(URIConfig.LicenseRenewUri));
        }

        [Fact]
        public void WifiStateIsBroadcastOnlyWhenConnectedAndTheLogReachesTheDevice()
        {
            // Only the connected check should broadcast, so exactly one message is expected.
            int heard = 0;
            MessagingCenter.Subscribe<string>(this, "WifiStatusChanged", _ => heard++);
            NetworkMgr.GetInstance.JSGetWifiState();
            CrossConnectivity.Current = new Offline();
            NetworkMgr.GetInstance.JSGetWifiState();
            // The real connectivity is restored before asserting so a failure cannot leave later
            // tests offline.
            CrossConnectivity.Current = new ConnectivityImplementation();
            MessagingCenter.Unsubscribe<string>(this, "WifiStatusChanged");
            Assert.Equal(1, heard);

            var output = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured to check that the device log writes "[tag] message", and
            // restored before asserting.
            Console.SetOut(output);
            DebugLog.DeviceLog.Log("reader", "opened");
            Console.SetOut(console);
            Assert.Contains("[reader] opened", output.ToString());
        }

        /// <summary>
        /// Stub connectivity that always reports no connection.
        /// </summary>
        class Offline : Plugin.Connectivity.Abstractions.IConnectivity
        {
            public bool IsConnected => false;
        }

        [Fact]
        public void OpenUdidOptOutIsSentToTheRuntime()
        {
            // Opting out must send the setOptOut: selector with true.
            OpenUDID.iOS.OpenUDID.SetOptOut(true);
            Assert.Equal("setOptOut:", ObjCRuntime.Runtime.LastMessage.Selector);
            Assert.True(ObjCRuntime.Runtime.LastMessage.BoolArgument);
        }
    }
}
