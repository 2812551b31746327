namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System;
    using System.Drawing;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// An interface for a service that supplies product images.
    /// </summary>
    public interface IPartImageService
    {
        /// <summary>
        /// Gets the full size image URI.
        /// </summary>
        /// <param name="partNumber">The part number.</param>
        /// <returns>A <see cref="Uri"/> to the product image.</returns>
        Uri GetFullSizeImageUri(string partNumber);

        /// <summary>
        /// Gets the thumbnail image URI.
        /// </summary>
        /// <param name="partNumber">The part number.</param>
        /// <returns>A <see cref="Uri"/> to the product image.</returns>
        Uri GetThumbnailImageUri(string partNumber);

        /// <summary>
        /// Gets the full size image for device.
        /// </summary>
        /// <param name="partNumber">The part number.</param>
        /// <returns>A <see cref="BitmapImage"/> of the part.</returns>
        BitmapImage GetFullSizeImageForDevice(string partNumber);

        /// <summary>
        /// Gets the thumbnail image for device.
        /// </summary>
        /// <param name="partNumber">The part number.</param>
        /// <returns>A <see cref="BitmapImage"/> of the part.</returns>
        BitmapImage GetThumbnailImageForDevice(string partNumber);

        /// <summary>
        /// Gets the a Bitmap of part.
        /// </summary>
        /// <param name="partUri">The part URI.</param>
        /// <returns>A <see cref="Bitmap"/> of the part.</returns>
        Bitmap GetImageBitmap(Uri partUri);

        /// <summary>
        /// Closes any opened image files for saving.
        /// </summary>
        void Close();
    }
}
