/*
 * Lets each platform report the full paths of its cache, database and download folders as strings.
 * The three getters are methods, while the app's own folder comes from a read-only property.
 */
namespace DorriRo.FileIO
{
    public interface IFolderPath
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetCacheFolderFullPath();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetDatabaseFolderFullPath();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetDownloadFolderFullPath();

        /// <summary>
        /// The app's own folder, where the catalogue database lives.
        /// </summary>
        string LocalApplicationFolder { get; }
    }
}
