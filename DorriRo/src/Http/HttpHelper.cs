/*
 * Sends JSON to HTTP endpoints and reads their replies through static helpers, each of which
 * builds its own HttpClient for every call. The post and put helpers judge success only by whether
 * the response body contains the text "OK", whatever the status code. The put helper wraps its
 * body in CompressedContent, so the payload goes out gzipped. On success it also records the
 * current UTC time in Settings.ServerTime.
 */
using System;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using DorriRo.Properties;

namespace DorriRo.Http
{
    public class HttpHelper
    {
        /// <summary>
        /// Returns true when "OK" appears anywhere in the response body, as in "OK" or "STATUS_OK";
        /// any other body gives false.
        /// </summary>
        public async static Task<bool> PostResultJsonAsync(string url, string jsonContent)
        {
            HttpClient client = new HttpClient();           
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            var result = await client.PostAsync(url, content);

            if ((await result.Content.ReadAsStringAsync()).Contains("OK"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the raw response body as text for any status code; the Accept header only asks
        /// for JSON, and nothing here parses it.
        /// </summary>
        public async static Task<string> Get(string url)
        {
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            var httpResponseMessage = await client.GetAsync(url);

            String responseMessageAsString = await httpResponseMessage.Content.ReadAsStringAsync();
            return responseMessageAsString;
        }

        public async static Task<bool> PutResultJsonAsync(string url, string jsonContent)
        {
            var client = new System.Net.Http.HttpClient();
            // 请求头设置编码格式
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.AcceptCharset.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("UTF-8"));

            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

            //压缩
            var result = await client.PutAsync(url, new CompressedContent(content));
            if ((await result.Content.ReadAsStringAsync()).Contains("OK"))
            {
                // Runs only after an "OK" reply. The value comes from DateTime.ToString under the
                // current culture, with every "/" turned into "-".
                Settings.ServerTime = DateTime.Now.ToUniversalTime().ToString().Replace("/", "-");
                return true;
            }
            else
                return false;
        }
    }

    /// <summary>
    /// Adapts any HttpContent so that its bytes are gzipped as they are written, while the headers
    /// of the wrapped content are kept.
    /// </summary>
    public class CompressedContent : HttpContent
    {
        //成员变量赋值
        private readonly HttpContent originalContent;

        public CompressedContent(HttpContent content)
        {
            originalContent = content;
            // The request keeps the original content type and says that its body is gzipped.
            foreach (var header in originalContent.Headers)
                Headers.TryAddWithoutValidation(header.Key, header.Value);
            // Added after the copy, so any encoding already copied from the original stays, and
            // gzip is appended after it.
            Headers.ContentEncoding.Add("gzip");
        }

        //覆盖方法
        protected override async Task SerializeToStreamAsync(System.IO.Stream stream, System.Net.TransportContext context)
        {
            
            // leaveOpen is true, so disposing the GZipStream writes the gzip footer but leaves the
            // request stream open for HttpClient.
            using (var compressedStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionLevel.Optimal, true))
                await originalContent.CopyToAsync(compressedStream);
                
        }

        /// <summary>
        /// The compressed size is unknown until the body has been written, so no length is reported
        /// for a Content-Length header.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = -1;
            return false;
        }
    }
}
