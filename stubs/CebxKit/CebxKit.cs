// Stand-in for the native CEBX/DRM kit that the core's CebxKitOperateor, DrmOperator, LicenseInfo and
// XftTransfer call. A book file here is plain text, one page a line, named after its identifier. Book
// metadata is computed from the file, unpacking writes one file a page, a CFX ticket is read as
// "key=value" lines. Every licence operation (getting or saving a licence, expiry, decrypting a CVX)
// refuses: this kit holds no key. It has no renew or return; the cloud stand-in refuses those.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CebxKit
{
    public class BookMetadata
    {
        public string Identifier;
        public string Title;
        public string Authors = "";
        public string Publisher = "";
        public string Isbn = "";
        public string Keyword = "";
        public string Detail = "";
        public string Language = "";
        public DateTime PublishDate;
        public long FileSize;
        public string FormatVersion = "";
        public int PageCount;
        public DateTime LastWriteTime;
    }

    public static class CebxDocument
    {
        /// <summary>
        /// A real CEBX carries its book's identifier; here the book file is named after it, so the
        /// identifier and the title are the file name without its extension.
        /// </summary>
        public static BookMetadata ReadMetadata(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            return new BookMetadata
            {
                Identifier = Path.GetFileNameWithoutExtension(path),
                Title = Path.GetFileNameWithoutExtension(path),
                FileSize = bytes.LongLength,
                PageCount = File.ReadAllLines(path).Length,
                PublishDate = File.GetCreationTimeUtc(path),
                LastWriteTime = File.GetLastWriteTimeUtc(path)
            };
        }

        /// <summary>Writes each page (line) of the book as page{n}.txt into the folder; returns the page count.</summary>
        public static int Unpack(string path, string folder)
        {
            Directory.CreateDirectory(folder);
            string[] pages = File.ReadAllLines(path);
            for (int i = 0; i < pages.Length; i++)
            {
                File.WriteAllText(Path.Combine(folder, "page" + i + ".txt"), pages[i]);
            }
            return pages.Length;
        }
    }

    /// <summary>A CFX ticket: "key=value" lines (identifier, cebxUrl, cvxUrl, cebxPath, cvxPath, sourceType, metaId).</summary>
    public static class CfxTicket
    {
        public static IDictionary<string, string> Read(string path)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(path))
            {
                return values;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return values;
        }
    }

    /// <summary>The licence part of the kit. With no key it grants nothing: every call reports a refusal.</summary>
    public static class License
    {
        public const int Refused = -1;

        public static int GetLicense(string cvxPath, out string licence) { licence = null; return Refused; }

        public static bool SaveLicense(string cvxPath, string licence) => false;

        public static bool IsExpired(string cvxPath) => true;

        public static int GetExpiredDays(string cvxPath, out int days) { days = 0; return Refused; }

        /// <summary>Decrypting a CVX needs a licence, so it is always refused.</summary>
        public static bool DecryptCvx(string cvxPath, string folder) => false;
    }
}
