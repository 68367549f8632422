/*
 * Copies an embedded resource from the executing assembly to a file path when no file exists there
 * yet; the constructor does nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DorriRo.iOS.FileIO
{
	public class FileAccessHelper
	{
		public FileAccessHelper()
		{
		}

	    //Copies the file from an embedded resource if it does not exist yet.
	    static void CopyFileIfNotExists(string filePath)
	    {
	        if (!File.Exists(filePath))
	        {
	            var assembly = Assembly.GetExecutingAssembly();
	            // Matching is by substring, so the first resource name containing the file name
	            // wins; for example, "a.db" also matches "data.db".
	            var fileResourceName = assembly.GetManifestResourceNames().Where(n => n.Contains(Path.GetFileName(filePath))).FirstOrDefault();

	            // With no match, no file is created and no error is raised.
	            if (!string.IsNullOrWhiteSpace(fileResourceName))
	            {
	                using (var resource = assembly.GetManifestResourceStream(fileResourceName))
	                using (var outFile = File.Create(filePath))
	                {
	                    resource.CopyTo(outFile);
	                    Console.WriteLine("Copied FROM Resource {0} TO Path {1}", fileResourceName, filePath);
	                }
	            }
	        }
	    }

	}
}
