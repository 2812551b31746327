/*
 * Builds one category's list of function block view models and passes producer selection and
 * addition from those blocks on to the category's own subscribers. Both Add methods wrap each
 * incoming IFunctionBlock and sort it by producer count. A block with several producers has its
 * producer events forwarded and is kept only if it ends up with producers. A block with one
 * producer is offered through ProducerAddedEventHandler and kept unless a subscriber cancels, and
 * a block with none is dropped. Selecting a kept single-producer block raises
 * ProducerSelectedEventHandler, shows its arrow and subscribes to DataLoggingRunningEvent so the
 * arrow image follows the logging state, and deselecting undoes this.
 */
namespace Talvevan.EZZone.UI.Infrastructure.ViewModels
{
    #region Using

    using Events;
    using Unity;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using FunctionBlocks;
    using Model.FunctionBlocks;

    #endregion Using

    public class FunctionBlockCategoryViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Compared against PropertyChangedEventArgs.PropertyName from child view models, so
        /// selection tracking works only while this string matches the name the child raises.
        /// </summary>
        private const string ISSELECTED = "IsSelected";
        private ObservableCollection<FunctionBlockViewModel> functionBlocks;
        private Visibility visibility;

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised with the child view model as sender when forwarded from a multi-producer block,
        /// but with this category as sender for single-producer blocks, where a null producer means
        /// deselection.
        /// </summary>
        public event EventHandler<ProducerSelectedEventArgs> ProducerSelectedEventHandler;
        /// <summary>
        /// Subscribers may set Cancel on the event args, and for a single-producer block that stops
        /// the block from being added.
        /// </summary>
        public event EventHandler<ProducerAddedEventArgs> ProducerAddedEventHandler;

        #endregion Events

        #region Properties

        /// <summary>
        /// A plain auto-property that raises no change notification, unlike Visibility.
        /// </summary>
        public bool IsExpanded { get; set; }

        /// <summary>
        ///     Gets the function blocks.
        ///     <value>The function blocks.</value>
        /// </summary>
        public ObservableCollection<FunctionBlockViewModel> FunctionBlocks
        {
            get { return this.functionBlocks; }
            private set { this.functionBlocks = value; }
        }

        public Visibility Visibility
        {
            get { return this.visibility; }
            set
            {
                this.visibility = value;
                // Raises change notification so bound views react to the new value.
                this.RaisePropertyChanged(() => this.Visibility);
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="FunctionBlockCategoryViewModel" /> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="title">The title.</param>
        public FunctionBlockCategoryViewModel(IUnityContainer container, string title) : base(container)
        {
            this.Title = title;
            // Starts empty and fills only through the two Add methods.
            this.FunctionBlocks = new ObservableCollection<FunctionBlockViewModel>();
        }

        #endregion Constructor

        #region Functions

        /// <summary>
        ///     Updates the right arrow image.
        /// </summary>
        /// <param name="dlep">The data logging event payload.</param>
        private void UpdateRightArrowImage(DataLoggingEventPayload dlep)
        {
            // The handler detaches itself from DataLoggingRunningEvent while it updates the image
            // and reattaches at the end.
            EventAggregator.GetEvent<DataLoggingRunningEvent>().Unsubscribe(UpdateRightArrowImage);
            // Takes the first block in list order whose arrow is showing, which is the one most
            // recently selected through FunctionBlockViewModel_PropertyChanged.
            FunctionBlockViewModel fb = this.FunctionBlocks.Where(a => a.ArrowVisibility == Visibility.Visible).First();
            if (dlep.Running)
            {
                fb.RightArrowImage = "RightDisabledArrowImage";
            }
            else
            {
                fb.RightArrowImage = "RightArrowImage";
            }
            EventAggregator.GetEvent<DataLoggingRunningEvent>().Subscribe(UpdateRightArrowImage);
        }

        /// <summary>
        ///     Adds the function blocks withcategory class.
        /// </summary>
        /// <param name="blocks">The blocks.</param>
        /// <exception cref="System.ArgumentNullException">blocks</exception>
        public void AddFunctionBlocksWithCategoryClass(IEnumerable<IFunctionBlock> blocks, ObservableCollection<TopLevelCategory> topLevelCategories, int titleId, LoadInterZoneProducerPayload producerPayload)
        {
            // Null is rejected, while an empty sequence simply adds nothing.
            if (blocks == null)
                throw new ArgumentNullException("blocks");

            foreach (IFunctionBlock functionBlock in blocks)
            {
                var functionBlockViewModel = new FunctionBlockViewModel(this.Container, functionBlock);

                // Blocks with zero producers match neither branch and are skipped.
                if (functionBlock.Producers.Count > 1)
                {
                    // These handlers are attached before it is known whether the block will be
                    // added, so they stay attached even when it is dropped below.
                    functionBlockViewModel.ProducerSelectedEventHandler += FunctionBlockViewModel_ProducerSelectedEventHandler;
                    functionBlockViewModel.ProducerAddedEventHandler += FunctionBlockViewModel_ProducerAddedEventHandler;
                    // Which producers the child keeps is decided by the child from the categories,
                    // title id and payload. The Producers check that follows looks at the result.
                    functionBlockViewModel.AddProducersWithCategoryClass(topLevelCategories, titleId, producerPayload);
                    // Deduplicates by display name. For example, if a block shown as "X" is
                    // already listed, a second block also shown as "X" is not added. The
                    // single-producer branch does no such check.
                    if (!this.FunctionBlocks.Any(fb => fb.DisplayName == functionBlockViewModel.DisplayName) && functionBlockViewModel.Producers.Count() > 0)
                        this.FunctionBlocks.Add(functionBlockViewModel);
                }
                else if (functionBlock.Producers.Count == 1)
                {
                    IProducer producer = functionBlock.Producers[0];
                    ProducerAddedEventArgs producerAddedEventArgs = new ProducerAddedEventArgs(producer);
                    // The event is raised before the block is added, so subscribers can veto it
                    // through Cancel.
                    if (ProducerAddedEventHandler != null)
                        ProducerAddedEventHandler(this, producerAddedEventArgs);

                    if (!producerAddedEventArgs.Cancel)
                    {
                        // Only single-producer blocks get this handler, which lets
                        // FunctionBlockViewModel_PropertyChanged read Producers[0] as the block's
                        // sole producer.
                        functionBlockViewModel.PropertyChanged += FunctionBlockViewModel_PropertyChanged;
                        this.FunctionBlocks.Add(functionBlockViewModel);
                    }
                }
            }
        }

        /// <summary>
        ///     Adds the function blocks.
        /// </summary>
        /// <param name="blocks">The blocks.</param>
        /// <exception cref="System.ArgumentNullException">blocks</exception>
        public void AddFunctionBlocks(IEnumerable<IFunctionBlock> blocks)
        {
            if (blocks == null)
                throw new ArgumentNullException("blocks");

            foreach (IFunctionBlock functionBlock in blocks)
            {
                var functionBlockViewModel = new FunctionBlockViewModel(this.Container, functionBlock);

                if (functionBlock.Producers.Count > 1)
                {
                    functionBlockViewModel.ProducerSelectedEventHandler += FunctionBlockViewModel_ProducerSelectedEventHandler;
                    functionBlockViewModel.ProducerAddedEventHandler += FunctionBlockViewModel_ProducerAddedEventHandler;
                    // Unlike AddFunctionBlocksWithCategoryClass, this path applies no category
                    // filter and no display-name deduplication.
                    functionBlockViewModel.AddProducers();
                    if (functionBlockViewModel.Producers.Count > 0)
                        this.FunctionBlocks.Add(functionBlockViewModel);
                }
                else if (functionBlock.Producers.Count == 1)
                {
                    IProducer producer = functionBlock.Producers[0];
                    ProducerAddedEventArgs producerAddedEventArgs = new ProducerAddedEventArgs(producer);
                    // The sender is this category rather than the child. Subscribers can cancel to
                    // keep the block out.
                    if (ProducerAddedEventHandler != null)
                        ProducerAddedEventHandler(this, producerAddedEventArgs);

                    if (!producerAddedEventArgs.Cancel)
                    {
                        functionBlockViewModel.PropertyChanged += FunctionBlockViewModel_PropertyChanged;
                        this.FunctionBlocks.Add(functionBlockViewModel);
                    }
                }
            }
        }

        private void FunctionBlockViewModel_ProducerAddedEventHandler(object sender, ProducerAddedEventArgs e)
        {
            if (this.ProducerAddedEventHandler != null)
            {
                // Re-raises with the child's original sender and args, so a Cancel set by a
                // subscriber reaches the child's args object.
                this.ProducerAddedEventHandler(sender, e);
            }
        }

        /// <summary>
        ///     Functions the block view model producer selected event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ProducerSelectedEventArgs" /> instance containing the event data.</param>
        private void FunctionBlockViewModel_ProducerSelectedEventHandler(object sender, ProducerSelectedEventArgs e)
        {
            if (this.ProducerSelectedEventHandler != null)
            {
                // Re-raises with the child as sender, unlike the selection path for
                // single-producer blocks, which passes this category.
                this.ProducerSelectedEventHandler(sender, e);
            }
        }

        /// <summary>
        ///     Functions the block view model_ property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        ///     The <see cref="PropertyChangedEventArgs" /> instance containing the event type.
        ///     <para>e.PropertyName = the name of the property changed</para>
        /// </param>
        private void FunctionBlockViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes from the children are ignored.
            if (e.PropertyName == ISSELECTED)
            {
                var fbVM = sender as FunctionBlockViewModel;
                if (fbVM != null && fbVM.IsSelected)
                {
                    // Blocks wired to this handler were added with exactly one producer, so index
                    // 0 is that producer.
                    IProducer producer = fbVM.FunctionBlock.Producers[0];
                    if (this.ProducerSelectedEventHandler != null)
                    {
                        this.ProducerSelectedEventHandler(this, new ProducerSelectedEventArgs(producer));
                    }
                    fbVM.ArrowVisibility = Visibility.Visible;
                    // From now on UpdateRightArrowImage runs whenever DataLoggingRunningEvent is
                    // published, and it switches the arrow image according to the Running flag.
                    EventAggregator.GetEvent<DataLoggingRunningEvent>().Subscribe(UpdateRightArrowImage);
                }
                else
                {
                    if (this.ProducerSelectedEventHandler != null)
                    {
                        // A null producer tells subscribers that this block's selection has been
                        // cleared.
                        this.ProducerSelectedEventHandler(this, new ProducerSelectedEventArgs(null));
                    }
                    fbVM.ArrowVisibility = Visibility.Collapsed;
                    // Detaching here means logging events no longer touch the arrow image once
                    // nothing in this category is selected.
                    EventAggregator.GetEvent<DataLoggingRunningEvent>().Unsubscribe(UpdateRightArrowImage);
                }
            }
        }

        #endregion
    }
}
