using System.IO.Compression;
using DorriRo.FileIO;


namespace DorriRo.iOS.FileIO
{
    /// <summary>
    /// Implements no members here.
    /// </summary>
    public class FileGZipCompress : IFileGZipCompress
    {
    }
}
