using System.IO;
using System.Runtime.CompilerServices;

namespace DorriRo.FileIO
{
    /// <summary>
    /// The whole compressed result is returned in memory, so it must fit there.
    /// </summary>
    public interface IFileGZipCompress
    {
        [MethodImpl (MethodImplOptions.NoInlining)]
        MemoryStream GZipCompress (string fileName);

        /// <summary>
        /// Writes the gzip of sourceFullPath to aimFullPath and returns aimFullPath.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        System.Threading.Tasks.Task<string> GzipFile (string sourceFullPath, string aimFullPath);
    }
}
