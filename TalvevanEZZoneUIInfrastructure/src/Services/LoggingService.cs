/*
 * Routes log messages from the Prism framework and from the model layer into one log4net logger,
 * and prunes old files from the rolling log's directory at startup. The constructor must configure
 * log4net before calling CleanUp, because CleanUp reads the configured appenders and throws if no
 * repository exists. It also installs this instance as the model's static logger, so constructing
 * another instance replaces that registration.
 */
using System;
using System.Linq;
using log4net;
using log4net.Core;
using log4net.Appender;
using Microsoft.Practices.Prism.Logging;
using log4net.Repository;
using System.IO;

namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    public class LoggingService : ILoggerFacade, Talvevan.EZZone.Model.IModelLogger
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LoggingService));

        public LoggingService()
        {
            log4net.Config.XmlConfigurator.Configure();
            Model.Model.Logger = this;
            CleanUp(DateTime.Now.AddDays(-30)); // clean up any files older than 30 days
        }

        /// <summary>
        /// Prism categories map Info to Info, Exception to Error and Warn to Warn; any other
        /// category, such as Debug, is dropped, and priority is ignored.
        /// </summary>
        public void Log(string message, Category category, Priority priority)
        {
            switch (category)
            {
                case Category.Info:
                    _logger.Info(message);
                    break;
                case Category.Exception:
                    _logger.Error(message);
                    break;
                case Category.Warn:
                    _logger.Warn(message);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Model categories map Debug to Info rather than Debug, so those messages pass an
        /// Info-level threshold; Exception maps to Error, Warn to Warn, and any other value is
        /// dropped.
        /// </summary>
        public void Log(string Message, Talvevan.EZZone.Model.LoggerCategory Category)
        {
            switch (Category)
            {
                case Talvevan.EZZone.Model.LoggerCategory.Exception:
                    _logger.Error(Message);
                    break;
                case Talvevan.EZZone.Model.LoggerCategory.Debug:
                    _logger.Info(Message);
                    break;
                case Talvevan.EZZone.Model.LoggerCategory.Warn:
                    _logger.Warn(Message);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Deletes all log files older than <c>date</c>
        /// </summary>
        /// <param name="date">The log files earlier than this date will be deleted.</param>
        private static void CleanUp(DateTime date)
        {
            string DirectoryName = String.Empty;
            // Only the first repository is examined; with none, construction fails with
            // NotSupportedException.
            ILoggerRepository repository = LogManager.GetAllRepositories().FirstOrDefault();
            if (repository == null) throw new NotSupportedException("Log4Net has not been configured yet.");
            // get our rolling file appender
            IAppender appender = repository.GetAppenders().Where(x => x.GetType() == typeof(RollingFileAppender)).FirstOrDefault();

            // The type test is exact, so a subclass of RollingFileAppender is not picked up, and
            // without a matching appender nothing is deleted.
            if (appender != null)
            {
                var rollingFileAppender = appender as RollingFileAppender;
                DirectoryName = Path.GetDirectoryName(rollingFileAppender.File);
                var directoryInfo = new DirectoryInfo(DirectoryName);
                if (!directoryInfo.Exists) return;
                var files = directoryInfo.GetFiles();
                if (files.Length == 0) return;
                // Every file in the appender's directory is a candidate, not only log files; with
                // date set 30 days back, a file created 31 days ago is deleted while one created
                // 29 days ago stays.
                foreach (FileInfo file in files)
                {
                    // Creation time is compared, not last write time. The file the appender holds
                    // open is kept, whatever its creation time.
                    if (file.CreationTime < date && file.FullName != Path.GetFullPath(rollingFileAppender.File))
                    {
                        file.Delete();
                    }
                }
            }
            
        }
    }
}
