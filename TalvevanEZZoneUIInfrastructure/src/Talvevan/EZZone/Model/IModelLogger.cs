namespace Talvevan.EZZone.Model
{
    /// <summary>
    /// Receives the messages the model logs.
    /// </summary>
    public interface IModelLogger
    {
        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="category">The kind of message.</param>
        void Log(string message, LoggerCategory category);
    }
}
