using System;

namespace Talvevan.EZZone.UI.Infrastructure.Exceptions
{
    /// <summary>
    /// Thrown when a part image cannot be had; its message is shown to the user.
    /// </summary>
    public class PartImageException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PartImageException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The failure.</param>
        public PartImageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
