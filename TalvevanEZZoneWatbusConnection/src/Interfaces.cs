/*
 * Declares the contracts a Watbus connection exposes at several layers, plus the frame-type enum
 * and the delegates that carry device-change and received-packet notifications. IWatbusLink is the
 * lowest layer: it sends raw byte packets tagged with a device type, zone, WatbusLinkFrameType and
 * transaction id, and passes incoming packets and device arrivals or removals to delegates
 * registered on it. IWatbusData and IWatbusComplete work in terms of zones, classes, instances,
 * members and attributes, and report results through the response delegates declared alongside
 * them; IWatbusData also has overloads that return the result directly. ILabVIEW repeats the
 * discovery and get/set operations with array, dictionary or WatbusAttributes results, and takes
 * temperature units on every get and set call.
 */
using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// Describes the Device Change method that is associated with a change on devices
    /// </summary>
    /// <param name="deviceAdded">True if the device is being added or false if the device is being removed.</param>
    public delegate void DeviceChanged(bool deviceAdded);

    /// <summary>
    /// No method here takes a response delegate: queries return their result from the call itself,
    /// and the sSetValue overloads return void. Addressing is passed as separate ints in the order
    /// zone, class, instance, member.
    /// </summary>
    public interface ILabVIEW
    {
        int MaxRandomMembers { get; set; }

        /// <summary>
        /// Closes the watbus device API
        /// </summary>
        void Close();

        /// <summary>
        /// Declared as a method here, whereas IWatbusLink exposes the same check as a property.
        /// </summary>
        bool IsOpen();

        /// <summary>
        /// Scans the zone range ZoneIdBegin to ZoneIdEnd for one device type and returns a
        /// dictionary keyed by int, the same shape and arguments as
        /// IWatbusData.DiscoverDevicesSync.
        /// </summary>
        Dictionary<int, WatbusEventArgs> sDiscoverDevices(DeviceType Type, int ZoneIdBegin, int ZoneIdEnd);

        /// <summary>
        /// Returns class ids as an int array, where IWatbusData.GetDeviceClasses returns a
        /// List&lt;int&gt;.
        /// </summary>
        int[] sDiscoverClasses(DeviceType Type, int ZoneId);

        int[] sDiscoverInstances(DeviceType Type, int ZoneId, int ClassId);

        /// <summary>
        /// Like instances, members are looked up by zone and class only, with no instance id, so
        /// the member list describes the class rather than one instance.
        /// </summary>
        int[] sDiscoverMembers(DeviceType Type, int ZoneId, int ClassId);

        /// <summary>
        /// Yields a single int name id for the class, not a string.
        /// </summary>
        int sDiscoverName(DeviceType Type, int ZoneId, int ClassId);

        /// <summary>
        /// Unlike IWatbusData.GetValue, this also takes temperature units and an eReadType. The
        /// eReadType chooses between returning only the Value attribute and returning the value
        /// with its other attributes, packed into one WatbusAttributes.
        /// </summary>
        WatbusAttributes sGetValue(
                                    DeviceType Type,
                                    int ZoneId,
                                    int ClassId,
                                    int InstanceId,
                                    int MemberId,
                                    eTemperatureUnits TemperatureUnits,
                                    eReadType ReadType
                                    );

        /// <summary>
        /// Pairs a long with an explicit DataRepresentation, since a long alone does not say which
        /// Watbus kind, such as Unsigned8Bit, Signed32Bit or EnumeratedList, the device receives.
        /// </summary>
        void sSetValue(
                        DeviceType Type,
                        int ZoneId,
                        int ClassId,
                        int InstanceId,
                        int MemberId,
                        DataRepresentation Representation,
                        long Value,
                        eTemperatureUnits TemperatureUnits
                        );

        /// <summary>
        /// The float, string and Cmi overloads carry no DataRepresentation, so the caller does not
        /// choose the representation for them.
        /// </summary>
        void sSetValue(
                        DeviceType Type,
                        int ZoneId,
                        int ClassId,
                        int InstanceId,
                        int MemberId,
                        float Value,
                        eTemperatureUnits TemperatureUnits
         );

        void sSetValue(
                        DeviceType Type,
                        int ZoneId,
                        int ClassId,
                        int InstanceId,
                        int MemberId,
                        string Value,
                        eTemperatureUnits TemperatureUnits
        );

        void sSetValue(
                        DeviceType Type,
                        int ZoneId,
                        int ClassId,
                        int InstanceId,
                        int MemberId,
                        Cmi Value,
                        eTemperatureUnits TemperatureUnits
                      );

        /// <summary>
        /// int[] values travel with a representation; ListOfInts is the DataRepresentation that
        /// describes a buffer of int32 values.
        /// </summary>
        void sSetValue(
                        DeviceType Type,
                        int ZoneId,
                        int ClassId,
                        int InstanceId,
                        int MemberId,
                        DataRepresentation Representation,
                        int[] Value,
                        eTemperatureUnits TemperatureUnits
                        );

        /// <summary>
        /// The four overloads differ only in how the member set is shaped: List&lt;Cmi&gt;, Cmi[],
        /// a two-dimensional int array or a flat int array. Each returns a WatbusAttributes array
        /// for the requested attribute ids in one zone.
        /// </summary>
        WatbusAttributes[] sGetRandomAttributes(
                                                DeviceType Type,
                                                int ZoneId,
                                                List<Cmi> Members,
                                                List<AttributeId> Attributes,
                                                eTemperatureUnits TemperatureUnits
                                                );

        WatbusAttributes[] sGetRandomAttributes(
                                                DeviceType Type,
                                                int ZoneId,
                                                Cmi[] Members,
                                                AttributeId[] Attributes,
                                                eTemperatureUnits TemperatureUnits
                                                );

        WatbusAttributes[] sGetRandomAttributes(
                                                DeviceType Type,
                                                int ZoneId,
                                                int[,] Members,
                                                AttributeId[] Attributes,
                                                eTemperatureUnits TemperatureUnits
                                                );

        WatbusAttributes[] sGetRandomAttributes(
                                                DeviceType Type,
                                                int ZoneId,
                                                int[] Members,
                                                AttributeId[] Attributes,
                                                eTemperatureUnits TemperatureUnits
                                                );
    }

    /// <summary>
    /// Every method returns void. Results, where requested, arrive through the response delegate
    /// passed last, so any state the caller needs must outlive the call until that delegate runs.
    /// </summary>
    public interface IWatbusComplete
    {
        /// <summary>
        /// The options byte goes out with the request, and VersionResponse reports major, minor and
        /// an options byte back.
        /// </summary>
        void Version(DeviceType deviceType, int zoneId, byte options, VersionResponse response);

        /// <summary>
        /// DiscoverFunctionsResponse carries only the function list and status, not device type or
        /// zone. A caller running several discoveries at once has to tell the answers apart itself,
        /// for example by passing a separate delegate per request.
        /// </summary>
        void DiscoverFunctions(DeviceType deviceType, int zoneId, DiscoverFunctionsResponse response);

        void DiscoverClasses(DeviceType deviceType, int zoneId, DeviceClassesResponse response);

        void DiscoverInstances(DeviceType deviceType, int zoneId, int classId, ClassInstanceResponse response);

        void DiscoverMembers(DeviceType deviceType, int zoneId, int classId, ClassMembersResponse response);

        void DiscoverName(DeviceType deviceType, int zoneId, int classId, ClassNameResponse response);

        /// <summary>
        /// Addresses one attribute of one member, down to instance and member id; the response
        /// echoes the AttributeId but none of the addressing ids.
        /// </summary>
        void DiscoverAttribute(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, AttributeId attribute, DiscoverAttributeResponse response);

        /// <summary>
        /// This and the next overload differ only in delegate type, and GetSetValueResponse and
        /// GetAllAttributesResponse have identical parameters. A lambda with untyped parameters, or
        /// a method group, therefore matches both, so callers pass an explicitly typed delegate or
        /// cast.
        /// </summary>
        void GetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, eTemperatureUnits temperatureUnits, GetSetValueResponse response);

        void GetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, eTemperatureUnits temperatureUnits, GetAllAttributesResponse response);

        /// <summary>
        /// The overload without a response takes the same addressing and representation, but no
        /// delegate reports completion or failure.
        /// </summary>
        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, long value, eTemperatureUnits temperatureUnits, GetSetValueResponse response);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, long value, eTemperatureUnits temperatureUnits);

        /// <summary>
        /// In this pair the response-taking float overload has no DataRepresentation while the one
        /// without a response does. The string and Cmi pairs split the same way, so switching
        /// between the two forms changes whether the caller supplies the representation.
        /// </summary>
        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, float value, eTemperatureUnits temperatureUnits, GetSetValueResponse response);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, float value, eTemperatureUnits temperatureUnits);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, string value, eTemperatureUnits temperatureUnits, GetSetValueResponse response);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, string value, eTemperatureUnits temperatureUnits);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, Cmi value, eTemperatureUnits temperatureUnits, GetSetValueResponse response);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, Cmi value, eTemperatureUnits temperatureUnits);

        /// <summary>
        /// List&lt;int&gt; is the one value type whose two SetValue overloads both take a
        /// DataRepresentation.
        /// </summary>
        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, List<int> value, eTemperatureUnits temperatureUnits, GetSetValueResponse response);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, List<int> value, eTemperatureUnits temperatureUnits);

        /// <summary>
        /// Reads a whole class instance; GetAllValueResponse delivers the device type, zone and a
        /// dictionary of WatbusAttributes keyed by int.
        /// </summary>
        void GetClass(DeviceType deviceType, int zoneId, int classId, int instanceId, eTemperatureUnits temperatureUnits, GetAllValueResponse response);

        /// <summary>
        /// Writes the given members of one class instance and reports through the same
        /// GetAllValueResponse shape as GetClass.
        /// </summary>
        void SetClass(DeviceType deviceType, int zoneId, int classId, int instanceId, List<WatbusAttributes> members, eTemperatureUnits temperatureUnits, GetAllValueResponse response);

        /// <summary>
        /// Members and attribute ids are passed as two separate lists, and the answer is a list of
        /// WatbusAttributes.
        /// </summary>
        void GetRandomAttributes(DeviceType deviceType, int zoneId, List<Cmi> members, List<AttributeId> attributes, eTemperatureUnits temperatureUnits, GetMultipleAttributesResponse response);

        /// <summary>
        /// SetRandomValuesResponse receives a list of Cmi documented as the members that were not
        /// set, so an empty list means every member was set.
        /// </summary>
        void SetRandomValues(DeviceType deviceType, int zoneId, List<WatbusAttributes> members, eTemperatureUnits temperatureUnits, SetRandomValuesResponse response);
    }

    /// <summary>
    /// Defines the Watbus Data Interface.
    /// </summary>
    public interface IWatbusData
    {
        event WatbusEventHandler DeviceJoinedBus;

        event WatbusEventHandler DeviceLeftBus;

        event WatbusEventHandler DeviceNotOnBus;

        event WatbusEventHandler BusClosed;

        event WatbusEventHandler BusClosing;

        #region Properties
        /// <summary>
        /// Gets the type of the bus interface type.
        /// </summary>
        /// <value>The type of the bus interface.</value>
        InterfaceType BusInterfaceType { get; }

        /// <summary>
        /// Gets the bus location.
        /// </summary>
        /// <value>The bus location.</value>
        string BusLocation { get; }

        /// <summary>
        /// Pending counts are int, while the cumulative sent and received totals are long, which
        /// leaves room past int.MaxValue on a long-lived connection.
        /// </summary>
        int TotalPendingRequests { get; }

        int TotalPendingResponses { get; }

        long TotalSentItems { get; }

        long TotalReceivedItems { get; }

        long TotalReceivedFailedItems { get; }

        /// <summary>
        /// Reported in whole milliseconds, whereas IWatbusLink gives its per-item time as a
        /// TimeSpan.
        /// </summary>
        int TypicalRequestTimeInMilliseconds { get; }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Determines if the bus is open.
        /// </summary>
        bool IsOpen();

        /// <summary>
        /// Closes the specified bus reader.
        /// </summary>
        void Close(bool abort);

        /// <summary>
        /// Takes the same abort flag as Close and also returns void; the two differ only in their
        /// implementations.
        /// </summary>
        void CloseSync(bool abort);

        /// <summary>
        /// Returns void and takes no response delegate, so results do not come back from this call;
        /// DiscoverDevicesSync returns them as a dictionary keyed by int instead.
        /// </summary>
        void DiscoverDevices(DeviceType deviceType, int startingZone, int endingZone);

        Dictionary<int, WatbusEventArgs> DiscoverDevicesSync(DeviceType deviceType, int startingZone, int endingZone);

        /// <summary>
        /// The lookups from here on mostly come in pairs: the overload with a response delegate
        /// returns void, and the one without returns the result, here a List&lt;int&gt;, directly.
        /// </summary>
        void GetDeviceClasses(DeviceType deviceType, int zoneId, DeviceClassesResponse deviceClassesResponse);

        List<int> GetDeviceClasses(DeviceType deviceType, int zoneId);

        void GetClassInstances(DeviceType deviceType, int zoneId, int classId, ClassInstanceResponse classInstanceResponse);

        List<int> GetClassInstances(DeviceType deviceType, int zoneId, int classId);

        void GetClassMembers(DeviceType deviceType, int zoneId, int classId, ClassMembersResponse classMembersResponse);

        List<int> GetClassMembers(DeviceType deviceType, int zoneId, int classId);

        void GetClassNameId(DeviceType deviceType, int zoneId, int classId, ClassNameResponse classNameResponse);

        int GetClassNameId(DeviceType deviceType, int zoneId, int classId);

        void GetMemberAttribute(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, AttributeId attribute, DiscoverAttributeResponse discoverAttributeResponse);

        WatbusAttributes GetMemberAttribute(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, AttributeId attribute);

        /// <summary>
        /// Unlike the ILabVIEW and IWatbusComplete versions, these GetValue overloads take no
        /// temperature units.
        /// </summary>
        void GetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, GetSetValueResponse getSetValueResponse);

        WatbusAttributes GetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId);

        /// <summary>
        /// Every SetValue overload here takes a DataRepresentation named dataType, even for float,
        /// string and Cmi values, and each value type has a form with a response and one without.
        /// </summary>
        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, long value, GetSetValueResponse getSetValueResponse);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, long value);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, float value, GetSetValueResponse getSetValueResponse);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, float value);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, string value, GetSetValueResponse getSetValueResponse);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, string value);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, List<int> value, GetSetValueResponse getSetValueResponse);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, List<int> value);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, Cmi value, GetSetValueResponse getSetValueResponse);

        void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, Cmi value);

        /// <summary>
        /// Only a callback form exists; the GetAllMembersResponse dictionary is keyed by int with
        /// one WatbusAttributes per entry.
        /// </summary>
        void GetAllMembers(DeviceType deviceType, int zoneId, int classId, int instanceId, GetAllMembersResponse getAllMembersResponse);

        void GetAllAttributes(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, GetAllAttributesResponse getAllAttributesResponse);

        WatbusAttributes GetAllAttributes(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId);

        /// <summary>
        /// Returns a bool for one device type and zone, which callers can consult before the
        /// multiple-members requests below.
        /// </summary>
        bool GetMultipleSupported(DeviceType deviceType, int zoneId);

        /// <summary>
        /// Takes the same inputs as IWatbusComplete.GetRandomAttributes minus temperature units;
        /// the overload without a delegate returns a List&lt;WatbusAttributes&gt;.
        /// </summary>
        void GetMultipleMembersAttributes(DeviceType deviceType, int zoneId, List<Cmi> members, List<AttributeId> attributes, GetMultipleAttributesResponse getMultipleAttributesResponse);

        List<WatbusAttributes> GetMultipleMembersAttributes(DeviceType deviceType, int zoneId, List<Cmi> members, List<AttributeId> attributes);

        /// <summary>
        /// Each UI query adds addressing: pages take an interface set, menus add a page id, and
        /// elements take a menu id and menu instance. These results arrive only through their
        /// delegates.
        /// </summary>
        void GetUiPageInfo(DeviceType deviceType, int zoneId, int interfaceSet, UiPageInfoResponse uiPageInfoResponse);

        void GetUiMenuInfo(DeviceType deviceType, int zoneId, int interfaceSet, int pageId, UiMenuInfoResponse uiMenuInfoResponse);

        void GetMenuElements(DeviceType deviceType, int zoneId, int interfaceSet, int menuId, int menuInstance, MenuElementsResponse menuElementsResponse);

        bool GetConsumerDataSupported(DeviceType deviceType, int zoneId);

        /// <summary>
        /// Reads function block data starting at the given instance; ConsumerDataResponse reports
        /// how many instance entries its list holds.
        /// </summary>
        void GetConsumerData(DeviceType deviceType, int zoneId, int functionBlock, int startingInstance, ConsumerDataResponse consumerDataResponse);

        /// <summary>
        /// DeviceResetResponse receives only the zone and status, not the device type.
        /// </summary>
        void ResetDevice(DeviceType deviceType, int zoneId, DeviceResetResponse deviceResetResponse);

        void ResetDevice(DeviceType deviceType, int zoneId);

        /// <summary>
        /// Changes the Watbus addresses of a <see cref="DeviceType"/> in the connection.
        /// </summary>
        /// <param name="deviceType">The <see cref="DeviceType"/> to change</param>
        /// <param name="currentZoneNumber">The current numeric ID of the Watbus Zone</param>
        /// <param name="newZoneNumber">The new numeric Id of the Watbus Zone</param>
        void ChangeZone(DeviceType deviceType, Int32 currentZoneNumber, Int32 newZoneNumber);

        #endregion // Methods
    }

    /// <summary>
    /// Defines the Watbus Link Interface.
    /// </summary>
    public interface IWatbusLink
    {
        /// <summary>
        /// Uses plain EventHandler rather than WatbusEventHandler, so handlers get no packet or
        /// device data with it.
        /// </summary>
        event EventHandler ReceivedBufferEmptyWhilePaused;

        InterfaceType BusInterfaceType { get; }
        string BusLocation { get; }
        bool IsOpen { get; }
        bool PauseSending { get; set; }
        /// <summary>
        /// The Obsolete attribute turns every use of QueueSize into a build warning that points
        /// callers to SendQueueSize.
        /// </summary>
        [Obsolete("Use SendQueueSize property instead")]    // Deprecated in  3.1.3, future version will remove this
        int QueueSize { get; }
        /// <summary>
        /// Receive and send queues are counted separately.
        /// </summary>
        int ReceiveQueueSize { get; }
        int SendQueueSize { get; }
        long TotalFailedReceivedItems { get; }
        long TotalReceivedItems { get; }
        long TotalSentItems { get; }
        TimeSpan TypicalTimePerQueueItem { get; }

        /// <summary>
        /// The link's flag is named flush, while IWatbusData.Close takes one named abort, so a
        /// caller bridging the two layers should not pass the same boolean through unexamined.
        /// </summary>
        void Close(bool flush);


        /// <summary>
        /// Takes a single int destination rather than the device type and zone pair that SendPacket
        /// uses.
        /// </summary>
        void Flush(int destination);


        /// <summary>
        /// DeviceChanged receives only a bool, true for an added device and false for a removed
        /// one, with no device type or zone.
        /// </summary>
        void RegisterDeviceChangedMethod(DeviceChanged deviceChangedMethod);


        /// <summary>
        /// ReceivedPacket supplies the sender's type and zone, the frame type and a transaction id,
        /// and passes packetLength alongside the array so a handler can take the byte count from
        /// it.
        /// </summary>
        void RegisterReceivedPacketMethod(ReceivedPacket receivedPacketMethod);


        /// <summary>
        /// The uint transactionId travels with the packet, and ReceivedPacket hands a transaction
        /// id back with incoming packets where applicable, which lets a reply be matched to its
        /// request.
        /// </summary>
        void SendPacket(DeviceType deviceType, int zoneId, WatbusLinkFrameType frameType, byte[] packet, uint transactionId);

    }

    /// <summary>
    ///   Callback Delegate definition for the Watbus receive method.
    /// </summary>
    /// <param name="deviceType">The device type that sent the packet</param>
    /// <param name="sourceZone">The zone number of the device that sent the packet</param>
    /// <param name="frameType">The <see cref="WatbusLinkFrameType"/> of this packet</param>
    /// <param name="packetLength">The length of the received packet</param>
    /// <param name="packet">The packet that was received</param>
    /// <param name="transactionId">The transaction id of the recieved packet if applicable</param>
    public delegate void ReceivedPacket(DeviceType deviceType, int sourceZone, WatbusLinkFrameType frameType, int packetLength, byte[] packet, uint transactionId);

    /// <summary>
    ///   Identifying frame type associated with the current packet.
    /// </summary>
    public enum WatbusLinkFrameType
    {
        /// <summary>
        ///   Used by the device locator when pinging a device and 
        ///   expecting a response back
        /// </summary>
        PingingDevice = 0,

        /// <summary>
        ///   Used by the device locator when sending a request that
        ///   requires a response
        /// </summary>
        RequestExpectingReply = 1,

        /// <summary>
        ///   Used by the device locator when sending a request that does
        ///   not require a response
        /// </summary>
        RequestNotExpectingReply = 2,

        /// <summary>
        ///   Used by the device locator when sending a reply to a
        ///   request for data
        /// </summary>
        Reply = 3,

        /// <summary>
        ///   Used for broadcast packets where no reply is expected or 
        ///   will be understood by other devices
        /// </summary>
        Broadcast = 4,

        /// <summary>
        ///   Used for a reply timeout.  An unexpected timeout.
        /// </summary>
        ReplyTimeout = 5,

        /// <summary>
        ///   Used for Delayed Response indicators.
        /// </summary>
        DelayedResponse = 6,

        /// <summary>
        ///   Used for zone renumbering response frames.
        /// </summary>
        ChangeAddressRequest = 7
    }
}
