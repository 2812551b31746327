/*
 * Keeps a single application logo as a file named Logo in the application's base directory,
 * loading it for WPF display, replacing it from a chosen file, or removing it. GetLogo and
 * DeleteLogo recognise only the png, jpg, bmp and gif extensions, while SaveLogo writes the copy
 * with whatever extension the source file has. Save and delete report failure by returning false
 * instead of throwing, whereas GetLogo lets exceptions propagate to the caller.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;

namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    public class LogoService : ILogoService
    {
        private const string LOGOFILENAME = "Logo";
        private string[] extensions = {"png", "jpg", "bmp", "gif"};
        
        private static string LogoDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public LogoService()
        {
            
        }
        public ImageSource GetLogo()
        {
            BitmapImage LogoBitmap = null;
            try
            {
                int i = 0;
                string[] logoFiles = null;
                // Extensions are tried in array order and the search stops at the first one with a
                // match; if only Logo.gif exists, png, jpg and bmp come back empty and the fourth
                // pass finds it.
                while ((logoFiles == null || logoFiles.Length == 0) && i < extensions.Length)
                {
                    string ext = extensions[i++];
                    logoFiles = Directory.GetFiles(LogoDirectory, string.Format("{0}.{1}", LOGOFILENAME, ext));
                }
                if (logoFiles == null || logoFiles.Length == 0) return null;

                string file = logoFiles[0];
                LogoBitmap = new BitmapImage();
                LogoBitmap.BeginInit();
                LogoBitmap.UriSource = new Uri(file);
                // OnLoad reads the whole image during EndInit, so the file is not held open and
                // SaveLogo or DeleteLogo can replace it afterwards.
                LogoBitmap.CacheOption = BitmapCacheOption.OnLoad;
                // IgnoreImageCache makes a replaced file at the same path be read again rather
                // than served from WPF's image cache.
                LogoBitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                LogoBitmap.EndInit();
                return LogoBitmap;
            }
            
            catch (Exception)
            {
               throw;
            }
            
            
        }
        public bool SaveLogo(string fileName)
        {
            try
            {
                // The new logo is read before the old one is deleted, so a source that cannot be
                // read, or the current logo itself, leaves the logo in place.
                byte[] logo = File.ReadAllBytes(fileName);
                DeleteLogo(); // clear any existing logo files so there is only ever one
                // The source extension is kept as it is, so a source named brand.PNG becomes
                // Logo.PNG in the base directory.
                string ext = Path.GetExtension(fileName);
                string newfile = Path.Combine(LogoDirectory, LOGOFILENAME + ext);
                File.WriteAllBytes(newfile, logo);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public bool DeleteLogo()
        {
            try
            {
                // Deletion stops at the first file that fails, returning false and leaving files
                // for the later extensions untouched.
                foreach (string ext in extensions)
                {
                    string file = Path.Combine(LogoDirectory, string.Format("{0}.{1}", LOGOFILENAME, ext));
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
