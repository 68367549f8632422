/*
 * Snapshot of one download's progress, passed through a Progress reporter to tell the listener how
 * many bytes have arrived and whether the file is saved. The constructor stores every value
 * through private write-only setters. Callers can read only the derived properties: the completion
 * fraction, the finished flag, and file-type checks made from the path's extension.
 */
using System;
using System.Runtime.CompilerServices;

namespace DorriRo.Download
{
    public class DownloadBytesProgress
    {
        long bytesReceived;
        long totalBytes;
        string fileFullPath;
        string identifier;
        /// <summary>
        /// Set by whoever reports progress once the file is written to disk. IsFinished also needs
        /// this flag, not just a full byte count.
        /// </summary>
        bool m_bIsFileSaveFinished;

        [MethodImpl (MethodImplOptions.NoInlining)]
        public DownloadBytesProgress (string iDentifier, long bytesReceived, long totalBytes, string fileFullPath, bool isFileSaveFinished)
        {
            this.IDentifier = iDentifier;
            this.BytesReceived = bytesReceived;
            this.TotalBytes = totalBytes;
            this.FileFullPath = fileFullPath;
            this.IsFileSaveFinished = isFileSaveFinished;
        }

        private long TotalBytes
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                this.totalBytes = value;
            }
        }

        private long BytesReceived
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                this.bytesReceived = value;
            }
        }

        private string FileFullPath
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                fileFullPath = value;
            }
        }

        public float PercentComplete
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get
            {
                // Returns a fraction from 0 to 1, not a percent: 512 of 2048 bytes gives 0.25.
                // Because the division is float, a zero total gives NaN or infinity instead of
                // throwing.
                float value = (bytesReceived * 1f) / (totalBytes * 1f);
                return value;
            }
        }

        private string IDentifier
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                identifier = value;
            }
        }

        public bool IsFinished
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get
            {
                // Both conditions must hold. Receiving every byte is not enough until the save
                // flag is also set.
                return bytesReceived == totalBytes && m_bIsFileSaveFinished == true;
            }
        }

        private bool IsFileSaveFinished
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                m_bIsFileSaveFinished = value;
            }
        }

        public bool IsCebx
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get
            {
                // Path.GetExtension keeps the leading dot, so the match is against ".cebx". Case
                // is ignored here and in the cvx and cfx checks.
                string extension =  System.IO.Path.GetExtension (fileFullPath);
                return string.Compare (extension, ".cebx", StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        public bool IsCvx
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get
            {
                string extension =  System.IO.Path.GetExtension (fileFullPath);
                return string.Compare (extension, ".cvx", StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        public bool IsCfx
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get
            {
                string extension =  System.IO.Path.GetExtension (fileFullPath);
                return string.Compare (extension, ".cfx", StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        public bool IsImage
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get
            {
                string extension =  System.IO.Path.GetExtension (fileFullPath);
                // Unlike the checks above, this comparison is case-sensitive, so a path ending in
                // ".PNG" returns false.
                return extension == ".png" || extension == ".jpg" || extension == ".gif" || extension == ".bmp";
            }
        }
    }
}
