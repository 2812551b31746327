namespace Talvevan.EZZone.Model
{
    using System;

    /// <summary>
    /// The model's shared logging.
    /// </summary>
    public static class Model
    {
        #region Properties

        /// <summary>
        /// Gets or sets the logger the model writes to; null logs nothing.
        /// </summary>
        public static IModelLogger Logger { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Writes a message to the console and to <see cref="Logger"/> when one is set.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="category">The kind of message.</param>
        public static void ConsoleMessage(string message, LoggerCategory category)
        {
            Console.WriteLine("{0}: {1}", category, message);
            if (Logger != null)
            {
                Logger.Log(message, category);
            }
        }

        #endregion Methods
    }
}
