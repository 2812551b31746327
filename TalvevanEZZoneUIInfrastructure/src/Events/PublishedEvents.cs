using System;
using Microsoft.Practices.Prism.Events;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.Model.FunctionBlocks;
using Talvevan.EZZone.UI.Infrastructure.Security;
using Unity;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    #region Module Class Events
    /// <summary>
    /// SystemDisplayEvent
    /// </summary>
    public class SystemDisplayEvent : CompositePresentationEvent<IEZSystem>
    {
    }
    /// <summary>
    /// SystemSelectedEvent
    /// </summary>
    public class SystemSelectedEvent : CompositePresentationEvent<IEZSystem>
    {
    }
    /// <summary>
    /// The CurrentSystemCloseEvent is a system file close
    /// event that closes the file.
    /// </summary>
    public class CurrentSystemCloseEvent : CompositePresentationEvent<object>
    {
    }
    /// <summary>
    /// The DashboardViewEvent is a module dashboard load
    /// event that opens the dashboard.
    /// </summary>
    public class DashboardViewEvent : CompositePresentationEvent<object>
    {
    }
    /// <summary>
    /// The payload is the IEZSystem itself, and a null system is not rejected here.
    /// </summary>
    public class GlobalSettingsViewEvent : CompositePresentationEvent<IEZSystem>
    {
    }
    /// <summary>
    /// SecurityConfigurationViewEvent
    /// </summary>
    public class SecurityConfigurationViewEvent : CompositePresentationEvent<IEZSystem>
    {
    }
    #endregion

    #region MainWindow Events
    /// <summary>
    /// OpenFileRequestedEvent
    /// </summary>
    public class OpenFileRequestedEvent : CompositePresentationEvent<String>
    {
    }
    /// <summary>
    /// The CloseFileEvent is a System Close Event
    /// event that closes the file.
    /// </summary>
    public class CloseFileEvent : CompositePresentationEvent<String>
    {
    }
    /// <summary>
    /// The SaveAsEnabledEvent event enables or
    /// disables the Save As button.
    /// </summary>
    public class SaveAsEnabledEvent : CompositePresentationEvent<bool>
    {
    }
    /// <summary>
    /// The SaveEnabledEvent event enables or
    /// disables the Save button.
    /// </summary>
    public class SaveEnabledEvent : CompositePresentationEvent<bool>
    {
    }
    /// <summary>
    /// The SaveFileNameEvent is a save configuration file name event
    /// that notifies the selected file name.
    /// </summary>
    public class SaveFileNameEvent : CompositePresentationEvent<String>
    {
    }
    /// <summary>
    /// The PrintEnabledEvent event enables or
    /// disables the Print button.
    /// </summary>
    public class PrintEnabledEvent : CompositePresentationEvent<bool>
    {
    }
    /// <summary>
    /// The ExportSettingsEnabledEvent event enables or
    /// disables the Export Settings button.
    /// </summary>
    public class ExportSettingsEnabledEvent : CompositePresentationEvent<bool>
    {
    }
    /// <summary>
    /// The PrintEvent is emitted when the user
    /// initiates a print request.
    /// </summary>
    public class PrintRequestedEvent : CompositePresentationEvent<object>
    {
    }
    /// <summary>
    /// The ExportSettingsEvent is emitted when the user
    /// initiates a export settings request.
    /// </summary>
    public class ExportSettingsRequestedEvent : CompositePresentationEvent<object>
    {
    }
    /// <summary>
    /// AboutEvent
    /// </summary>
    public class AboutEvent : CompositePresentationEvent<ViewEventState>
    {
    }
    /// <summary>
    /// CultureEvent
    /// </summary>
    public class CultureEvent : CompositePresentationEvent<ViewEventState>
    {
    }
    /// <summary>
    /// HelpEvent
    /// </summary>
    public class HelpEvent : CompositePresentationEvent<IEZSystem>
    {
    }
    /// <summary>
    /// The ZoneMenuUpdateEvent is a update zone menu
    /// event to update the zone menu.
    /// </summary>
    public class ZoneMenuUpdateEvent : CompositePresentationEvent<object>
    {
    }
    /// <summary>
    /// The TurnFloatOnEvent event,
    /// turns on the floating feature.
    /// </summary>
    public class TurnFloatOnEvent : CompositePresentationEvent<object>
    {
    }
    /// <summary>
    /// The TurnFloatOffEvent event,
    /// turns off the floating feature.
    /// </summary>
    public class TurnFloatOffEvent : CompositePresentationEvent<object>
    {
    }
    #endregion

    #region Data Logging
    /// <summary>
    /// DataLoggingEditorEvent
    /// </summary>
    public class DataLoggingEditorEvent : CompositePresentationEvent<DataLoggingEventPayload>
    {
    }
    /// <summary>
    /// DataLoggingEditorAddEvent
    /// </summary>
    public class DataLoggingEditorAddEvent : CompositePresentationEvent<DataLoggingEventPayload>
    {
    }
    /// <summary>
    /// DataLoggingEditorRemoveEvent
    /// </summary>
    public class DataLoggingEditorRemoveEvent : CompositePresentationEvent<DataLoggingEventPayload>
    {
    }
    /// <summary>
    /// DataLoggingEditorUpEvent
    /// </summary>
    public class DataLoggingEditorUpEvent : CompositePresentationEvent<DataLoggingEventPayload>
    {
    }
    /// <summary>
    /// DataLoggingEditorDownEvent
    /// </summary>
    public class DataLoggingEditorDownEvent : CompositePresentationEvent<DataLoggingEventPayload>
    {
    }
    /// <summary>
    /// DataLoggingRunningEvent
    /// </summary>
    public class DataLoggingRunningEvent : CompositePresentationEvent<DataLoggingEventPayload>
    {
    }
    /// <summary>
    /// DataLoggingRefreshAvailableEvent
    /// </summary>
    public class DataLoggingRefreshAvailableEvent : CompositePresentationEvent<DataLoggingEventPayload>
    {
    }
    /// <summary>
    /// DataLoggingEventPayload
    /// </summary>
    public class DataLoggingEventPayload
    {
        /// <summary>
        /// State
        /// </summary>
        public DataLoggingEventState State { get; private set; }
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
        /// ListAction
        /// </summary>
        public DataLoggingListActions ListAction { get; private set; }
        /// <summary>
        /// DataLoggingEventPayload
        /// </summary>
        /// <param name="index"></param>
        public DataLoggingEventPayload(Int32 index)
        {
            // Only Index is set. State keeps its default enum value, references stay null and the
            // other numbers stay 0, so subscribers should read Index alone.
            Index = index;
        }
        /// <summary>
        /// DataLoggingEventPayload
        /// </summary>
        /// <param name="running"></param>
        public DataLoggingEventPayload(Boolean running)
        {
            // Only Running is set, so false here cannot be told apart from a payload where Running
            // was never set.
            Running = running;
        }
        /// <summary>
        /// DataLoggingEventPayload
        /// </summary>
        /// <param name="index"></param>
        /// <param name="instance"></param>
        /// <param name="id"></param>
        public DataLoggingEventPayload(Int32 index, Int32 instance, Int32 id)
        {
            // Device and EZSystem stay null and ListAction keeps its default, so this form
            // identifies a source only by index, instance and id.
            Index = index;
            Instance = instance;
            ProducerSourceId = id;
        }
        /// <summary>
        /// DataLoggingEventPayload
        /// </summary>
        /// <param name="device"></param>
        /// <param name="instance"></param>
        /// <param name="id"></param>
        /// <param name="listAction"></param>
        public DataLoggingEventPayload(IDevice device, Int32 instance, Int32 id, DataLoggingListActions listAction)
        {
            // Index stays 0 and State keeps its default, so a subscriber should rely on Device,
            // Instance, ProducerSourceId and ListAction only.
            Device = device;
            Instance = instance;
            ProducerSourceId = id;
            ListAction = listAction;
        }
        /// <summary>
        /// DataLoggingEventPayload
        /// </summary>
        /// <param name="state"></param>
        /// <param name="system"></param>
        /// <param name="device"></param>
        public DataLoggingEventPayload(DataLoggingEventState state, IEZSystem system, IDevice device)
        {
            // Index, Instance and ProducerSourceId stay 0 in the three state-based forms, which
            // differ only in which of EZSystem and Device is filled.
            State = state;
            EZSystem = system;
            Device = device;
        }
        /// <summary>
        /// DataLoggingEventPayload
        /// </summary>
        /// <param name="state"></param>
        /// <param name="system"></param>
        public DataLoggingEventPayload(DataLoggingEventState state, IEZSystem system)
        {
            State = state;
            EZSystem = system;
            // Device is null here, and that is what separates this payload from the form that also
            // takes a device.
            Device = null;
        }
        /// <summary>
        /// DataLoggingEventPayload
        /// </summary>
        /// <param name="state"></param>
        /// <param name="device"></param>
        public DataLoggingEventPayload(DataLoggingEventState state, IDevice device)
        {
            State = state;
            // EZSystem is null here, so subscribers must not assume every state-based payload
            // carries a system.
            EZSystem = null;
            Device = device;
        }
    }
    #endregion

    #region Network
    /// <summary>
    /// Every network event below carries a NetworkEventPayload. Each event type is its own Prism
    /// channel, so a subscriber to one never receives another, even though all share the payload
    /// type.
    /// </summary>
    public class NetworkEditorEvent : CompositePresentationEvent<NetworkEventPayload>
    {
    }

    public class NetworkAddGatewayTabItem : CompositePresentationEvent<NetworkEventPayload>
    {
    }

    public class NetworkAddAssemblyTabItem : CompositePresentationEvent<NetworkEventPayload>
    {
    }

    public class NetworkRemoveAssemblyTabItems : CompositePresentationEvent<NetworkEventPayload>
    {
    }

    public class NetworkSetEthernetProtocol : CompositePresentationEvent<NetworkEventPayload>
    {
    }

    /// <summary>
    /// Up and Down are separate events with the same payload, so a view that handles both must
    /// subscribe to each.
    /// </summary>
    public class NetworkEditorUpEvent : CompositePresentationEvent<NetworkEventPayload>
    {
    }
    public class NetworkEditorDownEvent : CompositePresentationEvent<NetworkEventPayload>
    {
    }
    public class NetworkModbusOffsetChanged : CompositePresentationEvent<NetworkEventPayload>
    {
    }
    public class NetworkMemberSelectionChanged : CompositePresentationEvent<NetworkEventPayload>
    {
    }

    /// <summary>
    /// All setters are private, so a payload cannot change after it is published, though the
    /// system, device and container it references still can. Each constructor fills only its own
    /// group of properties and leaves the rest at null, 0 or false. A subscriber should read only
    /// the fields set by the constructor the publisher used.
    /// </summary>
    public class NetworkEventPayload
    {
        /// <summary>
        /// State
        /// </summary>
        public NetworkEventState State { get; private set; }
        /// <summary>
        /// EZSystem
        /// </summary>
        public IEZSystem EZSystem { get; private set; }
        /// <summary>
        /// Device
        /// </summary>
        public IDevice Device { get; private set; }
        /// <summary>
        /// Container
        /// </summary>
        public IUnityContainer Container { get; private set; }
        /// <summary>
        /// ModbusVisible
        /// </summary>
        public bool ModbusVisible { get; private set; }
        /// <summary>
        /// CIPVisible
        /// </summary>
        public bool CIPVisible { get; private set; }
        /// <summary>
        /// ProfibusVisible
        /// </summary>
        public bool ProfibusVisible { get; private set; }
        /// <summary>
        /// NumberOfMembersAllowed
        /// </summary>
        public int NumberOfMembersAllowed { get; private set; }
        /// <summary>
        /// DataMapNumber
        /// </summary>
        public int DataMapNumber { get; private set; }
        /// <summary>
        /// Index
        /// </summary>
        public Int32 Index { get; private set; }
        /// <summary>
        /// ModbusEnabled
        /// </summary>
        public bool ModbusEnabled { get; private set; }
        /// <summary>
        /// EtherNetIPEnabled
        /// </summary>
        public bool EtherNetIPEnabled { get; private set; }


        /// <summary>
        /// NetworkEventPayload
        /// </summary>
        /// <param name="state"></param>
        /// <param name="system"></param>
        /// <param name="device"></param>
        public NetworkEventPayload(NetworkEventState state, IEZSystem system, IDevice device)
        {
            // Container stays null and every flag stays false in the state-based forms.
            State = state;
            EZSystem = system;
            Device = device;
        }
        /// <summary>
        /// NetworkEventPayload
        /// </summary>
        /// <param name="state"></param>
        /// <param name="system"></param>
        public NetworkEventPayload(NetworkEventState state, IEZSystem system)
        {
            State = state;
            EZSystem = system;
            Device = null;
        }
        /// <summary>
        /// NetworkEventPayload
        /// </summary>
        /// <param name="state"></param>
        /// <param name="device"></param>
        public NetworkEventPayload(NetworkEventState state, IDevice device)
        {
            State = state;
            EZSystem = null;
            Device = device;
        }
        /// <summary>
        /// NetworkEventPayload
        /// </summary>
        /// <param name="system"></param>
        /// <param name="device"></param>
        /// <param name="container"></param>
        /// <param name="modbusVisible"></param>
        /// <param name="cipVisible"></param>
        /// <param name="profibusVisible"></param>
        /// <param name="numberOfMembersAllowed"></param>
        public NetworkEventPayload(IEZSystem system, IDevice device, IUnityContainer container, bool modbusVisible, bool cipVisible, bool profibusVisible, int numberOfMembersAllowed)
        {
            // State keeps its default, and DataMapNumber and Index stay 0. ModbusEnabled and
            // EtherNetIPEnabled stay false, because the Visible flags set here are separate
            // properties from the Enabled flags.
            EZSystem = system;
            Device = device;
            Container = container;
            ModbusVisible = modbusVisible;
            CIPVisible = cipVisible;
            ProfibusVisible = profibusVisible;
            NumberOfMembersAllowed = numberOfMembersAllowed;
        }
        /// <summary>
        /// NetworkEventPayload
        /// </summary>
        /// <param name="system"></param>
        /// <param name="device"></param>
        /// <param name="container"></param>
        /// <param name="dataMapNumber"></param>
        public NetworkEventPayload(IEZSystem system, IDevice device, IUnityContainer container, int dataMapNumber)
        {
            // Only the data map number is added to the system, device and container. The Visible
            // and Enabled flags all stay false.
            EZSystem = system;
            Device = device;
            Container = container;
            DataMapNumber = dataMapNumber;
        }
        /// <summary>
        /// NetworkEventPayload
        /// </summary>
        /// <param name="system"></param>
        /// <param name="device"></param>
        /// <param name="container"></param>
        /// <param name="modbusEnabled"></param>
        /// <param name="etherNetIPEnabled"></param>
        public NetworkEventPayload(IEZSystem system, IDevice device, IUnityContainer container, bool modbusEnabled, bool etherNetIPEnabled)
        {
            // This differs from the Visible form only by argument count: two bools here, three
            // bools and an int there. A misplaced argument therefore picks a different overload
            // instead of failing to compile.
            EZSystem = system;
            Device = device;
            Container = container;
            ModbusEnabled = modbusEnabled;
            EtherNetIPEnabled = etherNetIPEnabled;
        }

        /// <summary>
        /// NetworkEventPayload
        /// </summary>
        /// <param name="system"></param>
        /// <param name="device"></param>
        /// <param name="index"></param>
        public NetworkEventPayload(IEZSystem system, IDevice device, int index)
        {
            // This differs from the data map form only by the missing container, so an int passed
            // here lands in Index, not DataMapNumber, and Container stays null.
            EZSystem = system;
            Device = device;
            Index = index;
        }
        /// <summary>
        /// NetworkEventPayload
        /// </summary>
        /// <param name="container"></param>
        public NetworkEventPayload(IUnityContainer container)
        {
            // Only Container is set, and EZSystem and Device stay null.
            Container = container;
        }
    }
    #endregion

    #region Restore
    /// <summary>
    /// The DeviceFactoryRestoreEvent event updates the
    /// device user arrays with responses provided by the
    /// module being restored.
    /// </summary>
    public class DeviceFactoryRestoreEvent : CompositePresentationEvent<DeviceConfigurationPayload>
    {
    }
    #endregion
}
