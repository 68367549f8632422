// Stand-in for the Xam.Plugin.Media package (Plugin.Media), which NuGet does not serve here.
// Picking a photo takes the first image (by name) of the folder named by the MEDIA_PICK_FOLDER setting.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> PickPhotoAsync();
    }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation : IMedia
    {
        static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        static string Folder => Environment.GetEnvironmentVariable("MEDIA_PICK_FOLDER");

        public bool IsPickPhotoSupported => !string.IsNullOrEmpty(Folder) && Directory.Exists(Folder);

        /// <summary>Returns null when the folder holds no image, as a cancelled pick does.</summary>
        public Task<MediaFile> PickPhotoAsync()
        {
            string path = Directory.GetFiles(Folder).OrderBy(p => p, StringComparer.Ordinal)
                .FirstOrDefault(p => ImageExtensions.Contains(System.IO.Path.GetExtension(p).ToLowerInvariant()));
            return Task.FromResult(path == null ? null : new MediaFile(path));
        }
    }
}
