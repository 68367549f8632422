using System.Runtime.CompilerServices;
using DorriRo.Database.Data;
using DorriRo.LocalBook;
using Xamarin.Forms.Platform.iOS;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DorriRo.Tests
{
    /// <summary>
    /// Starts the app once as the iOS host does, on a fresh home folder, with the cloud stand-in on
    /// this machine; tests play the page through PageHost.
    /// </summary>
    public static class AppHost
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "dorriro-tests-" + Environment.ProcessId);
        public static readonly string ServerBooks = Path.Combine(Home, "server-books");
        public static CloudServer.CloudServer Server;

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(ServerBooks);
            Environment.SetEnvironmentVariable("HOME", Home);
            Server = CloudServer.CloudServer.Start(0, ServerBooks);
            Environment.SetEnvironmentVariable("DORRIRO_BASE_URL", Server.BaseUrl);
            PageHost.Launch("AppDelegate");
        }

        /// <summary>
        /// Makes the page's call and returns the first script that starts with the callback name, or null.
        /// </summary>
        public static string Call(string method, string data, string callback, int seconds = 10)
        {
            PageHost.Clear();
            Assert.True(PageHost.Navigate("function_" + method + " " + data));
            return callback == null ? null : PageHost.WaitForScript(s => s.StartsWith(callback + "("), TimeSpan.FromSeconds(seconds));
        }

        public static string WriteBook(string name, params string[] pages)
        {
            string path = Path.Combine(Home, name);
            File.WriteAllLines(path, pages);
            return path;
        }

        /// <summary>
        /// Adds a book as the Wi-Fi transfer does and waits until the catalogue holds it.
        /// </summary>
        public static string AddBook(string name, params string[] pages)
        {
            string identifier;
            LocalBookMgr.GetInstance.AddLocalCebxData(WriteBook(name, pages), out identifier);
            Until(() => LocalBookMgr.GetInstance.QueryBookInfo(identifier) != null);
            return identifier;
        }

        public static void Until(Func<bool> condition, int seconds = 10)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                Thread.Sleep(50);
            }
        }

        public static DatabaseOperate Database => DatabaseOperate.GetInstance;
    }
}
