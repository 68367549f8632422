/*
 * Lets the user pick a photo through the media plugin, using one shared instance. PickImage checks
 * whether picking is supported, then starts an async void helper that passes the pick task to
 * LoadFile.
 */
using System;

using Plugin.Media;
using Plugin.Media.Abstractions;

using DorriRo.Common;

namespace DorriRo.FileIO
{
    public class ImagePicker
    {
        static readonly Lazy<ImagePicker> lazy = new Lazy<ImagePicker>(()
            => new ImagePicker());

        public static ImagePicker GetInstance
        {
            get { return lazy.Value; }
        }

        Plugin.Media.Abstractions.IMedia iMedia;
        /// <summary>
        /// The private constructor leaves the Lazy field as the only way to get an instance.
        /// </summary>
        private ImagePicker() { }

        /// <summary>
        /// Does nothing when picking is unsupported, and returns before the user has chosen an
        /// image.
        /// </summary>
        public void PickImage()
        {
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                PickImageAndCallback();
            }
        }

        /// <summary>
        /// Being async void, its result is discarded, and any exception cannot be caught by
        /// PickImage's caller.
        /// </summary>
        private async void PickImageAndCallback()
        {
            await LoadFile.GetInstance.ConvertTo<MediaFile>(CrossMedia.Current.PickPhotoAsync());
        }
    }
}
