using System;
using System.Net.Http;
using Xamarin.Forms;
using DorriRo.DeviceInfo;

namespace DorriRo
{
    /// <summary>
    /// Server addresses, all under the base URL of Settings.
    /// </summary>
    public static class URIConfig
    {
        public static string PostJsonUriSchema => Properties.Settings.BaseUrl + "/upload";
        public static string LicenseCvxUri => Properties.Settings.BaseUrl + "/license/cvx";
        public static string LicenseRenewUri => Properties.Settings.BaseUrl + "/license/renew";
        public static string LicenseReturnUri => Properties.Settings.BaseUrl + "/license/return";
    }

    /// <summary>
    /// Identifies this device to the server in the header of each upload.
    /// </summary>
    public static class OTokenInfo
    {
        public static UploadBookProgress.HeaderModel PostHeader
        {
            get
            {
                IDeviceInfo device = DependencyService.Get<IDeviceInfo>();
                return new UploadBookProgress.HeaderModel
                {
                    DeviceID = device?.GetDeviceID(),
                    AppInfo = device?.GetAppNameAndVersion(),
                    Time = DateTime.UtcNow.ToString("o")
                };
            }
        }

        public static void AddHeaderInfo(HttpClient client)
        {
            UploadBookProgress.HeaderModel header = PostHeader;
            client.DefaultRequestHeaders.Add("DeviceID", header.DeviceID ?? "");
            client.DefaultRequestHeaders.Add("AppInfo", header.AppInfo ?? "");
        }
    }

    /// <summary>
    /// The book the reader has open.
    /// </summary>
    public static class PlatformOperation
    {
        public static string bookFullPath = "";
    }

    /// <summary>
    /// FileInfo property names that SelectFileInfoByKeyword and SelectInformationByKeywordAndValue read.
    /// </summary>
    public static class CommonConstant
    {
        public static readonly string CebxFullPathKey = "FileFullPath";
        public static readonly string MetaIDKey = "IDentifier";
    }
}

namespace DorriRo.Properties
{
    /// <summary>
    /// App settings. The base URL comes from DORRIRO_BASE_URL, else the cloud on this machine.
    /// </summary>
    public static class Settings
    {
        public static string BaseUrl { get; set; } = Environment.GetEnvironmentVariable("DORRIRO_BASE_URL") ?? "http://127.0.0.1:5080";

        public static string ServerTime { get; set; }
    }
}

namespace DorriRo.Common
{
    using System.Threading.Tasks;
    using Plugin.Media.Abstractions;
    using DorriRo.FileIO;
    using DorriRo.JSInvoke;

    /// <summary>
    /// Turns a picked file into what the page shows: the image as base64, sent to the page.
    /// </summary>
    public class LoadFile
    {
        static readonly Lazy<LoadFile> lazy = new Lazy<LoadFile>(() => new LoadFile());

        public static LoadFile GetInstance
        {
            get { return lazy.Value; }
        }

        public async Task ConvertTo<T>(Task<T> pick)
        {
            MediaFile file = await pick as MediaFile;
            if (file == null)
            {
                return;
            }
            string image = DependencyService.Get<IFileIO>().GetBase64ImageString(file.Path);
            JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackImagePickerFuncName, new { image });
        }
    }
}
