namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System;
    using System.ComponentModel;
    using System.Timers;

    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.Logging;
    using CommonServiceLocator;
    using Unity;

    using Talvevan.EZZone.UI.Infrastructure.Utility;

    /// <summary>
    /// Shared base of the services: the common services from the service locator, the service
    /// timer, property change notices and the part number check.
    /// </summary>
    public abstract class ServiceBase : INotifyPropertyChanged
    {
        #region Fields

        private IUIThreadInvoker invoker;
        private IEventAggregator eventAggregator;
        private IResourceManager resourceManager;
        private ILoggerFacade logger;
        private IUnityContainer container;

        #endregion Fields

        #region Enums

        /// <summary>
        /// How a part number read from a file compares with the part number of a device.
        /// </summary>
        public enum PartNumberCompatibleState
        {
            /// <summary>No device was compared.</summary>
            None,
            /// <summary>The part numbers are equal.</summary>
            Match,
            /// <summary>The part numbers differ only where the device's mask lets them.</summary>
            Compatible,
            /// <summary>The part numbers differ where the device's mask does not let them.</summary>
            InCompatibleNotAllowed
        }

        #endregion Enums

        #region Events

        /// <summary>
        /// Raised by <see cref="NotifyPropertyChanged"/>.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Runs actions on the UI thread. Resolved from the service locator on first use, as are
        /// the other services below, so a service can be made before all of them are registered.
        /// </summary>
        protected IUIThreadInvoker Invoker
        {
            get { return this.invoker ?? (this.invoker = this.ServiceLocatorInstance<IUIThreadInvoker>()); }
        }

        /// <summary>
        /// The event aggregator.
        /// </summary>
        protected IEventAggregator EventAggregator
        {
            get { return this.eventAggregator ?? (this.eventAggregator = this.ServiceLocatorInstance<IEventAggregator>()); }
        }

        /// <summary>
        /// The localized texts.
        /// </summary>
        protected IResourceManager ResourceManager
        {
            get { return this.resourceManager ?? (this.resourceManager = this.ServiceLocatorInstance<IResourceManager>()); }
        }

        /// <summary>
        /// The logger.
        /// </summary>
        protected ILoggerFacade Logger
        {
            get { return this.logger ?? (this.logger = this.ServiceLocatorInstance<ILoggerFacade>()); }
        }

        /// <summary>
        /// The container, handed to the view models a service makes.
        /// </summary>
        protected IUnityContainer Container
        {
            get { return this.container ?? (this.container = this.ServiceLocatorInstance<IUnityContainer>()); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets an instance of the requested service from the service locator.
        /// </summary>
        /// <typeparam name="T">The service type</typeparam>
        /// <returns>The service instance</returns>
        protected virtual T ServiceLocatorInstance<T>() where T : class
        {
            return ServiceLocator.Current.GetInstance<T>();
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the named property.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Compares a part number read from a file with a device's part number. The mask is laid
        /// out like the device's part number; a position where it holds 'x' or 'X' may differ,
        /// every other position must be equal. A null or empty mask lets no position differ.
        /// </summary>
        /// <param name="partNumber">The device's part number.</param>
        /// <param name="partNumberMask">The device's part number mask.</param>
        /// <param name="filePartNumber">The part number read from the file.</param>
        /// <returns>Match when equal, Compatible when they differ only where the mask lets them,
        /// otherwise InCompatibleNotAllowed.</returns>
        protected PartNumberCompatibleState PartNumberCompatible(string partNumber, string partNumberMask, string filePartNumber)
        {
            if (string.Equals(partNumber, filePartNumber))
            {
                return PartNumberCompatibleState.Match;
            }
            if (partNumber == null || filePartNumber == null || partNumber.Length != filePartNumber.Length)
            {
                return PartNumberCompatibleState.InCompatibleNotAllowed;
            }
            for (int i = 0; i < partNumber.Length; i++)
            {
                bool mayDiffer = partNumberMask != null && i < partNumberMask.Length && char.ToUpperInvariant(partNumberMask[i]) == 'X';
                if (!mayDiffer && partNumber[i] != filePartNumber[i])
                {
                    return PartNumberCompatibleState.InCompatibleNotAllowed;
                }
            }
            return PartNumberCompatibleState.Compatible;
        }

        /// <summary>
        /// Starts the timer; when it elapses it is stopped and <see cref="TimerElapsed()"/> runs on
        /// the UI thread. The timer is not closed, so it can be started again.
        /// </summary>
        /// <param name="requestedTimer">The timer.</param>
        protected void StartTimer(Timer requestedTimer)
        {
            if (requestedTimer == null)
            {
                throw new ArgumentNullException("requestedTimer");
            }
            // Removing first keeps a restarted timer from calling the handler twice.
            requestedTimer.Elapsed -= this.TimerElapsed;
            requestedTimer.Elapsed += this.TimerElapsed;
            requestedTimer.Start();
        }

        /// <summary>
        /// Stops the timer and detaches it from <see cref="TimerElapsed()"/>.
        /// </summary>
        /// <param name="requestedTimer">The timer.</param>
        protected void StopTimer(Timer requestedTimer)
        {
            if (requestedTimer == null)
            {
                throw new ArgumentNullException("requestedTimer");
            }
            requestedTimer.Elapsed -= this.TimerElapsed;
            requestedTimer.Stop();
        }

        /// <summary>
        /// Called on the UI thread when a timer started by <see cref="StartTimer"/> elapses. The
        /// base writes a log entry; a service that starts a timer overrides this.
        /// </summary>
        protected virtual void TimerElapsed()
        {
            this.Logger.Log(string.Format("{0} timer elapsed", this.GetType().Name), Category.Info, Priority.None);
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed arrives on a worker thread; the timer is stopped here and the work is
            // handed to the UI thread.
            this.StopTimer((Timer)sender);
            this.Invoker.Invoke(() => this.TimerElapsed());
        }

        #endregion Methods
    }
}
