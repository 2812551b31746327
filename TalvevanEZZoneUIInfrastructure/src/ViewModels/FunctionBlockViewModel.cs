using Microsoft.Practices.Prism.Commands;
using Unity;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.Model.FunctionBlocks;
using Talvevan.EZZone.UI.FunctionBlocks;
using Talvevan.EZZone.UI.Infrastructure.Events;

namespace Talvevan.EZZone.UI.Infrastructure.ViewModels
{
    /// <summary>
    /// Defines the FunctionBlockViewModel class.
    /// </summary>
    public class FunctionBlockViewModel : ViewModelBase
    {
        /// <summary>
        /// Compared against the property name in viewModel_PropertyChanged, so it must match the
        /// ProducerViewModel property exactly or selection changes are ignored.
        /// </summary>
        const string ISSELECTED = "IsSelected";
        ObservableCollection<ProducerViewModel> producers;
        Visibility visibility;
        Visibility arrowVisibility;
        string rightArrowImage;
        ICommand rightCommand;
        ICommand addTrendedPenCommand;

        /// <summary>
        /// Event handler for producer selected events.
        /// </summary>
        public event EventHandler<ProducerSelectedEventArgs> ProducerSelectedEventHandler;

        /// <summary>
        /// Event handler for producer added events.
        /// </summary>
        public event EventHandler<ProducerAddedEventArgs> ProducerAddedEventHandler;

        #region Properties
        
        /// <summary>
        /// Gets a value indicating whether the function block is expanded
        /// </summary>
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // A block with no name of its own gets a label built from its ID's text resource
                // and its instance number. A named block shows FunctionBlock.DisplayName
                // unchanged.
                if ((FunctionBlock.Name == null) || (FunctionBlock.Name == ""))
                {
                    // The module form is used only when the block ID is listed in ShowModuleNumber
                    // and the device supports pluggable modules. Both must hold.
                    if (ShowModuleNumber.ShowModuleNumberFunctionBlocks.Keys.Contains(FunctionBlock.FunctionBlockID) && FunctionBlock.Device.SupportsPluggableModules)
                    {
                        // The position within the module counts from 1, as Slot does. For example,
                        // instance 5 with 4 per module in slot 2 reads "<name> 1 <module text> 2",
                        // and instance 8 reads "<name> 4 <module text> 2".
                        return ResourceManager.GetValue(WatbusTextIDs.IDs[FunctionBlock.FunctionBlockID]) + " " + ((FunctionBlock.Instance - 1) % FunctionBlock.InstancesPerModule + 1).ToString() + " " + ResourceManager.GetValue("eTEXT_MODULE") + " " + (FunctionBlock.Slot).ToString();
                    }
                    else
                    {
                        // Without the module form, the full instance number is shown.
                        return ResourceManager.GetValue(WatbusTextIDs.IDs[FunctionBlock.FunctionBlockID]) + " " + FunctionBlock.Instance.ToString();
                    }
                }
                else
                {
                    return FunctionBlock.DisplayName;
                }
            }
        }

        /// <summary>
        /// Gets the function block.
        /// </summary>
        public IFunctionBlock FunctionBlock { get; private set; }

        /// <summary>
        /// Gets collection of producers.
        /// </summary>
        public ObservableCollection<ProducerViewModel> Producers
        {
            get
            {
                // Created on first read, so Producers is never null, even before any producer is
                // added.
                if (producers == null)
                {
                    producers = new ObservableCollection<ProducerViewModel>();
                }

                return producers;
            }
        }

        /// <summary>
        /// Gets and sets whether or not the node is visible in
        /// the UI.
        /// </summary>
        public Visibility Visibility
        {
            get { return visibility; }
            set 
            {
                visibility = value;
                RaisePropertyChanged(() => Visibility);
            }
        }

        /// <summary>
        /// Gets and sets whether or not the right arrow is visible in
        /// the UI.
        /// </summary>
        public Visibility ArrowVisibility
        {
            get { return arrowVisibility; }
            set 
            {
                arrowVisibility = value;
                RaisePropertyChanged(() => ArrowVisibility);
            }
        }

        /// <summary>
        /// Gets and sets the right arrow image.
        /// </summary>
        public string RightArrowImage
        {
            get { return rightArrowImage; }
            set 
            {
                rightArrowImage = value;
                RaisePropertyChanged(() => RightArrowImage);
            }
        }

        /// <summary>
        /// Gets the right command.
        /// </summary>
        public ICommand RightCommand
        {
            get
            {
                if (rightCommand == null)
                {
                    // Built once and cached, so every binding gets the same command instance.
                    rightCommand = new DelegateCommand(Right, CanRight);
                }

                return rightCommand;
            }
        }

        /// <summary>
        /// Determines if the right command can be executed.
        /// </summary>
        /// <returns>True if it can be executed, false otherwise.</returns>
        public virtual bool CanRight()
        {
            return true;
        }

        /// <summary>
        /// Gets the add trended pen command.
        /// </summary>
        public ICommand AddTrendedPenCommand
        {
            get
            {
                if (addTrendedPenCommand == null)
                {
                    addTrendedPenCommand = new DelegateCommand(AddTrendedPen, CanAddTrendedPen);
                }

                return addTrendedPenCommand;
            }
        }

        /// <summary>
        /// Determines if the AddTrendedPen command can be executed.
        /// </summary>
        /// <returns>True if it can be executed, false otherwise.</returns>
        public virtual bool CanAddTrendedPen()
        {
            return true;
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Creates a new FunctionBlockViewModel instance.
        /// </summary>
        /// <param name="container">The unity container.</param>
        /// <param name="functionBlock">The function block.</param>
        public FunctionBlockViewModel(IUnityContainer container, IFunctionBlock functionBlock)
            : base(container)
        {
            FunctionBlock = functionBlock;
            // A block with exactly one producer shows the arrow image on its own row, and Right
            // sends Producers[0]. Blocks with several producers list them as child rows instead,
            // so the block row gets no image.
            if (FunctionBlock.Producers.Count == 1)
            {
                RightArrowImage = "RightArrowImage";
            }
            else
            {
                RightArrowImage = "NoImage";
            }
            // The arrow starts hidden whichever image was chosen.
            ArrowVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs on DataLoggingRunningEvent while a producer is selected. It greys the selected
        /// producer's arrow while logging is running and restores it otherwise. The handler is
        /// removed during the update and added back afterwards, so it stays subscribed after each
        /// call.
        /// </summary>
        private void UpdateRightArrowImage(DataLoggingEventPayload dlep)
        {
            EventAggregator.GetEvent<DataLoggingRunningEvent>().Unsubscribe(UpdateRightArrowImage);
            // Only one producer that is visible
            ProducerViewModel pvm = Producers.Where(fb => fb.ArrowVisibility == Visibility.Visible).First();
            if (dlep.Running)
            {
                pvm.RightArrowImage = "RightDisabledArrowImage";
            }
            else
            {
                pvm.RightArrowImage = "RightArrowImage";
            }
            EventAggregator.GetEvent<DataLoggingRunningEvent>().Subscribe(UpdateRightArrowImage);
        }

        #endregion Constructors

        #region ViewModelBase

        /// <summary>
        /// Perform clean up work when the view model is being closed.
        /// </summary>
        public override void Close()
        {
            // Handlers are detached before each producer is closed, so closed producers no longer
            // feed selection changes into this block.
            foreach (ProducerViewModel producerViewModel in Producers)
            {
                producerViewModel.PropertyChanged -= new PropertyChangedEventHandler(viewModel_PropertyChanged);
                producerViewModel.Close();
            }

            // Clearing both events drops the references this view model holds to its subscribers.
            ProducerAddedEventHandler = null;

            ProducerSelectedEventHandler = null;

            base.Close();
        }

        #endregion ViewModelBase

        #region Public Methods

        /// <summary>
        /// Method to add producers with a category class
        /// </summary>
        /// <param name="topLevelCategories">the set of topLevelCategories</param>
        /// <param name="currentCategory">the current category</param>
        public void AddProducersWithCategoryClass(ObservableCollection<TopLevelCategory> topLevelCategories, int currentCategory, LoadInterZoneProducerPayload producerPayload)
        {
            // Child rows are built only for blocks with more than one producer. Single-producer
            // blocks are reached through the block's own arrow instead.
            if (FunctionBlock.Producers.Count > 1)
            {
                for (int i = 0; i < FunctionBlock.Producers.Count; i++)
                {
                    IProducer producer = FunctionBlock.Producers[i];
                    ProducerAddedEventArgs producerAdded = new ProducerAddedEventArgs(producer);
                    // A subscriber can set Cancel to keep this producer out of the list.
                    if (ProducerAddedEventHandler != null)
                    {
                        ProducerAddedEventHandler(this, producerAdded);
                    }

                    if (!producerAdded.Cancel)
                    {
                        ProducerViewModel viewModel = new ProducerViewModel(Container, producer);
                        viewModel.PropertyChanged += new PropertyChangedEventHandler(viewModel_PropertyChanged);
                        // A producer is listed only when an entry matches this block ID, its
                        // member ID and the current category all at once.
                        if (topLevelCategories.Any(c => c.ClassId == FunctionBlock.FunctionBlockID && c.MemberId == producer.MemberID && c.CategoryId == currentCategory))
                        {
                            Producers.Add(viewModel);
                        }
                    }
                }

                // Check for Outer and Inner Process Value
                // Only Cascade allows using Outer/Inner Process Value as a Sensor
                if ((currentCategory == 2131) && FunctionBlock.GetType().Equals(typeof(CascadeBlock))) 
                {
                    // The type tests above are exact, so a type derived from CascadeBlock or
                    // ControlLoop2Block gets none of these extra sources. Extra sources are added
                    // only while at least one consumer of the block is connected. They skip
                    // ProducerAddedEventHandler and the category filter, and each is registered
                    // with the device before its visibility is set.
                    if(FunctionBlock.Consumers.Where(c => c.IsConnected).Count() > 0)
                    {
                        // Add the Outer Process Value as a pair producer
                        Producer producer = new Producer(2020, FunctionBlock, 163, "eTEXT_OUTER_PROCESS_VALUE");
                        ProducerViewModel viewModel = new ProducerViewModel(Container, producer);
                        viewModel.PropertyChanged += new PropertyChangedEventHandler(viewModel_PropertyChanged);
                        Producers.Add(viewModel);

                        // Check do we need to add the producer to the selection
                        producerPayload.Device.RegisterProducer(producer);
                        // Visible only when no excluded producer has the same block ID, instance
                        // and source ID. An excluded source stays in Producers but is collapsed.
                        if (producerPayload.ExcludedProducers.Where(p => (p.FunctionBlock.FunctionBlockID == producer.FunctionBlock.FunctionBlockID)
                                && (p.FunctionBlock.Instance == producer.FunctionBlock.Instance)
                                && (p.ProducerSourceID == producer.ProducerSourceID)).FirstOrDefault() == null)
                        {
                            viewModel.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            viewModel.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        // Add the Inner Process Value as a pair producer
                        producer = new Producer(2019, FunctionBlock, 167, "eTEXT_INNER_PROCESS_VALUE");
                        // The producer variable is reused for the inner value. The exclusion query
                        // below runs immediately, so it compares the inner value and not the outer
                        // one.
                        viewModel = new ProducerViewModel(Container, producer);
                        viewModel.PropertyChanged += new PropertyChangedEventHandler(viewModel_PropertyChanged);
                        Producers.Add(viewModel);

                        // Check do we need to add the producer to the selection
                        producerPayload.Device.RegisterProducer(producer);
                        // Same exclusion rule as for the outer process value, applied to the inner
                        // process value.
                        if (producerPayload.ExcludedProducers.Where(p => (p.FunctionBlock.FunctionBlockID == producer.FunctionBlock.FunctionBlockID)
                                && (p.FunctionBlock.Instance == producer.FunctionBlock.Instance)
                                && (p.ProducerSourceID == producer.ProducerSourceID)).FirstOrDefault() == null)
                        {
                            viewModel.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            viewModel.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
                // Check for process value to be added as loop producer
                if ((currentCategory == 2131) && FunctionBlock.GetType().Equals(typeof(ControlLoop2Block))) 
                {
                    // For ControlLoop2Block this category adds a single process-value source,
                    // under the same connected-consumer and exclusion rules.
                    if(FunctionBlock.Consumers.Where(c => c.IsConnected).Count() > 0)
                    {
                        // Add the Process Value as a loop producer
                        Producer producer = new Producer(2021, FunctionBlock, 66, "eTEXT_PV");
                        ProducerViewModel viewModel = new ProducerViewModel(Container, producer);
                        viewModel.PropertyChanged += new PropertyChangedEventHandler(viewModel_PropertyChanged);
                        Producers.Add(viewModel);

                        // Check do we need to add the producer to the selection
                        producerPayload.Device.RegisterProducer(producer);
                        if (producerPayload.ExcludedProducers.Where(p => (p.FunctionBlock.FunctionBlockID == producer.FunctionBlock.FunctionBlockID)
                                && (p.FunctionBlock.Instance == producer.FunctionBlock.Instance)
                                && (p.ProducerSourceID == producer.ProducerSourceID)).FirstOrDefault() == null)
                        {
                            viewModel.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            viewModel.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
                // Check for setpoint to be added as cascade setpoint producer or control loop 2 setpoint producer
                if (currentCategory == 2132 && FunctionBlock.GetType().Equals(typeof(CascadeBlock)))
                {
                     // The setpoint category adds one setpoint source for a cascade block.
                     if(FunctionBlock.Consumers.Where(c => c.IsConnected).Count() > 0)
                     {
                        // Add the Setpoint as a cascade setpoint producer
                        Producer producer = new Producer(2125, FunctionBlock, 208, "eTEXT_SETPOINT");
                        ProducerViewModel viewModel = new ProducerViewModel(Container, producer);
                        viewModel.PropertyChanged += new PropertyChangedEventHandler(viewModel_PropertyChanged);
                        Producers.Add(viewModel);

                        // Check do we need to add the producer to the selection
                        producerPayload.Device.RegisterProducer(producer);
                        if (producerPayload.ExcludedProducers.Where(p => (p.FunctionBlock.FunctionBlockID == producer.FunctionBlock.FunctionBlockID)
                                && (p.FunctionBlock.Instance == producer.FunctionBlock.Instance)
                                && (p.ProducerSourceID == producer.ProducerSourceID)).FirstOrDefault() == null)
                        {
                            viewModel.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            viewModel.Visibility = System.Windows.Visibility.Collapsed;
                        }
                     }
                }
                if (currentCategory == 2132 && FunctionBlock.GetType().Equals(typeof(ControlLoop2Block))) 
                {
                     // Each branch pairs one exact type with one category, so a block gets at most
                     // one of these four groups of extra sources.
                     if(FunctionBlock.Consumers.Where(c => c.IsConnected).Count() > 0)
                     {
                        // Add the Setpoint as a loop setpoint producer
                        Producer producer = new Producer(72, FunctionBlock, 138, "eTEXT_SETPOINT");
                        ProducerViewModel viewModel = new ProducerViewModel(Container, producer);
                        viewModel.PropertyChanged += new PropertyChangedEventHandler(viewModel_PropertyChanged);
                        Producers.Add(viewModel);

                        // Check do we need to add the producer to the selection
                        producerPayload.Device.RegisterProducer(producer);
                        if (producerPayload.ExcludedProducers.Where(p => (p.FunctionBlock.FunctionBlockID == producer.FunctionBlock.FunctionBlockID)
                                && (p.FunctionBlock.Instance == producer.FunctionBlock.Instance)
                                && (p.ProducerSourceID == producer.ProducerSourceID)).FirstOrDefault() == null)
                        {
                            viewModel.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            viewModel.Visibility = System.Windows.Visibility.Collapsed;
                        }
                     }
                }
            }
        }

        /// <summary>
        /// Method to add all producers of the function block
        /// </summary>
        public void AddProducers()
        {
            // Unlike AddProducersWithCategoryClass, this adds every uncancelled producer of a
            // multi-producer block, with no category filter and no extra sources.
            if (FunctionBlock.Producers.Count > 1)
            {
                for (int i = 0; i < FunctionBlock.Producers.Count; i++)
                {
                    IProducer producer = FunctionBlock.Producers[i];
                    ProducerAddedEventArgs producerAdded = new ProducerAddedEventArgs(producer);
                    if (ProducerAddedEventHandler != null)
                    {
                        ProducerAddedEventHandler(this, producerAdded);
                    }

                    if (!producerAdded.Cancel)
                    {
                        ProducerViewModel viewModel = new ProducerViewModel(Container, producer);
                        viewModel.PropertyChanged += new PropertyChangedEventHandler(viewModel_PropertyChanged);
                        Producers.Add(viewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Method to handle the Right Command
        /// </summary>
        public virtual void Right()
        {
            // Uses Producers[0], which matches the single-producer case in which the constructor
            // shows the arrow image.
            DataLoggingEventPayload dlep = new DataLoggingEventPayload(0, FunctionBlock.Producers[0].Instance, FunctionBlock.Producers[0].ProducerSourceID);
            EventAggregator.GetEvent<DataLoggingEditorAddEvent>().Publish(dlep);
        }

        /// <summary>
        /// Method to handle the AddTrendedPen Command
        /// </summary>
        public virtual void AddTrendedPen()
        {
            // The event is published with no payload.
            EventAggregator.GetEvent<TrendingEditorAddEvent>().Publish(null);
        }

        #endregion Public Methods

        #region Event Handlers

        private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes are handled. Other property changes are ignored.
            if (e.PropertyName == ISSELECTED)
            {
                ProducerViewModel viewModel = sender as ProducerViewModel;
                // On selection, listeners get the producer, its arrow is shown, and the row starts
                // following the logging state. On deselection, listeners get null, the arrow is
                // hidden, and the subscription is removed.
                if ((viewModel != null) && viewModel.IsSelected)
                {
                    if (ProducerSelectedEventHandler != null)
                    {
                        ProducerSelectedEventHandler(this, new ProducerSelectedEventArgs(viewModel.Producer));
                    }
                    viewModel.ArrowVisibility = Visibility.Visible;
                    EventAggregator.GetEvent<DataLoggingRunningEvent>().Subscribe(UpdateRightArrowImage);
                }
                else
                {
                    if (ProducerSelectedEventHandler != null)
                    {
                        ProducerSelectedEventHandler(this, new ProducerSelectedEventArgs(null));
                    }
                    viewModel.ArrowVisibility = Visibility.Collapsed;
                    EventAggregator.GetEvent<DataLoggingRunningEvent>().Unsubscribe(UpdateRightArrowImage);
                }
            }
        }

        #endregion Event Handlers
    }
}
