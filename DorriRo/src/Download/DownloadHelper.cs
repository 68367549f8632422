/*
 * Reads a page's download request into separate fields, builds a local save path from a URL,
 * streams an HTTP resource to that path while reporting progress, and forwards a licence request.
 * DownloadHttpResource takes its target from GetDownloadFileFullPath, so the saved name depends
 * only on the URL path, and File.Create overwrites an earlier file of the same name. Each progress
 * report carries the caller's metaID, and the last one is marked finished.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using DorriRo.FileIO;

namespace DorriRo.Download
{
    /// <summary>
    /// All members are static. An instance holds no state.
    /// </summary>
    public class DownloadHelper
    {
        /// <summary>
        /// Format templates. In the store forms, {0} fills ident and {1} fills mobileId. All
        /// placeholders must be filled before use.
        /// </summary>
        public static readonly string BorrorUrl = "http://cloud.library.example:8085/keyserver/cloud/books/{0}/cbook";
        public static readonly string BuyUrl = "http://cloud.library.example:8085/keyserver/cloud/books/{0}/epub";
        /// <summary>
        /// The store templates need two Format arguments. string.Format given only one argument
        /// throws FormatException on {1}.
        /// </summary>
        public static readonly string BorrorUrl2 = "http://store.example/mobile/action/downloadCebxFile.do?ident={0}&mobileId={1}";
        public static readonly string BuyUrl2 = "http://store.example/mobile/action/downloadEpubFile.do?ident={0}&mobileId={1}";
        public static readonly string BuyUrl3 = "http://store.example/mobile/action/downloadPdfFile.do?ident={0}&mobileId={1}";

        /// <summary>
        /// A complete URL, not a template.
        /// </summary>
        public static readonly string ImageToDownload = "http://img1.cache.netease.com/m/home/books_cover_170x255.jpg";
        /// <summary>
        /// 1024 * 1000 = 1,024,000 bytes. That is slightly less than 1 MiB (1,048,576).
        /// </summary>
        public static readonly int BufferSize = 1024 * 1000 * 1;
        

        [MethodImpl (MethodImplOptions.NoInlining)]
        public DownloadHelper ()
        {
        }

        /// <summary>
        /// Reads the page's download request; a missing field is left empty, malformed JSON throws.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public static void ParserDownloadingCallbackParams(string json, out short sourceType, out short compressedViewSupport,
            out string identifier, out string fileType, out string description, out string fullPath, out string purchaseUrl,
            out string borrowUrl, out string downloadURL, out string imageURL, out string metaId)
        {
            JObject request = JObject.Parse(json);
            // Names match in any letter case. A missing name gives a null token, which becomes "".
            // A nested object or array under a name makes the string cast throw.
            Func<string, string> value = name => (string)request.GetValue(name, StringComparison.OrdinalIgnoreCase) ?? "";
            short number;
            // A sourceType of 2 or "2" gives 2. The value "abc", a missing field, or 40000 (beyond
            // short's range) each gives 0.
            sourceType = short.TryParse(value("sourceType"), out number) ? number : (short)0;
            compressedViewSupport = short.TryParse(value("compressedViewSupport"), out number) ? number : (short)0;
            identifier = value("identifier");
            fileType = value("fileType");
            description = value("description");
            fullPath = value("fullPath");
            purchaseUrl = value("purchaseUrl");
            borrowUrl = value("borrowUrl");
            downloadURL = value("downloadURL");
            imageURL = value("imageURL");
            metaId = value("metaId");
        }

        /// <summary>
        /// Downloads go to the download folder under the URL's file name.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public static string GetDownloadFileFullPath(string url)
        {
            // LocalPath drops the query string. With ident filled, BuyUrl2 resolves to
            // "downloadEpubFile.do", and BuyUrl with {0}=42 resolves to "epub". A relative URL
            // makes new Uri throw.
            return Path.Combine(DependencyService.Get<IFolderPath>().GetDownloadFolderFullPath(), Path.GetFileName(new Uri(url).LocalPath));
        }

        /// <summary>
        /// Saves the resource to its download path, reporting each buffer read and then the saved file.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public static async Task DownloadHttpResource(string url, CancellationToken token, string metaID, IProgress<DownloadBytesProgress> progress)
        {
            // The path is resolved first, so a bad URL throws before any request is sent.
            string fileFullPath = GetDownloadFileFullPath(url);
            using (HttpClient client = new HttpClient())
            using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
            {
                // A non-success status throws here, before any file is created.
                response.EnsureSuccessStatusCode();
                // The length is missing, for example with chunked responses, so -1 marks it as
                // unknown.
                long totalBytes = response.Content.Headers.ContentLength ?? -1;
                long received = 0;
                byte[] buffer = new byte[BufferSize];
                using (Stream input = await response.Content.ReadAsStreamAsync())
                using (FileStream output = File.Create(fileFullPath))
                {
                    int read;
                    // A cancelled token throws OperationCanceledException. The file written so far
                    // stays on disk.
                    while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, read, token);
                        received += read;
                        // When the total is unknown, the amount received so far is reported as the
                        // total. After three full reads, both values are 3,072,000.
                        progress.Report(new DownloadBytesProgress(metaID, received, totalBytes < 0 ? received : totalBytes, fileFullPath, false));
                    }
                }
                // This runs after both streams are disposed, so the file is complete and closed
                // when the finished report arrives.
                progress.Report(new DownloadBytesProgress(metaID, received, received, fileFullPath, true));
            }
        }

        /// <summary>
        /// Sends the CVX (licence) request to the licence server; true when it answers "OK".
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public static Task<bool> GetCvxRequest(string cvxUrl, string cvxRequest)
        {
            // A null or empty cvxUrl falls back to URIConfig.LicenseCvxUri.
            return Http.HttpHelper.PostResultJsonAsync(string.IsNullOrEmpty(cvxUrl) ? URIConfig.LicenseCvxUri : cvxUrl, cvxRequest);
        }
    }
}
