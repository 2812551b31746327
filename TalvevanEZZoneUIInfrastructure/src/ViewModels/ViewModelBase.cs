#region Using Directives

using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.ViewModel;
using Unity;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Timers;
using System.Windows.Input;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.UI.Infrastructure.Events;
using Talvevan.EZZone.UI.Infrastructure.Services;
using Talvevan.EZZone.UI.Infrastructure.Utility;
using CommonServiceLocator;
using System.Threading;
using Timer = System.Timers.Timer;

#endregion

namespace Talvevan.EZZone.UI.Infrastructure.ViewModels
{
    /// <summary>
    /// Base class for view models
    /// </summary>
    public abstract class ViewModelBase : NotificationObject, IActiveAware
    {
        #region Variables

        protected readonly IEventAggregator EventAggregator;
        protected readonly IUIThreadInvoker Invoker;
        protected readonly ILoggerFacade Logger;
        protected readonly IResourceManager ResourceManager;

        // View Model state
        private string title;
        private string description;
        private string message;
        private string confirmationMessage;
        private bool isSelected;

        private bool okButtonVisible;
        private bool finishButtonVisible;
        private bool revertButtonVisible;
        private bool continueButtonVisible;
        private bool cancelButtonVisible;
        private bool closeButtonVisible;

        private bool isOkEnabled;
        private bool isFinishEnabled;
        private bool isRevertEnabled;
        private bool isContinueEnabled;
        private bool isCancelEnabled;
        private bool isCloseEnabled;

        private DataState dataState;
        private ErrorState errorState;

        protected AutoResetEvent loadingWaitHandle;

        // Commands
        private ICommand okCommand;
        private ICommand finishCommand;
        private ICommand revertCommand;
        private ICommand continueCommand;
        protected ICommand cancelCommand;
        private ICommand closeCommand;
        private ICommand helpMeCommand;

        // IActive
        private bool _active;
        event EventHandler _isActiveChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container"></param>
        protected ViewModelBase(IUnityContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            Container = container;

            // These services come from ServiceLocator.Current, not from the container argument.
            // The locator must be set up before any view model is built, and an unresolved service
            // throws here.
            Logger = ServiceLocatorInstance<ILoggerFacade>();
            Invoker = ServiceLocatorInstance<IUIThreadInvoker>();
            EventAggregator = ServiceLocatorInstance<IEventAggregator>();
            ResourceManager = ServiceLocatorInstance<IResourceManager>();

            // Starts unsignalled. Each Set releases exactly one waiter, then the handle resets
            // itself.
            loadingWaitHandle = new AutoResetEvent(false);

            // Title, Message and ConfirmationMessage start empty rather than null.
            title = string.Empty;
            message = string.Empty;
            confirmationMessage = string.Empty;
            dataState = DataState.None;
            errorState = ErrorState.None;

            // Every dialog button starts hidden and disabled, so a derived class shows only the
            // buttons it turns on. These setters raise PropertyChanged, but nothing is listening
            // yet.
            OKButtonVisible = false;
            FinishButtonVisible = false;
            RevertButtonVisible = false;
            ContinueButtonVisible = false;
            CancelButtonVisible = false;
            CloseButtonVisible = false;

            IsOkEnabled = false;
            IsFinishEnabled = false;
            IsRevertEnabled = false;
            IsContinueEnabled = false;
            IsCloseEnabled = false;
            IsCloseEnabled = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Container
        /// </summary>
        public IUnityContainer Container
        {
            get;
            protected set;
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get { return description; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged. The
            // other setters in this class follow the same pattern.
            set
            {
                description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// Title
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Message
        /// </summary>
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        /// <summary>
        /// ConfirmationMessage
        /// </summary>
        public string ConfirmationMessage
        {
            get { return confirmationMessage; }
            set
            {
                confirmationMessage = value;
                RaisePropertyChanged(() => ConfirmationMessage);
            }
        }

        /// <summary>
        /// DataState
        /// </summary>
        public DataState DataState
        {
            get { return dataState; }
            set
            {
                dataState = value;
                RaisePropertyChanged(() => DataState);
            }
        }

        /// <summary>
        /// ErrorState
        /// </summary>
        public ErrorState ErrorState
        {
            get { return errorState; }
            set
            {
                errorState = value;
                RaisePropertyChanged(() => ErrorState);
            }
        }

        /// <summary>
        /// Used to disable the security repeater when the VS debugger is attached
        /// </summary>
        public bool IsDebugMode
        {
            // Read live on every get and never announced through PropertyChanged. A binding
            // therefore sees the debugger state from when it last evaluated.
            get { return System.Diagnostics.Debugger.IsAttached; }
        }

        /// <summary>
        /// Whether this item is selected
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Is the OK button visible
        /// </summary>
        public bool OKButtonVisible
        {
            get { return okButtonVisible; }
            set
            {
                okButtonVisible = value;
                RaisePropertyChanged(() => OKButtonVisible);
            }
        }

        /// <summary>
        /// Is the finish button visible
        /// </summary>
        public bool FinishButtonVisible
        {
            get { return finishButtonVisible; }
            set
            {
                finishButtonVisible = value;
                RaisePropertyChanged(() => FinishButtonVisible);
            }
        }

        /// <summary>
        /// Is the revert button visible
        /// </summary>
        public bool RevertButtonVisible
        {
            get { return revertButtonVisible; }
            set
            {
                revertButtonVisible = value;
                RaisePropertyChanged(() => RevertButtonVisible);
            }
        }

        /// <summary>
        /// Is the continue button visible
        /// </summary>
        public bool ContinueButtonVisible
        {
            get { return continueButtonVisible; }
            set
            {
                continueButtonVisible = value;
                RaisePropertyChanged(() => ContinueButtonVisible);
            }
        }

        /// <summary>
        /// Is the cancel button visible
        /// </summary>
        public bool CancelButtonVisible
        {
            get { return cancelButtonVisible; }
            set
            {
                cancelButtonVisible = value;
                RaisePropertyChanged(() => CancelButtonVisible);
            }
        }

        /// <summary>
        /// Is the close button visible
        /// </summary>
        public bool CloseButtonVisible
        {
            get { return closeButtonVisible; }
            set
            {
                closeButtonVisible = value;
                RaisePropertyChanged(() => CloseButtonVisible);
            }
        }

        /// <summary>
        /// Is the OK button enabled
        /// </summary>
        public bool IsOkEnabled
        {
            get { return isOkEnabled; }
            set
            {
                isOkEnabled = value;
                RaisePropertyChanged(() => IsOkEnabled);
            }
        }

        /// <summary>
        /// Is the finish button enabled
        /// </summary>
        public bool IsFinishEnabled
        {
            get { return isFinishEnabled; }
            set
            {
                isFinishEnabled = value;
                RaisePropertyChanged(() => IsFinishEnabled);
            }
        }

        /// <summary>
        /// Is the revert button enabled
        /// </summary>
        public bool IsRevertEnabled
        {
            get { return isRevertEnabled; }
            set
            {
                isRevertEnabled = value;
                RaisePropertyChanged(() => IsRevertEnabled);
            }
        }

        /// <summary>
        /// Is the continue button enabled
        /// </summary>
        public bool IsContinueEnabled
        {
            get { return isContinueEnabled; }
            set
            {
                isContinueEnabled = value;
                RaisePropertyChanged(() => IsContinueEnabled);
            }
        }

        /// <summary>
        /// Is the cancel button enabled
        /// </summary>
        public bool IsCancelEnabled
        {
            get { return isCancelEnabled; }
            set
            {
                isCancelEnabled = value;
                RaisePropertyChanged(() => IsCancelEnabled);
            }
        }

        /// <summary>
        /// Is the close button enabled
        /// </summary>
        public bool IsCloseEnabled
        {
            get { return isCloseEnabled; }
            set
            {
                isCloseEnabled = value;

                // Making sure the GUI is aware of the change.
                RaisePropertyChanged(() => IsCloseEnabled);
            }
        }

        /// <summary>
        /// Gets the OK button text.
        /// </summary>
        /// <value>The OK button text.</value>
        public string OKButtonText
        {
            get
            {
                // Looked up on every read rather than cached. After a language change,
                // RefreshViewBindings makes the bindings fetch the new text.
                return ResourceManager.GetValue("eTEXT_OK");
            }
        }

        /// <summary>
        /// Gets the Finish button text.
        /// </summary>
        /// <value>The Finish button text.</value>
        public string FinishButtonText
        {
            get { return ResourceManager.GetValue("eTEXT_FINISH"); }
        }

        /// <summary>
        /// Gets the Revert button text.
        /// </summary>
        /// <value>The Revert button text.</value>
        public string RevertButtonText
        {
            get { return ResourceManager.GetValue("eTEXT_REVERT"); }
        }

        /// <summary>
        /// Gets the Continue button text.
        /// </summary>
        /// <value>The Continue button text.</value>
        public string ContinueButtonText
        {
            get { return ResourceManager.GetValue("eTEXT_CONTINUE"); }
        }

        /// <summary>
        /// Gets the Cancel button text.
        /// </summary>
        /// <value>The Cancel button text.</value>
        public string CancelButtonText
        {
            get { return ResourceManager.GetValue("eTEXT_CANCEL"); }
        }

        /// <summary>
        /// Gets the Close button text.
        /// </summary>
        /// <value>The Close button text.</value>
        public string CloseButtonText
        {
            get { return ResourceManager.GetValue("eTEXT_CLOSE"); }
        }

        /// <summary>
        /// Gets the Help button text.
        /// </summary>
        /// <value>The Help button text.</value>
        public string HelpButtonText
        {
            get { return ResourceManager.GetValue("eTEXT_HELP"); }
        }

        /// <summary>
        /// Command for the OK action
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                if (okCommand == null)
                {
                    // Created once on first read and reused afterwards. The base CanOK returns
                    // false, so OK cannot run until a derived class overrides CanOK.
                    okCommand = new DelegateCommand(OK, CanOK);
                }
                return okCommand;
            }
        }


        /// <summary>
        /// Action of the command
        /// </summary>
        public virtual void OK()
        {


        }

        /// <summary>
        /// Can the ok process be executed
        /// </summary>
        public bool OKable
        {
            // Computed on each read. Nothing raises PropertyChanged for it, so a binding will not
            // update when CanOK's answer changes.
            get { return CanOK(); }
        }

        /// <summary>
        /// Can the OK action be executed
        /// </summary>
        /// <returns>True if the OK action can be executed</returns>
        public virtual bool CanOK()
        {
            return false;
        }


        /// <summary>
        /// Command for the FInish action
        /// </summary>
        public ICommand FinishCommand
        {
            get
            {
                if (finishCommand == null)
                {
                    // The command parameter reaches Finish unchanged. CanFinish always returns
                    // true and is not virtual, so this command is always executable.
                    finishCommand = new DelegateCommand<object>(Finish, CanFinish);
                }
                return finishCommand;
            }
        }


        /// <summary>
        /// Action of the command
        /// </summary>
        /// <param name="parameter">parameter to pass in</param>
        protected virtual void Finish(object parameter)
        {
        }


        /// <summary>
        /// Can the finish action be executed
        /// </summary>
        /// <param name="passwordBoxes">Parameter to pass in</param>
        /// <returns>True if the finish action can be executed</returns>
        public bool CanFinish(object passwordBoxes)
        {
            return true;
        }

        /// <summary>
        /// Command for the revert action
        /// </summary>
        public ICommand RevertCommand
        {
            get
            {
                if (revertCommand == null)
                {
                    revertCommand = new DelegateCommand(Revert, CanRevert);
                }
                return revertCommand;
            }
        }

        /// <summary>
        /// Action of the command
        /// </summary>
        protected virtual void Revert()
        {
        }

        /// <summary>
        /// Can the revert action be executed
        /// </summary>
        /// <returns>true if the revert action can be executed</returns>
        public bool CanRevert()
        {
            // Always true and not virtual, so the revert command can always run.
            return true;
        }

        /// <summary>
        /// Command for the continue action
        /// </summary>
        public ICommand ContinueCommand
        {
            get
            {
                if (continueCommand == null)
                {
                    // Like OK, the continue command stays disabled until a derived class overrides
                    // CanContinue.
                    continueCommand = new DelegateCommand(ContinueMethod, CanContinue);
                }
                return continueCommand;
            }
        }

        /// <summary>
        /// Action of the command
        /// </summary>
        public virtual void ContinueMethod()
        {

        }

        /// <summary>
        /// Can the continue process be executed
        /// </summary>
        public bool Continueable
        {
            get { return CanContinue(); }
        }

        /// <summary>
        /// Can the continue action be executed
        /// </summary>
        /// <returns>True if the continue action can be exected</returns>
        public virtual bool CanContinue()
        {
            return false;
        }


        /// <summary>
        /// Command for the cancel action
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    // Also assigned directly by derived classes through the protected field.
                    // Whatever sits in the field when this getter first runs is the instance that
                    // gets kept.
                    cancelCommand = new DelegateCommand(Cancel, CanCancel);
                }
                return cancelCommand;
            }
        }

        /// <summary>
        /// Action of the command
        /// </summary>
        public virtual void Cancel()
        {
        }

        /// <summary>
        /// Can the cancel action be executed
        /// </summary>
        public bool Cancelable
        {
            get { return CanCancel(); }
        }

        /// <summary>
        /// Can the cancel action be executed
        /// </summary>
        /// <returns>True if the cancel action can be executed</returns>
        public virtual bool CanCancel()
        {
            return false;
        }

        /// <summary>
        /// Command for the Close action
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new DelegateCommand(Close, CanClose);
                }
                return closeCommand;
            }
        }

        /// <summary>
        /// Action of the command
        /// </summary>
        public virtual void Close()
        {
        }

        public virtual void Cleanup()
        {
        }

        /// <summary>
        /// Can the close action be executed
        /// </summary>
        public bool Closable
        {
            get { return CanClose(); }
        }

        /// <summary>
        /// Can the close action be executed
        /// </summary>
        /// <returns>True if the close action can be executed</returns>
        public virtual bool CanClose()
        {
            // The default false leaves CloseCommand disabled. A derived class must override this
            // for the close button to act.
            return false;
        }

        #region Help Me Command
        /// <summary>
        /// Command for the help me action
        /// </summary>
        public ICommand HelpMeCommand
        {
            get
            {
                if (helpMeCommand == null)
                {
                    // Has no can-execute check, so it is always executable. The command parameter
                    // arrives as a string.
                    helpMeCommand = new DelegateCommand<String>(HelpMe);
                }
                return helpMeCommand;
            }
        }

        /// <summary>
        /// Action of the command
        /// </summary>
        public virtual void HelpMe(String method)
        {
        }
        #endregion HelpMeCommand
        #endregion Properties

        #region Methods

        /// <summary>
        /// Get the components of the container
        /// </summary>
        /// <typeparam name="T">The type of the component</typeparam>
        /// <returns>The resulting component object</returns>
        protected virtual T ServiceLocatorInstance<T>()
            where T : class
        {
            // This runs from the base constructor. An override therefore executes before the
            // derived constructor's body, with the derived fields not yet assigned by that body.
            return ServiceLocator.Current.GetInstance<T>();
        }


        /// <summary>
        /// Force the views to refresh their contents
        /// </summary>
        public virtual void RefreshViewBindings()
        {
            // Force each of the controls on the view to repaint their content.  This needs to be done in the 
            // event the UI language has been changed.  The TextBlock culture not only affects the font, not
            // the content shown.
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Determines whether [can excecute update command].
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns><c>true</c> if [can excecute update command] [the specified device]; otherwise, <c>false</c>.</returns>
        protected bool CanExcecuteUpdateCommand(IDevice device)
        {
            // A null device always yields false. Write access is required here.
            bool result = false;

            if (device != null)
            {
                // Profile checks apply only when the device both supports security and has it
                // enabled. In every other case the change is allowed.
                if ((device.SupportsSecurity == true) && (device.SecurityEnabled == true))
                {
                    // Any one clause is enough. Admin always passes. A maintenance login or
                    // password-user login passes only if that profile has Write. The no-password
                    // profile applies only when neither of those logins is active.
                    if ((device.LoggedInAsAdmin == true) ||
                        ((device.LoggedInAsMaintenanceUser == true) && (device.MaintenanceUserProfileAccess == SecurityAccess.Write)) ||
                        ((device.LoggedInAsUser == true) && (device.UserWithPasswordProfileAccess == SecurityAccess.Write)) ||
                        ((device.LoggedInAsMaintenanceUser == false) &&
                        (device.LoggedInAsUser == false) &&
                        (device.UserWithOutPasswordProfileAccess == SecurityAccess.Write)))
                    {
                        // user is logged in
                        result = true;
                    }
                }
                else
                {
                    // security is not supported, so allow change
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether [can excecute read only command].
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns><c>true</c> if [can excecute read only command] [the specified device]; otherwise, <c>false</c>.</returns>
        protected bool CanExcecuteReadOnlyCommand(IDevice device)
        {
            // A null device always yields false. Read or Write access is enough here.
            bool result = false;

            if (device != null)
            {
                if ((device.SupportsSecurity == true) && (device.SecurityEnabled == true))
                {
                    // The first matching login decides. For example, a maintenance login whose
                    // profile has no access is refused, even if the password-user profile has
                    // Write.
                    if (device.LoggedInAsAdmin == true)
                    {
                        result = true;
                    }
                    else if (device.LoggedInAsMaintenanceUser == true)
                    {
                        if ((device.MaintenanceUserProfileAccess == SecurityAccess.Write) || (device.MaintenanceUserProfileAccess == SecurityAccess.Read))
                        {
                            // user is logged in
                            result = true;
                        }
                    }
                    else if (device.LoggedInAsUser == true)
                    {
                        if ((device.UserWithPasswordProfileAccess == SecurityAccess.Write) || (device.UserWithPasswordProfileAccess == SecurityAccess.Read))
                        {
                            // user is logged in
                            result = true;
                        }
                    }
                    else if ((device.LoggedInAsMaintenanceUser == false) &&
                                    (device.LoggedInAsUser == false))
                    {
                        if ((device.UserWithOutPasswordProfileAccess == SecurityAccess.Write) || (device.UserWithOutPasswordProfileAccess == SecurityAccess.Read))
                        {
                            // user is logged in
                            result = true;
                        }
                    }
                }
                else
                {
                    // security is not supported, so allow change
                    result = true;
                }
            }

            return result;
        }





        /// <summary>
         /// IsActive
         /// </summary>
        public bool IsActive
        {
            get { return _active; }
            set
            {
                // Every assignment raises IsActiveChanged, even when the value did not change, so
                // handlers may see repeats.
                if (_active != value)
                {
                    _active = value;
                }

                OnIsActiveChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// OnIsActiveChanged
        /// </summary>
        /// <param name="e"></param>
        protected void OnIsActiveChanged(EventArgs e)
        {
            // Handlers run synchronously on the thread that set IsActive.
            if (_isActiveChanged != null)
            {
                _isActiveChanged(this, e);
            }
        }

        /// <summary>
        /// Uses explicit accessors over a private delegate, so only this class can raise the event.
        /// </summary>
        public event EventHandler IsActiveChanged
        {
            add { _isActiveChanged += value; }
            remove { _isActiveChanged -= value; }
        }


        /// <summary>
        /// UpdateSystemName
        /// </summary>
        /// <param name="system"></param>
        public void UpdateSystemName(IEZSystem system)
        {
            // A system with no devices leaves Description unchanged.
            if (system.Devices.Count > 0)
            {
                // Requires the exact type. A subclass of OnlineEZSystem takes the else branch and
                // shows system.Description.
                if (system.GetType().Equals(typeof(OnlineEZSystem)))
                {
                    OnlineEZSystem onlineSystem = system as OnlineEZSystem;

                    // Case-sensitive substring test. COM is checked first, so a description
                    // containing both "COM" and "USB" gets the COM form. Example: device "Dev",
                    // port 3 gives "Dev (COM3)".
                    if (onlineSystem.Description.Contains("COM"))
                    {
                        this.Description = onlineSystem.Devices[0].Description + " (COM" + onlineSystem.CommsPort + ")";
                    }
                    else if (onlineSystem.Description.Contains("USB"))
                    {
                        // The shown USB number is the port plus one. Example: CommsPort 0 gives
                        // "Dev (USB1)".
                        int portOffset = Convert.ToInt32(onlineSystem.CommsPort) + 1;

                        this.Description = onlineSystem.Devices[0].Description + " (USB" + portOffset.ToString() + ")";
                    }
                    else
                    {
                        if (onlineSystem.Devices.Count > 0)
                        {
                            // including EtherNet(port) or 832 NIC (deviceaddress)
                            this.Description = onlineSystem.Devices[0].Description + " (" + onlineSystem.CommsPort + ")";
                        }
                    }
                }
                else
                {
                    // Systems that are not online show their own description with no port suffix.
                    this.Description = system.Description;
                }
            }
            
        }


        /// <summary>
        /// StartTimer
        /// </summary>
        /// <param name="requestedTimer"></param>
        protected void StartTimer(Timer requestedTimer)
        {
            if (requestedTimer == null)
            {
                throw new ArgumentNullException("Timer is null");
            }

            // Each Start adds TimerElapsed again. Starting a timer that is already subscribed
            // makes it fire the handler more than once.
            requestedTimer.Elapsed += TimerElapsed;
            requestedTimer.Start();
        }

        /// <summary>
        /// TimerElapsed overrides
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed can arrive on a worker thread. Only the timer is handled here; the real work
            // is marshalled to the UI thread below.
            Timer timer = sender as Timer;
            if (timer == null)
            {
                throw new ArgumentNullException("Elapsed Timer is null");
            }
            // Stopping first makes every timer one-shot. Because StopTimer also closes it, a timer
            // cannot be restarted and needs a new instance.
            StopTimer(timer);

            // Runs the parameterless override on the UI thread through the invoker, so overrides
            // may touch bound properties.
            Invoker.Invoke(() =>
            {
                this.TimerElapsed();
            });
        }

        /// <summary>
        /// StopTimer
        /// </summary>
        /// <param name="requestedTimer"></param>
        protected void StopTimer(Timer requestedTimer)
        {
            if (requestedTimer == null)
            {
                throw new ArgumentNullException("Timer is null");
            }
            // Unsubscribing a handler that was never added is a no-op, so this also works for
            // timers that were never started.
            requestedTimer.Elapsed -= TimerElapsed;
            requestedTimer.Stop();
            // Close disposes the timer.
            requestedTimer.Close();
        }

        /// <summary>
        /// TimerElapsed overrides
        /// </summary>
        protected virtual void TimerElapsed()
        {
        }

        #endregion
    }


}
