/*
 * Wraps the CEBX/DRM kit for the rest of the app. DrmOperator reads CFX tickets as key/value maps,
 * where a missing key reads as "", saves licences, and builds renew and return requests together
 * with their licence server address; it does not send them. LicenseInfo reports the kit's licence
 * for a CVX, returning the kit's status code, where 0 means success. CebxKitOperateor is a single
 * shared reader whose CurrentInfo holds the book last read by GetBookInfo; the title, author,
 * publisher and page count getters and UnzipCebxPackage all depend on it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DorriRo.Database.Models;

namespace DorriRo.KitOperator
{
    /// <summary>
    /// A book's info as the CEBX kit reads it.
    /// </summary>
    public class CebxBookInfo
    {
        public string IDentifier { get; set; }
        public string FullFilePath { get; set; }
        public string LastFileName { get; set; }
        public long FileSize { get; set; }
        public string ISBN { get; set; }
        public string Title { get; set; }
        public string Authors { get; set; }
        public string Keyword { get; set; }
        public string Detail { get; set; }
        public string Language { get; set; }
        public string Publisher { get; set; }
        public DateTime PublishDate { get; set; }
        public string FileFormatVersion { get; set; }
        public int PageCount { get; set; }
    }

    /// <summary>
    /// Holds an archive's size and last write time.
    /// </summary>
    public class ArchiveInfo
    {
        public long Length { get; set; }
        public DateTime LastWriteTime { get; set; }
    }

    /// <summary>
    /// Holds an asset's uid, name and format.
    /// </summary>
    public class AssetInfo
    {
        public string AssetUID { get; set; }
        public string AssetName { get; set; }
        public string AssetFormat { get; set; }
    }

    /// <summary>
    /// Licence and lending through the DRM kit. A CFX ticket names the book's files and addresses; the
    /// renew and return requests go to the licence server of URIConfig.
    /// </summary>
    public class DrmOperator : IDrmOperator
    {
        /// <summary>
        /// Any key missing from the ticket comes back as "", and the work is finished by the time
        /// the task is returned.
        /// </summary>
        public Task ParseCFX(string cfxFullPath, out string identifier, out string cvxUrl, out string cebxFullPath, out string cvxFullPath)
        {
            var ticket = CebxKit.CfxTicket.Read(cfxFullPath);
            identifier = Value(ticket, "identifier");
            cvxUrl = Value(ticket, "cvxUrl");
            cebxFullPath = Value(ticket, "cebxPath");
            cvxFullPath = Value(ticket, "cvxPath");
            return Task.CompletedTask;
        }

        /// <summary>
        /// The result has the form {"identifier":"…","metaId":"…"}. The method has no await, so it
        /// completes synchronously.
        /// </summary>
        public async Task<string> GetCVXRequest(string cfxFullPath)
        {
            var ticket = CebxKit.CfxTicket.Read(cfxFullPath);
            return JsonConvert.SerializeObject(new { identifier = Value(ticket, "identifier"), metaId = Value(ticket, "metaId") });
        }

        public bool AnalyzeCfx(string cfxFullPath, out SourceType sourceType, out string cebxUrl, out string cvxUrl, out string cvxResquest, out string metaID)
        {
            var ticket = CebxKit.CfxTicket.Read(cfxFullPath);
            int type;
            // A missing or non-numeric sourceType is read as Local.
            sourceType = int.TryParse(Value(ticket, "sourceType"), out type) ? (SourceType)type : SourceType.Local;
            cebxUrl = Value(ticket, "cebxUrl");
            cvxUrl = Value(ticket, "cvxUrl");
            // This reads the ticket a second time; since GetCVXRequest completes synchronously,
            // Result does not wait.
            cvxResquest = GetCVXRequest(cfxFullPath).Result;
            metaID = Value(ticket, "metaId");
            // Returns true only when the ticket holds at least one entry.
            return ticket.Count > 0;
        }

        public bool SaveLicense(string cvxFullPath, string cvxRel)
        {
            return CebxKit.License.SaveLicense(cvxFullPath, cvxRel);
        }

        public bool RenewBook(string cvxFullPath, out string request, out string url)
        {
            // Only the file name is sent: "/a/b/book.cvx" gives {"cvx":"book.cvx"}, and a null
            // path gives {"cvx":""}.
            request = JsonConvert.SerializeObject(new { cvx = Path.GetFileName(cvxFullPath ?? "") });
            url = URIConfig.LicenseRenewUri;
            return true;
        }

        public bool ReturnBook(string cvxFullPath, out string request, out string url)
        {
            request = JsonConvert.SerializeObject(new { cvx = Path.GetFileName(cvxFullPath ?? "") });
            url = URIConfig.LicenseReturnUri;
            return true;
        }

        public bool ValidateReturnBook(string response, out string error)
        {
            // The match is case-sensitive and can occur anywhere in the response; otherwise the
            // response text itself becomes the error.
            error = response != null && response.Contains("OK") ? null : response;
            return error == null;
        }

        /// <summary>
        /// Returns "" for a key the ticket lacks.
        /// </summary>
        static string Value(System.Collections.Generic.IDictionary<string, string> ticket, string key)
        {
            string value;
            return ticket.TryGetValue(key, out value) ? value : "";
        }
    }

    /// <summary>
    /// The open book's licence as the DRM kit reports it. Without a licence every call refuses.
    /// </summary>
    public class LicenseInfo : IGetLicenseInfo
    {
        /// <summary>
        /// Reads the licence of the book at PlatformOperation.bookFullPath, and gives "" when the
        /// kit reports anything other than 0.
        /// </summary>
        public static string BookID
        {
            get
            {
                string licence;
                return CebxKit.License.GetLicense(PlatformOperation.bookFullPath, out licence) == 0 ? licence : "";
            }
        }

        /// <summary>
        /// "uid;assignor;uriType;uri;format" of the open book's licence, or "" without one.
        /// </summary>
        public static string GetBookRawInfo()
        {
            return BookID;
        }

        /// <summary>
        /// Returns the kit's status, 0 on success, with the licence text in UID.
        /// </summary>
        public int GetLicenseUID(string cvxFullPath, out string UID)
        {
            return CebxKit.License.GetLicense(cvxFullPath, out UID);
        }

        /// <summary>
        /// Fills AssignorName from the same GetLicense call that GetLicenseUID makes.
        /// </summary>
        public int GetAssignorName(string cvxFullPath, out string AssignorName)
        {
            return CebxKit.License.GetLicense(cvxFullPath, out AssignorName);
        }

        public int GetAssetInfo(string cvxFullPath, out AssetInfo assetInfo)
        {
            string licence;
            int result = CebxKit.License.GetLicense(cvxFullPath, out licence);
            // Only AssetUID is set, to the licence text; name and format stay null, so Data2Record
            // falls back to the file's name and extension.
            assetInfo = result == 0 ? new AssetInfo { AssetUID = licence } : null;
            return result;
        }
    }
}

namespace DorriRo.CebxFile
{
    using DorriRo.KitOperator;

    /// <summary>
    /// The CEBX kit's book reader: one book open at a time (CurrentInfo).
    /// </summary>
    public class CebxKitOperateor : IGetBookInfo
    {
        /// <summary>
        /// Lazy creates the single instance on first use.
        /// </summary>
        private static readonly Lazy<CebxKitOperateor> lazy = new Lazy<CebxKitOperateor>(() => new CebxKitOperateor());

        /// <summary>
        /// Exposed as IGetBookInfo, so callers reach the reader only through that interface.
        /// </summary>
        public static IGetBookInfo GetInstance
        {
            get { return lazy.Value; }
        }

        public CebxBookInfo CurrentInfo { get; set; }

        /// <summary>
        /// Each call replaces CurrentInfo with the book just read. The method has no await, so it
        /// completes synchronously.
        /// </summary>
        public async Task<CebxBookInfo> GetBookInfo(string cebxFullPath)
        {
            CebxKit.BookMetadata data = CebxKit.CebxDocument.ReadMetadata(cebxFullPath);
            CurrentInfo = new CebxBookInfo
            {
                IDentifier = data.Identifier, FullFilePath = cebxFullPath, LastFileName = Path.GetFileName(cebxFullPath),
                FileSize = data.FileSize, ISBN = data.Isbn, Title = data.Title, Authors = data.Authors, Keyword = data.Keyword,
                Detail = data.Detail, Language = data.Language, Publisher = data.Publisher, PublishDate = data.PublishDate,
                FileFormatVersion = data.FormatVersion, PageCount = data.PageCount
            };
            return CurrentInfo;
        }

        public void UnzipCebxPackage(int fileSize, string cebxFullPath)
        {
            // CurrentInfo must already be set by GetBookInfo, because its identifier names the
            // cache folder the book is unpacked into.
            CebxKit.CebxDocument.Unpack(cebxFullPath, JSInvoke.JSHelper.GetFormattedCvxTempDirectory(CurrentInfo.IDentifier));
        }

        public async Task<ArchiveInfo> GetBookArchiveInfo(string cebxFullPath)
        {
            CebxKit.BookMetadata data = CebxKit.CebxDocument.ReadMetadata(cebxFullPath);
            return new ArchiveInfo { Length = data.FileSize, LastWriteTime = data.LastWriteTime };
        }

        public bool OpenBookToGetBookInfo(string cebxFullPath, string cvxFullPath)
        {
            // Wait blocks until CurrentInfo is filled, and the method always returns true.
            GetBookInfo(cebxFullPath).Wait();
            return true;
        }

        public string GetBookTitle() { return CurrentInfo?.Title; }

        public string GetBookAuthor() { return CurrentInfo?.Authors; }

        public string GetBookPublisher() { return CurrentInfo?.Publisher; }

        /// <summary>
        /// Gives 0 when no book is open.
        /// </summary>
        public uint GetPageCount() { return (uint)(CurrentInfo?.PageCount ?? 0); }

        public string GetCoverPath() { return ""; }

        /// <summary>
        /// Afterwards the title, author and publisher getters return null, and the page count
        /// returns 0.
        /// </summary>
        public void CloseBook() { CurrentInfo = null; }

        public bool IsExpired(string cvxFullPath) { return CebxKit.License.IsExpired(cvxFullPath); }

        public bool GetExpiredDays(string cebxFullPath, string cvxFullPath, out int days)
        {
            // True when the kit returns 0, with the days read from the CVX.
            return CebxKit.License.GetExpiredDays(cvxFullPath, out days) == 0;
        }
    }
}
