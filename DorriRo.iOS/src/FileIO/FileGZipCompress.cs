/*
 * Gzip-compresses a file's bytes into memory, and either returns that stream or copies it into a
 * target file, which is created or truncated.
 */
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Xamarin.Forms;
using DorriRo.FileIO;

[assembly: Dependency(typeof(DorriRo.iOS.FileIO.FileGZipCompress))]

namespace DorriRo.iOS.FileIO
{
    public class FileGZipCompress : IFileGZipCompress
    {
        public MemoryStream GZipCompress(string fileName)
        {
            MemoryStream compressed = new MemoryStream();
            // Disposing gzip at the end of this block writes its final data, and its leaveOpen
            // argument of true keeps the memory stream usable afterwards.
            using (FileStream input = File.OpenRead(fileName))
            using (GZipStream gzip = new GZipStream(compressed, CompressionLevel.Optimal, true))
            {
                input.CopyTo(gzip);
            }
            // Rewinds the stream so readers start at the first compressed byte.
            compressed.Position = 0;
            return compressed;
        }

        public async Task<string> GzipFile(string sourceFullPath, string aimFullPath)
        {
            using (MemoryStream compressed = GZipCompress(sourceFullPath))
            using (FileStream output = File.Create(aimFullPath))
            {
                await compressed.CopyToAsync(output);
            }
            return aimFullPath;
        }
    }
}
