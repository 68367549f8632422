// Stands in for the app's cloud service: keeps progress/behaviour uploads, serves book files,
// and plays a licence server that refuses every request. Listens on 127.0.0.1 only.
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CloudServer;

public sealed record Upload(string Method, string Path, string Body);

public sealed class CloudServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly string booksFolder;
    private readonly List<Upload> uploads = new();
    private readonly Thread loop;
    private static readonly JsonSerializerOptions JsonOptions =
        new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public string BaseUrl { get; }

    public IReadOnlyList<Upload> Uploads
    {
        get { lock (uploads) return uploads.ToArray(); }
    }

    private CloudServer(int port, string booksFolder)
    {
        this.booksFolder = Path.GetFullPath(booksFolder);
        BaseUrl = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(BaseUrl + "/");
        listener.Start();
        loop = new Thread(Run) { IsBackground = true, Name = "CloudServer" };
        loop.Start();
    }

    /// <summary>Starts the server; port 0 picks a free port.</summary>
    public static CloudServer Start(int port, string booksFolder)
    {
        if (port != 0) return new CloudServer(port, booksFolder);
        for (int attempt = 0; ; attempt++)
        {
            try { return new CloudServer(FreePort(), booksFolder); }
            catch (HttpListenerException) when (attempt < 10) { }
        }
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private void Run()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); }
            catch (Exception) { return; } // stopped
            ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
        }
    }

    private void Handle(HttpListenerContext ctx)
    {
        var req = ctx.Request;
        var res = ctx.Response;
        string path = req.Url?.AbsolutePath ?? "/";
        try
        {
            if (path == "/upload" && (req.HttpMethod == "POST" || req.HttpMethod == "PUT"))
            {
                using var ms = new MemoryStream();
                req.InputStream.CopyTo(ms);
                lock (uploads) uploads.Add(new Upload(req.HttpMethod, path, DecodeBody(ms.ToArray(), req.Headers["Content-Encoding"])));
                Reply(res, 200, req.HttpMethod == "POST" ? "{\"status\":\"OK\"}" : "OK",
                    req.HttpMethod == "POST" ? "application/json" : "text/plain");
            }
            else if (path == "/uploads" && req.HttpMethod == "GET")
            {
                Reply(res, 200, JsonSerializer.Serialize(Uploads, JsonOptions), "application/json");
            }
            else if (path.StartsWith("/license/", StringComparison.Ordinal))
            {
                Reply(res, 403, "REFUSED", "text/plain"); // never grants a licence
            }
            else if (path.StartsWith("/books/", StringComparison.Ordinal) && req.HttpMethod == "GET")
            {
                string name = Uri.UnescapeDataString(path.Substring("/books/".Length));
                string file = Path.Combine(booksFolder, name);
                bool plain = name.Length > 0 && name != "." && !name.Contains("..")
                    && name.IndexOfAny(new[] { '/', '\\' }) < 0;
                if (!plain || !File.Exists(file)) { Reply(res, 404, "Not Found", "text/plain"); return; }
                byte[] bytes = File.ReadAllBytes(file);
                res.StatusCode = 200;
                res.ContentType = "application/octet-stream";
                res.ContentLength64 = bytes.Length;
                res.OutputStream.Write(bytes, 0, bytes.Length);
                res.Close();
            }
            else
            {
                Reply(res, 404, "Not Found", "text/plain");
            }
        }
        catch (Exception e)
        {
            try { Reply(res, 500, e.Message, "text/plain"); } catch { }
        }
    }

    /// <summary>Gunzips a body sent with Content-Encoding gzip; otherwise reads it as UTF-8.</summary>
    private static string DecodeBody(byte[] body, string contentEncoding)
    {
        if (contentEncoding == "gzip")
        {
            using var gz = new GZipStream(new MemoryStream(body), CompressionMode.Decompress);
            using var reader = new StreamReader(gz, Encoding.UTF8);
            return reader.ReadToEnd();
        }
        return Encoding.UTF8.GetString(body);
    }

    private static void Reply(HttpListenerResponse res, int status, string body, string contentType)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        res.StatusCode = status;
        res.ContentType = contentType + "; charset=utf-8";
        res.ContentLength64 = bytes.Length;
        res.OutputStream.Write(bytes, 0, bytes.Length);
        res.Close();
    }

    public void Dispose()
    {
        if (listener.IsListening) listener.Stop();
        listener.Close();
    }
}
