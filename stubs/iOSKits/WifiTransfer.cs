// Stands in for the WifiTransfer.iOS kit (Wi-Fi file transfer to the app): a real small upload
// server on 127.0.0.1. Port: env WIFITRANSFER_PORT (default 0 = any free port). Upload folder:
// env WIFITRANSFER_FOLDER, default Personal/"InkDLBK2" (the app's download folder), created on start.
// Routes: POST /files/<name> (body = file bytes), DELETE /files/<name>, GET /files (one name a line).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WifiTransfer.iOS
{
    /// <summary>Called back by the transmitter when the user adds or deletes a file.</summary>
    public class WifiTransferDoneDelegate
    {
        public virtual void HandleAddFile(string fileName) { }
        public virtual void HandleDeleteFile(string fileName) { }
        public virtual void RefreshFile() { }
    }

    /// <summary>The app side chosen by <see cref="WifiTransfer.AutoSelectAPPSide"/>.</summary>
    public sealed class WifiTransferAppSide
    {
        public WifiTransferAppSide(string appName) { }
    }

    public class WifiTransfer
    {
        private static readonly object Gate = new object();
        private static HttpListener listener;
        private static WifiTransferDoneDelegate doneDelegate;
        private static string folder;

        /// <summary>The address the kit shows the user, e.g. "http://127.0.0.1:43210/"; null until started.</summary>
        public static string Address { get; private set; }

        public static WifiTransferAppSide AutoSelectAPPSide(string appName)
        {
            return new WifiTransferAppSide(appName);
        }

        /// <summary>Starts the server once; a second call keeps it and only switches the delegate.</summary>
        public static void StartWifiTransumitter(WifiTransferAppSide side, WifiTransferDoneDelegate done)
        {
            lock (Gate)
            {
                doneDelegate = done;
                if (listener != null) return;

                folder = Environment.GetEnvironmentVariable("WIFITRANSFER_FOLDER");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "InkDLBK2");
                }
                folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
                Directory.CreateDirectory(folder);

                int.TryParse(Environment.GetEnvironmentVariable("WIFITRANSFER_PORT"), out int port);
                listener = Listen(port);
                var loop = new Thread(Run) { IsBackground = true, Name = "WifiTransfer" };
                loop.Start(listener);
            }
        }

        private static HttpListener Listen(int port)
        {
            for (int attempt = 0; ; attempt++)
            {
                int tryPort = port;
                if (tryPort == 0)
                {
                    var probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    tryPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                }
                var l = new HttpListener();
                string address = "http://127.0.0.1:" + tryPort + "/";
                l.Prefixes.Add(address);
                try
                {
                    l.Start();
                    Address = address;
                    return l;
                }
                catch (HttpListenerException) when (port == 0 && attempt < 10)
                {
                    l.Close();
                }
            }
        }

        private static void Run(object state)
        {
            var l = (HttpListener)state;
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private static void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string raw = req.RawUrl ?? "/";
            int query = raw.IndexOf('?');
            if (query >= 0) raw = raw.Substring(0, query);
            try
            {
                if (raw == "/files" && req.HttpMethod == "GET")
                {
                    var names = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal);
                    Reply(ctx, 200, string.Join("\n", names));
                }
                else if (raw.StartsWith("/files/", StringComparison.Ordinal) && raw.Length > "/files/".Length
                    && (req.HttpMethod == "POST" || req.HttpMethod == "DELETE"))
                {
                    string name = Uri.UnescapeDataString(raw.Substring("/files/".Length));
                    string path = Path.GetFullPath(Path.Combine(folder, name));
                    bool inside = path.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal);
                    WifiTransferDoneDelegate done;
                    lock (Gate) done = doneDelegate;
                    if (req.HttpMethod == "POST")
                    {
                        if (inside)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            using (var file = File.Create(path)) req.InputStream.CopyTo(file);
                        }
                        done?.HandleAddFile(name);
                    }
                    else
                    {
                        if (inside && File.Exists(path)) File.Delete(path);
                        done?.HandleDeleteFile(name);
                    }
                    Reply(ctx, 200, "OK");
                }
                else
                {
                    Reply(ctx, 404, "Not Found");
                }
            }
            catch (Exception e)
            {
                try { Reply(ctx, 500, e.Message); } catch { }
            }
        }

        private static void Reply(HttpListenerContext ctx, int status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
