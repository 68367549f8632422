using System.Runtime.CompilerServices;

namespace DorriRo.Download
{
    public class DownloadHelper
    {
        /// <summary>
        /// Format templates. In the store forms, {0} fills ident and {1} fills mobileId. All
        /// placeholders must be filled before use.
        /// </summary>
        public static readonly string BorrorUrl = "http://cloud.library.example:8085/keyserver/cloud/books/{0}/cbook";
        public static readonly string BuyUrl = "http://cloud.library.example:8085/keyserver/cloud/books/{0}/epub";
        public static readonly string BorrorUrl2 = "http://store.example/mobile/action/downloadCebxFile.do?ident={0}&mobileId={1}";
        public static readonly string BuyUrl2 = "http://store.example/mobile/action/downloadEpubFile.do?ident={0}&mobileId={1}";
        public static readonly string BuyUrl3 = "http://store.example/mobile/action/downloadPdfFile.do?ident={0}&mobileId={1}";

        public static readonly string ImageToDownload = "http://img1.cache.netease.com/m/home/books_cover_170x255.jpg";
        /// <summary>
        /// 1024 * 1000 = 1,024,000 bytes. That is slightly less than 1 MiB (1,048,576).
        /// </summary>
        public static readonly int BufferSize = 1024 * 1000 * 1;
        

        [MethodImpl (MethodImplOptions.NoInlining)]
        public DownloadHelper ()
        {
        }
    }
}
