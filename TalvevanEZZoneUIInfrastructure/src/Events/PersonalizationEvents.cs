using System;
using Microsoft.Practices.Prism.Events;
using Talvevan.EZZone.Model;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    #region Personalization Editor Events
    /// <summary>
    /// PersonalizationEditorUpEvent
    /// </summary>
    public class PersonalizationEditorUpEvent : CompositePresentationEvent<PersonalizationEventPayload>
    {
    }
    /// <summary>
    /// PersonalizationEditorDownEvent
    /// </summary>
    public class PersonalizationEditorDownEvent : CompositePresentationEvent<PersonalizationEventPayload>
    {

    }
    #endregion

    /// <summary>
    /// PersonalizationEventPayload
    /// </summary>
    public class PersonalizationEventPayload
    {
        /// <summary>
        /// State
        /// </summary>
        public PersonalizationEventState State { get; private set; }
        /// <summary>
        /// EZSystem
        /// </summary>
        public IEZSystem EZSystem { get; private set; }
        /// <summary>
        /// Device
        /// </summary>
        public IDevice Device { get; private set; }
        /// <summary>
        /// Index
        /// </summary>
        public Int32 Index { get; private set; }
        /// <summary>
        /// Instance
        /// </summary>
        public Int32 Instance { get; private set; }
        /// <summary>
        /// ProducerSourceId
        /// </summary>
        public Int32 ProducerSourceId { get; private set; }
        /// <summary>
        /// Running
        /// </summary>
        public Boolean Running { get; private set; }

        /// <summary>
        /// PersonalizationEventPayload
        /// </summary>
        /// <param name="index"></param>
        public PersonalizationEventPayload(Int32 index)
        {
            // Only Index is ever set. No constructor assigns State, EZSystem, Device, Instance,
            // ProducerSourceId or Running, and their setters are private. They therefore always
            // hold their defaults: null, 0, false or the default State value.
            Index = index;
        }

    }
}
