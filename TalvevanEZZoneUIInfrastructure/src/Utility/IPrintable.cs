namespace Talvevan.EZZone.UI.Infrastructure.Utility
{
    using System.Windows.Media;

    /// <summary>                                                                   
    /// Contract for the IPrintable                                                    
    /// </summary>                                                                  
    public interface IPrintable
    {
        /// <summary>
        /// Gets or sets the print description.
        /// </summary>
        /// <value>The print description.</value>
        string PrintDescription { get; set; }

        /// <summary>
        /// Gets or sets the print region.
        /// </summary>
        /// <value>The print region.</value>
        Visual PrintRegion { get; set; }

        /// <summary>
        /// Prints this instance.
        /// </summary>
        void Print(object payload);
    }
}
