namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// None is declared last, so default(State), as in an unset field, is Good (0), not None (3).
    /// </summary>
    public enum State
    {
        Good,
        Warning,
        Error,
        None
    }

    /// <summary>
    /// An interface for a service that supplies status images.
    /// </summary>
    public interface ISystemStatusImageService
    {
        int IconSize { get; }

        /// <summary>
        /// Gets the status image.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>An <see cref="Image"/> representing the state.</returns>
        Image StatusImage(State state);

        /// <summary>
        /// Get the <seealso cref="DrawingBrush"/> to represent the system status.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>A <seealso cref="DrawingBrush"/>.</returns>
        DrawingBrush StatusDrawingBrush(State state);
    }
}
