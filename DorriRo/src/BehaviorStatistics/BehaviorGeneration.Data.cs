/*
 * Builds one behaviour entry for a book the viewer opened and closed. The header holds only device
 * data from the class's deviceInfo. The record holds the reading format, the book's licence and
 * asset data read through licenseInfo from its CVX, and open and close acts with their times.
 * Write2File combines a filled header and record into one JSON object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DorriRo.KitOperator;

namespace DorriRo.BehaviorStatistics
{
    /// <summary>
    /// Fills the header from the device and the record from the viewer's data and the book's licence.
    /// </summary>
    public partial class BehaviorGeneration
    {
        /// <summary>
        /// data is not read here; when deviceInfo is null, every device field stays null.
        /// </summary>
        public void Data2Header(BookViewerData data, BehaviorHeader header)
        {
            header.HeaderVersion = "1.0";
            header.HeaderUser = new HeaderUser { uuid = deviceInfo?.GetDeviceID() };
            header.HeaderDev = new HeaderDev
            {
                SystemInfo = deviceInfo?.GetSystemInfo(),
                Resolution = deviceInfo?.GetResolution(),
                AppInfo = deviceInfo?.GetAppNameAndVersion()
            };
        }

        public void Data2Record(BookViewerData data, BehaviorRecord record)
        {
            string uid, assignor;
            AssetInfo asset;
            // The kit returns 0 when it finds a licence, and only then is the uid recorded.
            bool licensed = licenseInfo.GetLicenseUID(data.cvxFullPath, out uid) == 0;
            licenseInfo.GetAssignorName(data.cvxFullPath, out assignor);
            licenseInfo.GetAssetInfo(data.cvxFullPath, out asset);
            record.RecordAppStatus = new RecordAppStatus { Format = data.stratergy };
            // Without asset data, the name and format come from the file path: "/x/Book.cebx"
            // gives "Book" and ".cebx".
            record.RecordResInfo = new RecordResInfo
            {
                LicenseUid = licensed ? uid : null,
                LicenseAssignor = assignor,
                AssetUID = asset?.AssetUID,
                AssetName = asset?.AssetName ?? System.IO.Path.GetFileNameWithoutExtension(data.fileFullPath),
                AsserFormat = asset?.AssetFormat ?? System.IO.Path.GetExtension(data.fileFullPath)
            };
            // Open comes before close, each with the time the viewer recorded.
            record.RecordActs = new List<RecordAct>
            {
                new RecordAct { OperationTime = data.openTime, OperationType = "open" },
                new RecordAct { OperationTime = data.closeTime, OperationType = "close" }
            };
        }

        /// <summary>
        /// The file's content: {"hdr": header, "rec": record}.
        /// </summary>
        public JObject Write2File(BehaviorHeader header, BehaviorRecord record)
        {
            // Each part is serialized with its property names as they stand.
            return new JObject
            {
                ["hdr"] = JObject.FromObject(header),
                ["rec"] = JObject.FromObject(record)
            };
        }
    }
}
