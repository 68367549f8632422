/*
 * Builds the app's file paths from the platform folder supplied through the dependency service.
 * The lookup runs when FilePath's static fields initialize, that is on first use of any FilePath
 * member, for example when DatabaseOperate's singleton is first built. The database file sits
 * directly in that folder, and the behavior JSON file sits in a Json subfolder.
 */
using System.IO;


namespace DorriRo.FileIO
{
    public class FilePath
    {
        static readonly IFolderPath FolderPath = Xamarin.Forms.DependencyService.Get<IFolderPath>();

        static readonly string CebxFolderName = "Cebx";
        static readonly string CvxFolderName = "Cvx";
        static readonly string CfxFolderName = "Cfx";
        static readonly string ImageFolderName = "Image";
        static readonly string JsonFolderName = "Json";
        static readonly string TempFolderName = "TempFile";
        static readonly string UnknowFolderName = "Unknow";

        public static readonly string DatabaseFileName = Path.Combine(FolderPath.LocalApplicationFolder,
                                                                       "Books.xs0");
        /// <summary>
        /// Path.Combine only joins names and does not create the Json folder.
        /// </summary>
        public static readonly string BehaviorJsonName = Path.Combine(FolderPath.LocalApplicationFolder,
                                                                       JsonFolderName, "behaviorItem.json");
    }

    public class FileCommon { }
}
