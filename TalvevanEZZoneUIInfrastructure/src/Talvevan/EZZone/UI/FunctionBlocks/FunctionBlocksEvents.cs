/*
 * Declares Prism events for loading, unloading, setting and removing an inter-zone producer, for
 * turning tree-view dragging on or off, and for showing or hiding the help video. The load payload
 * carries the system, the device and the producers to exclude. The set payload names the chosen
 * producer through a settable property.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.Model.FunctionBlocks;

namespace Talvevan.EZZone.UI.FunctionBlocks
{
    public class LoadInterZoneProducerEvent : CompositePresentationEvent<LoadInterZoneProducerPayload>
    { }

    public class LoadInterZoneProducerPayload
    {
        public IEZSystem EZSystem { get; private set; }

        public IDevice Device { get; private set; }

        private List<IProducer> excludedProducers;
        public ICollection<IProducer> ExcludedProducers => excludedProducers;

        public LoadInterZoneProducerPayload(IEZSystem system, IDevice device, ICollection<IProducer> excludedProducers)
        {
            EZSystem = system;
            Device = device;
            // The collection is cast, not copied. Passing a collection that is not a List throws
            // InvalidCastException, and later changes to the caller's list show through
            // ExcludedProducers.
            this.excludedProducers = (List<IProducer>)excludedProducers;
        }
    }

    public class UnloadInterZoneProducerEvent : CompositePresentationEvent<object>
    { }

    public class SetInterZoneProducerEvent : CompositePresentationEvent<SetInterZoneProducerPayload>
    { }
    public class SetInterZoneProducerPayload
    {
        public IProducer FromProducer { get; set; }
    }
    public class RemoveInterZoneProducerEvent : CompositePresentationEvent<object>
    { }
    /// <summary>
    /// TreeView drag event.
    /// Enables or disables drag.
    /// </summary>
    public class DragNodeEvent : CompositePresentationEvent<bool>
    { }
    /// <summary>
    /// Help Video event.
    /// Shows or hides the help video.
    /// </summary>
    public class HelpVideoToolWindow : CompositePresentationEvent<bool>
    { }
}
