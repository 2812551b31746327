/*
 * Saves a connected controller system to an XML image file, writes such an image back into the
 * hardware, and exports, imports or duplicates single profiles. Each operation sets progress text
 * and pauses device subscription threads on the calling thread. It then runs the slow hardware and
 * file work as a chain of tasks, and the chain's last step restores state and publishes a
 * completion message. Imports run in two halves: a file is read and passed to
 * CheckSystemImageFormat, and a filtered SelectImportZoneDataEvent subscription resumes the flow
 * when a Receiving payload arrives. EZSystem, importFileName, CompletionMessage, the report list
 * and the feature counters hold the state of one operation at a time.
 */
namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Xml.Linq;

    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.Logging;

    using Talvevan.EZZone.Model;
    using Talvevan.EZZone.Model.FunctionBlocks;
    using Talvevan.EZZone.Model.Profiles;
    using Talvevan.EZZone.Model.Utility;
    using Talvevan.EZZone.UI.Infrastructure.Events;
    using Talvevan.EZZone.UI.Infrastructure.Utility;
    using Talvevan.EZZone.Watbus;

    /// <summary>
    /// Defines the <see cref="SystemImageService" />.
    /// </summary>
    public class SystemImageService : ServiceBase, ISystemImageService, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The CURRENT_FILE_VERSION.
        /// </summary>
        public const int CURRENT_FILE_VERSION = 3;

        /// <summary>
        /// The SYSTEM_EXPORT.
        /// </summary>
        public const string SYSTEM_EXPORT = "SYSTEM_EXPORT";

        /// <summary>
        /// The PROFILE_EXPORT.
        /// </summary>
        public const string PROFILE_EXPORT = "PROFILE_EXPORT";

        /// <summary>
        /// The SYSTEM_TIME_INTERVAL.
        /// </summary>
        private const int SYSTEM_TIME_INTERVAL = 150;

        /// <summary>
        /// The PROFILE_TIME_INTERVAL.
        /// </summary>
        private const int PROFILE_TIME_INTERVAL = 20;

        /// <summary>
        /// The REFRESH_RESET_TIMEOUT.
        /// </summary>
        private const int REFRESH_RESET_TIMEOUT = 2000;

        /// <summary>
        /// The FACTORY_DEFAULT_DURATION.
        /// </summary>
        private const int FACTORY_DEFAULT_DURATION = 10000;

        /// <summary>
        /// The EXPORT_SYSTEM_TITLE.
        /// </summary>
        private readonly string EXPORT_SYSTEM_TITLE;

        /// <summary>
        /// The LOAD_SYSTEM_TITLE.
        /// </summary>
        private readonly string LOAD_SYSTEM_TITLE;

        /// <summary>
        /// The EXPORT_PROFILE_TITLE.
        /// </summary>
        private readonly string EXPORT_PROFILE_TITLE;

        /// <summary>
        /// The IMPORT_PROFILE_TITLE.
        /// </summary>
        private readonly string IMPORT_PROFILE_TITLE;

        /// <summary>
        /// The DUPLICATE_PROFILE_TITLE.
        /// </summary>
        private readonly string DUPLICATE_PROFILE_TITLE;

        /// <summary>
        /// The FileService.
        /// </summary>
        private IFileService FileService;

        /// <summary>
        /// The ModelService.
        /// </summary>
        private IModelService ModelService;

        /// <summary>
        /// The XmlService.
        /// </summary>
        private IXmlService XmlService;

        /// <summary>
        /// The classesToIgnore.
        /// </summary>
        private List<int> classesToIgnore;

        /// <summary>
        /// The progressBarTimer.
        /// </summary>
        private System.Timers.Timer progressBarTimer;

        /// <summary>
        /// The loadWaitHandle.
        /// </summary>
        private AutoResetEvent loadWaitHandle;

        /// <summary>
        /// The profileLoadWaitHandle.
        /// </summary>
        private AutoResetEvent profileLoadWaitHandle;

        /// <summary>
        /// The profileWriteWaitHandle.
        /// </summary>
        private AutoResetEvent profileWriteWaitHandle;

        /// <summary>
        /// The importFileName.
        /// </summary>
        private string importFileName;

        /// <summary>
        /// The exportOrImportInProgress.
        /// </summary>
        private bool exportOrImportInProgress;

        /// <summary>
        /// The warningMessagesOnImport.
        /// </summary>
        private ObservableCollection<string> warningMessagesOnImport;

        /// <summary>
        /// The updatedMemberValues.
        /// </summary>
        private List<ImportValues> updatedMemberValues;

        /// <summary>
        /// The progressTitle.
        /// </summary>
        private string progressTitle;

        /// <summary>
        /// The progressLabel.
        /// </summary>
        private string progressLabel;

        /// <summary>
        /// The progressLabelLock.
        /// </summary>
        private object progressLabelLock;

        /// <summary>
        /// The progressLevel.
        /// </summary>
        private int progressLevel;

        /// <summary>
        /// The progressLevelLock.
        /// </summary>
        private object progressLevelLock;

        /// <summary>
        /// The totalFeaturesToLoad.
        /// </summary>
        private int totalFeaturesToLoad;

        /// <summary>
        /// The totalFeaturesLoaded.
        /// </summary>
        private int totalFeaturesLoaded;

        /// <summary>
        /// The featuresLoadLock.
        /// </summary>
        private object featuresLoadLock;

        /// <summary>
        /// The stopWatch.
        /// </summary>
        private Stopwatch stopWatch;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the EZSystem
        /// </summary>
        private IEZSystem EZSystem
        {
            // Holds the system the current operation works on. Each public entry point sets it,
            // and the completion, failure and most cancel paths set it back to null, so it only
            // has meaning while an operation is running.
            get; set;
        }

        /// <summary>
        /// Gets or sets the WorkingXDocument
        /// </summary>
        public XDocument WorkingXDocument
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether ExportOrImportInProgress
        /// </summary>
        public bool ExportOrImportInProgress
        {
            get
            {
                return exportOrImportInProgress;
            }

            set
            {
                // Setting true prepares the UI for a long operation and setting false undoes it.
                // XmlService_PropertyChanged, HandleFaultedTask and ExportSerializedObjectToFile
                // also drive this flag, so every start and stop goes through this setter.
                exportOrImportInProgress = value;
                // While the operation runs, function blocks placed on the canvas and their
                // producers are marked not in use. The false branch below marks them in use again.
                if (exportOrImportInProgress == true)
                {
                    if (EZSystem != null)
                    {
                        foreach (IDevice device in this.EZSystem.Devices)
                        {
                            foreach (IFunctionBlock functionblock in device.FunctionBlocks)
                            {
                                if (functionblock.OnCanvas)
                                {
                                    functionblock.FunctionBlocksInUse = false;
                                    foreach (Producer producer in functionblock.Producers)
                                    {
                                        producer.FunctionBlocksInUse = false;
                                    }
                                }
                            }
                        }
                    }

                    // Each true assignment attaches one Elapsed handler and each false assignment
                    // removes one, so true and false are expected to alternate. The attached
                    // UpdateProgressBar then animates ProgressLevel on timer threads.
                    this.progressBarTimer.Elapsed += new ElapsedEventHandler(this.UpdateProgressBar);
                    this.progressBarTimer.Start();
                    var progressBarPayload = new ProgressBarPayload(ProgressBarState.Load, this.ProgressTitle);
                    this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<ProgressBarEvent>().Publish(progressBarPayload); });
                    // Because of this return, the status, menu and ContinueImport unsubscribe
                    // steps below run only when the flag is cleared, never when it is set.
                    return;
                }
                else
                {
                    // A newly created delegate can still remove the handler, because delegates to
                    // the same instance method compare equal.
                    this.progressBarTimer.Elapsed -= new ElapsedEventHandler(this.UpdateProgressBar);
                    this.progressBarTimer.Stop();
                    // The level is reset after the timer stops, so the next operation starts the
                    // bar from zero.
                    this.ProgressLevel = 0;
                    var progressBarPayload = new ProgressBarPayload(ProgressBarState.Unload, this.ProgressTitle);
                    this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<ProgressBarEvent>().Publish(progressBarPayload); });
                }

                // When an operation ends, listeners are told that the system status and the zone
                // menu may have changed. Any ContinueImport subscription left from a confirmation
                // prompt is also removed, so a later message completion cannot restart an import.
                this.EventAggregator.GetEvent<SystemStatusChangedEvent>().Publish(true);
                this.EventAggregator.GetEvent<ZoneMenuUpdateEvent>().Publish(null);
                this.EventAggregator.GetEvent<MessageCompletionEvent>().Unsubscribe(this.ContinueImport);
                if (EZSystem != null)
                {
                    foreach (IDevice device in this.EZSystem.Devices)
                    {
                        foreach (IFunctionBlock functionblock in device.FunctionBlocks)
                        {
                            if (functionblock.OnCanvas)
                            {
                                functionblock.FunctionBlocksInUse = true;
                                foreach (Producer producer in functionblock.Producers)
                                {
                                    producer.FunctionBlocksInUse = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the ProgressTitle
        /// </summary>
        public string ProgressTitle
        {
            get
            {
                return progressTitle;
            }

            // Only this class sets the title. The completion methods clear it back to empty.
            private set
            {
                this.progressTitle = value;
                this.NotifyPropertyChanged("ProgressTitle");
            }
        }

        /// <summary>
        /// Gets the ProgressLabel
        /// </summary>
        public string ProgressLabel
        {
            get
            {
                return progressLabel;
            }
            // The lock guards only the field write. The label is set from task threads and from
            // the XmlService handler, and the change notification is raised outside the lock.
            private set
            {
                lock (this.progressLabelLock)
                {
                    this.progressLabel = value;
                }

                this.NotifyPropertyChanged("ProgressLabel");
            }
        }

        /// <summary>
        /// Gets the ProgressLevel
        /// </summary>
        public int ProgressLevel
        {
            get
            {
                return this.progressLevel;
            }

            // Written by the timer thread in UpdateProgressBar and by the setter of
            // ExportOrImportInProgress. The value stays in the range 0 to 100.
            private set
            {
                lock (this.progressLevelLock)
                {
                    this.progressLevel = value;
                }

                this.NotifyPropertyChanged("ProgressLevel");
            }
        }

        /// <summary>
        /// Gets the CompletionMessage
        /// </summary>
        public string CompletionMessage
        {
            // Collects one line per kind of failure during an import or duplication. The
            // completion methods show an error message instead of the success message whenever it
            // is not empty.
            get; private set;
        }

        /// <summary>
        /// Gets or sets the TotalFeaturesLoaded
        /// </summary>
        private int TotalFeaturesLoaded
        {
            // Counts items handled in the current pass, next to totalFeaturesToLoad. The loops
            // increment it for written, skipped and failed items alike.
            get
            {
                return this.totalFeaturesLoaded;
            }

            // Only the assignment itself is done under featuresLoadLock.
            set
            {
                lock (this.featuresLoadLock)
                {
                    this.totalFeaturesLoaded = value;
                }
            }
        }

        #endregion

        #region Publics

        /// <summary>
        /// Constructors
        /// </summary>
        public SystemImageService()
            : base()
        {
            // Collaborators come from the service locator. The file service is requested as the
            // concrete FileService type, the other two by interface.
            this.FileService = ServiceLocatorInstance<FileService>();
            this.ModelService = ServiceLocatorInstance<IModelService>();
            this.XmlService = ServiceLocatorInstance<IXmlService>();
            // XmlService reports its own progress and completion text through PropertyChanged. The
            // handler copies that text onto this service's properties, so one source feeds the
            // progress bar.
            this.XmlService.PropertyChanged += this.XmlService_PropertyChanged;
            // LoadSystemDevices, LoadAllMembers, CheckAllAttributes and the configuration write
            // loop share this ignore list. They skip these class IDs, or accept their failures
            // without a message.
            this.classesToIgnore = DeviceClassIDs.CLASSES_TO_IGNORE;
            // The timer starts with the system interval of 150 ms. Each operation sets its own
            // Interval before or while it raises ExportOrImportInProgress.
            this.progressBarTimer = new System.Timers.Timer(SYSTEM_TIME_INTERVAL);
            this.EZSystem = null;
            this.importFileName = null;
            this.loadWaitHandle = new AutoResetEvent(false);
            this.profileLoadWaitHandle = new AutoResetEvent(false);
            this.profileWriteWaitHandle = new AutoResetEvent(false);
            this.exportOrImportInProgress = false;
            this.CompletionMessage = string.Empty;
            this.updatedMemberValues = new List<ImportValues>();
            this.warningMessagesOnImport = new ObservableCollection<string>();
            this.progressTitle = string.Empty;
            this.progressLabel = string.Empty;
            this.progressLabelLock = new object();
            this.progressLevel = 0;
            this.progressLevelLock = new object();
            this.totalFeaturesToLoad = 0;
            this.totalFeaturesLoaded = 0;
            this.featuresLoadLock = new object();
            this.stopWatch = new Stopwatch();
            // The progress titles are looked up once here. Each is later combined with a system,
            // file or profile name.
            this.EXPORT_SYSTEM_TITLE = this.ResourceManager.GetValue("eTEXT_SAVE_SYSTEM_TITLE");
            this.LOAD_SYSTEM_TITLE = this.ResourceManager.GetValue("eTEXT_LOAD_SYSTEM_TITLE");
            this.EXPORT_PROFILE_TITLE = this.ResourceManager.GetValue("eTEXT_EXPORT_PROFILE_TITLE");
            this.IMPORT_PROFILE_TITLE = this.ResourceManager.GetValue("eTEXT_IMPORT_PROFILE_TITLE");
            this.DUPLICATE_PROFILE_TITLE = this.ResourceManager.GetValue("eTEXT_DUPLICATE_PROFILE_TITLE");
        }

        /// <summary>
        /// Decides whether an import document can go straight to its continuation or needs the user
        /// to choose a zone first, and publishes a SelectImportZoneDataEvent to match. A Receiving
        /// payload reaches the filtered subscription set up by ImportSystemImage or ImportProfile.
        /// A Sending payload opens the zone selection view with the document instead. The type
        /// argument selects the payload's contents, and device is only carried for profile imports.
        /// </summary>
        public void CheckSystemImageFormat(SelectImportZoneDataPayloadType type, XDocument xDocument, IDevice device)
        {
            XDocument xDoc = xDocument;
            bool needZone = false;
            bool offlineSystemExist = false;
            // A document that contains any Config element is converted by XmlService into this
            // service's format before anything else happens.
            bool isFringeCase = xDoc.Descendants("Config").Any();

            if (isFringeCase)
            {
                xDoc = this.XmlService.ConvertConfiguratorXDocument(xDoc);
                // With the flag cleared after conversion, needZone is the only thing that can stop
                // the direct Receiving publish at the end.
                isFringeCase = false;
                if (this.ModelService.OfflineSystems.Count > 0)
                {
                    foreach (OfflineEZSystem offlineSys in this.ModelService.OfflineSystems)
                    {
                        // If an offline system's Description appears in the import path, that
                        // system's already loaded document replaces the converted one. When
                        // several offline systems match, the last one wins.
                        if (FileService.ImportFilePath.Contains(offlineSys.Description))
                        {
                            offlineSystemExist = true;
                            this.ModelService.LoadedOfflineSystems.TryGetValue(offlineSys.Description, out xDoc);
                        }
                    }
                }

                if (!offlineSystemExist)
                {
                    // The converter's NeedZoneFromUser flag decides whether the user must pick a
                    // zone. In that case the selection view is loaded and given the document, and
                    // this method sends no Receiving payload.
                    needZone = this.XmlService.NeedZoneFromUser;
                    if (needZone)
                    {
                        this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<SelectImportZoneEvent>().Publish(SelectImportZoneState.Load); });
                        SelectImportZoneDataPayload selectImportZoneDataPayload;
                        // The Sending payload carries only what the chosen import needs: the
                        // document alone for an offline system, the current system as well for a
                        // system import, and the target device as well for a profile import. Any
                        // other type value publishes nothing here.
                        switch (type)
                        {
                            case SelectImportZoneDataPayloadType.OfflineSystem:
                                selectImportZoneDataPayload = new SelectImportZoneDataPayload(
                                        SelectImportZoneDataState.Sending,
                                        SelectImportZoneDataPayloadType.OfflineSystem,
                                        xDoc);
                                this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<SelectImportZoneDataEvent>().Publish(selectImportZoneDataPayload); });
                                break;
                            case SelectImportZoneDataPayloadType.System_Import:
                                selectImportZoneDataPayload = new SelectImportZoneDataPayload(
                                        SelectImportZoneDataState.Sending,
                                        SelectImportZoneDataPayloadType.System_Import,
                                        xDoc,
                                        this.EZSystem);
                                this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<SelectImportZoneDataEvent>().Publish(selectImportZoneDataPayload); });
                                break;
                            case SelectImportZoneDataPayloadType.Profile_Import:
                                selectImportZoneDataPayload = new SelectImportZoneDataPayload(
                                        SelectImportZoneDataState.Sending,
                                        SelectImportZoneDataPayloadType.Profile_Import,
                                        xDoc,
                                        this.EZSystem,
                                        device);
                                this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<SelectImportZoneDataEvent>().Publish(selectImportZoneDataPayload); });
                                break;
                        }
                    }
                }
            }

            // Example: a plain system image with no Config element skips the block above. This
            // line then publishes Receiving with the file's own document, and the System_Import
            // subscriber continues at once.
            if (!isFringeCase && !needZone)
            {
                SelectImportZoneDataPayload selectImportZoneDataPayload = new SelectImportZoneDataPayload(
                                                                                    SelectImportZoneDataState.Receiving,
                                                                                    type,
                                                                                    xDoc,
                                                                                    this.EZSystem,
                                                                                    device);
                this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<SelectImportZoneDataEvent>().Publish(selectImportZoneDataPayload); });
            }
        }

        /// <summary>
        /// Method to export system image
        /// </summary>
        /// <param name="systemToExport">systemToExport</param>
        /// <param name="useExistingFile">useExistingFile</param>
        public void ExportSystemImage(IEZSystem systemToExport, bool useExistingFile)
        {
            // The export runs in three chained task stages: read every feature from the devices,
            // serialize the system to XML, then write the file. If a stage faults, it reports
            // through HandleFaultedTask, and the later stages, which use OnlyOnRanToCompletion,
            // are cancelled instead of run.
            if (systemToExport == null)
            {
                throw new ArgumentNullException(nameof(systemToExport));
            }

            // Stored so that the task continuations and ExportSystemComleted work on the same
            // system.
            this.EZSystem = systemToExport;

            // With useExistingFile true, the system's ExportFileLocation is used as it stands.
            // Otherwise the file service is asked for a location, and a false answer stops the
            // export before any progress or device state is touched.
            if (!useExistingFile)
            {
                bool saveFile = this.FileService.ExportSystemFileLocation(this.EZSystem, useExistingFile);
                if (!saveFile)
                {
                    return;
                }
            }

            // The cast in the title requires the system to be an OnlineEZSystem here. The label
            // names the preparation step until LoadAllMembers replaces it for each device.
            this.ProgressTitle = string.Format("{0}: '{1}'", this.EXPORT_SYSTEM_TITLE, this.EZSystem.Description + " (" + ((OnlineEZSystem)this.EZSystem).CommsPort + ")");
            this.ProgressLabel = this.ResourceManager.GetValue("eTEXT_PREP_SYSTEM_IMAGE");
            this.progressBarTimer.Interval = SYSTEM_TIME_INTERVAL;
            this.CompletionMessage = string.Empty;
            // Raising the flag starts the progress timer and publishes the progress bar load
            // event, so the interval and title must be set before it.
            this.ExportOrImportInProgress = true;
            this.TotalFeaturesLoaded = 0;

            // Subscription threads are paused so background polling cannot interleave with the
            // full read, and the profile detail view is unloaded for each device.
            // ExportSystemComleted resumes the threads.
            foreach (IDevice device in this.EZSystem.Devices)
            {
                device.PauseSubscriptionThread = true;
                ProfileEventPayload profileUnloadEventPayload = new ProfileEventPayload(ProfileEventState.Unload, this.EZSystem, device);
                this.EventAggregator.GetEvent<ProfileDetailEvent>().Publish(profileUnloadEventPayload);
            }

            Task exportSystemTask = null;
            try
            {
                // The task is created unstarted so that every continuation can be attached before
                // it begins.
                exportSystemTask = new Task(() => 
                {
                    this.LoadSystemDevices(this.EZSystem.Devices.ToList());
                });

                exportSystemTask.ContinueWith(
                    antExportSystemTask => HandleFaultedTask(this.ResourceManager.GetValue("eTEXT_ERROR_SAVING_SYSTEM_IMAGE"), antExportSystemTask.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
                // Serialization uses the member values that LoadSystemDevices has just read into
                // the model.
                Task<XDocument> serializeTask = exportSystemTask.ContinueWith(
                    (antExportSystemTask) =>
                    {
                        XDocument serializedSystem = this.XmlService.CreateSerializedSystem(this.EZSystem);
                        return serializedSystem;
                    },
                    TaskContinuationOptions.OnlyOnRanToCompletion);

                serializeTask.ContinueWith(
                    antSerializeTask => HandleFaultedTask(this.ResourceManager.GetValue("eTEXT_ERROR_SAVING_SYSTEM_IMAGE"), antSerializeTask.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
                Task<bool> exportFileTask = serializeTask.ContinueWith(
                    (antSerializeTask) =>
                    {
                        // The target path is read from the system's ExportFileLocation at this
                        // point, after the earlier stages have finished.
                        bool saved = this.ExportSerializedObjectToFile(antSerializeTask.Result, this.EZSystem.ExportFileLocation);
                        return saved;
                    },
                    TaskContinuationOptions.OnlyOnRanToCompletion);

                exportFileTask.ContinueWith(
                    antExportFileTask => this.HandleFaultedTask(this.ResourceManager.GetValue("eTEXT_ERROR_SAVING_SYSTEM_IMAGE"), antExportFileTask.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
                // The completion step runs even when the write returned false, and reports success
                // or failure from that value.
                exportFileTask.ContinueWith(
                    antExportFileTask => this.ExportSystemComleted(antExportFileTask.Result),
                    TaskContinuationOptions.OnlyOnRanToCompletion);

                // Only the first task is started. Each continuation runs when its antecedent
                // finishes.
                exportSystemTask.Start();
            }
            catch (AggregateException ae)
            {
                // Undoes the setup done above: clears the in-progress state, resumes the paused
                // devices, logs the exceptions and shows the save error.
                this.ExportOrImportInProgress = false;
                foreach (IDevice oDevice in this.EZSystem.Devices)
                {
                    oDevice.PauseSubscriptionThread = false;
                }

                ae.Flatten().InnerExceptions.ToList().ForEach(fe =>
                this.Logger.Log(ae.ToString(), Category.Exception, Priority.High));
                MessagePayload messagePayload = new MessagePayload(
                                                    MessageState.Load,
                                                    MessageType.Error,
                                                    this.ResourceManager.GetValue("eTEXT_ERROR"),
                                                    this.ResourceManager.GetValue("eTEXT_ERROR_SAVING_SYSTEM_IMAGE"));
                this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
            }
        }

        /// <summary>
        /// Method to export system image completed
        /// </summary>
        /// <param name="saved">Whether the file was written.</param>
        private void ExportSystemComleted(bool saved)
        {
            // Runs on a continuation thread after the file stage. It releases the devices, drops
            // the system and re-enables saving, then shows a message chosen by saved. For example,
            // saved false gives an error titled with eTEXT_ERROR.
            this.ExportOrImportInProgress = false;
            foreach (IDevice oDevice in this.EZSystem.Devices)
            {
                oDevice.PauseSubscriptionThread = false;
            }

            this.EZSystem = null;
            this.ProgressTitle = string.Empty;
            this.ProgressLabel = string.Empty;
            this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<SaveEnabledEvent>().Publish(true); });
            MessagePayload messagePayload = new MessagePayload(
                                                    MessageState.Load,
                                                    saved ? MessageType.Information : MessageType.Error,
                                                    this.ResourceManager.GetValue(saved ? "eTEXT_COMPLETED_NORMAL" : "eTEXT_ERROR"),
                                                    this.ResourceManager.GetValue(saved ? "eTEXT_SYSTEM_IMAGE_SAVED" : "eTEXT_ERROR_SAVING_SYSTEM_IMAGE"));
            this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
        }

        /// <summary>
        /// The ImportSystemImage
        /// </summary>
        /// <param name="targetSystem">The targetSystem<see cref="IEZSystem"/></param>
        /// <param name="fileName">The fileName<see cref="string"/></param>
        public void ImportSystemImage(IEZSystem targetSystem, string fileName = "")
        {
            // Starts a system image import. It finds the file, subscribes the continuation, reads
            // the file and passes it to CheckSystemImageFormat. The hardware write happens later,
            // in ContinueImportSystemImage and the private ImportSystemImage.
            if (targetSystem == null)
            {
                throw new ArgumentNullException("system");
            }

            this.EZSystem = targetSystem;
            // A file name passed by the caller replaces any stored one. Otherwise the file service
            // is asked, and an empty answer cancels the import and clears the stored state.
            if (!string.IsNullOrEmpty(fileName))
            {
                this.importFileName = fileName;
            }

            if (string.IsNullOrEmpty(this.importFileName))
            {
                this.importFileName = this.FileService.ExportSystemFileLocation();
            }

            if (string.IsNullOrEmpty(this.importFileName))
            {
                this.EZSystem = null;
                this.importFileName = null;
                return;
            }

            try
            {
                // The subscription must exist before CheckSystemImageFormat runs, because that
                // call may publish the Receiving payload directly. The filter ignores Sending
                // payloads, so the request to open zone selection does not trigger the
                // continuation.
                this.Invoker.Invoke(() =>
                {
                    this.EventAggregator.GetEvent<SelectImportZoneDataEvent>().Subscribe(this.ContinueImportSystemImage, ThreadOption.UIThread, false, (SelectImportZoneDataPayload payload) =>
                    {
                        if (payload.State == SelectImportZoneDataState.Receiving)
                        {
                            return true;
                        }

                        return false;
                    });
                });
                // Reading or checking the file may throw. The catch below then removes the
                // subscription, so a later payload cannot resume this abandoned import.
                XDocument xDoc = this.FileService.GetConfigFromFile(this.importFileName);
                this.CheckSystemImageFormat(SelectImportZoneDataPayloadType.System_Import, xDoc, null);
            }
            catch (Exception e)
            {
                this.EZSystem = null;
                this.importFileName = null;
                string message = "Unable to get configuration from file";
                this.Logger.Log(message + e.ToString(), Category.Exception, Priority.High);
                MessagePayload messagePayload = new MessagePayload(
                                                        MessageState.Load,
                                                        MessageType.Error,
                                                        this.ResourceManager.GetValue("eTEXT_ERROR"),
                                                        this.ResourceManager.GetValue("eTEXT_ERROR_OPENING_SYSTEM_IMAGE"));
                this.Invoker.Invoke(() => this.EventAggregator.GetEvent<SelectImportZoneDataEvent>().Unsubscribe(this.ContinueImportSystemImage));
                this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
            }
        }

        public void ContinueImportSystemImage(SelectImportZoneDataPayload incPayload)
        {
            // Unsubscribing first makes the continuation run once per import. This holds even when
            // the payload is of another type and the method then does nothing.
            this.Invoker.Invoke(() => this.EventAggregator.GetEvent<SelectImportZoneDataEvent>().Unsubscribe(this.ContinueImportSystemImage));
            if (incPayload.Type == SelectImportZoneDataPayloadType.System_Import)
            {
                XDocument xDocument = incPayload.XDoc;
                // A document without a File element counts as version 0. For example, Version 1
                // and a document with no File element both go through the version 1 converter
                // before the checks below. A Version value that is not an integer makes int.Parse
                // throw.
                int version = xDocument.Descendants("File").Any() ? int.Parse(xDocument.Descendants("File").FirstOrDefault().Attribute("Version").Value) : 0;
                if (version <= 1)
                {
                    this.XmlService.ConvertVersion1XDocument(this.EZSystem, xDocument);
                }

                // A document with no File element still counts as a system image, but a File
                // element that is present must have Type equal to SYSTEM_EXPORT. A profile export
                // therefore fails here.
                bool isValidSystemFile = !xDocument.Descendants("File").Any() || xDocument.Descendants("File").FirstOrDefault().Attribute("Type").Value.Equals(SYSTEM_EXPORT);
                if (!isValidSystemFile)
                {
                    string errorMessage = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_ERRORS_IMPORTING"), this.importFileName);
                    MessagePayload messagePayload = new MessagePayload(
                                                        MessageState.Load,
                                                        MessageType.Error,
                                                        this.ResourceManager.GetValue("eTEXT_IMPORT_ERRORS"),
                                                        errorMessage);
                    this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
                    this.EZSystem = null;
                    this.importFileName = null;
                    return;
                }

                // The Composer attribute is optional. It defaults to Unknown and only appears in
                // log text.
                string composer = xDocument.Descendants("File").Attributes("Composer").Any() ? xDocument.Descendants("File").FirstOrDefault().Attribute("Composer").Value : "Unknown";

                // Files newer than CURRENT_FILE_VERSION, which is 3, are refused with an error.
                // Versions 2 and 3 pass unchanged.
                if (version > SystemImageService.CURRENT_FILE_VERSION)
                {
                    Talvevan.EZZone.Model.Model.Logger.Log(string.Format("{0}: {1} Version:{2} Composer:{3}", this.ResourceManager.GetValue("eTEXT_TALVEVAN_SYSTEM_IMAGE_FILETYPE"), this.importFileName, version, composer), LoggerCategory.Service);
                    MessagePayload messagePayload = new MessagePayload(
                                                        MessageState.Load,
                                                        MessageType.Error,
                                                        this.ResourceManager.GetValue("eTEXT_ERROR"),
                                                        this.ResourceManager.GetValue("eTEXT_ERROR_LOADING_SYSTEM_IMAGE"));
                    this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
                    this.EZSystem = null;
                    this.importFileName = null;
                    return;
                }

                Talvevan.EZZone.Model.Model.Logger.Log(string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_START"), this.ResourceManager.GetValue("eTEXT_LOAD_SYSTEM_TITLE")), LoggerCategory.Service);
                Talvevan.EZZone.Model.Model.Logger.Log(string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_SYSTEM"), this.ResourceManager.GetValue("eTEXT_DEVICES")), LoggerCategory.Service);
                // Devices are paused here, before the compatibility check. A refused or declined
                // import un-pauses them again.
                foreach (IDevice device in this.EZSystem.Devices)
                {
                    device.PauseSubscriptionThread = true;
                    Talvevan.EZZone.Model.Model.Logger.Log(string.Format("{0}:{1} {2}:{3} {4}:{5}", this.ResourceManager.GetValue("eTEXT_ZONE"), device.Zone, this.ResourceManager.GetValue("eTEXT_PART_NUMBER"), device.PartNumber, this.ResourceManager.GetValue("eTEXT_FIRMWARE_RELEASE_VERSION"), device.SoftwareRevision), LoggerCategory.Service);
                }

                Talvevan.EZZone.Model.Model.Logger.Log(string.Format("{0}: {1} Composer:{2}", this.ResourceManager.GetValue("eTEXT_TALVEVAN_SYSTEM_IMAGE_FILETYPE"), this.importFileName, composer), LoggerCategory.Service);
                // A true result starts the write at once. A false result means either an error was
                // shown or a confirmation prompt was published. In both cases ContinueImport is
                // subscribed, so a confirmed prompt can resume the import from the values the
                // prompt carries.
                bool isCompatible = this.VerifySystemToXDocumentCompatibility(this.EZSystem, xDocument);
                if (isCompatible)
                {
                    this.ImportSystemImage(xDocument);
                }
                else
                {
                    if (!this.EventAggregator.GetEvent<MessageCompletionEvent>().Contains(this.ContinueImport))
                    {
                        this.EventAggregator.GetEvent<MessageCompletionEvent>().Subscribe(this.ContinueImport);
                    }

                    // The fields are cleared here. The prompt payload carries the system, document
                    // and file name, and ContinueImport restores them from it.
                    this.EZSystem = null;
                    this.importFileName = null;
                }
            }
        }

        private void ContinueImport(MessageCompletionPayload payload)
        {
            // Unsubscribing first means one message completion resumes at most one import.
            this.EventAggregator.GetEvent<MessageCompletionEvent>().Unsubscribe(this.ContinueImport);
            if (payload.IsEnabled)
            {
                // Extra is the list built in VerifySystemToXDocumentCompatibility: index 0 holds
                // the system, 1 the document and 2 the file name.
                List<object> obj = payload.Extra as List<object>;
                this.EZSystem = obj[0] as IEZSystem;
                XDocument xDocument = obj[1] as XDocument;
                this.importFileName = obj[2] as string;
                this.ImportSystemImage(xDocument);
            }
            else
            {
                // Declining leaves the devices paused by ContinueImportSystemImage. They are
                // resumed here when the payload carries that list.
                List<object> obj = payload.Extra as List<object>;
                if (obj != null)
                {
                    foreach (IDevice device in ((IEZSystem)obj[0]).Devices)
                    {
                        device.PauseSubscriptionThread = false;
                    }
                }

                this.importFileName = null;
            }
        }

        /// <summary>
        /// The ImportSystemImage
        /// </summary>
        /// <param name="xDocument">The xDocument<see cref="XDocument"/></param>
        private void ImportSystemImage(XDocument xDocument)
        {
            // Prepares the UI for writing an image into the hardware, then runs WriteToSystem on a
            // task. The task ends in SendSystemComleted or, on a fault, in HandleFaultedTask.
            if (xDocument == null)
            {
                throw new ArgumentNullException("XDocument");
            }

            // The report list, warnings, completion text and counters belong to one operation, so
            // they are reset before the write begins.
            this.updatedMemberValues.Clear();
            this.ProgressTitle = string.Format("{0}: '{1}'", this.LOAD_SYSTEM_TITLE, Path.GetFileName(this.importFileName));
            this.ExportOrImportInProgress = true;
            this.ProgressLabel = string.Empty;
            this.progressBarTimer.Interval = SYSTEM_TIME_INTERVAL;
            this.warningMessagesOnImport = new ObservableCollection<string>();
            this.CompletionMessage = string.Empty;
            this.totalFeaturesToLoad = 0;
            this.TotalFeaturesLoaded = 0;
            // With no active device and every editor deselected or unloaded, no view is bound to
            // features while their values are overwritten.
            this.EZSystem.ActiveDevice = null;
            this.EventAggregator.GetEvent<SelectSystemOverviewEvent>().Publish(this.EZSystem);
            this.EventAggregator.GetEvent<DeSelectDeviceDetailsEditorEvent>().Publish(this.EZSystem);
            this.EventAggregator.GetEvent<DeSelectEngineeringEditorEvent>().Publish(this.EZSystem);
            this.EventAggregator.GetEvent<DeSelectPluggableModulesEditorEvent>().Publish(this.EZSystem);
            this.EventAggregator.GetEvent<DeSelectGraphicalConfigurationEvent>().Publish(this.EZSystem);
            this.EventAggregator.GetEvent<DeSelectCalibrationEvent>().Publish(this.EZSystem);
            this.EventAggregator.GetEvent<DeSelectPersonalizationEvent>().Publish(this.EZSystem);
            ProfileEventPayload profileUnloadEventPayload = new ProfileEventPayload(ProfileEventState.Unload, this.EZSystem);
            this.EventAggregator.GetEvent<ProfileEditorEvent>().Publish(profileUnloadEventPayload);
            this.EventAggregator.GetEvent<DataLoggingEditorEvent>().Publish(new DataLoggingEventPayload(DataLoggingEventState.Unload, this.EZSystem));
            this.EventAggregator.GetEvent<NetworkEditorEvent>().Publish(new NetworkEventPayload(NetworkEventState.Unload, this.EZSystem));
            this.EventAggregator.GetEvent<SecurityEditorEvent>().Publish(new SecurityEventPayload(SecurityEventState.Unload, this.EZSystem));
            Task sendToSystemTask = null;
            try
            {
                sendToSystemTask = new Task(() =>
                {
                    this.WriteToSystem(xDocument);
                });

                // When ResetDevices timed out, its exception text names the device and is shown as
                // it stands. Any other fault shows the generic load error.
                sendToSystemTask.ContinueWith(antSendToSystemTask =>
                        HandleFaultedTask((this.ModelService.DeviceResetState == ResetState.TimedOut) ?
                                                    antSendToSystemTask.Exception.InnerException.Message :
                                                    this.ResourceManager.GetValue("eTEXT_ERROR_LOADING_SYSTEM_IMAGE"),
                                                antSendToSystemTask.Exception), TaskContinuationOptions.OnlyOnFaulted);
                sendToSystemTask.ContinueWith(antSendToSystemTask =>
                                                                this.SendSystemComleted(), TaskContinuationOptions.OnlyOnRanToCompletion);

                sendToSystemTask.Start();
            }
            catch (AggregateException ae)
            {
                // Restarts the devices listed in the file without the final-reset delay, then
                // resumes every device of the system and reports the import error with the file
                // name.
                List<AttributeId> attributeIds = new List<AttributeId>();
                attributeIds.AddRange(Enum.GetValues(typeof(AttributeId)).Cast<AttributeId>());
                Dictionary<string, object> attributes = this.XmlService.ParseModuleAttributesFromXDocument(this.EZSystem, xDocument, attributeIds);
                List<IDevice> savedDeviceList = attributes["devices"] as List<IDevice>;
                this.ResetDevices(savedDeviceList, false);

                this.ExportOrImportInProgress = false;
                foreach (IDevice oDevice in this.EZSystem.Devices)
                {
                    oDevice.PauseSubscriptionThread = false;
                }

                ae.Flatten().InnerExceptions.ToList().ForEach(fe =>
                this.Logger.Log(ae.ToString(), Category.Exception, Priority.High));
                string errorMessage = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_ERRORS_IMPORTING"), this.importFileName);
                MessagePayload messagePayload = new MessagePayload(
                                                        MessageState.Load,
                                                        MessageType.Error,
                                                        this.ResourceManager.GetValue("eTEXT_IMPORT_ERRORS"),
                                                        errorMessage);
                this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
                this.importFileName = null;
            }
        }

        private bool VerifySystemToXDocumentCompatibility(IEZSystem system, XDocument xDocument)
        {
            // Matches each Device element in the image to a device in the running system and
            // decides whether the import may go ahead without asking. A file device matches a
            // system device with the same zone whose part number agrees on a short prefix, and
            // PartNumberCompatible then grades that match.
            bool isCompatible = false;
            List<IDevice> compatibleDevices = new List<IDevice>();
            List<ServiceBase.PartNumberCompatibleState> partNumberCompatibleState = new List<ServiceBase.PartNumberCompatibleState>();
            this.ProgressLabel = this.ResourceManager.GetValue("eTEXT_READING_SYSTEM_IMAGE_FILE");

            Talvevan.EZZone.Model.Model.Logger.Log(string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_TALVEVAN_SYSTEM_IMAGE_FILETYPE"), this.ResourceManager.GetValue("eTEXT_DEVICES")), LoggerCategory.ControlSurface);
            int importedDevices = xDocument.Descendants("Device").Count();
            foreach (XElement deviceElement in xDocument.Descendants("Device"))
            {
                int zone = int.Parse(deviceElement.Attribute("Zone").Value);
                string partNumber = deviceElement.Attribute("PartNumber").Value;
                string firmware = deviceElement.Attribute("Firmware").Value;
                Talvevan.EZZone.Model.Model.Logger.Log(string.Format("{0}:{1} {2}:{3} {4}:{5}", this.ResourceManager.GetValue("eTEXT_ZONE"), zone, this.ResourceManager.GetValue("eTEXT_PART_NUMBER"), partNumber, this.ResourceManager.GetValue("eTEXT_FIRMWARE_RELEASE_VERSION"), firmware), LoggerCategory.ControlSurface);
                // Modular products compare the two characters starting at index 1, other products
                // the first three characters. Example: system part number Q12R and file part
                // number Q12S match as a non-modular device, because both start with Q12. A part
                // number shorter than three characters makes Substring throw.
                IDevice matchedDeviceSystemZone = system.Devices.FirstOrDefault(d => d.Zone == zone &&
                                                        ((d.SupportsModularIOProduct &&
                                                                        d.PartNumber.Substring(1, 2).Equals(partNumber.Substring(1, 2))) ||
                                                        (!d.SupportsModularIOProduct &&
                                                                        d.PartNumber.Substring(0, 3).Equals(partNumber.Substring(0, 3)))));

                var state = PartNumberCompatibleState.None;
                if (matchedDeviceSystemZone != null)
                {
                    // A state is recorded for every matched device, but only devices not graded
                    // InCompatibleNotAllowed count as compatible. File devices with no match
                    // record nothing.
                    state = this.PartNumberCompatible(matchedDeviceSystemZone.PartNumber, matchedDeviceSystemZone.PartNumberMask, partNumber);
                    partNumberCompatibleState.Add(state);
                    if (state != PartNumberCompatibleState.InCompatibleNotAllowed)
                    {
                        compatibleDevices.Add(matchedDeviceSystemZone);
                    }
                }
            }

            // If no device is compatible, the import stops with an error and every device of the
            // system resumes polling.
            if (compatibleDevices.Count == 0)
            {
                MessagePayload messagePayload = new MessagePayload(
                                                        MessageState.Load,
                                                        MessageType.Error,
                                                        this.ResourceManager.GetValue("eTEXT_ERROR"),
                                                        this.ResourceManager.GetValue("eTEXT_NO_MATCHING_DEVICES"));
                this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
                foreach (IDevice device in system.Devices)
                {
                    device.PauseSubscriptionThread = false;
                }

                isCompatible = false;
            }
            else if (compatibleDevices.Count > 0 && partNumberCompatibleState.Count(p => true) > 0)
            {
                // A prompt is needed when the file has devices that did not qualify, when the
                // system has devices the file does not cover, or when any match is only Compatible
                // rather than an exact Match. Example: three file devices and three system
                // devices, one graded Compatible. The counts agree, but the Compatible state still
                // triggers the prompt.
                if (importedDevices > compatibleDevices.Count || this.EZSystem.Devices.Count(p => true) > compatibleDevices.Count ||
                    partNumberCompatibleState.Contains(PartNumberCompatibleState.Compatible))
                {
                    // The Extra list carries what ContinueImport needs to resume once the user
                    // confirms.
                    MessagePayload messagePayload = new MessagePayload(
                                                            MessageState.Load,
                                                            MessageType.Continue,
                                                            this.ResourceManager.GetValue("eTEXT_CONFIRMATION_NEEDED"),
                                                            string.Format(this.ResourceManager.GetValue("eTEXT_IMPORT_WARNING_MESSAGE")),
                                                            new List<object> { this.EZSystem, xDocument, this.importFileName });
                    this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
                    isCompatible = false;
                }
                else if (compatibleDevices.Count > 0)
                {
                    // Without a prompt, the import proceeds only when every recorded state is
                    // Match. Any other mix returns false without a message.
                    if (partNumberCompatibleState.All(pncs => pncs.Equals(PartNumberCompatibleState.Match)))
                    {
                        isCompatible = true;
                    }
                }
            }

            compatibleDevices.Clear();
            compatibleDevices = null;
            partNumberCompatibleState.Clear();
            partNumberCompatibleState = null;

            return isCompatible;
        }

        private void WriteToSystem(XDocument xDocument)
        {
            // Writes an image into the hardware in stages: module attributes, a device reset,
            // configuration attributes, profiles, then a final reset. Each stage counts its items
            // in totalFeaturesToLoad and TotalFeaturesLoaded. When any device supports defaulting,
            // a restore runs first; FactoryDefaultDevices restores only the first such device.
            if (this.EZSystem.Devices.Where(d => d.SupportsDefaultingBeforeImport).Count() > 0)
            {
                FactoryDefaultDevices(this.EZSystem);
            }

            List<AttributeId> attributes = new List<AttributeId>();
            attributes.AddRange(Enum.GetValues(typeof(AttributeId)).Cast<AttributeId>());
            // The parser returns the file's devices under the devices key and, under modules, a
            // map from each attribute to the device that owns it.
            Dictionary<string, object> moduleAttributes = this.XmlService.ParseModuleAttributesFromXDocument(this.EZSystem, xDocument, attributes);
            List<IDevice> savedDeviceList = moduleAttributes["devices"] as List<IDevice>;
            Dictionary<WatbusAttributes, IDevice> moduleDeviceList = moduleAttributes["modules"] as Dictionary<WatbusAttributes, IDevice>;

            this.totalFeaturesToLoad = moduleDeviceList.Count;
            this.TotalFeaturesLoaded = 0;

            // Before any module attribute is written, each device in the file is paused. If the
            // device has member 53 on device manager instance 1, it is also set to safe state.
            foreach (IDevice device in savedDeviceList)
            {
                device.PauseSubscriptionThread = true;
                this.SetDeviceToSafeState(device);
            }

            if (this.totalFeaturesToLoad > 0)
            {
                // A failed write is logged with class, instance and parameter names, and adds the
                // module error line to CompletionMessage once. The loop then goes on with the next
                // attribute.
                foreach (WatbusAttributes attribute in moduleDeviceList.Keys)
                {
                    try
                    {
                        IDevice device = moduleDeviceList[attribute];
                        this.ProgressLabel = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_LOADING_HARDWARE_CONFIG"), device.FullDescription);
                        this.WriteAttributes(device, attribute);
                        this.TotalFeaturesLoaded++;
                    }
                    catch
                    {
                        string failedMemberToString = string.Format("  {0}:{1} {2}:{3} {4}:{5}",
                            this.ResourceManager.GetValue("eTEXT_CLASS"),
                            this.ResourceManager.GetValue(ClassNameIDs.IDs[attribute.ClassId]),
                            this.ResourceManager.GetValue("eTEXT_INSTANCE"), attribute.Instance,
                            this.ResourceManager.GetValue("eTEXT_PARAMETER"), this.ResourceManager.GetValue(attribute.NameId));

                        if (!this.CompletionMessage.Contains(this.ResourceManager.GetValue("eTEXT_MODULE_IMPORT_ERROR")))
                        {
                            this.CompletionMessage += string.Format("\n\n{0}", this.ResourceManager.GetValue("eTEXT_MODULE_IMPORT_ERROR"));
                        }

                        this.Logger.Log(string.Format("{0} {1}",
                            this.ResourceManager.GetValue("eTEXT_ERROR_LOADING_SYSTEM_IMAGE"), failedMemberToString), Category.Exception, Priority.High);
                        this.TotalFeaturesLoaded++;
                    }
                }

                // The devices are restarted after the module attributes are written and before the
                // configuration parse below reads their layout back. Nothing is reset when the
                // file holds no module attributes.
                if (this.totalFeaturesToLoad > 0 && savedDeviceList.Count(p => true) > 0)
                {
                    this.ResetDevices(savedDeviceList, false);
                }
            }

            // Load and verify the EZSystem
            moduleAttributes = this.XmlService.ParseConfigurationAttributesFromXDocument(this.EZSystem, xDocument, attributes);
            // The second parse gives the device list plus separate configuration and profile maps.
            // LoadSystemDevices then reads every feature again, so members exist before they are
            // written.
            List<IDevice> configurationSaveLayout = moduleAttributes["devices"] as List<IDevice>;
            Dictionary<WatbusAttributes, IDevice> configurationDevice = moduleAttributes["configuration"] as Dictionary<WatbusAttributes, IDevice>;
            Dictionary<WatbusAttributes, IDevice> profileDevice = moduleAttributes["profile"] as Dictionary<WatbusAttributes, IDevice>;
            this.LoadSystemDevices(configurationSaveLayout);
            // The counters restart for the configuration stage.
            this.totalFeaturesToLoad = configurationDevice.Count(p => true);
            this.TotalFeaturesLoaded = 0;

            foreach (IDevice device in configurationSaveLayout)
            {
                device.PauseSubscriptionThread = true;
            }

            foreach (WatbusAttributes attribute in configurationDevice.Keys)
            {
                try
                {
                    // Temperature units for instance 1 are copied to the system's
                    // TemperatureUnits. This branch has no continue, so the value also falls
                    // through and is written to the device below.
                    if (attribute.ClassId == DeviceClassIDs.TEMPERATURE && attribute.Instance == 1 && attribute.MemberId == DeviceClassIDs.TEMPERATURE_UNITS)
                    {
                        this.EZSystem.TemperatureUnits = Convert.ToInt32(attribute.ValueAsLong);
                    }
                    else if (attribute.ClassId == 36 || attribute.ClassId == 92 ||
                            (attribute.ClassId == DeviceClassIDs.NETWORK && attribute.MemberId > 6 &&
                            ((OnlineEZSystem)this.EZSystem).CommsInterface == InterfaceType.Ethernet))
                    {
                        // These attributes are counted as loaded but never written. This keeps
                        // TotalFeaturesLoaded equal to totalFeaturesToLoad at the end. Class 70
                        // members above 6 are only skipped on an Ethernet interface.
                        this.TotalFeaturesLoaded++;
                        continue;
                    }

                    // Only this one value is changed, to 1713, before it is written. Every other
                    // value of this member passes through unchanged.
                    if (attribute.ClassId == 46 && attribute.MemberId == 1 && attribute.ValueAsLong == 1714)
                    {
                        attribute.ValueAsLong = 1713;
                    }

                    // The checks from here skip fixed member lists of certain classes. Each skip
                    // still counts the item, so progress advances. Example: class 18 member 6 is
                    // counted and never written, while class 18 member 7 reaches WriteAttributes.
                    if (attribute.ClassId == 14 && attribute.MemberId == 5)
                    {
                        this.TotalFeaturesLoaded++;
                        continue;
                    }

                    if (attribute.ClassId == 44)
                    {
                        if (attribute.MemberId == 52 || attribute.MemberId == 53 ||
                            attribute.MemberId == 54 || attribute.MemberId == 55 ||
                            attribute.MemberId == 56 || attribute.MemberId == 91)
                        {
                            this.TotalFeaturesLoaded++;
                            continue;
                        }
                    }

                    if (attribute.ClassId == 55 || attribute.ClassId == 56 || attribute.ClassId == 57)
                    {
                        if (attribute.MemberId == 30 || attribute.MemberId == 35 ||
                            attribute.MemberId == 37 || attribute.MemberId == 36 ||
                            attribute.MemberId == 38 || attribute.MemberId == 39 ||
                            attribute.MemberId == 40 || attribute.MemberId == 41 ||
                            attribute.MemberId == 42 || attribute.MemberId == 43 ||
                            attribute.MemberId == 46)
                        {
                            this.TotalFeaturesLoaded++;
                            continue;
                        }
                    }

                    if (attribute.ClassId == 18)
                    {
                        if (attribute.MemberId == 5 || attribute.MemberId == 6 ||
                            attribute.MemberId == 8 || attribute.MemberId == 17)
                        {
                            this.TotalFeaturesLoaded++;
                            continue;
                        }
                    }

                    if (attribute.ClassId == 79 || attribute.ClassId == 85 ||
                        attribute.ClassId == 82 || attribute.ClassId == 86)
                    {
                        if (attribute.MemberId == 30 || attribute.MemberId == 31 ||
                            attribute.MemberId == 32 || attribute.MemberId == 33 ||
                            attribute.MemberId == 144 || attribute.MemberId == 145 ||
                            attribute.MemberId == 146 || attribute.MemberId == 147)
                        {
                            this.TotalFeaturesLoaded++;
                            continue;
                        }
                    }

                    // The map gives the device that owns the attribute, and the label names the
                    // device being written.
                    IDevice device = configurationDevice[attribute];
                    this.ProgressLabel = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_LOADING_APPLICATION_CONFIG"), device.FullDescription);
                    this.WriteAttributes(device, attribute);
                    this.TotalFeaturesLoaded++;

                    // After this member is written, every instance of class 21 on the same device
                    // is reloaded with Load(true).
                    if (attribute.ClassId == 22 && attribute.MemberId == 38)
                    {
                        List<int> eventSwitchDigIOInstance = device.Instances(21);
                        foreach (int instance in eventSwitchDigIOInstance)
                        {
                            device.Feature(21, instance).Load(true);
                        }
                    }
                }
                catch
                {
                    // Failures in ignored classes are counted without any message. Any other
                    // failure adds at most one warning per instance type, formatted with the
                    // system description, and at most one parameter error line to
                    // CompletionMessage.
                    if (this.classesToIgnore.Contains(attribute.ClassId))
                    {
                        this.TotalFeaturesLoaded++;
                        continue;
                    }
                    // A class whose type is not one of the three listed adds no warning, only the
                    // error line below.
                    switch (ClassTypeIDs.IDs[attribute.ClassId])
                    {
                        case TypeOfInstance.FunctionBlock:
                            if (!this.warningMessagesOnImport.Contains(string.Format(this.ResourceManager.GetValue("eTEXT_IMPORT_WARNING_MESSAGE_FUNCTION_BLOCKS"), this.EZSystem.Description)))
                            {
                                this.warningMessagesOnImport.Add(string.Format(this.ResourceManager.GetValue("eTEXT_IMPORT_WARNING_MESSAGE_FUNCTION_BLOCKS"), this.EZSystem.Description));
                            }

                            break;
                        case TypeOfInstance.Control:
                            if (!this.warningMessagesOnImport.Contains(string.Format(this.ResourceManager.GetValue("eTEXT_IMPORT_WARNING_MESSAGE_CONTROL_LOOP"), this.EZSystem.Description)))
                            {
                                this.warningMessagesOnImport.Add(string.Format(this.ResourceManager.GetValue("eTEXT_IMPORT_WARNING_MESSAGE_CONTROL_LOOP"), this.EZSystem.Description));
                            }

                            break;
                        case TypeOfInstance.Cascade:
                            if (!this.warningMessagesOnImport.Contains(string.Format(this.ResourceManager.GetValue("eTEXT_IMPORT_WARNING_MESSAGE_CASCADE_LOOP"), this.EZSystem.Description)))
                            {
                                this.warningMessagesOnImport.Add(string.Format(this.ResourceManager.GetValue("eTEXT_IMPORT_WARNING_MESSAGE_CASCADE_LOOP"), this.EZSystem.Description));
                            }

                            break;
                    }

                    string failedMemberToString = string.Format("  {0}:{1} {2}:{3} {4}:{5}",
                            this.ResourceManager.GetValue("eTEXT_CLASS"),
                            this.ResourceManager.GetValue(ClassNameIDs.IDs[attribute.ClassId]),
                            this.ResourceManager.GetValue("eTEXT_INSTANCE"), attribute.Instance,
                            this.ResourceManager.GetValue("eTEXT_PARAMETER"), this.ResourceManager.GetValue(attribute.NameId));
                    if (!this.CompletionMessage.Contains(this.ResourceManager.GetValue("eTEXT_PARAMETER_IMPORT_ERROR")))
                    {
                        this.CompletionMessage += string.Format("\n\n{0}", this.ResourceManager.GetValue("eTEXT_PARAMETER_IMPORT_ERROR"));
                    }

                    this.Logger.Log(string.Format("{0} {1}",
                        this.ResourceManager.GetValue("eTEXT_ERROR_LOADING_SYSTEM_IMAGE"), failedMemberToString), Category.Exception, Priority.High);
                    this.TotalFeaturesLoaded++;
                }
            }

            // Each device that holds profiles has all of them deleted, so the profile write below
            // starts from an empty list.
            foreach (IDevice device in configurationSaveLayout)
            {
                if (device.SupportsProfiles && device.ProfileCoordinator != null && device.Profiles.Count > 0)
                {
                    this.ProgressLabel = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_DELETING_PROFILES"), device.FullDescription);
                    device.DeleteAllProfiles();
                }
            }

            // Profiles are written with progress text. The report of every changed member is
            // passed to the file service afterwards.
            this.WriteProfileAttributes(profileDevice, true);

            this.FileService.WriteImportReport(this.EZSystem, this.updatedMemberValues);
            // The final reset passes true, which adds a 45 s wait before each device that supports
            // defaulting.
            this.ResetDevices(configurationSaveLayout, true);
            if (this.warningMessagesOnImport.Count > 0)
            {
                string warningOnImportMessage = string.Empty;
                // Each message is placed in front of the text built so far, so the order is
                // reversed. Warnings A then B give B, a blank line, A and a blank line.
                foreach (string message in this.warningMessagesOnImport)
                {
                    warningOnImportMessage = message + "\n\n" + warningOnImportMessage;
                }

                MessagePayload messagePayload = new MessagePayload(
                    MessageState.Load,
                    MessageType.Information,
                    this.ResourceManager.GetValue("eTEXT_COMPLETED_NORMAL"),
                    this.ResourceManager.GetValue("eTEXT_SUCCESSFUL_IMPORT_HOWEVER") + "\n\n" + warningOnImportMessage);
                // This message is published from the task thread, before SendSystemComleted
                // publishes its own completion message.
                this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
            }
        }

        /// <summary>
        /// The SendSystemComleted
        /// </summary>
        private void SendSystemComleted()
        {
            // Runs when WriteToSystem completes without a fault. A non-empty CompletionMessage
            // still turns the result into an error report that names the file and lists the kinds
            // of failure, even though the task itself succeeded.
            this.ExportOrImportInProgress = false;
            foreach (IDevice oDevice in this.EZSystem.Devices)
            {
                oDevice.PauseSubscriptionThread = false;
            }

            this.EZSystem = null;
            this.ProgressTitle = string.Empty;
            this.ProgressLabel = string.Empty;
            MessagePayload messagePayload = null;
            if (string.IsNullOrEmpty(this.CompletionMessage))
            {
                messagePayload = new MessagePayload(
                    MessageState.Load,
                    MessageType.Information,
                    this.ResourceManager.GetValue("eTEXT_COMPLETED_NORMAL"),
                    this.ResourceManager.GetValue("eTEXT_SYSTEM_IMAGE_LOADED"));
            }
            else
            {
                string message = string.Format("{0} {1}\n{2}", this.ResourceManager.GetValue("eTEXT_ERRORS_IMPORTING"), this.importFileName, this.CompletionMessage);
                messagePayload = new MessagePayload(
                MessageState.Load,
                MessageType.Error,
                this.ResourceManager.GetValue("eTEXT_IMPORT_ERRORS"),
                message);
            }

            // The file name is cleared only after the message text that uses it has been built.
            this.importFileName = null;
            this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
            Talvevan.EZZone.Model.Model.Logger.Log(string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_FINISH"), this.ResourceManager.GetValue("eTEXT_LOAD_SYSTEM_TITLE")), LoggerCategory.ControlSurface);
        }

        /// <summary>
        /// The FactoryDefaultDevices
        /// </summary>
        /// <param name="system">The system<see cref="IEZSystem"/></param>
        public void FactoryDefaultDevices(IEZSystem system)
        {
            // Restores one device to factory settings: the first device of system that supports
            // defaulting before import. At least one such device is required, and WriteToSystem
            // checks this before calling. The ping and refresh below use this.EZSystem rather than
            // system, so callers pass the same object.
            this.ProgressLabel = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_DEFAULTING"), this.ResourceManager.GetValue("eTEXT_DEVICES"));
            IDevice device = system.Devices
                                .Where(d => d.SupportsDefaultingBeforeImport)
                                .FirstOrDefault();

            IFeature deviceManager = device.Feature(DeviceClassIDs.DEVICE_MANAGER, 1);
            IMember deviceResetAction = deviceManager.Member(DeviceClassIDs.DEVICE_MANAGER_RESET_ACTION);
            deviceResetAction.ValueAsNumber = 31; // restore
            // The reset action is set on the model member first. The system command then names the
            // device by product type and zone.
            system.FactoryDefault(device.ProductType, device.Zone);
            Talvevan.EZZone.Model.Model.Logger.Log(string.Format("Starting a restore for device: {0}", device.FullDescription), LoggerCategory.Service);

            // The product will not be responding while processing the restore, so give it a chance to do that.
            Thread.Sleep(FACTORY_DEFAULT_DURATION);

            // After the fixed 10 s wait the system is pinged. If it answers, the device is
            // refreshed and given another 2 s. If it does not answer, the method returns without a
            // refresh and the import goes on.
            bool isOnline = this.EZSystem.PingSystem();

            if (isOnline)
            {
                this.ProgressLabel = string.Format("{0}", this.ResourceManager.GetValue("eTEXT_REFRESH_DEVICES"));
                DeviceConfigurationPayload payload = new DeviceConfigurationPayload(
                this.EZSystem,
                this.EZSystem.Devices.Where(d => d.SupportsDefaultingBeforeImport).FirstOrDefault());
                this.EventAggregator.GetEvent<RefreshDeviceEvent>().Publish(payload);

                // The product will not be responding while processing the refresh, so give it a chance to do that.
                Thread.Sleep(REFRESH_RESET_TIMEOUT);
            }
        }

        /// <summary>
        /// The ExportProfile
        /// </summary>
        /// <param name="sourceProfile">The sourceProfile<see cref="IProfile"/></param>
        public void ExportProfile(IProfile sourceProfile)
        {
            // Exports one profile. The file service supplies a path, then a task chain serializes
            // the profile with the true flag and writes the file, ending in ExportProfileComleted.
            // An empty path stops the export before any state changes.
            if (sourceProfile == null)
            {
                throw new ArgumentNullException(nameof(sourceProfile));
            }

            string exportFileLocation = this.FileService.ExportProfileFileLocation(sourceProfile);
            if (string.IsNullOrEmpty(exportFileLocation))
            {
                return;
            }

            this.ProgressTitle = string.Format("{0}: '{1}'", this.EXPORT_PROFILE_TITLE, sourceProfile.Name);
            // At the profile interval of 20 ms, a full bar cycle of 101 ticks takes about 2 s,
            // against about 15 s at the system interval.
            this.progressBarTimer.Interval = PROFILE_TIME_INTERVAL;
            this.CompletionMessage = string.Empty;
            this.ExportOrImportInProgress = true;
            // Only the device that owns the profile is paused. ExportProfileComleted or the catch
            // below resumes it.
            sourceProfile.Coordinator.Device.PauseSubscriptionThread = true;

            try
            {
                Task<XDocument> exportProfileTask = new Task<XDocument>(() =>
                {
                    XDocument serializedProfile = this.XmlService.CreateSerializedProfile(sourceProfile, true);
                    return serializedProfile;
                });

                exportProfileTask.ContinueWith(
                    antExportProfileTask => HandleFaultedTask(this.ResourceManager.GetValue("eTEXT_ERROR_EXPORTING_PROFILE"), antExportProfileTask.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
                Task<bool> exportFileTask = exportProfileTask.ContinueWith(
                    antExportProfileTask =>
                    {
                        bool saved = this.ExportSerializedObjectToFile(antExportProfileTask.Result, exportFileLocation);
                        return saved;
                    },
                    TaskContinuationOptions.OnlyOnRanToCompletion);

                exportFileTask.ContinueWith(
                    antExportFileTask => this.HandleFaultedTask(this.ResourceManager.GetValue("eTEXT_ERROR_EXPORTING_PROFILE"), antExportFileTask.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
                exportFileTask.ContinueWith(
                    antExportFileTask => this.ExportProfileComleted(sourceProfile, antExportFileTask.Result),
                    TaskContinuationOptions.OnlyOnRanToCompletion);

                exportProfileTask.Start();
            }
            catch (AggregateException ae)
            {
                this.ExportOrImportInProgress = false;
                sourceProfile.Coordinator.Device.PauseSubscriptionThread = false;

                ae.Flatten().InnerExceptions.ToList().ForEach(fe =>
                this.Logger.Log(ae.ToString(), Category.Exception, Priority.High));
                MessagePayload messagePayload = new MessagePayload(
                                                    MessageState.Load,
                                                    MessageType.Error,
                                                    this.ResourceManager.GetValue("eTEXT_ERROR"),
                                                    this.ResourceManager.GetValue("eTEXT_ERROR_EXPORTING_PROFILE"));
                this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
            }
        }

        private void ExportProfileComleted(IProfile sourceProfile, bool saved)
        {
            // Works like ExportSystemComleted for a single profile, but leaves EZSystem untouched
            // because ExportProfile never sets it.
            this.ExportOrImportInProgress = false;
            sourceProfile.Coordinator.Device.PauseSubscriptionThread = false;
            this.ProgressTitle = string.Empty;
            this.ProgressLabel = string.Empty;
            MessagePayload messagePayload = new MessagePayload(
                                                MessageState.Load,
                                                saved ? MessageType.Information : MessageType.Error,
                                                this.ResourceManager.GetValue(saved ? "eTEXT_COMPLETED_NORMAL" : "eTEXT_ERROR"),
                                                this.ResourceManager.GetValue(saved ? "eTEXT_PROFILE_EXPORTED" : "eTEXT_ERROR_EXPORTING_PROFILE"));
            this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
        }

        /// <summary>
        /// The ImportProfile
        /// </summary>
        /// <param name="system">The system<see cref="IEZSystem"/></param>
        /// <param name="device">The device<see cref="IDevice"/></param>
        public void ImportProfile(IEZSystem system, IDevice device)
        {
            // Starts a profile import into device. It asks the file service for a file, subscribes
            // ContinueImportProfile with a Receiving-only filter, reads the file and passes it to
            // CheckSystemImageFormat with the device, so the payload can carry the device to the
            // continuation.
            if (device == null)
            {
                throw new ArgumentNullException("No device");
            }

            this.EZSystem = system;
            // Passing null to ExportProfileFileLocation gives the file name to import. An empty
            // result cancels the import.
            this.importFileName = this.FileService.ExportProfileFileLocation(null);

            if (string.IsNullOrEmpty(this.importFileName))
            {
                this.EZSystem = null;
                return;
            }

            // As for system imports, the subscription has to exist before CheckSystemImageFormat
            // can publish the Receiving payload.
            this.Invoker.Invoke(() =>
            {
                this.EventAggregator.GetEvent<SelectImportZoneDataEvent>().Subscribe(this.ContinueImportProfile, ThreadOption.UIThread, false, (SelectImportZoneDataPayload payload) =>
                {
                    if (payload.State == SelectImportZoneDataState.Receiving)
                    {
                        return true;
                    }

                    return false;
                });
            });
            XDocument xDocument = this.FileService.GetConfigFromFile(this.importFileName);
            this.CheckSystemImageFormat(SelectImportZoneDataPayloadType.Profile_Import, xDocument, device);
        }

        public void ContinueImportProfile(SelectImportZoneDataPayload incPayload)
        {
            bool isValidProfileFile;
            string message;
            int version;
            string composer;
            // The subscription is dropped first, so only one payload is handled per import.
            this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<SelectImportZoneDataEvent>().Unsubscribe(this.ContinueImportProfile); });
            if (incPayload.Type == SelectImportZoneDataPayloadType.Profile_Import)
            {
                IDevice inputDevice = incPayload.Device;
                XDocument xDocument = incPayload.XDoc;
                
                // Unlike a system image, a profile file must have a File element, and its Type
                // must equal PROFILE_EXPORT. The type is checked before any version conversion.
                isValidProfileFile = xDocument.Descendants("File").Any() ? xDocument.Descendants("File").FirstOrDefault().Attribute("Type").Value.Equals(PROFILE_EXPORT) : false;
                if (!isValidProfileFile)
                {
                    message = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_ERRORS_IMPORTING"), this.importFileName);
                    MessagePayload errorProfileFilePayload = new MessagePayload(
                                                        MessageState.Load,
                                                        MessageType.Error,
                                                        this.ResourceManager.GetValue("eTEXT_IMPORT_ERRORS"),
                                                        message);
                    this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(errorProfileFilePayload); });
                    this.EZSystem = null;
                    this.importFileName = null;
                    return;
                }
                
                // Versions follow the system import rules: 1 or less is converted, and anything
                // above 3 is refused.
                version = xDocument.Descendants("File").Any() ? int.Parse(xDocument.Descendants("File").FirstOrDefault().Attribute("Version").Value) : 0;
                if (version <= 1)
                {
                    this.XmlService.ConvertVersion1XDocument(this.EZSystem, xDocument);
                }

                composer = xDocument.Descendants("File").Attributes("Composer").Any() ? xDocument.Descendants("File").FirstOrDefault().Attribute("Composer").Value : "Unknown";

                if (version > SystemImageService.CURRENT_FILE_VERSION)
                {
                    Talvevan.EZZone.Model.Model.Logger.Log(string.Format("{0}: {1} Version:{2} Composer:{3}", this.ResourceManager.GetValue("eTEXT_ERRORS_IMPORTING"), this.importFileName, version, composer), LoggerCategory.Service);
                    MessagePayload messagePayload = new MessagePayload(
                                                        MessageState.Load,
                                                        MessageType.Error,
                                                        this.ResourceManager.GetValue("eTEXT_IMPORT_ERRORS"),
                                                        this.ResourceManager.GetValue("eTEXT_ERRORS_IMPORTING"));
                    this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
                    this.EZSystem = null;
                    this.importFileName = null;
                    return;
                }

                // Per-operation state is reset and the target device paused before the write task
                // starts.
                this.updatedMemberValues.Clear();
                this.ProgressTitle = string.Format("{0}: '{1}'", this.IMPORT_PROFILE_TITLE, Path.GetFileName(this.importFileName));
                this.ProgressLabel = string.Format("{0} {1}", string.Format(this.ResourceManager.GetValue("eTEXT_IMPORTING_PROFILE"), this.ResourceManager.GetValue("eTEXT_PROFILE")), inputDevice.FullDescription);
                this.progressBarTimer.Interval = PROFILE_TIME_INTERVAL;
                this.CompletionMessage = string.Empty;
                this.ExportOrImportInProgress = true;
                inputDevice.PauseSubscriptionThread = true;
                this.totalFeaturesToLoad = 0;
                this.TotalFeaturesLoaded = 0;

                try
                {
                    // The import runs on a task with progress messages turned on. When the task
                    // completes, ImportProfileCompleted reloads the device's profiles.
                    Task importProfileTask = new Task(() =>
                    {
                        this.ImportProfile(inputDevice, xDocument, true);
                    });

                    importProfileTask.ContinueWith(antImportProfileTask => HandleFaultedTask(this.ResourceManager.GetValue("eTEXT_ERROR_IMPORTING_PROFILE"), antImportProfileTask.Exception), TaskContinuationOptions.OnlyOnFaulted);
                    importProfileTask.ContinueWith(antImportProfileTask => this.ImportProfileCompleted(inputDevice), TaskContinuationOptions.OnlyOnRanToCompletion);

                    importProfileTask.Start();
                }
                catch (AggregateException ae)
                {
                    this.ExportOrImportInProgress = false;
                    inputDevice.PauseSubscriptionThread = false;

                    ae.Flatten().InnerExceptions.ToList().ForEach(fe =>
                    this.Logger.Log(ae.ToString(), Category.Exception, Priority.High));
                    message = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_ERRORS_IMPORTING"), this.importFileName);
                    MessagePayload messagePayload = new MessagePayload(
                                                        MessageState.Load,
                                                        MessageType.Error,
                                                        this.ResourceManager.GetValue("eTEXT_IMPORT_ERRORS"),
                                                        message);
                    this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
                    this.importFileName = null;
                }
            }
        }

        /// <summary>
        /// The ImportProfile
        /// </summary>
        /// <param name="device">The device<see cref="IDevice"/></param>
        /// <param name="xDocument">The xDocument<see cref="XDocument"/></param>
        private void ImportProfile(IDevice device, XDocument xDocument, bool displayProgressMessage)
        {
            // Writes a profile document into device. When progress is shown, the label takes the
            // profile name from the first Device element's WatbusAttributes entry whose MemberId
            // is PROFILE_NAME. If any element on that path is absent, the catch builds the label
            // with an empty name.
            if (displayProgressMessage)
            {
                XElement deviceProfileName = null;
                try
                {
                    deviceProfileName = xDocument.Descendants().FirstOrDefault(n => n.Name.LocalName.Equals("Device")).Descendants("WatbusAttributes").Where(a => a.Element("MemberId").Value.Equals(DeviceClassIDs.PROFILE_NAME.ToString())).FirstOrDefault();
                    this.ProgressLabel = string.Format("{0} {1}", string.Format(this.ResourceManager.GetValue("eTEXT_IMPORTING_PROFILE"), deviceProfileName.Element("ValueAsString").Value), device.FullDescription);
                }
                catch
                {
                    this.ProgressLabel = string.Format("{0} {1}", string.Format(this.ResourceManager.GetValue("eTEXT_IMPORTING_PROFILE"), string.Empty), device.FullDescription);
                }
            }

            List<AttributeId> attributes = new List<AttributeId>();
            attributes.AddRange(Enum.GetValues(typeof(AttributeId)).Cast<AttributeId>());
            // Only the profile map from the parse is used. The report of changed members is
            // written after the profile attributes.
            Dictionary<string, object> moduleAttributes = this.XmlService.ParseProfileAttributesFromXDocument(device, xDocument, attributes);
            Dictionary<WatbusAttributes, IDevice> profileDevice = moduleAttributes["profile"] as Dictionary<WatbusAttributes, IDevice>;

            this.WriteProfileAttributes(profileDevice, displayProgressMessage);

            this.FileService.WriteImportReport(this.EZSystem, this.updatedMemberValues);
        }

        private void ImportProfileCompleted(IDevice device)
        {
            // Reload makes the coordinator pick up the profile just written. The message is an
            // error that lists CompletionMessage when any attribute failed.
            this.ExportOrImportInProgress = false;
            device.PauseSubscriptionThread = false;
            this.EZSystem = null;
            this.ProgressTitle = string.Empty;
            this.ProgressLabel = string.Empty;
            device.ProfileCoordinator.Reload();
            MessagePayload messagePayload = null;
            if (string.IsNullOrEmpty(this.CompletionMessage))
            {
                messagePayload = new MessagePayload(
                    MessageState.Load,
                    MessageType.Information,
                    this.ResourceManager.GetValue("eTEXT_COMPLETED_NORMAL"),
                    this.ResourceManager.GetValue("eTEXT_PROFILE_IMPORTED"));
            }
            else
            {
                string message = string.Format("{0} {1}\n{2}", this.ResourceManager.GetValue("eTEXT_ERRORS_IMPORTING"), this.importFileName, this.CompletionMessage);
                messagePayload = new MessagePayload(
                    MessageState.Load,
                    MessageType.Error,
                    this.ResourceManager.GetValue("eTEXT_IMPORT_ERRORS"),
                    message);
            }

            this.importFileName = null;
            this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
        }

        /// <summary>
        /// The DuplicateProfile
        /// </summary>
        /// <param name="system">The system<see cref="IEZSystem"/></param>
        /// <param name="sourceProfile">The sourceProfile<see cref="IProfile"/></param>
        public void DuplicateProfile(IEZSystem system, IProfile sourceProfile)
        {
            // Copies a profile within its own device. The profile is serialized, its name is given
            // a prefix through UpdateProfileNameAndPassword, and the result is imported back
            // without progress messages. This is the only entry point that returns early while
            // another operation is running.
            if (sourceProfile == null)
            {
                throw new ArgumentNullException("No sourceProfile");
            }

            if (this.ExportOrImportInProgress)
            {
                return;
            }

            this.ProgressTitle = this.DUPLICATE_PROFILE_TITLE;
            this.ProgressLabel = string.Format("{0} {1}", string.Format(this.ResourceManager.GetValue("eTEXT_DUPLICATING_PROFILE"), sourceProfile.Name), sourceProfile.Coordinator.Device.FullDescription);
            this.progressBarTimer.Interval = PROFILE_TIME_INTERVAL;
            this.CompletionMessage = string.Empty;
            // The report list is shared between runs, so it is cleared here as well.
            this.updatedMemberValues.Clear();
            this.ExportOrImportInProgress = true;
            this.EZSystem = system;
            // The copy goes to the device that owns the source profile.
            IDevice device = sourceProfile.Device;

            try
            {
                Task<XDocument> duplicateProfileTask = new Task<XDocument>(() =>
                {
                    // Serialization here passes false, where ExportProfile passes true.
                    XDocument serializedProfile = this.XmlService.CreateSerializedProfile(sourceProfile, false);
                    return serializedProfile;
                });
                duplicateProfileTask.ContinueWith(
                    antDuplicateProfileTask => HandleFaultedTask(this.ResourceManager.GetValue("eTEXT_ERROR_DUPLICATING_PROFILE"), antDuplicateProfileTask.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
                Task<XDocument> updateProfileNameTask = duplicateProfileTask.ContinueWith(
                    antDuplicateProfileTask =>
                    {
                        // The literal prefix Copy of is passed to the XML service together with
                        // the serialized profile.
                        XDocument xDoc = this.XmlService.UpdateProfileNameAndPassword(antDuplicateProfileTask.Result, "Copy of ");
                        return xDoc;
                    },
                    TaskContinuationOptions.OnlyOnRanToCompletion);
                updateProfileNameTask.ContinueWith(
                    antUpdateProfileNameTask => this.HandleFaultedTask(this.ResourceManager.GetValue("eTEXT_ERROR_DUPLICATING_PROFILE"), antUpdateProfileNameTask.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
                // Through WriteProfileAttributes, ImportProfile writes the copy under the ID the
                // coordinator reports as next available.
                Task importProfileTask = updateProfileNameTask.ContinueWith(
                    antUpdateProfileNameTask => this.ImportProfile(device, antUpdateProfileNameTask.Result, false),
                    TaskContinuationOptions.OnlyOnRanToCompletion);
                importProfileTask.ContinueWith(
                    antImportProfileTask => HandleFaultedTask(this.ResourceManager.GetValue("eTEXT_ERROR_DUPLICATING_PROFILE"), antImportProfileTask.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
                importProfileTask.ContinueWith(
                    antDuplicateProfileTask => this.DuplicateProfileCompleted(sourceProfile),
                    TaskContinuationOptions.OnlyOnRanToCompletion);

                duplicateProfileTask.Start();
            }
            catch (AggregateException ae)
            {
                // The catch uses the same completion method as the task chain, so the flag, device
                // and views are restored before the error is shown.
                this.DuplicateProfileCompleted(sourceProfile);

                ae.Flatten().InnerExceptions.ToList().ForEach(fe =>
                this.Logger.Log(ae.ToString(), Category.Exception, Priority.High));
                MessagePayload messagePayload = new MessagePayload(
                                                    MessageState.Load,
                                                    MessageType.Error,
                                                    this.ResourceManager.GetValue("eTEXT_ERROR"),
                                                    this.ResourceManager.GetValue("eTEXT_ERROR_DUPLICATING_PROFILE"));
                this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
            }
        }

        /// <summary>
        /// The DuplicateProfileCompleted
        /// </summary>
        /// <param name="profile">The profile<see cref="IProfile"/></param>
        private void DuplicateProfileCompleted(IProfile profile)
        {
            // Shared by the task chain and the catch in DuplicateProfile. It resumes the profile's
            // device, reloads its profiles, and reports either success or the duplication error
            // followed by CompletionMessage.
            this.ExportOrImportInProgress = false;
            profile.Device.PauseSubscriptionThread = false;
            this.EZSystem = null;
            this.ProgressTitle = string.Empty;
            this.ProgressLabel = string.Empty;
            profile.Device.ProfileCoordinator.Reload();
            MessagePayload messagePayload = null;
            if (string.IsNullOrEmpty(this.CompletionMessage))
            {
                messagePayload = new MessagePayload(
                                                    MessageState.Load,
                                                    MessageType.Information,
                                                    this.ResourceManager.GetValue("eTEXT_COMPLETED_NORMAL"),
                                                    this.ResourceManager.GetValue("eTEXT_PROFILE_DUPLICATED"));
            }
            else
            {
                string message = string.Format("{0}\n{1}", this.ResourceManager.GetValue("eTEXT_ERROR_DUPLICATING_PROFILE"), this.CompletionMessage);
                messagePayload = new MessagePayload(
                                                    MessageState.Load,
                                                    MessageType.Error,
                                                    this.ResourceManager.GetValue("eTEXT_ERROR"),
                                                    message);
            }

            this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
        }

        /// <summary>
        /// The RefreshProfiles
        /// </summary>
        /// <param name="system">The system<see cref="IEZSystem"/></param>
        private void RefreshProfiles(IEZSystem system)
        {
            // Reloads every profile and its steps on each device that supports profiles. Each
            // device's subscription thread is paused only while its profiles are read, and
            // loadWaitHandle is signalled at the end.
            foreach (IDevice device in system.Devices)
            {
                if (device.SupportsProfiles)
                {
                    device.PauseSubscriptionThread = true;
                    this.ProgressLabel = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_RETRIEVING_PROFILES"), device.FullDescription);
                    foreach (IProfile p in device.Profiles)
                    {
                        p.Reload();
                        p.LoadProfileSteps();
                    }

                    device.PauseSubscriptionThread = false;
                }
            }

            this.loadWaitHandle.Set();
        }

        /// <summary>
        /// The LoadProfileCallback
        /// </summary>
        /// <param name="statusInfo">The statusInfo<see cref="CallbackStatusInfo"/></param>
        private void LoadProfileCallback(CallbackStatusInfo statusInfo)
        {
            // Turns a callback status into an exception carrying the callback's message unless the
            // status is CompletedSuccessfully, so the failure surfaces in the code that ran the
            // callback.
            if (statusInfo.Status == CallbackStatus.CompletedSuccessfully)
            {
                return;
            }

            throw new Exception(statusInfo.Message);
        }

        /// <summary>
        /// The LoadProfileStepsCallback
        /// </summary>
        /// <param name="statusInfo">The statusInfo<see cref="CallbackStatusInfo"/></param>
        private void LoadProfileStepsCallback(CallbackStatusInfo statusInfo)
        {
            // Applies the same rule as LoadProfileCallback, for profile step loads.
            if (statusInfo.Status == CallbackStatus.CompletedSuccessfully)
            {
                return;
            }

            throw new Exception(statusInfo.Message);
        }

        #endregion

        #region Privates

        /// <summary>
        /// The ExportSerializedObjectToFile
        /// </summary>
        /// <param name="xDocumentToExport">The xDocumentToExport<see cref="XDocument"/></param>
        /// <param name="fileLocation">The fileLocation<see cref="string"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool ExportSerializedObjectToFile(XDocument xDocumentToExport, string fileLocation)
        {
            // A null argument throws, which faults the calling task stage instead of returning
            // false.
            if (xDocumentToExport == null)
            {
                throw new ArgumentNullException(nameof(xDocumentToExport));
            }

            if (fileLocation == null)
            {
                throw new ArgumentNullException(nameof(fileLocation));
            }

            bool saved = false;
            try
            {
                // Write failures are logged and reported by a false return, not by an exception;
                // the completion handler then shows the error.
                this.FileService.ExportConfigToFile(xDocumentToExport, fileLocation);
                saved = true;
            }
            catch (Exception e)
            {
                // A write failure also clears the in-progress state here. The completion step
                // clears it again and shows the error.
                this.ExportOrImportInProgress = false;
                string message = string.Format("Unable to export XDocument to location: {0}", fileLocation);
                Talvevan.EZZone.Model.Model.Logger.Log(string.Format("{0} {1}", message, e.ToString()), LoggerCategory.ControlSurface);
            }

            return saved;
        }

        /// <summary>
        /// The UpdateProgressBar
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="ElapsedEventArgs"/></param>
        private void UpdateProgressBar(object sender, ElapsedEventArgs e)
        {
            // Called by the timer on a pool thread, and ticks after the flag is cleared are
            // ignored. The level rises by one per tick and wraps from 100 to 0, so one sweep is
            // 101 ticks: 101 × 150 ms ≈ 15.2 s for system work and 101 × 20 ms ≈ 2 s for profiles.
            if (this.ExportOrImportInProgress)
            {
                this.ProgressLevel = this.ProgressLevel == 100 ? 0 : this.ProgressLevel + 1;
            }
        }

        /// <summary>
        /// The SetDeviceToSafeState
        /// </summary>
        /// <param name="device">The device<see cref="IDevice"/></param>
        private void SetDeviceToSafeState(IDevice device)
        {
            // Only instance 1 of the device manager class is checked. A device without member 53
            // is left unchanged.
            IFeature dmClassFeature = device.Feature(DeviceClassIDs.DEVICE_MANAGER, 1);
            if (dmClassFeature.MemberIds.Contains(53))
            {
                IMember comCurrentOperation = dmClassFeature.Member(53);
                comCurrentOperation.ValueAsEnum = 2; // Comm_SafeState
            }
        }

        /// <summary>
        /// The WriteAttributes
        /// </summary>
        /// <param name="device">The device<see cref="IDevice"/></param>
        /// <param name="attributes">The attributes<see cref="WatbusAttributes"/></param>
        private void WriteAttributes(IDevice device, WatbusAttributes attributes)
        {
            // Writes one attribute from the file into the matching model member and records the
            // old and new values as text for the import report.
            if (attributes.ClassId == DeviceClassIDs.DEVICE_MANAGER && attributes.Instance != 1 && attributes.MemberId == 11)
            {
                // DO not write module communication health attributes for instance 2-8
                return;
            }

            // If the feature or member lookup fails, it throws before the report entry is added.
            // Once added, the entry stays even if the write below throws.
            IFeature feature = device.Feature(attributes.ClassId, attributes.Instance);
            IMember member = feature.Member(attributes.MemberId);
            ImportValues reportItem = new ImportValues(device.Zone, device.ProductType, attributes.ClassId, feature.DeviceClass.NameId, attributes.Instance, attributes.MemberId);
            this.updatedMemberValues.Add(reportItem);
            // Which value is read from the file depends on the member type. A member type not
            // listed here is recorded with empty values and not written.
            switch (member.Type)
            {
                case MemberType.CMI:
                    reportItem.InitialValue = member.ValueAsCmi.ToString();
                    reportItem.FileValue = attributes.ValueAsCmi.ToString();
                    member.ValueAsCmi = attributes.ValueAsCmi;
                    break;

                // Enum and Indirect members take the file's long value narrowed to int.
                case MemberType.Enum:
                case MemberType.Indirect:
                    reportItem.InitialValue = member.ValueAsEnum.ToString();
                    reportItem.FileValue = attributes.ValueAsLong.ToString();
                    member.ValueAsEnum = (int)attributes.ValueAsLong;
                    break;

                case MemberType.ListOfNumbers:
                    // Lists are recorded comma separated, for example 1,2,3.
                    reportItem.InitialValue = string.Join(",", member.ValueAsListOfNumbers);
                    reportItem.FileValue = string.Join(",", attributes.ValueAsListOfNumbers);
                    member.ValueAsListOfNumbers = attributes.ValueAsListOfNumbers;
                    break;

                case MemberType.Value:
                    reportItem.InitialValue = NumberFormatter.FormatValueToString(member.ValueAsRawNumber, member.DisplayResolution);
                    // The file stores numbers either as float or as long. Both forms are shown
                    // with the member's DisplayResolution and written as raw numbers.
                    if (attributes.Representation == DataRepresentation.FloatingPoint)
                    {
                        reportItem.FileValue = NumberFormatter.FormatValueToString(attributes.ValueAsFloat, member.DisplayResolution);
                        member.ValueAsRawNumber = attributes.ValueAsFloat;
                    }
                    else
                    {
                        reportItem.FileValue = NumberFormatter.FormatValueToString((float)attributes.ValueAsLong, member.DisplayResolution);
                        member.ValueAsRawNumber = attributes.ValueAsLong;
                    }

                    break;

                case MemberType.String:
                    reportItem.InitialValue = member.ValueAsString;
                    reportItem.FileValue = attributes.ValueAsString;
                    member.ValueAsString = attributes.ValueAsString;
                    break;
            }
        }

        /// <summary>
        /// The WriteProfileAttributes
        /// </summary>
        /// <param name="profileAttributes">The profileAttributes<see cref="Dictionary{WatbusAttributes, IDevice}"/></param>
        /// <param name="displayProgressMessage">The displayProgressMessage<see cref="bool"/></param>
        private void WriteProfileAttributes(Dictionary<WatbusAttributes, IDevice> profileAttributes, bool displayProgressMessage)
        {
            // Writes profile attributes one at a time. The profile ID, name and step members are
            // handled specially, and every other member goes to WriteAttributes. Members 3 and 19
            // write the value 1375 and reload the feature. writeCommandFound links a member 3
            // write to the next member 19, so the result depends on the order in which the
            // dictionary yields its keys.
            this.TotalFeaturesLoaded = 0;
            this.totalFeaturesToLoad = profileAttributes.Count();
            bool writeCommandFound = false;
            if (this.totalFeaturesToLoad > 0)
            {
                foreach (WatbusAttributes attribute in profileAttributes.Keys)
                {
                    try
                    {
                        IDevice device = profileAttributes[attribute];
                        IFeature profileFeature = device.Feature(attribute.ClassId, attribute.Instance);
                        IMember profileMember = profileFeature.Member(attribute.MemberId);
                        ImportValues reportItem = new ImportValues(device.Zone, device.ProductType, attribute.ClassId, profileFeature.DeviceClass.NameId, attribute.Instance, attribute.MemberId);
                        switch (profileMember.MemberId)
                        {
                            // The ID from the file is replaced by the coordinator's
                            // NextAvailableProfileID. The report records the member's prior value
                            // and the assigned ID, for example 0 and 5, and 5 is written.
                            case DeviceClassIDs.PROFILE_ID:
                                reportItem.InitialValue = ((int)profileMember.ValueAsNumber).ToString();
                                int profilesProfileId = device.ProfileCoordinator.NextAvailableProfileID;
                                reportItem.FileValue = profilesProfileId.ToString();
                                reportItem.ProfileIndex = profilesProfileId;
                                this.updatedMemberValues.Add(reportItem);
                                profileMember.ValueAsNumber = profilesProfileId;
                                break;
                            // Member 3 gets 1375 and the feature is reloaded. The flag tells the
                            // next member 19 case not to write again.
                            case 3:
                                profileMember.ValueAsEnum = 1375;
                                profileFeature.Load(true);
                                writeCommandFound = true;
                                break;
                            case DeviceClassIDs.PROFILE_NAME:
                                reportItem.InitialValue = profileMember.ValueAsString;
                                reportItem.FileValue = attribute.ValueAsString;
                                this.updatedMemberValues.Add(reportItem);
                                profileMember.ValueAsString = attribute.ValueAsString;
                                if (displayProgressMessage)
                                {
                                    this.ProgressLabel = string.Format("{0} {1}", string.Format(this.ResourceManager.GetValue("eTEXT_IMPORTING_PROFILE"), profileMember.ValueAsString), device.FullDescription);
                                }

                                break;
                            // The report entry is relabelled as PROFILE_STEP_INDEX. After a member
                            // 3 write, the step index is reported as 1 with no further write.
                            // Otherwise 1375 is written here and the step index is read back after
                            // the reload.
                            case 19:
                                reportItem.MemberId = DeviceClassIDs.PROFILE_STEP_INDEX;
                                reportItem.InitialValue = ((int)profileFeature.Member(DeviceClassIDs.PROFILE_STEP_INDEX).ValueAsNumber).ToString();
                                this.updatedMemberValues.Add(reportItem);
                                if (writeCommandFound)
                                {
                                    reportItem.ProfileStepIndex = 1;
                                    reportItem.FileValue = "1";
                                    writeCommandFound = false;
                                }
                                else
                                {
                                    profileMember.ValueAsEnum = 1375;
                                    profileFeature.Load(true);
                                    reportItem.ProfileStepIndex = (int)profileFeature.Member(DeviceClassIDs.PROFILE_STEP_INDEX).ValueAsNumber;
                                    reportItem.FileValue = reportItem.ProfileStepIndex.ToString();
                                }

                                break;
                            // Member 21 is written as an enum, and its value is also stored as the
                            // report's step index.
                            case 21:
                                reportItem.InitialValue = profileMember.ValueAsEnum.ToString();
                                reportItem.FileValue = ((int)attribute.ValueAsLong).ToString();
                                reportItem.ProfileStepIndex = (int)attribute.ValueAsLong;
                                this.updatedMemberValues.Add(reportItem);
                                profileMember.ValueAsEnum = (int)attribute.ValueAsLong;
                                break;
                            // Step index values from the file are never written. The step index
                            // reaches the report through the member 19 case instead.
                            case DeviceClassIDs.PROFILE_STEP_INDEX:
                                break;
                            default:
                                this.WriteAttributes(device, attribute);
                                break;
                        }

                        this.TotalFeaturesLoaded++;
                    }
                    catch
                    {
                        // A failure in a profile class adds one profile warning. Every failure
                        // adds at most one parameter error line, a log entry and a count.
                        if (ClassTypeIDs.IDs[attribute.ClassId] == TypeOfInstance.Profile)
                        {
                            if (!this.warningMessagesOnImport.Contains(string.Format(this.ResourceManager.GetValue("eTEXT_IMPORT_WARNING_MESSAGE_PROFILES"), this.EZSystem.Description)))
                            {
                                this.warningMessagesOnImport.Add(string.Format(this.ResourceManager.GetValue("eTEXT_IMPORT_WARNING_MESSAGE_PROFILES"), this.EZSystem.Description));
                            }
                        }

                        string failedMemberToString = string.Format("  {0}:{1} {2}:{3} {4}:{5}",
                            this.ResourceManager.GetValue("eTEXT_CLASS"),
                            this.ResourceManager.GetValue(ClassNameIDs.IDs[attribute.ClassId]),
                            this.ResourceManager.GetValue("eTEXT_INSTANCE"), attribute.Instance,
                            this.ResourceManager.GetValue("eTEXT_PARAMETER"), this.ResourceManager.GetValue(attribute.NameId));
                        if (!this.CompletionMessage.Contains(this.ResourceManager.GetValue("eTEXT_PARAMETER_IMPORT_ERROR")))
                        {
                            this.CompletionMessage += string.Format("\n\n{0}", this.ResourceManager.GetValue("eTEXT_PARAMETER_IMPORT_ERROR"));
                        }

                        this.Logger.Log(string.Format("{0} {1}",
                            this.ResourceManager.GetValue("eTEXT_ERROR_LOADING_SYSTEM_IMAGE"), failedMemberToString), Category.Exception, Priority.High);
                        this.TotalFeaturesLoaded++;
                    }
                }
            }
        }

        /// <summary>
        /// The HandleFaultedTask
        /// </summary>
        /// <param name="message">The message<see cref="string"/></param>
        /// <param name="aggregateException">The aggregateException<see cref="AggregateException"/></param>
        private void HandleFaultedTask(string message, AggregateException aggregateException)
        {
            // The common fault path for all task chains. It logs the exception, shows the message,
            // clears the in-progress state (which stops the timer and restores function block
            // flags) and publishes SystemCloseEvent with whatever system is current.
            aggregateException.Flatten().InnerExceptions.ToList().ForEach(fe =>
                this.Logger.Log(aggregateException.ToString(), Category.Exception, Priority.High));
            MessagePayload messagePayload = new MessagePayload(
                                                MessageState.Load,
                                                MessageType.Error,
                                                this.ResourceManager.GetValue("eTEXT_ERROR"),
                                                message);
            this.Invoker.Invoke(() => { this.EventAggregator.GetEvent<MessageEvent>().Publish(messagePayload); });
            this.ExportOrImportInProgress = false;

            this.EventAggregator.GetEvent<SystemCloseEvent>().Publish(this.EZSystem);
        }

        /// <summary>
        /// The LoadSystemDevices
        /// </summary>
        /// <param name="deviceList">The deviceList<see cref="List{IDevice}"/></param>
        private void LoadSystemDevices(List<IDevice> deviceList)
        {
            // Repeats a full read of every feature in deviceList until CheckAllAttributes finds no
            // member without attributes. The loop has no retry limit.
            bool verified = false;
            while (!verified)
            {
                this.TotalFeaturesLoaded = 0;
                // The total counts each class and instance pair of non-ignored classes across all
                // devices of EZSystem. Example: a device with class A in two instances and an
                // ignored class B in one instance counts 2.
                this.totalFeaturesToLoad = this.EZSystem.Devices.SelectMany(d => d.Classes.Except(this.classesToIgnore).SelectMany(c => d.Instances(c))).ToList().Count;
                this.LoadAllMembers(deviceList);
                verified = this.CheckAllAttributes(deviceList);
            }
        }

        /// <summary>
        /// The LoadAllMembers
        /// </summary>
        /// <param name="deviceList">The deviceList<see cref="List{IDevice}"/></param>
        private void LoadAllMembers(List<IDevice> deviceList)
        {
            // Loads each non-ignored feature instance of each device with Load(true). The label is
            // updated per device and the counter per feature.
            foreach (IDevice device in deviceList)
            {
                this.ProgressLabel = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_RETRIEVING_HARDWARE_CONFIG"), device.FullDescription);
                List<int> deviceClassIds = device.Classes.Except(this.classesToIgnore).ToList();
                foreach (int classId in deviceClassIds)
                {
                    foreach (int instance in device.Instances(classId))
                    {
                        IFeature feature = device.Feature(classId, instance);
                        feature.Load(true);
                        this.TotalFeaturesLoaded++;
                    }
                }
            }
        }

        /// <summary>
        /// The CheckAllAttributes
        /// </summary>
        /// <param name="deviceList">The deviceList<see cref="List{IDevice}"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool CheckAllAttributes(List<IDevice> deviceList)
        {
            // File-type members are left out. Any other member whose Attributes is null returns
            // false at once, which makes LoadSystemDevices start the whole read again.
            foreach (IDevice device in deviceList)
            {
                List<WatbusAttributes> allMemberAttributes = new List<WatbusAttributes>();
                List<int> deviceClassIds = device.Classes.Except(this.classesToIgnore).ToList();
                foreach (int classId in deviceClassIds)
                {
                    foreach (int instance in device.Instances(classId))
                    {
                        IFeature feature = device.Feature(classId, instance);
                        allMemberAttributes.AddRange(feature.Members.Where(m => m.Type != MemberType.File).Select(m => m.Attributes));
                    }
                }

                foreach (WatbusAttributes attribute in allMemberAttributes)
                {
                    if (attribute == null)
                    {
                        Talvevan.EZZone.Model.Model.ConsoleMessage("*** ModelService.CheckAllAttributes NULL Attribute encountered.  Reload system! ***", LoggerCategory.Undefined);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The ResetDevices
        /// </summary>
        /// <param name="devicesToReset">The devicesToReset<see cref="List{IDevice}"/></param>
        /// <param name="finalReset">The finalReset<see cref="bool"/></param>
        private void ResetDevices(List<IDevice> devicesToReset, bool finalReset)
        {
            // Restarts devices one at a time through the model service, after a fixed 15 s wait. A
            // null list returns at once, while an empty list still waits.
            if (devicesToReset == null)
            {
                return;
            }

            this.ProgressLabel = string.Format("{0}", this.ResourceManager.GetValue("eTEXT_WAITING_FOR_DEVICE_TO_PROCESS_UPDATES"));
            Thread.Sleep(15000);
            IDevice tempDevice = null;
            foreach (IDevice device in devicesToReset)
            {
                // Each device is registered and then reset. The final reset adds a 45 s wait
                // before each device that supports defaulting. Example: a final reset of two such
                // devices waits 15 + 45 + 45 = 105 s, plus the reset time.
                this.ModelService.RegisterDeviceToReset(device);
                if (finalReset && device.SupportsDefaultingBeforeImport)
                {
                    Thread.Sleep(45000);
                }

                this.ProgressLabel = string.Format("{0} {1}", this.ResourceManager.GetValue("eTEXT_RESTARTING"), device.FullDescription);
                tempDevice = device;
                this.ModelService.ResetDevice(true);
            }

            // The timed-out state is checked once, after all devices, and the exception names the
            // last device in the list. ImportSystemImage shows that message when this fault
            // reaches it.
            if (this.ModelService.DeviceResetState == ResetState.TimedOut)
            {
                throw new Exception(string.Format("{0} {1}", tempDevice.Description, this.ResourceManager.GetValue("eTEXT_DEVICE_RESET_TIMED_OUT")));
            }
        }

        /// <summary>
        /// The XmlService_PropertyChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
        private void XmlService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copies three XmlService properties onto this service through the same setters. When
            // XmlService changes ExportOrImportInProgress, the progress timer here starts or stops
            // as well.
            if (e.PropertyName == "ExportOrImportInProgress")
            {
                this.ExportOrImportInProgress = this.XmlService.ExportOrImportInProgress;
            }
            else if (e.PropertyName == "ProgressLabel")
            {
                this.ProgressLabel = this.XmlService.ProgressLabel;
            }
            else if (e.PropertyName == "CompletionMessage")
            {
                this.CompletionMessage = this.XmlService.CompletionMessage;
            }
        }
        #endregion
    }
}
