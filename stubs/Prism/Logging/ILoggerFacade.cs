// Plain stand-in for the Prism 4 library (Microsoft.Practices.Prism.Logging.ILoggerFacade, Category, Priority), written from its callers.
namespace Microsoft.Practices.Prism.Logging
{
    /// <summary>
    /// The kind of a log entry.
    /// </summary>
    public enum Category
    {
        /// <summary>An exception.</summary>
        Exception,
        /// <summary>Information.</summary>
        Info,
        /// <summary>A warning.</summary>
        Warn
    }

    /// <summary>
    /// The priority of a log entry.
    /// </summary>
    public enum Priority
    {
        /// <summary>No priority.</summary>
        None,
        /// <summary>High priority.</summary>
        High,
        /// <summary>Medium priority.</summary>
        Medium
    }

    /// <summary>
    /// Writes log entries.
    /// </summary>
    public interface ILoggerFacade
    {
        /// <summary>
        /// Writes a log entry.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="category">The kind of entry.</param>
        /// <param name="priority">The priority.</param>
        void Log(string message, Category category, Priority priority);
    }
}
