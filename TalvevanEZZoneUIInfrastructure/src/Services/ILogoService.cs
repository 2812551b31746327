/*
 * Declares getting, saving and deleting a logo image; SaveLogo takes a file name, and both changes
 * return a bool result.
 */
namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System.Windows.Media;

    /// <summary>
    /// Logo Service                                                                
    /// </summary>                                                                  
    public interface ILogoService
    {
        ImageSource GetLogo();

        bool SaveLogo(string fileName);

        bool DeleteLogo();
    }
}
