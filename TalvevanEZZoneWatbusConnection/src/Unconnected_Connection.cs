namespace Talvevan.EZZone.Watbus.Connection
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Minimal implementation of available communications - all operations are NO OPs
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. No alternative acceptable")]
    internal class Unconnected_Connection : IWatbusData
    {
        /// <summary>
        /// Event handler used to report a device has joined the bus (related to a DiscoverDevice operation)
        /// </summary>
        public event WatbusEventHandler DeviceJoinedBus;

        /// <summary>
        /// Event handler used to report a device has left the bus (related to a DiscoverDevice operation)
        /// </summary>
        public event WatbusEventHandler DeviceLeftBus;

        /// <summary>
        /// Event handler used to report a device was not detected as being on the bus (related to a DiscoverDevice operation)
        /// </summary>
        public event WatbusEventHandler DeviceNotOnBus;

        /// <summary>
        /// Event handler used to report the bus has been closed without error
        /// </summary>
        public event WatbusEventHandler BusClosed;

        /// <summary>
        /// Event handler used to report the bus is closing with errors
        /// </summary>
        public event WatbusEventHandler BusClosing;

        /// <summary>
        /// Gets interface type associated with this object
        /// </summary>
        public InterfaceType BusInterfaceType
        {
            // This value lets callers tell this connection apart from a real link. It is also the
            // interface type stamped on the close event arguments.
            get { return InterfaceType.Unconnected; }
        }

        /// <summary>
        /// Gets bus location associated with this object
        /// </summary>
        public string BusLocation
        {
            // This is a fixed label, not a port or network address. Code that parses BusLocation
            // as a real location will not find one here.
            get { return "Unconnected"; }
        }

        /// <summary>
        /// Gets total number of packets that have failed send queue
        /// </summary>
        public int TotalPendingRequests
        {
            get
            {
                // Nothing is ever queued, so the send queue count is fixed at zero.
                return 0;
            }
        }

        /// <summary>
        /// Gets total number of packets that have failed fetch queue
        /// </summary>
        public int TotalPendingResponses
        {
            get
            {
                // Nothing is ever fetched, so the fetch queue count is fixed at zero.
                return 0;
            }
        }

        /// <summary>
        /// Gets total number of successful sent packets (not including retries)
        /// </summary>
        public long TotalSentItems
        {
            get
            {
                // No packet is ever sent, so this counter stays at zero for the life of the
                // object.
                return 0;
            }
        }

        /// <summary>
        /// Gets total number of successful received packets (not including retries)
        /// </summary>
        public long TotalReceivedItems
        {
            get
            {
                // No packet is ever received, so this counter stays at zero.
                return 0;
            }
        }

        /// <summary>
        /// Gets total number of failed received packets
        /// </summary>
        public long TotalReceivedFailedItems
        {
            get
            {
                // No receive is attempted, so no failure is ever counted.
                return 0;
            }
        }

        /// <summary>
        /// Gets typical time to complete a successful request or response
        /// </summary>
        public int TypicalRequestTimeInMilliseconds
        {
            get
            {
                // No request is ever timed, so the typical time is zero rather than a measured
                // value.
                return 0;
            }
        }

        /// <summary>
        /// Construct device to perform NO OPs on data bus
        /// </summary>
        public Unconnected_Connection()
            : base()
        {
        }

        /// <summary>
        /// Destruct Watbus object
        /// </summary>
        ~Unconnected_Connection()
        {
        }

        /// <summary>
        /// Return whether connection thread is open with no errors
        /// </summary>
        /// <returns>True if thread is running without errors</returns>
        public bool IsOpen()
        {
            // This is false before and after Close, so a caller polling for an open bus never sees
            // one.
            return false;
        }

        /// <summary>
        /// Used to close the communications channel.
        /// Note: This method is asynchronous and does not wait until the
        /// channel is actually closed.  Use OnBusClosed and OnBusClosing events
        /// to be notified when the bus is truly closed.
        /// </summary>
        /// <param name="abort">true to immediately abort rather than gracefully exit - can abort mid-packet</param>
        public void Close(bool abort)
        {
            // One set of event arguments is shared by BusClosing and BusClosed. Only the interface
            // type is set on it. A handler that changes it changes what the second handler
            // receives.
            WatbusEventArgs args = new WatbusEventArgs();
            args.busInterfaceType = InterfaceType.Unconnected;

            // BusClosing is always raised before BusClosed. Both run on the caller's thread before
            // Close returns, so a subscriber sees both events even though nothing was ever opened.
            if (BusClosing != null)
            {
                BusClosing(this, args);
            }

            // BusClosed is raised right after BusClosing with no wait in between. Code waiting for
            // it is therefore released during the Close call itself.
            if (BusClosed != null)
            {
                BusClosed(this, args);
            }
        }

        /// <summary>
        /// Used to close the communications channel synchronously
        /// </summary>
        /// <param name="abort">true to immediately abort rather than gracefully exit - can abort mid-packet</param>
        public void CloseSync(bool abort)
        {
            // CloseSync only delegates to Close. The abort flag has no effect on either path, and
            // the events fire the same way.
            Close(abort);
        }

        /// <summary>
        /// Used to scan the communications link for the specified devices.
        /// Note: At this level, no assumptions about type are made - it purely looks for devices on the bus.
        /// </summary>
        /// <param name="deviceType">The type of device to discover</param>
        /// <param name="startingZone">Beginning zone to search</param>
        /// <param name="endingZone">Last zone to search</param>
        public void DiscoverDevices(DeviceType deviceType, int startingZone, int endingZone)
        {
            // Only DeviceNotOnBus is raised for a discovery. DeviceJoinedBus and DeviceLeftBus are
            // never raised by this class. With no subscriber the whole range is skipped, so no
            // event arguments are built.
            if (DeviceNotOnBus != null)
            {
                // The range is inclusive at both ends and walked in ascending order. For example,
                // zones 1 to 3 raise DeviceNotOnBus three times, with zone set to 1, 2 and 3. If
                // startingZone is greater than endingZone, the loop body never runs and no event
                // is raised.
                for (int zone = startingZone; zone <= endingZone; zone++)
                {
                    // Each zone gets its own event arguments. A handler that keeps the object sees
                    // the zone it was raised for, not the last zone of the loop.
                    WatbusEventArgs args = new WatbusEventArgs();
                    // deviceType is copied back unchanged, so a handler can tell which discovery
                    // request a report belongs to.
                    args.deviceType = deviceType;
                    args.zone = zone;
                    DeviceNotOnBus(this, args);
                }
            }
        }

        /// <summary>
        /// Get a dictionary of all addressable devices on the bus, event is fired as each device responds
        /// </summary>
        /// <param name="deviceType">The type of device to discover</param>
        /// <param name="startingzone">Beginning zone to search</param>
        /// <param name="endingZone">Last zone to search</param>
        /// <returns>dictionary of lock-zones, value contains error indication</returns>
        public Dictionary<int, WatbusEventArgs> DiscoverDevicesSync(DeviceType deviceType, int startingzone, int endingZone)
        {
            // The synchronous discovery throws instead of returning a dictionary of absent zones.
            // The callback form reports every zone as absent, so callers of this overload must
            // handle the exception.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to callback after determining the list of all classes in a device is available.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="deviceClassesResponse">The delegated function that is called after the action is complete</param>
        public void GetDeviceClasses(DeviceType deviceType, int zoneId, DeviceClassesResponse deviceClassesResponse)
        {
            // The callback delegate is never invoked. The failure is thrown on the caller's thread
            // instead of being delivered through the response delegate.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to get a list of all supported classes within a device.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value), assumes instance 0</param>
        /// <returns>list of classes supported by the addressed device</returns>
        public List<int> GetDeviceClasses(DeviceType deviceType, int zoneId)
        {
            // This throws rather than returning an empty list, so an empty result never means "no
            // classes" from this connection.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to callback after determining if there are multiple supported instances in a class, and how many there are.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="classId">The class to query (ie, class 72;1105 would be 72)</param>
        /// <param name="classInstanceResponse">The delegated function that is called after the action is complete</param>
        public void GetClassInstances(DeviceType deviceType, int zoneId, int classId, ClassInstanceResponse classInstanceResponse)
        {
            // The response delegate is not called. Callers must catch the exception rather than
            // wait for a callback.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to get a list of all supported instances within a class.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="classId">The class to query (ie, class 72;1105 would be 72)</param>
        /// <returns>The list of instances supported by the addressed class.</returns>
        public List<int> GetClassInstances(DeviceType deviceType, int zoneId, int classId)
        {
            // This throws instead of returning an empty list, for every zone and class.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to callback after determining the list members of a given instance, per a specified class, is available.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="classId">The class to query (ie, class 72;1105 would be 72)</param>
        /// <param name="classMembersResponse">The delegated function that is called after the action is complete</param>
        public void GetClassMembers(DeviceType deviceType, int zoneId, int classId, ClassMembersResponse classMembersResponse)
        {
            // The callback is never invoked, and the exception is raised before any argument is
            // looked at. A null delegate therefore makes no difference.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Returns all the member identifiers supported by an addressed class.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="classId">The class to query (ie, class 72;4 would be 72)</param>
        /// <returns>The list of members supported by an addressed instance per class.</returns>
        public List<int> GetClassMembers(DeviceType deviceType, int zoneId, int classId)
        {
            // This throws instead of returning an empty member list.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to get the resource identifier for the name of an addressed class.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="classId">The class to query (ie, class 72;1105 would be 72)</param>
        /// <param name="classNameResponse">The delegated function that is called after the action is complete</param>
        public void GetClassNameId(DeviceType deviceType, int zoneId, int classId, ClassNameResponse classNameResponse)
        {
            // The response delegate is never called. The failure surfaces as an exception from
            // this call.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Called to get the name identification of an addressed class.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="classId">The class to query (ie, class 72;1105 would be 72)</param>
        /// <returns>Returns the resource identifier for the addressed class.</returns>
        public int GetClassNameId(DeviceType deviceType, int zoneId, int classId)
        {
            // No resource identifier is returned, not even a default value. Every call throws.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to callback after reading a specified attribute of a member within a class and instance.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device that contains the addressed class</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="attribute">The specific attribute requested (NOTE: CompositeHandle and InterfaceHandle not supported)</param>
        /// <param name="discoverAttributeResponse">The delegated function that is called after the action is complete.</param>
        public void GetMemberAttribute(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, AttributeId attribute, DiscoverAttributeResponse discoverAttributeResponse)
        {
            // The attribute and address arguments are not inspected. Unsupported attribute kinds
            // fail the same way as supported ones.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Generic means of reading a specified attribute of a member within a class and instance.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device that contains the addressed class</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="attribute">The specific attribute requested (NOTE: CompositeHandle and InterfaceHandle not supported)</param>
        /// <returns>the set of values returned by the device.</returns>
        public WatbusAttributes GetMemberAttribute(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, AttributeId attribute)
        {
            // Every call throws, whatever attribute is requested.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to callback after reading the value of a member from a specified class and instance.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device that contains the addressed class</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="getValueResponse">The delegated function that is called after the action is complete</param>
        public void GetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, GetSetValueResponse getValueResponse)
        {
            // The value callback is never invoked. The exception reaches the caller directly.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to get the value reference by a specific combination of class, instance, member description.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value), assumes instance 0</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <returns>the set of values returned by the device.</returns>
        public WatbusAttributes GetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId)
        {
            // Every read throws. No WatbusAttributes object is created.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to write an integer value to the set variable associated with a class, instance, and member.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device that contains the addressed class</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="dataType">The data representation of value</param>
        /// <param name="value">The integer value to write</param>
        /// <param name="getSetValueResponse">The delegated function that is called after the action is complete</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, long value, GetSetValueResponse getSetValueResponse)
        {
            // Nothing is written and the value is never examined. The exception is thrown before
            // the callback could be used.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to write an integer value to the set variable associated with a class, instance, and member.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="dataType">The data representation of value</param>
        /// <param name="value">The integer value to write</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, long value)
        {
            // The write is refused whatever the data representation or value.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to write a float value to the set variable associated with a class, instance, and member.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device that contains the addressed class</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="dataType">The data representation of value</param>
        /// <param name="value">The float value to write</param>
        /// <param name="getSetValueResponse">The delegated function that is called after the action is complete</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, float value, GetSetValueResponse getSetValueResponse)
        {
            // The float is not examined. The refusal is thrown and the callback is not called.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to write a float value to the set variable associated with a class, instance, and member.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="dataType">The data representation of value</param>
        /// <param name="value">The float value to write</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, float value)
        {
            // Every float write is refused with the same exception.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to write a string value to the set variable associated with a class, instance, and member.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device that contains the addressed class</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="dataType">The data representation of value</param>
        /// <param name="value">The string to write</param>
        /// <param name="getSetValueResponse">The delegated function that is called after the action is complete</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, string value, GetSetValueResponse getSetValueResponse)
        {
            // The string argument is never read, so null and empty strings fail the same way as
            // any other text.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to write a string value to the set variable associated with a class, instance, and member.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="dataType">The data representation of value</param>
        /// <param name="value">The string to write</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, string value)
        {
            // Every string write is refused with the same exception.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to write a List of integer values to the set variable associated with a class, instance, and member.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device that contains the addressed class</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="dataType">The data representation of value</param>
        /// <param name="value">The int list of values to write</param>
        /// <param name="getSetValueResponse">The delegated function that is called after the action is complete</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, List<int> value, GetSetValueResponse getSetValueResponse)
        {
            // The list is never enumerated, so a null or empty list gives the same exception as a
            // full one.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to write a List of integer values to the set variable associated with a class, instance, and member.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="dataType">The data representation of value</param>
        /// <param name="value">The int list of values to write</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, List<int> value)
        {
            // Every list write is refused, whatever its contents.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to write a Cmi value to the set variable associated with a class, instance, and member.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device that contains the addressed class</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="dataType">The data representation of value, which must be DataRepCmi</param>
        /// <param name="value">The Cmi value to write</param>
        /// <param name="getSetValueResponse">The delegated function that is called after the action is complete</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, Cmi value, GetSetValueResponse getSetValueResponse)
        {
            // The dataType argument is not checked against the Cmi value. The refusal comes before
            // any such check.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to write a Cmi value to the set variable associated with a class, instance, and member.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="classId">The class containing the addressed member (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="dataType">The data representation of value, which must be DataRepCmi</param>
        /// <param name="value">The Cmi value to write</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation dataType, Cmi value)
        {
            // Every Cmi write is refused with the same exception.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to determine what members are exported by a given class and instance.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device that contains the addressed class</param>
        /// <param name="classId">The class containing the set of members (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="getAllMembersResponse">The delegated function that is called after the action is complete</param>
        public void GetAllMembers(DeviceType deviceType, int zoneId, int classId, int instanceId, GetAllMembersResponse getAllMembersResponse)
        {
            // The member list callback is never invoked. Callers get the exception instead.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to callback after determining all supported attributes for a given class/instance/member.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value)</param>
        /// <param name="classId">The class containing the set of members (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <param name="getAllAttributesResponse">The delegated function that is called after the action is complete</param>
        public void GetAllAttributes(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, GetAllAttributesResponse getAllAttributesResponse)
        {
            // The attribute callback is never invoked. Callers get the exception instead.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to get a list of all supported attributes for a given class/instance/member.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value), assumes instance 0</param>
        /// <param name="classId">The class containing the set of members (ie, class 72;1105 would be 72)</param>
        /// <param name="instanceId">The instance within a class (ie, class 72;2043 would be 2043)</param>
        /// <param name="memberId">The member of an instance (ie, class 72;4104 would be 4104)</param>
        /// <returns>The list of attributes supported by the addressed device</returns>
        public WatbusAttributes GetAllAttributes(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId)
        {
            // This throws rather than returning an empty attribute set.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to determine if multi-value commands are supported by an addressed zone
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value), assumes instance 0</param>
        /// <returns>True if supported, false if no</returns>
        public bool GetMultipleSupported(DeviceType deviceType, int zoneId)
        {
            // Returns false rather than throwing. A caller can probe for multi-value support
            // without an exception and then avoid GetMultipleMembersAttributes, which throws.
            return false;
        }

        /// <summary>
        /// Used to callback after reading several members' attributes in a single request.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value), assumes instance 0</param>
        /// <param name="members">list of members to query</param>
        /// <param name="attributes">which attribute to query for each members</param>
        /// <param name="getMultipleAttributesResponse">The delegated function that is called after the action is complete</param>
        public void GetMultipleMembersAttributes(DeviceType deviceType, int zoneId, List<Cmi> members, List<AttributeId> attributes, GetMultipleAttributesResponse getMultipleAttributesResponse)
        {
            // This throws even though GetMultipleSupported reports false. Callers that check that
            // capability first never reach this.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to combine several commands into a single request, the response packet is opaque until parsed
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value), assumes instance 0</param>
        /// <param name="members">list of members to query</param>
        /// <param name="attributes">which attribute to query for each members</param>
        /// <returns>The list of readings for all supported on members</returns>
        public List<WatbusAttributes> GetMultipleMembersAttributes(DeviceType deviceType, int zoneId, List<Cmi> members, List<AttributeId> attributes)
        {
            // The member and attribute lists are never read, so mismatched lengths or null lists
            // fail the same way as valid ones.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to get the basic information required to display an addressed page of an LCD menu.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value), assumes instance 0</param>
        /// <param name="interfaceSet">The LCD interface set (ie, system, analog input, outputs, etc)</param>
        /// <param name="uiPageInfoResponse">The delegated function that is called after the action is complete</param>
        public void GetUiPageInfo(DeviceType deviceType, int zoneId, int interfaceSet, UiPageInfoResponse uiPageInfoResponse)
        {
            // No LCD page information is produced. The callback is not called.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to get the basic information required to display an addressed menu within a page of an LCD menu.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value), assumes instance 0</param>
        /// <param name="interfaceSet">The LCD interface set (ie, system, analog input, outputs, etc)</param>
        /// <param name="pageId">The page of the interface set to query</param>
        /// <param name="uiMenuInfoResponse">The delegated function that is called after the action is complete</param>
        public void GetUiMenuInfo(DeviceType deviceType, int zoneId, int interfaceSet, int pageId, UiMenuInfoResponse uiMenuInfoResponse)
        {
            // No LCD menu information is produced. The callback is not called.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to get the basic information about the elements required to display an addressed menu within a page of an LCD menu.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value), assumes instance 0</param>
        /// <param name="interfaceSet">The LCD interface set (ie, system, analog input, outputs, etc)</param>
        /// <param name="menuId">The menu of the page within the interface set to query</param>
        /// <param name="menuInstance">The instance of the menu page to query</param>
        /// <param name="menuElementsResponse">The delegated function that is called after the action is complete</param>
        public void GetMenuElements(DeviceType deviceType, int zoneId, int interfaceSet, int menuId, int menuInstance, MenuElementsResponse menuElementsResponse)
        {
            // No menu elements are produced. The callback is not called.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to determine if consumer data causes are supported by an addressed zone
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value), assumes instance 0</param>
        /// <returns>True if supported, false if no</returns>
        public bool GetConsumerDataSupported(DeviceType deviceType, int zoneId)
        {
            // Returns false rather than throwing, so the capability check is safe to call.
            // GetConsumerData itself throws.
            return false;
        }

        /// <summary>
        /// Used to get the consumer data of a function block, beginning at a given instance.
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device to access (369A = lock value), assumes instance 0</param>
        /// <param name="functionBlock">The function block to query</param>
        /// <param name="startingInstance">The first instance to query for consumer data</param>
        /// <param name="consumerDataResponse">The delegated function that is called after the action is complete</param>
        public void GetConsumerData(DeviceType deviceType, int zoneId, int functionBlock, int startingInstance, ConsumerDataResponse consumerDataResponse)
        {
            // GetConsumerDataSupported returns false for every zone, so callers that check it
            // first do not reach this exception.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to command a controller reset
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device address to reset</param>
        /// <param name="deviceResetResponse">The delegated function that is called after the action is complete</param>
        public void ResetDevice(DeviceType deviceType, int zoneId, DeviceResetResponse deviceResetResponse)
        {
            // No reset is commanded, and the reset callback is never invoked.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to command a controller reset
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="zoneId">The device address to reset</param>
        public void ResetDevice(DeviceType deviceType, int zoneId)
        {
            // Every reset is refused with the same exception.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }

        /// <summary>
        /// Used to command a controller to change zone address
        /// </summary>
        /// <param name="deviceType">The type of device to query</param>
        /// <param name="currentZoneNumber">The lock-zone address to change</param>
        /// <param name="newZoneNumber">The new lock-zone address</param>
        public void ChangeZone(DeviceType deviceType, int currentZoneNumber, int newZoneNumber)
        {
            // No address change is attempted. Both zone numbers are ignored, including equal
            // values.
            throw new ApplicationException("Attempting to access IWatbusLink that is unconnected");
        }
    }
}
