namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using Microsoft.Practices.Prism.Logging;
    using System.Drawing;
    using CommonServiceLocator;

    using Talvevan.EZZone.UI.Infrastructure.Utility;
    using Talvevan.EZZone.Model;

    /// <summary>
    /// The image service used to return the part/device selection images
    /// </summary>
    public class PartImageService : IPartImageService
    {
        #region Fields

        /// <summary>
        /// The logger for this class
        /// </summary>
        private ILoggerFacade logger;

        /// <summary>
        /// The list of thumnails and their matching patterns.
        /// </summary>
        private List<PartImage> thumbnails;

        /// <summary>
        /// The list of full size images and their matching patterns.
        /// </summary>
        private List<PartImage> fullSizeImages;

        /// <summary>
        /// The folder containing images for the Module Assembly
        /// </summary>
        private string moduleImageAssembly;

        /// <summary>
        /// The folder containing the module images
        /// </summary>
        private string fullSizeImageFolder;

        /// <summary>
        /// The folder containing the module thumbnail images
        /// </summary>
        private string thumbnailImageFolder;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PartImageService"/> class 
        /// The image service used to return the part/device selection images
        /// </summary>
        public PartImageService()
        {
            // Resolves the logger through the service locator, so an ILoggerFacade must be
            // registered before this service is constructed.
            this.logger = ServiceLocator.Current.GetInstance<ILoggerFacade>();

            this.thumbnails = new List<PartImage>();
            this.fullSizeImages = new List<PartImage>();

            // These settings build the resource path: folder + "/" + image name inside the module
            // image assembly, e.g. the thumbnail folder plus "/F4T 90 x 90.png".
            this.moduleImageAssembly = ConfigurationHelper.GetStringFromAppSettings("ModuleImageAssembly");
            this.fullSizeImageFolder = ConfigurationHelper.GetStringFromAppSettings("ModuleImageFolder");
            this.thumbnailImageFolder = ConfigurationHelper.GetStringFromAppSettings("ModuleThumbnailFolder");

            // Must follow the list allocation above; both methods only append.
            this.AddThumbnails();
            this.AddFullSizeImages();
        }

        #endregion

        /// <summary>
        /// Close the part image service
        /// </summary>
        public void Close()
        {
            // After Close both lists are null, and the Get methods dereference them, so the
            // service must not be queried again. The null checks let Close run twice.
            if (thumbnails != null)
            {
                thumbnails.Clear();
                thumbnails = null;
            }

            if (fullSizeImages != null)
            {
                fullSizeImages.Clear();
                fullSizeImages = null;
            }
        }

        /// <summary>
        /// Adds to the list of images and tags that are used for creating the part selection system thumbnail
        /// </summary>
        private void AddThumbnails()
        {
            // Lookup takes the first entry whose pattern matches, so list order decides overlaps.
            // Patterns ending in $ describe a whole part number: "CC12J-AB34-CD56" fits this one
            // (CC, two characters, J, then two groups of four). Patterns without $, such as
            // ^(PM3), accept any number that starts with that prefix.
            this.thumbnails.Add(new PartImage("3 Slot Flat Pack 90 x 90.png", @"^(CC[A-Z0-9]{2}J-[A-Z0-9]{4}-[A-Z0-9]{4}$)"));
            this.thumbnails.Add(new PartImage("3 Slot Rack 90 x 90.png", @"^(CC[A-Z0-9]{2}C-[A-Z0-9]{4}-[A-Z0-9]{4}$)"));
            this.thumbnails.Add(new PartImage("6 Slot Rack 90 x 90.png", @"^(CC[A-Z0-9]{2}F-[A-Z0-9]{4}-[A-Z0-9]{4}$)"));
            // F4T and D4T numbers share one image; both need exactly 12 characters after the
            // prefix, 15 in total.
            this.thumbnails.Add(new PartImage("F4T 90 x 90.png", @"^(F4T[A-Z0-9]{12}$)"));
            this.thumbnails.Add(new PartImage("F4T 90 x 90.png", @"^(D4T[A-Z0-9]{12}$)"));
            this.thumbnails.Add(new PartImage("PM3 90 x 90.png", @"^(PM3)"));
            this.thumbnails.Add(new PartImage("PM4 90 x 90.png", @"^(PM4)"));
            this.thumbnails.Add(new PartImage("PM6 90 x 90.png", @"^(PM6)"));
            this.thumbnails.Add(new PartImage("PM8 90 x 90.png", @"^(PM8)"));
            this.thumbnails.Add(new PartImage("PM9 90 x 90.png", @"^(PM9)"));

            // EZK numbers reuse the PM6 thumbnail.
            this.thumbnails.Add(new PartImage("PM6 90 x 90.png", @"^(EZK)"));

            this.thumbnails.Add(new PartImage("RDI 90 x 90.png", @"^(RDI)"));
            // Covers RMC, RME, RMH, RML and RMS; RMA and RMZ have their own images below.
            this.thumbnails.Add(new PartImage("RMx 90 x 90.png", @"^(RM[CEHLS])"));
            this.thumbnails.Add(new PartImage("RMA 90 x 90.png", @"^(RMA)"));
            this.thumbnails.Add(new PartImage("RMZ 90 x 90.png", @"^(RMZ)"));
            // ^(ST) catches every part number beginning with ST, so a more specific ST pattern
            // would have to go above it.
            this.thumbnails.Add(new PartImage("ST 90 x 90.png", @"^(ST)"));

            // These entries match connection and system names rather than part numbers.
            this.thumbnails.Add(new PartImage("Offline System Image.png", @"^(Offline)"));
            this.thumbnails.Add(new PartImage("PC Enet Image.png", @"^(Enet)"));
            this.thumbnails.Add(new PartImage("PC Serial Image.png", @"^(Serial)"));
            this.thumbnails.Add(new PartImage("PC USB Image.png", @"^(USB)"));
        }

        /// <summary>
        /// Adds to the list of images and tags that are used for creating the part detail thumbnail
        /// </summary>
        private void AddFullSizeImages()
        {
            // CCI must stay ahead of the CC entries: "CCIAC-1234-5678" also fits the CCXXC
            // pattern, and the first match wins.
            this.fullSizeImages.Add(new PartImage("CCIXX-XXXX-XXXX.png", @"^(CCI[A-Z0-9]{2}-[A-Z0-9]{4}-[A-Z0-9]{4}$)"));
            this.fullSizeImages.Add(new PartImage("RDIX-XXXX-XXXX.png", @"^(RDI[A-Z0-9]{1}-[A-Z0-9]{4}-[A-Z0-9]{4}$)"));

            // e.g. "DMAA-ALB5-12AA": one free character after AL and two before the closing AA.
            this.fullSizeImages.Add(new PartImage("DMAA-ALX5-XXAA.png", @"^(DMAA-AL[A-Z0-9]{1}5-[A-Z0-9]{2}AA$)"));
            this.fullSizeImages.Add(new PartImage("DMAA-5LX5-XXAA.png", @"^(DMAA-5L[A-Z0-9]{1}5-[A-Z0-9]{2}AA$)"));
            this.fullSizeImages.Add(new PartImage("DMAA-6LX5-XXAA.png", @"^(DMAA-6L[A-Z0-9]{1}5-[A-Z0-9]{2}AA$)"));
            this.fullSizeImages.Add(new PartImage("DMAA-AT2F-XXAA.png", @"^(DMAA-AT2F-[A-Z0-9]{2}AA$)"));
            this.fullSizeImages.Add(new PartImage("DMAA-5T2F-XXAA.png", @"^(DMAA-5T2F-[A-Z0-9]{2}AA$)"));
            this.fullSizeImages.Add(new PartImage("DMAA-6T2F-XXAA.png", @"^(DMAA-6T2F-[A-Z0-9]{2}AA$)"));

            this.fullSizeImages.Add(new PartImage("CCXXC-XXXX-XXXX.png", @"^(CC[A-Z0-9]{2}C-[A-Z0-9]{4}-[A-Z0-9]{4}$)"));
            this.fullSizeImages.Add(new PartImage("CCXXF-XXXX-XXXX.png", @"^(CC[A-Z0-9]{2}F-[A-Z0-9]{4}-[A-Z0-9]{4}$)"));
            this.fullSizeImages.Add(new PartImage("CCXXJ-XXXX-XXXX.png", @"^(CC[A-Z0-9]{2}J-[A-Z0-9]{4}-[A-Z0-9]{4}$)"));

            this.fullSizeImages.Add(new PartImage("F4TXXXXXXXXXXXX.png", @"^(F4T[A-Z0-9]{12}$)"));
            this.fullSizeImages.Add(new PartImage("F4TXXXXXXXXXXXX.png", @"^(D4T[A-Z0-9]{12}$)"));
        }

        /// <summary>
        /// Gets the full size image uri for the given part number.
        /// Builds the full size image URI from the PackUri supplied
        /// </summary>
        /// <param name="partnumber">The part number of the part/device</param>
        /// <returns>URI of the image or null</returns>
        public BitmapImage GetFullSizeImageForDevice(string partnumber)
        {
            Uri uri = null;

            uri = this.GetPartImageUri(this.fullSizeImages, this.fullSizeImageFolder, partnumber);

            // A null URI means no match, an empty image name, a missing resource or a failed URI
            // build; each is already logged.
            if (uri == null)
            {
                return null;
            }

            return GetBitmapImage(uri);
        }

        /// <summary>
        /// Gets the thumbnail image uri for the given part number.
        /// </summary>
        /// <param name="partnumber">The part number of the part/device</param>
        /// <returns>URI of the image.</returns>
        public BitmapImage GetThumbnailImageForDevice(string partnumber)
        {
            Uri uri = null;

            uri = this.GetPartImageUri(this.thumbnails, this.thumbnailImageFolder, partnumber);

            if (uri == null)
            {
                return null;
            }

            return GetBitmapImage(uri);
        }

        /// <summary>
        /// Gets the full size image uri for the given part number.
        /// Builds the full size image URI from the PackUri supplied
        /// </summary>
        /// <param name="partnumber">The part number of the part/device</param>
        /// <returns>URI of the image or null</returns>
        public Uri GetFullSizeImageUri(string partnumber)
        {
            return this.GetPartImageUri(this.fullSizeImages, this.fullSizeImageFolder, partnumber);
        }

        /// <summary>
        /// Gets the thumbnail image uri for the given part number.
        /// </summary>
        /// <param name="partnumber">The part number of the part/device</param>
        /// <returns>URI of the image.</returns>
        public Uri GetThumbnailImageUri(string partnumber)
        {
            return this.GetPartImageUri(this.thumbnails, this.thumbnailImageFolder, partnumber);
        }

        /// <summary>
        /// Gets the image URI from the provided list using the given folder and part number
        /// Builds the full size image URI from the PackUri supplied
        /// </summary>
        /// <param name="folder">The ocntaining folder</param>
        /// <param name="partnumber">The part number of the part/device</param>
        /// <returns>URI of the image or null</returns>
        private Uri GetPartImageUri(List<PartImage> images, string folder, string partNumber)
        {
            Uri uri = null;

            // Null and empty part numbers both throw ArgumentNullException rather than returning
            // null, so callers must check first.
            if (string.IsNullOrEmpty(partNumber))
            {
                throw new ArgumentNullException("partNumber");
            }

            var partImage = images.FirstOrDefault(f => f.IsMatch(partNumber));

            // A matching entry with an empty image name is treated the same as no match.
            if (partImage == null || string.IsNullOrEmpty(partImage.ImageName))
            {
                logger.Log("Image Name not found for part number: " + partNumber, Category.Exception, Priority.Medium);
                return null;
            }

            // Checking that the resource exists first makes a listed but absent image yield null
            // instead of a URI that fails when loaded.
            if (!ResourceHelper.ResourceExists(folder + "/" + partImage.ImageName))
            {
                logger.Log("Image Resource file not found for part number: " + partNumber, Category.Exception, Priority.Medium);
                return null;
            }

            try
            {
                uri = ResourceHelper.CreatePackUri(this.moduleImageAssembly, folder, partImage.ImageName);
            }
            catch (Exception ex)
            {
                // Failures building the URI are logged and swallowed; the method then returns
                // null.
                logger.Log(ex.Message, Category.Exception, Priority.Medium);
            }

            return uri;
        }

        /// <summary>
        /// Builds the image from the supplied PackUri
        /// </summary>
        /// <param name="uri">URI to the image</param>
        /// <returns>Returns the image or null</returns>
        private static BitmapImage GetBitmapImage(Uri uri)
        {
            return new BitmapImage(uri);
        }

        /// <summary>
        /// Builds a bitmap image from the PackUri supplied.
        /// PackUri Ex. PackUri packUri = 
        /// 
        /// full size uri = new Uri(@"pack://application:,,,/Talvevan.EZZone.UI.Modules.Configure;component/Resources/Images/"
        ///                                     + ConfigurationHelper.GetStringFromAppSettings("ModuleImageFolder") + @"/" + this.SelectedDevice.PartNumber + @".png");
        /// 
        /// thumbnail uri = new Uri(@"pack://application:,,,/Talvevan.EZZone.UI.Modules.Configure;component/Resources/Images/Thumbnails/Offline System Image.png");
        /// 
        /// </summary>
        /// <param name="partUri">The supplied PackUri</param>
        /// <returns>Returns the newly allocated bitmap</returns>
        public Bitmap GetImageBitmap(Uri partUri)
        {
            Bitmap b = null;

            // The returned Bitmap is a new GDI+ object that the caller owns and must dispose. It is a
            // copy, as GDI+ needs a bitmap's source stream for the bitmap's lifetime.
            using (var resourceStream = Application.GetResourceStream(partUri).Stream)
            {
                if (resourceStream != null)
                {
                    using (Bitmap source = new Bitmap(resourceStream))
                    {
                        b = new Bitmap(source);
                    }
                }
            }

            return b;
        }
    }
}
