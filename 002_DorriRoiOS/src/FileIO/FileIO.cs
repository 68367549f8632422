using System;
using System.IO;
using DorriRo.FileIO;
using DorriRo.Database.Models;
using DorriRo.Database.Constants;

namespace DorriRo.iOS.FileIO
{
    public class FileIO : IFileIO
    {
        public void CloseWriter(StreamWriter sw)
        {
            sw.Close();
        }

        public void CloseStream(Stream stream)
        {
            stream.Close();
        }

        /// <summary>
        /// Missing files are skipped, so repeated deletes do not throw.
        /// </summary>
        public void DeleteFile(string fileFullPath)
        {
            if (File.Exists(fileFullPath))
            {
                File.Delete(fileFullPath);
            }
        }

        /// <summary>
        /// Safe to call repeatedly; an existing folder is left as is.
        /// </summary>
        public void CreateFolder(string folderFullPath)
        {
            if (!Directory.Exists(folderFullPath))
            {
                Directory.CreateDirectory(folderFullPath);
            }
        }

        /// <summary>
        /// Existing targets are never overwritten; a missing source still makes File.Copy throw.
        /// </summary>
        public void CopyFileIfNotExisted(String sourceFullPath, String aimFullPath)
        {
            if (!File.Exists(aimFullPath))
            {
                File.Copy(sourceFullPath, aimFullPath);
            }
        }
    }
}
