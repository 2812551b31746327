using Microsoft.Practices.Prism.Logging;
using CommonServiceLocator;

namespace Talvevan.EZZone.UI.Infrastructure.Utility
{
    /// <summary>
    /// Writes log entries through the logger registered with the service locator.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Writes a log entry.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="category">The kind of entry.</param>
        /// <param name="priority">The priority.</param>
        public static void Log(string message, Category category, Priority priority)
        {
            ServiceLocator.Current.GetInstance<ILoggerFacade>().Log(message, category, priority);
        }
    }
}
