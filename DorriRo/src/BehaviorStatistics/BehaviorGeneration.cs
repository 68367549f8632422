/*
 * Turns a BookViewerData into a behavior JSON file. WriteToJsonFile hands the data, with a new
 * header and a new record, to Data2Header and Data2Record, then writes the string form of
 * Write2File's result to the given path. CreateJsonFileIfNotExist makes the file only when it is
 * missing. The file and device services are fetched from Xamarin.Forms' DependencyService as each
 * instance is built.
 */
using Newtonsoft.Json;
using System.IO;
using DorriRo.DeviceInfo;
using DorriRo.FileIO;
using DorriRo.KitOperator;

namespace DorriRo.BehaviorStatistics
{
    public partial class BehaviorGeneration
    {
        IDeviceInfo deviceInfo = Xamarin.Forms.DependencyService.Get<IDeviceInfo>();
        IGetLicenseInfo licenseInfo = new LicenseInfo();
        IFileIO fileIO = Xamarin.Forms.DependencyService.Get<IFileIO>();

        public void WriteToJsonFile(string jsonPath, BookViewerData data)
        {
            BehaviorHeader header = new BehaviorHeader();
            BehaviorRecord record = new BehaviorRecord();

            Data2Header(data, header);
            Data2Record(data, record);
            // Write2File gets the same header and record objects that the two conversion calls
            // above were given.
            fileIO.WriteStringToFile(Write2File(header, record).ToString(), jsonPath);
        }

        public void CreateJsonFileIfNotExist( string jsonPath)
        {
            if (!fileIO.IsFileExisted(jsonPath))
            {
                // The path is split into its directory and file name because CreateFileIfNotExists
                // takes them as two arguments.
                fileIO.CreateFileIfNotExists(Path.GetDirectoryName(jsonPath), Path.GetFileName(jsonPath));

            }
        }

    }
    public class BookViewerData
    {
        // Whether it is a DRM file; if not, no file is created.
        public bool isDRM;
        //file full path
        public string fileFullPath;
        //cvx full path
        public string cvxFullPath;
        //stratergy name.
        public string stratergy;
        // book open time.
        public string openTime;
        //book close time
        public string closeTime;

    }
}
