using System;

namespace Talvevan.EZZone.UI.Infrastructure.Exceptions
{
    /// <summary>
    /// Thrown by the model service when a bus or system operation fails; the failure is kept as
    /// the inner exception.
    /// </summary>
    public class ModelServiceException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelServiceException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The failure.</param>
        public ModelServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
