using System;
using System.ComponentModel;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.Model.FunctionBlocks;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    /// <summary>
    /// DeviceConfigurationPayload: the device of a system an editor works on.
    /// </summary>
    public class DeviceConfigurationPayload
    {
        public IEZSystem EZSystem { get; private set; }
        public IDevice Device { get; private set; }

        public DeviceConfigurationPayload(IEZSystem system, IDevice device)
        {
            EZSystem = system;
            Device = device;
        }
    }

    /// <summary>
    /// MemberSelectedEventArgs
    /// </summary>
    public class MemberSelectedEventArgs : EventArgs
    {
        public IMember Member { get; private set; }

        public MemberSelectedEventArgs(IMember member)
        {
            Member = member;
        }
    }

    /// <summary>
    /// ProducerSelectedEventArgs: a null producer means the selection was cleared.
    /// </summary>
    public class ProducerSelectedEventArgs : EventArgs
    {
        public IProducer Producer { get; private set; }

        public ProducerSelectedEventArgs(IProducer producer)
        {
            Producer = producer;
        }
    }

    /// <summary>
    /// ProducerAddedEventArgs: a handler sets Cancel to keep the producer from being added.
    /// </summary>
    public class ProducerAddedEventArgs : CancelEventArgs
    {
        public IProducer Producer { get; private set; }

        public ProducerAddedEventArgs(IProducer producer)
        {
            Producer = producer;
        }
    }
}
