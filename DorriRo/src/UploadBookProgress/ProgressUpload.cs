using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using DorriRo.Database.Data;
using DorriRo.Database.Models;
using DorriRo.FileIO;
using DorriRo.KitOperator;

namespace DorriRo.UploadBookProgress
{
    /// <summary>
    /// Builds a progress record for the open book from the database, writes it and the request
    /// header to JSON files in the "DorriRo" directory, and posts the progress file.
    /// </summary>
    public class ProgressUpload
    {
        DatabaseOperate databaseOp = DatabaseOperate.GetInstance;

        public async Task<bool> InitlizeProgressRecord(ProgressModel model)
        {

            return true;
        }

        /// <summary>
        /// Returns null when no book info is found. ReadPage is set to the total page count, not to
        /// the current page.
        /// </summary>
        public async Task<ProgressModel> CreateRecordModel(string bookFullPath)
        {
            BookInfo info = await GetBookInfo(bookFullPath);

            if (info == null) return null;

            // ResourceReadProgress is current/total as a double, e.g. page 30 of 120 gives "0.25".
            // A total of 0 gives NaN or Infinity instead of an exception, because this is
            // floating-point division.
            ProgressModel model = new ProgressModel()
            {

                UUID = LicenseInfo.BookID,
                ResourceID = info.id,
                ResourceName = info.title,
                OperationType = "O",
                Download = 0,
                Subscription = 1,
                ResourceFormat = "CVX",
                TotalPage = info.totalpage.ToString(),
                ReadPage= info.totalpage.ToString(),
                OperationPage= info.currentpage.ToString(),
                ResourceReadProgress = ((double)info.currentpage / info.totalpage).ToString(),
            };

            return model;
        }

        /// <summary>
        /// The order matters: the table info has to be refreshed for this path before any field is
        /// read, or the fields belong to whatever book was loaded before.
        /// </summary>
        public async Task<BookInfo> GetBookInfo(string bookFullPath)
        {
            //change path to no Protocal
            string path =await databaseOp.GetUnProtocalPath(bookFullPath);
            //get book id
            await databaseOp.UpdateTableInfoField(false,path);
            string id = databaseOp.GetTableInfoField("BookId");
            //get title.
            string title = databaseOp.GetInfoTableTitle();
            //get total page
            string total = databaseOp.GetTableInfoField("TotalPageNum");
            //get current page
            string current = databaseOp.GetTableInfoField("CurrentPageIndex");

            // Convert.ToInt32 returns 0 for a null string but throws on text that is not a number.
            BookInfo info = new BookInfo()
            {
                id = id,
                title = title,
                totalpage = Convert.ToInt32(total),
                currentpage = Convert.ToInt32(current),
            };

            return info;
        }

        /// <summary>
        /// Always returns true whatever PostJsonData reports. The header file is written but only
        /// the progress file is posted.
        /// </summary>
        public async Task<bool> UploadRecordModel(ProgressModel model)
        {
            // Get header
            var header = OTokenInfo.PostHeader;
            // Create hearder json file
            var hearderPath = await GetHeaderModelJsonFile(header);
            // Get model json file
            var modelPath = await GetProgressModelJsonFile(model);
            // Upload file
            bool res = await PostJsonData(modelPath);

            if (res) {
                System.Diagnostics.Debug.WriteLine("record success");
            }
            else {
                System.Diagnostics.Debug.WriteLine("record fiall");
            }
            return true;
        }

        /// <summary>
        /// The text of the file at jsonPath is sent as the request body.
        /// </summary>
        public async Task<bool> PostJsonData(string jsonPath)
        {
            // Create HttpClient
            HttpClient client = new HttpClient();
            // Add head INFO
            OTokenInfo.AddHeaderInfo(client);

            // Json Request.
            var requestUri = URIConfig.PostJsonUriSchema; 

            // Get Content
            var content = new StringContent(DependencyService.Get<IFileIO>().GetFileString(jsonPath), Encoding.UTF8, "application/json"); 

            var response = await client.PostAsync(requestUri, content);
            // get back response.
            var responseToken = response.Content.ReadAsStringAsync();

            // Polls every 2 seconds until the body read has finished, so the call always takes at
            // least 2 seconds after the response arrives.
            while (true)
            {
                await Task.Delay(2000);
                if (responseToken.IsCompleted)
                {
                    break;
                }
            }

            // Reading Result here does not block, because the loop above only exits once the task
            // has completed.
            string token = responseToken.Result;
            System.Diagnostics.Debug.WriteLine(token);


            return response.IsSuccessStatusCode;
        }


        /// <summary>
        /// The header file is written only once. If it already exists, a later header model is
        /// ignored and the old content is kept.
        /// </summary>
        public async Task<string> GetHeaderModelJsonFile(HeaderModel model)
        {
            IFileIO fileIO = DependencyService.Get<IFileIO>();
            // If not exist, create dictory
            string dirPath = fileIO.CreateDirectoryIfNotExists("DorriRo");

            string fileName = "header.json";
            //create file name.
            string filePath = Path.Combine(dirPath, fileName);

            //if file exist, do nothing
            bool exist = fileIO.IsFileExisted(Path.Combine(dirPath, fileName));
            if (!exist)
            {
                fileIO.CreateFileIfNotExists(dirPath, fileName);
                // write to header json.
                string json = JsonConvert.SerializeObject(model);
                fileIO.WriteStringToFile(json, filePath);
            }

            return filePath;
        }

        /// <summary>
        /// Same write-once rule as the header file: an existing resource.json is never overwritten.
        /// </summary>
        public async Task<string> GetResourceModelJsonFile(ResourceModel model)
        {
            IFileIO fileIO = DependencyService.Get<IFileIO>();
            // If not exist, create dictory
            string dirPath = fileIO.CreateDirectoryIfNotExists("DorriRo");
            // file name
            string fileName = "resource.json";
            //create file name.
            string filePath = Path.Combine(dirPath, fileName);

            //if file exist, do nothing
            bool exist = fileIO.IsFileExisted(filePath);
            if (!exist)
            {
                //if not ,create file
                fileIO.CreateFileIfNotExists(dirPath, fileName);
                // write to resource json.
                string json = JsonConvert.SerializeObject(model);
                fileIO.WriteStringToFile(json, filePath);
            }

            return filePath;

        }

        /// <summary>
        /// Unlike header.json and resource.json, progress.json is deleted and rewritten on every
        /// call so it always holds the latest model.
        /// </summary>
        public async Task<string> GetProgressModelJsonFile(ProgressModel model)
        {
            IFileIO fileIO = DependencyService.Get<IFileIO>();

            // If not exist, create dictory
            string dirPath = fileIO.CreateDirectoryIfNotExists("DorriRo");

            // Create file name
            string fileName = "progress.json";

            // Create file full path
            string filePath = Path.Combine(dirPath, fileName);

            //if file exist, delete old one.
            bool exist = fileIO.IsFileExisted(Path.Combine(dirPath, fileName));
            if (exist)
            {
                //delete old one
                fileIO.DeleteFile(Path.Combine(dirPath, fileName));
            }
            //create file.
            fileIO.CreateFileIfNotExists(dirPath, fileName);
            // write to json file
            string json = JsonConvert.SerializeObject(model);
            fileIO.WriteStringToFile(json, filePath);
            //return full path.
            return filePath;
        }

        /// <summary>
        /// Called by the reader when it closes a book: keeps the book's page, percent and length in
        /// the catalogue, then uploads the record once the reader yields the lock.
        /// </summary>
        public static async void SetInitProgress(string bookPath, string percent, string page, string length)
        {
            // Waits from the call on, so the reader's yield right after it is not missed.
            Task yielded = ReadingProgress.GetInstance().WaitForLock();
            try
            {
                DatabaseOperate database = DatabaseOperate.GetInstance;
                string path = await database.GetUnProtocalPath(bookPath);
                Database.Models.FileInfo file = await database.SelectFileByFilePath(path);
                if (file == null)
                {
                    return;
                }
                file.TotalPage = Convert.ToInt32(length);
                await database.UpdateBook(file);
                FileHistoryInfoItem history = await database.SelectFileHistoryInfoItemByFileID(file.FileID) ?? new FileHistoryInfoItem();
                await database.InsertNewFileHistoryInfo(file.FileID, DateTime.Now.ToString(), history.LastParaIndex, history.LastElemIndex,
                    Convert.ToInt32(page), history.LastReflowScale, history.LastFixedScale,
                    Convert.ToSingle(percent, System.Globalization.CultureInfo.InvariantCulture), history.LastReadingMode);

                await yielded;
                ProgressUpload upload = new ProgressUpload();
                ProgressModel model = await upload.CreateRecordModel(path);
                if (model != null)
                {
                    await upload.UploadRecordModel(model);
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Debug.WriteLine("SetInitProgress:" + exception);
            }
        }
    }
}
