using Microsoft.Practices.Prism.Commands;
using Unity;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using Talvevan.EZZone.Model.FunctionBlocks;
using Talvevan.EZZone.UI.Infrastructure.Events;

namespace Talvevan.EZZone.UI.Infrastructure.ViewModels
{
    /// <summary>
    /// Data Class for Producer View
    /// </summary>
    public class ProducerViewModel : ViewModelBase
    {
        #region Fields

        private string rightArrowImage;
        private Visibility visibility;
        private Visibility arrowVisibility;
        private ICommand rightCommand;
        private ICommand addTrendedPenCommand;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ProducerViewModel" /> is expanded.
        /// </summary>
        /// <value><c>true</c> if expanded; otherwise, <c>false</c>.</value>
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Gets the producer for data logging
        /// </summary>
        /// <value>The producer.</value>
        public IProducer Producer { get; private set; }


        /// <summary>
        /// Gets the display text for the Producer name.
        /// </summary>
        /// <value>The name of the display.</value>
        public string DisplayName
        {
            get
            {
                // The default name comes from the producer's source id.
                var displayName = ResourceManager.GetValue(this.Producer.ProducerSourceID);
                // Only the exact types CascadeBlock and ControlLoop2Block match. Subclasses do
                // not, because the check compares the runtime type rather than using "is".
                if(this.Producer.FunctionBlock.GetType().Equals(typeof(CascadeBlock)) || this.Producer.FunctionBlock.GetType().Equals(typeof(ControlLoop2Block)))
                {
                    // For these blocks, the listed source ids take their name from a different
                    // resource id. Source ids not listed keep the default lookup.
                    switch (this.Producer.ProducerSourceID)
                    {
                        case 2019:
                            displayName = ResourceManager.GetValue(20497);
                            break;
                        case 2020:
                            displayName = ResourceManager.GetValue(20496);
                            break;
                        case 2021:
                            displayName = ResourceManager.GetValue(241);
                            break;
                        case 72:
                        case 2125:
                            displayName = ResourceManager.GetValue(85);
                            break;
                        case 1794:
                            displayName = ResourceManager.GetValue(160);
                            break;
                        case 1795:
                            displayName = ResourceManager.GetValue(161);
                            break;
                        case 1796:
                            displayName = ResourceManager.GetValue(73);
                            break;
                    }
                }

                return displayName;
            }
        }

        /// <summary>
        /// Hides or shows this producer in its list view.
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
        /// Gets or sets the visibility of the arrow images.
        /// </summary>
        /// <value>The arrow visibility.</value>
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
        /// Gets or sets the right arrow image.
        /// </summary>
        /// <value>The right arrow image.</value>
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
        /// Commands to forward a producer to the right data logging view.
        /// </summary>
        /// <value>The right command.</value>
        public ICommand RightCommand
        {
            get
            {
                if (rightCommand == null)
                {
                    rightCommand = new DelegateCommand(Right, CanRight);
                }
                return rightCommand;
            }
        }

        /// <summary>
        /// Returns true if this viewmodel can move right.
        /// </summary>
        /// <returns><c>true</c> if this instance can move right; otherwise, <c>false</c>.</returns>
        public virtual bool CanRight()
        {
            return true;
        }

        /// <summary>
        /// Gets the add trended pen command.
        /// </summary>
        /// <value>The add trended pen command.</value>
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
        /// Returns true if this viewmodel can add a trended pen.
        /// </summary>
        /// <returns><c>true</c> if this instance can add a trended pen; otherwise, <c>false</c>.</returns>
        public virtual bool CanAddTrendedPen()
        {
            // Adding a pen is allowed only while RightArrowImage still holds the value the
            // constructor set. Any other image disables the command.
            return (RightArrowImage == "RightArrowImage");
        }

        #endregion

        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProducerViewModel"/> class.
        /// </summary>
        public ProducerViewModel(IUnityContainer container, IProducer producer)
            : base(container)
        {
            this.Producer = producer;
            // This initial value is what CanAddTrendedPen compares against.
            this.RightArrowImage = "RightArrowImage";
            this.ArrowVisibility = Visibility.Collapsed;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Move this producer to the right data logging viewmdel.
        /// </summary>
        public virtual void Right()
        {
            // Publishes the producer's instance and source id for the data logging editor to add.
            var payload = new DataLoggingEventPayload(0, Producer.Instance, Producer.ProducerSourceID);
            EventAggregator.GetEvent<DataLoggingEditorAddEvent>().Publish(payload);
        }

        /// <summary>
        /// Add a trended pen.
        /// </summary>
        public virtual void AddTrendedPen()
        {
            // The trending editor receives no payload, so it cannot tell from the event which
            // producer asked.
            this.EventAggregator.GetEvent<TrendingEditorAddEvent>().Publish(null);
        }

        #endregion
    }
}
