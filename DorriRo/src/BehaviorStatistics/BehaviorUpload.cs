/*
 * Sends the behavior JSON file to the server. WriteAndUploadJson makes sure the file exists and
 * stops unless the book's raw license info splits into five ';' fields. It then writes
 * Write2File's result for a new header and record, and hands the file to PostJsonOverSize with a
 * 20.0 limit; only a larger file is gzipped and posted. UploadJson posts the file uncompressed.
 * PostJsonData sends the file's bytes with the token headers and reports whether the status code
 * was a success.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DorriRo.DeviceInfo;
using DorriRo.Database.Data;
using DorriRo.FileIO;
using DorriRo.KitOperator;

namespace DorriRo.BehaviorStatistics
{
    public partial class BehaviorUpload
    {
        DatabaseOperate databaseOp = DatabaseOperate.GetInstance;
        IFileGZipCompress gzipComporess = Xamarin.Forms.DependencyService.Get<IFileGZipCompress>();
        IFileIO fileIO = Xamarin.Forms.DependencyService.Get<IFileIO>();


        //上传
        //读取文件所有信息
        public async void UploadJson()
        {
            //获取文件全路径
            string fileFullPath = FilePath.BehaviorJsonName;
            await PostJsonData(fileFullPath);
        }

        public void WriteAndUploadJson(BookViewerData data)
        {
            //获取json文件绝对路径
            var jsonPath = FilePath.BehaviorJsonName;
            //创建文件
            new BehaviorGeneration().CreateJsonFileIfNotExist(jsonPath);

            //header and record model
            BehaviorHeader header = new BehaviorHeader();
            BehaviorRecord record = new BehaviorRecord();

            string raw = LicenseInfo.GetBookRawInfo();
            string[] info = raw.Split(';');
            // For example, raw text "a;b;c" gives three fields, so nothing is written or sent.
            if (info.Length != 5)
            {
                return;
            }

            //write them to json file.
            fileIO.WriteStringToFile(new BehaviorGeneration().Write2File(header, record).ToString(), jsonPath);
            PostJsonOverSize(jsonPath, 20.0);
        }



        public async void PostJsonOverSize(string jsonPath, double size)
        {
            double fileSize = fileIO.GetFileSize(jsonPath);
            //转化为M
            fileSize = fileSize / 1024 / 1024;
            // 如果大于指定大小，则压缩并发送。
            if (fileSize > size)
            {
                // The archive is named after the open book's file, so a book at /books/a.cvx gives
                // a.cvx.gz.part in the BehaviorStatistics directory.
                string zipFilePath = Path.Combine(fileIO.CreateDirectoryIfNotExists("BehaviorStatistics"), Path.GetFileName(PlatformOperation.bookFullPath) + ".gz.part");
                string path = await gzipComporess.GzipFile(jsonPath, zipFilePath);
                await PostJsonData(path, true);
            }

        }

        /// <summary>
        /// The file's bytes are sent as application/json, marked as gzip when the file is the
        /// gzipped archive. Returns whether the server accepted them.
        /// </summary>
        public async Task<bool> PostJsonData(string jsonPath, bool gzipped = false)
        {
            // Create HttpClient
            HttpClient client = new HttpClient();
            // Add head INFO
            OTokenInfo.AddHeaderInfo(client);

            // Json Request.
            var requestUri = URIConfig.PostJsonUriSchema;

            // Get Content
            var body = new MemoryStream();
            using (Stream file = fileIO.OpenFile(jsonPath)) file.CopyTo(body);
            var content = new ByteArrayContent(body.ToArray());
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
            // The body stays labeled application/json, and the gzip encoding tells the server to
            // inflate it first.
            if (gzipped) content.Headers.ContentEncoding.Add("gzip");

            var response = await client.PostAsync(requestUri, content);
            // get back response.
            var responseToken = response.Content.ReadAsStringAsync();

            // Polls every two seconds until the body read finishes, so each call waits at least
            // two seconds after the response arrives.
            while (true)
            {
                await Task.Delay(2000);
                if (responseToken.IsCompleted)
                {
                    break;
                }
            }

            string token = responseToken.Result;
            System.Diagnostics.Debug.WriteLine(token);
            return response.IsSuccessStatusCode;
        }


    }
}
