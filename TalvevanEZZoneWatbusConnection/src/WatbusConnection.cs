using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using ExtendedObjectPool;

namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// Connection over an IWatbusLink. Each request registers a transaction id in RegisterCallback,
    /// and ReceivedPacket matches replies and timeouts back to it. busPopulation tracks known
    /// devices keyed by DeviceHash. The s-prefixed methods block until their callback has run.
    /// </summary>
    public class WatbusConnection : IWatbusData, IWatbusComplete, ILabVIEW, IDisposable
    {
        /// <summary>
        /// max number to check for devices to come online
        /// </summary>
        private const int RESET_MAX_CHECKS = 20;

        /// <summary>
        /// Signalled when a synchronous call has received its response.
        /// </summary>
        private AutoResetEvent semResponse;

        /// <summary>
        /// Devices found by the synchronous discovery.
        /// </summary>
        private Dictionary<int, WatbusEventArgs> sListOfDevices;

        /// <summary>
        /// Attributes returned to a synchronous call.
        /// </summary>
        private List<WatbusAttributes> sListOfAttributes;

        /// <summary>
        /// Integers returned to a synchronous call.
        /// </summary>
        private List<int> sListOfInts;

        /// <summary>
        /// Status of the last synchronous call.
        /// </summary>
        private CallbackStatusInfo syncStatus;

        /// <summary>
        /// Counts the zones answered during a synchronous discovery.
        /// </summary>
        private Semaphore semDiscovery;

        /// <summary>
        /// Allows only one synchronous call at a time.
        /// </summary>
        private Semaphore semSync;

        /// <summary>
        /// Pool of response objects shared by all connections.
        /// </summary>
        private static Pool<ResponseData> responseDataPool;

        /// <summary>
        /// The link layer used for communications.
        /// </summary>
        private IWatbusLink connection;

        /// <summary>
        /// number of times to repsond with generic value
        /// </summary>
        public int MaxRandomMembers { get; set; }

        /// <summary>
        /// Constructor for the WatbusConnection class. This class provides automatic protocol translation 
        /// between our LabVIEW style device calls and translating them to our Watbus packets which are in 
        /// our custom binary format. This class additionally customizes the Watbus link layer to ensure 
        /// maximum reliability, automatic retrying of packets once or twice, as well as other error 
        /// checking and link layer safeguards to ensure robust, reliable communication all the time.
        /// 
        /// This class is what is wrapped in a .NET dll. The main EZZone class utilizes this wrapper dll
        /// class in a direct manner.
        /// </summary>
        private void LabVIEWConnection()
        {
            // Created non-signalled, so the first wait blocks until a response callback sets it.
            // semSync starts with one free slot and allows no more than one.
            semResponse = new AutoResetEvent(false);
            semSync = new Semaphore(1, 1);
            sListOfAttributes = new List<WatbusAttributes>();
            sListOfInts = new List<int>();

            // Used as the batch size in sGetRandomAttributes, so one request carries at most 20
            // members.
            MaxRandomMembers = RESET_MAX_CHECKS;
        }
        /// <summary>
        /// Called by LabVIEW Wrapper
        /// </summary>
        public void Close()
        {
            // Close(true) is the abort form. It neither flushes queued packets nor waits, because
            // the close runs on another thread. The handles are released right after the close is
            // started, so the blocking calls cannot be made afterwards.
            Close(true);
            semResponse = null;
            semSync = null;
            sListOfAttributes = null;
            sListOfInts = null;
        }
        #region DiscoverDevices

        /// <summary>
        /// Called by LabVIEW
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneIdBegin"></param>
        /// <param name="ZoneIdEnd"></param>
        /// <returns></returns>
        public Dictionary<int, WatbusEventArgs> sDiscoverDevices(DeviceType Type, int ZoneIdBegin, int ZoneIdEnd)
        {
            WatbusEventHandler localDeviceJoinedBus = DeviceJoinedBus;
            WatbusEventHandler localDeviceLeftBus = DeviceLeftBus;
            WatbusEventHandler localDeviceNotOnBus = DeviceNotOnBus;

            sListOfDevices = new Dictionary<int, WatbusEventArgs>();

            int numZones = ZoneIdEnd - ZoneIdBegin + 1;

            DeviceData d;

            // busPopulation is keyed by DeviceHash and holds every device type. Only the known
            // devices of this Type within the zone range are copied into the result.
            foreach (int i in busPopulation.Keys)
            {
                d = busPopulation[i];
                if (d.DeviceParameters.deviceType == Type && d.DeviceParameters.zone >= ZoneIdBegin && d.DeviceParameters.zone <= ZoneIdEnd)
                {
                    sListOfDevices.Add(d.DeviceParameters.zone, d.DeviceParameters);
                }
            }

            // The initial permit count is the number of those known devices, and the maximum is
            // the number of zones in the range. Their Joined events find them already in the
            // result, so Add throws and releases no permit; each other zone's Joined or NotOnBus
            // event releases one. For example, with a range of 1 to 8 and 2 known devices in it,
            // 2 permits exist at the start and the loop below takes all 8.
            semDiscovery = new Semaphore(sListOfDevices.Count, numZones);

            // The caller's handlers are set aside and replaced for the duration of the call.
            // Subscribers therefore see no discovery events while this method runs.
            DeviceJoinedBus = new WatbusEventHandler(LabVIEWConnection_DeviceJoinedBus);
            DeviceLeftBus = new WatbusEventHandler(LabVIEWConnection_DeviceLeftBus);
            DeviceNotOnBus = new WatbusEventHandler(LabVIEWConnection_DeviceNotOnBus);

            try
            {
                DiscoverDevices(Type, ZoneIdBegin, ZoneIdEnd);
            }
            catch
            {
                // The saved handlers are put back when DiscoverDevices refuses the range.
                DeviceJoinedBus = localDeviceJoinedBus;
                DeviceLeftBus = localDeviceLeftBus;
                DeviceNotOnBus = localDeviceNotOnBus;
                throw;
            }

            // Blocks with no timeout until numZones permits have been taken. Completion depends on
            // every zone in the range producing a Joined or NotOnBus event.
            for (int i = 0; i < numZones; i++)
            {
                semDiscovery.WaitOne();
            }

            // The saved handlers are put back on the normal path too.
            DeviceJoinedBus = localDeviceJoinedBus;
            DeviceLeftBus = localDeviceLeftBus;
            DeviceNotOnBus = localDeviceNotOnBus;

            return (sListOfDevices);
        }
        /// <summary>
        /// LabVIEW Device Discover Device comes online
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        void LabVIEWConnection_DeviceJoinedBus(object o, WatbusEventArgs e)
        {
            // Dictionary.Add throws ArgumentException when the zone is already in sListOfDevices.
            // The exception goes to the code that raised DeviceJoinedBus.
            sListOfDevices.Add(e.zone, e);

            semDiscovery.Release();
        }
        /// <summary>
        /// LabVIEW Device Discover Device goeso ffline
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        void LabVIEWConnection_DeviceLeftBus(object o, WatbusEventArgs e)
        {
            // Removes the zone from the result but releases no permit. Only Joined and NotOnBus
            // events move the wait in sDiscoverDevices forward.
            sListOfDevices.Remove(e.zone);
        }
        /// <summary>
        /// LabVIEW Discover Device - no device discovered
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        void LabVIEWConnection_DeviceNotOnBus(object o, WatbusEventArgs e)
        {
            semDiscovery.Release();
        }
        #endregion

        /// <summary>
        /// LabVIEW Discover Class List
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <returns></returns>
        public int[] sDiscoverClasses(DeviceType Type, int ZoneId)
        {
            // Pattern shared by the s-prefixed wrappers. semSync lets one blocking call through at
            // a time, because the shared result fields and semResponse serve a single request. The
            // async call's callback fills the fields and sets semResponse. The wait has no
            // timeout. A non-success status becomes an ApplicationException carrying the status
            // message. semSync is released on both the normal and the exception path.
            semSync.WaitOne();

            int[] retval;

            try
            {
                DiscoverClasses(Type, ZoneId, sDiscoverClassesResponse);

                semResponse.WaitOne();

                if (syncStatus.Status != CallbackStatus.CompletedSuccessfully)
                {
                    throw (new ApplicationException(syncStatus.Message));
                }

                // The result is copied out before semSync is released. The next caller's callback
                // replaces sListOfInts.
                retval = sListOfInts.ToArray();
                
                semSync.Release();

            }
            catch
            {
                semSync.Release();
                throw;
            }

            return (retval);
        }
        private void sDiscoverClassesResponse(DeviceType deviceType, int zone, List<int> classList, CallbackStatusInfo statusInfo)
        {
            // The list is copied, so the caller of the callback keeps its own list. The status is
            // stored before Set so the waiting thread reads a complete result.
            sListOfInts = classList.ToList<int>();
            syncStatus = statusInfo;
            semResponse.Set();
        }

        /// <summary>
        /// Discover Instances
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="ClassId"></param>
        /// <returns></returns>
        public int[] sDiscoverInstances(DeviceType Type, int ZoneId, int ClassId)
        {
            // Same blocking pattern as sDiscoverClasses, with the instance list as the result.
            semSync.WaitOne();

            int[] retval;

            try
            {
                DiscoverInstances(Type, ZoneId, ClassId, sDiscoverInstancesResponse);

                semResponse.WaitOne();

                if (syncStatus.Status != CallbackStatus.CompletedSuccessfully)
                {
                    throw (new ApplicationException(syncStatus.Message));
                }

                retval = sListOfInts.ToArray();

                semSync.Release();
            }
            catch
            {
                semSync.Release();
                throw;
            }

            return (retval);
        }
        private void sDiscoverInstancesResponse(DeviceType deviceType, int zone, int classId, List<int> instanceList, CallbackStatusInfo statusInfo)
        {
            sListOfInts = instanceList.ToList<int>();
            syncStatus = statusInfo;
            semResponse.Set();
        }

        /// <summary>
        /// Discover Members
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="ClassId"></param>
        /// <returns></returns>
        public int[] sDiscoverMembers(DeviceType Type, int ZoneId, int ClassId)
        {
            // Same blocking pattern as sDiscoverClasses, with the member list as the result.
            semSync.WaitOne();
            int[] retval;

            try
            {
                DiscoverMembers(Type, ZoneId, ClassId, sDiscoverMembersResponse);

                semResponse.WaitOne();

                if (syncStatus.Status != CallbackStatus.CompletedSuccessfully)
                {
                    throw (new ApplicationException(syncStatus.Message));
                }

                retval = sListOfInts.ToArray();
                semSync.Release();
                return (retval);

            }
            catch
            {
                semSync.Release();
                throw;
            }
        }
        private void sDiscoverMembersResponse(DeviceType deviceType, int zone, int classId, List<int> membersList, CallbackStatusInfo statusInfo)
        {
            sListOfInts = membersList.ToList<int>();
            syncStatus = statusInfo;
            semResponse.Set();
        }

        /// <summary>
        /// Discover Name
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="ClassId"></param>
        /// <returns></returns>
        public int sDiscoverName(DeviceType Type, int ZoneId, int ClassId)
        {
            // Same blocking pattern as sDiscoverClasses. The single name id comes back as the only
            // element of sListOfInts.
            semSync.WaitOne();

            int retval;

            try
            {
                DiscoverName(Type, ZoneId, ClassId, sDiscoverNameResponse);

                semResponse.WaitOne();

                if (syncStatus.Status != CallbackStatus.CompletedSuccessfully)
                {
                    throw (new ApplicationException(syncStatus.Message));
                }

                retval = sListOfInts[0];

                semSync.Release();
            }
            catch
            {
                semSync.Release();
                throw;
            }

            return (retval);
        }
        void sDiscoverNameResponse(DeviceType deviceType, int zone, int classId, int nameId, CallbackStatusInfo statusInfo)
        {
            // The list is cleared and refilled in place so that index 0 holds this reply's name
            // id.
            sListOfInts.Clear();
            sListOfInts.Add(nameId);

            syncStatus = statusInfo;
            semResponse.Set();
        }

        /// <summary>
        /// Discover Attributes
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="ClassId"></param>
        /// <param name="InstanceId"></param>
        /// <param name="MemberId"></param>
        /// <param name="TemperatureUnits"></param>
        /// <param name="ReadType"></param>
        /// <returns></returns>
        public WatbusAttributes sGetValue(DeviceType Type, int ZoneId, int ClassId, int InstanceId, int MemberId,
                                            eTemperatureUnits TemperatureUnits, eReadType ReadType)
        {
            // Same blocking pattern as sDiscoverClasses.
            semSync.WaitOne();

            WatbusAttributes retval;

            try
            {
                // The read type selects the callback delegate type, and the value handler
                // dispatches on it. sGetValueResponse fits both delegates because both take the
                // attributes and the status.
                if (ReadType == eReadType.eREAD_TYPE_VALUE_ONLY)
                {
                    GetValue(Type, ZoneId, ClassId, InstanceId, MemberId, ReadType, TemperatureUnits, new GetSetValueResponse(sGetValueResponse));
                }
                else
                {
                    GetValue(Type, ZoneId, ClassId, InstanceId, MemberId, ReadType, TemperatureUnits, new GetAllAttributesResponse(sGetValueResponse));
                }
                semResponse.WaitOne();

                if (syncStatus.Status != CallbackStatus.CompletedSuccessfully)
                {
                    throw (new ApplicationException(syncStatus.Message));
                }

                // The response callback stores exactly one element, and this is read only after
                // the status check.
                retval = sListOfAttributes[0];
                semSync.Release();

            }
            catch
            {
                semSync.Release();
                throw;
            }

            return (retval);
        }
        private void sGetValueResponse(WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo)
        {
            // Cleared and refilled so index 0 is always this reply, a copy when it succeeded,
            // since the sender hands the attributes back to its pool once this returns.
            sListOfAttributes.Clear();
            sListOfAttributes.Add(statusInfo.Status == CallbackStatus.CompletedSuccessfully ? new WatbusAttributes(memberAttributes) : memberAttributes);

            syncStatus = statusInfo;
            semResponse.Set();
        }

        /// <summary>
        /// Get Discover
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="ClassId"></param>
        /// <param name="InstanceId"></param>
        /// <param name="MemberId"></param>
        /// <param name="Representation"></param>
        /// <param name="Value"></param>
        /// <param name="TemperatureUnits"></param>
        public void sSetValue(DeviceType Type, int ZoneId, int ClassId, int InstanceId, int MemberId, DataRepresentation Representation, long Value, eTemperatureUnits TemperatureUnits)
        {
            // Same blocking pattern as sDiscoverClasses. The get-value callback is reused, and
            // only the status it stores is read.
            semSync.WaitOne();
            try
            {
                SetValue(Type, ZoneId, ClassId, InstanceId, MemberId, Representation, Value, TemperatureUnits, sGetValueResponse);

                semResponse.WaitOne();

                if (syncStatus.Status != CallbackStatus.CompletedSuccessfully)
                {
                    throw (new ApplicationException(syncStatus.Message));
                }
                semSync.Release();

            }
            catch
            {
                semSync.Release();
                throw;
            }
        }
        /// <summary>
        /// Set Discover
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="ClassId"></param>
        /// <param name="InstanceId"></param>
        /// <param name="MemberId"></param>
        /// <param name="Value"></param>
        /// <param name="TemperatureUnits"></param>
        public void sSetValue(DeviceType Type, int ZoneId, int ClassId, int InstanceId, int MemberId, float Value, eTemperatureUnits TemperatureUnits)
        {
            // Same blocking pattern as the long overload.
            semSync.WaitOne();
            try
            {
                SetValue(Type, ZoneId, ClassId, InstanceId, MemberId, Value, TemperatureUnits, sGetValueResponse);

                semResponse.WaitOne();

                if (syncStatus.Status != CallbackStatus.CompletedSuccessfully)
                {
                    throw (new ApplicationException(syncStatus.Message));
                }
                semSync.Release();

            }
            catch
            {
                semSync.Release();
                throw;
            }
        }
        /// <summary>
        /// Set Discover
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="ClassId"></param>
        /// <param name="InstanceId"></param>
        /// <param name="MemberId"></param>
        /// <param name="Value"></param>
        /// <param name="TemperatureUnits"></param>
        public void sSetValue(DeviceType Type, int ZoneId, int ClassId, int InstanceId, int MemberId, string Value, eTemperatureUnits TemperatureUnits)
        {
            // Same blocking pattern as the long overload.
            semSync.WaitOne();
            try
            {
                SetValue(Type, ZoneId, ClassId, InstanceId, MemberId, Value, TemperatureUnits, sGetValueResponse);

                semResponse.WaitOne();

                if (syncStatus.Status != CallbackStatus.CompletedSuccessfully)
                {
                    throw (new ApplicationException(syncStatus.Message));
                }
                semSync.Release();

            }
            catch
            {
                semSync.Release();
                throw;
            }
        }
        /// <summary>
        /// Set Discover
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="ClassId"></param>
        /// <param name="InstanceId"></param>
        /// <param name="MemberId"></param>
        /// <param name="Value"></param>
        /// <param name="TemperatureUnits"></param>
        public void sSetValue(DeviceType Type, int ZoneId, int ClassId, int InstanceId, int MemberId, Cmi Value, eTemperatureUnits TemperatureUnits)
        {
            // Same blocking pattern as the long overload.
            semSync.WaitOne();
            try
            {
                SetValue(Type, ZoneId, ClassId, InstanceId, MemberId, Value, TemperatureUnits, sGetValueResponse);

                semResponse.WaitOne();

                if (syncStatus.Status != CallbackStatus.CompletedSuccessfully)
                {
                    throw (new ApplicationException(syncStatus.Message));
                }
                semSync.Release();

            }
            catch
            {
                semSync.Release();
                throw;
            }
        }
        /// <summary>
        /// Set Discover
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="ClassId"></param>
        /// <param name="InstanceId"></param>
        /// <param name="MemberId"></param>
        /// <param name="Representation"></param>
        /// <param name="Value"></param>
        /// <param name="TemperatureUnits"></param>
        public void sSetValue(DeviceType Type, int ZoneId, int ClassId, int InstanceId, int MemberId, DataRepresentation Representation, int[] Value, eTemperatureUnits TemperatureUnits)
        {
            // Same blocking pattern as the long overload. The array is copied into a new list for
            // the async call.
            semSync.WaitOne();
            try
            {
                SetValue(Type, ZoneId, ClassId, InstanceId, MemberId, Representation, new List<int>(Value), TemperatureUnits, sGetValueResponse);

                semResponse.WaitOne();

                if (syncStatus.Status != CallbackStatus.CompletedSuccessfully)
                {
                    throw (new ApplicationException(syncStatus.Message));
                }
                semSync.Release();

            }
            catch
            {
                semSync.Release();
                throw;
            }
        }

        /// <summary>
        /// Get Values for a Certain List Type 
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="Members"></param>
        /// <param name="Attributes"></param>
        /// <param name="TemperatureUnits"></param>
        /// <returns></returns>
        public WatbusAttributes[] sGetRandomAttributes(DeviceType Type, int ZoneId, List<Cmi> Members, List<AttributeId> Attributes,
                                                        eTemperatureUnits TemperatureUnits)
        {
            int i;
            int j;
            List<Cmi> membersList;
            List<WatbusAttributes> outList = null;

            semSync.WaitOne();

            try
            {
                outList = new List<WatbusAttributes>(Members.Count);

                // Members is consumed in batches of MaxRandomMembers, and each batch is a separate
                // request that waits for its reply. For example, 45 members with the value 20 give
                // batches of 20, 20 and 5. On return the caller's list is empty. After a failure,
                // it holds only the members after the failed batch. An empty list sends nothing
                // and returns an empty array.
                while (Members.Count > 0)
                {
                    i = 0;
                    j = Math.Min(Members.Count, MaxRandomMembers);
                    membersList = Members.GetRange(i, j);
                    Members.RemoveRange(0, j);

                    // Each batch blocks on semResponse before the next is sent. At most one batch
                    // is outstanding at a time.
                    GetRandomAttributes(Type, ZoneId, membersList, Attributes, TemperatureUnits, sGetRandomAttributesResponse);

                    semResponse.WaitOne();

                    if (syncStatus.Status != CallbackStatus.CompletedSuccessfully)
                    {
                        throw (new ApplicationException(syncStatus.Message));
                    }
                    // Results are appended in batch order, so the output follows the order of
                    // Members.
                    outList.AddRange(sListOfAttributes);
                }

                semSync.Release();
            }
            catch
            {
                semSync.Release();
                throw;
            }

            return (outList.ToArray());
        }
        /// <summary>
        /// Get Values for a Certain List Type- C# Type
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="Members"></param>
        /// <param name="Attributes"></param>
        /// <param name="TemperatureUnits"></param>
        /// <returns></returns>
        public WatbusAttributes[] sGetRandomAttributes(DeviceType Type, int ZoneId, Cmi[] Members, AttributeId[] Attributes,
                                                       eTemperatureUnits TemperatureUnits)
        {
            List<Cmi> members;
            List<AttributeId> attributes;
            
            // The arrays are copied into new lists, so the caller's arrays are not consumed by the
            // batching.
            members = new List<Cmi>(Members);
            attributes = new List<AttributeId>(Attributes);

            return (sGetRandomAttributes(Type, ZoneId, members, attributes, TemperatureUnits));
        }
        /// <summary>
        /// Get Values for a Certain List Type- LabVIEW Array Type
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="Members"></param>
        /// <param name="Attributes"></param>
        /// <param name="TemperatureUnits"></param>
        /// <returns></returns>
        public WatbusAttributes[] sGetRandomAttributes(DeviceType Type, int ZoneId, int[,] Members, AttributeId[] Attributes,
                                                        eTemperatureUnits TemperatureUnits)
        {
            List<Cmi> members;
            List<AttributeId> attributes; 
            int count;
            int numCols;
            int instanceId;
            int classId;
            int memberId;

            // Each row is one member, with columns in the order instance, class, member. For
            // example, {{1,4,5},{2,4,5}} gives two Cmi values that differ only in instance.
            count = Members.GetLength(0);
            numCols = Members.GetLength(1);
            if (numCols != 3)
            {
                throw (new ApplicationException(string.Format("Expected 3 columns, got {0}", numCols)));
            }

            members = new List<Cmi>(count);

            for (int i = 0; i < count; i++)
            {
                instanceId = Members[i, 0];
                classId = Members[i, 1];
                memberId = Members[i, 2];

                members.Add(new Cmi(classId, memberId, instanceId));
            }

            attributes = new List<AttributeId>(Attributes);

            return (sGetRandomAttributes(Type, ZoneId, members, attributes, TemperatureUnits));
        }
        /// <summary>
        /// Get Values For a Certain List Type - LabVIEW typical Cmi sequence
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ZoneId"></param>
        /// <param name="Members"></param>
        /// <param name="Attributes"></param>
        /// <param name="TemperatureUnits"></param>
        /// <returns></returns>
        public WatbusAttributes[] sGetRandomAttributes(DeviceType Type, int ZoneId, int[] Members, AttributeId[] Attributes,
                                                        eTemperatureUnits TemperatureUnits)
        {
            List<Cmi> members;
            List<AttributeId> attributes;
            int count;
            int instanceId;
            int classId;
            int memberId;

            // A flat array of triples in the order instance, class, member. A length of 6 gives
            // two members, while a length of 7 leaves 7 % 3 = 1 and throws. An empty array gives
            // no members and an empty result.
            count = Members.Length / 3;
            if ((Members.Length % 3) != 0)
            {
                throw (new ApplicationException("Insufficient elements"));
            }

            members = new List<Cmi>(count);

            for (int i = 0; i < Members.Length;)
            {
                instanceId = Members[i++];
                classId = Members[i++];
                memberId = Members[i++];

                members.Add(new Cmi(classId, memberId, instanceId));
            }

            attributes = new List<AttributeId>(Attributes);
            
            return (sGetRandomAttributes(Type, ZoneId, members, attributes, TemperatureUnits));
        }
        private void sGetRandomAttributesResponse(List<WatbusAttributes> memberAttributes, CallbackStatusInfo statusInfo)
        {
            // The reply list and its attributes are copied, since the sender hands the
            // attributes back to its pool once this returns.
            sListOfAttributes = memberAttributes.Select(a => new WatbusAttributes(a)).ToList();

            syncStatus = statusInfo;
            semResponse.Set();
        }

        /// <summary>
        /// Resister Watbus Methods
        /// </summary>
        public event WatbusEventHandler DeviceJoinedBus;
        /// <summary>
        /// Register Watbus Methods
        /// </summary>
        public event WatbusEventHandler DeviceLeftBus;
        /// <summary>
        /// Register Watbus Methods
        /// </summary>
        public event WatbusEventHandler DeviceNotOnBus;
        /// <summary>
        /// Register Watbus Methods
        /// </summary>
        public event WatbusEventHandler BusClosed;
        /// <summary>
        /// Register Watbus Methods
        /// </summary>
        public event WatbusEventHandler BusClosing;

        /// <summary>
        /// Queue Size
        /// </summary>
        public int TotalPendingRequests
        {
            get
            {
                // These statistics read the link directly. They are valid only until the bus is
                // closed, because closeBus sets connection to null.
                return connection.SendQueueSize;
            }
        }
        /// <summary>
        /// Queue Size
        /// </summary>
        public int TotalPendingResponses
        {
            get
            {
                return connection.ReceiveQueueSize;
            }
        }
        /// <summary>
        /// Queue Size
        /// </summary>
        public long TotalSentItems
        {
            get
            {
                return connection.TotalSentItems;
            }
        }
        /// <summary>
        /// Queue Size
        /// </summary>
        public long TotalReceivedItems
        {
            get
            {
                return connection.TotalReceivedItems;
            }
        }
        /// <summary>
        /// Queue Size
        /// </summary>
        public long TotalReceivedFailedItems
        {
            get
            {
                return connection.TotalFailedReceivedItems;
            }
        }
        /// <summary>
        /// Queue Size
        /// </summary>
        public int TypicalRequestTimeInMilliseconds
        {
            get
            {
                // Fractions are truncated by the cast, so 12.7 ms reads as 12.
                return (int)connection.TypicalTimePerQueueItem.TotalMilliseconds;
            }
        }
        /// <summary>
        /// Connection Property
        /// </summary>
        public InterfaceType BusInterfaceType
        {
            get
            {
                return connection.BusInterfaceType;
            }
        }
        /// <summary>
        /// Connection Property
        /// </summary>
        public string BusLocation
        {
            get
            {
                return connection.BusLocation;
            }
        }

        /// <summary>
        /// Connection Property
        /// </summary>
        private bool ResetCompleted
        {
            get
            {
                return (resetCompleted);
            }
            set
            {
                lock(resetCompletedLock)
                {
                    resetCompleted = value;                    
                }
            }
        }

        /// <summary>
        /// Lock object for the reset completed flag
        /// </summary>
        private object resetCompletedLock = new object();

        // --- private fields

        /// <summary>
        /// Used to generate unique transaction ID's for each packet sent. This is used for tracking
        /// replies on all packets sent.
        /// </summary>
        private uint packetNumber;

        /// <summary>
        /// true means we are already in the process of closing the connection, etc.
        /// </summary>
        private bool isClosing;

        /// <summary>
        /// Contains all pending, unreceived responses for packets that have been sent.
        /// </summary>
        private Dictionary<uint, ResponseData> pendingResponses;

        /// <summary>
        /// A list of all devices discovered on the bus, indexed by their addresses with their 
        /// most up to date information.
        /// </summary>
        private Dictionary<int, DeviceData> busPopulation;

        /// <summary>
        /// Handle to the bus closing thread
        /// </summary>
        private Thread busClosingThread;

        /// <summary>
        /// Thread synchronization lock object
        /// </summary>
        private object closeLock;

        /// <summary>
        /// See ChangeAddress for full documentation on what these are used for.
        /// </summary>
        private int oldZoneChanging;
        /// <summary>
        /// See ChangeAddress for full documentation on what these are used for.
        /// </summary>
        private int newZoneChanging;
        /// <summary>
        /// See ChangeAddress for full documentation on what these are used for.
        /// </summary>
        private DeviceType deviceTypeChanging;

        /// <summary>
        /// True once the object has been disposed.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Zones still awaited during a synchronous discovery.
        /// </summary>
        private List<int> listOfZonesLookingFor;
        /// <summary>
        /// Signalled when a synchronous discovery has finished.
        /// </summary>
        private AutoResetEvent waitForDiscoveryHandle;
        /// <summary>
        /// Zones reported by discovery events.
        /// </summary>
        private List<int> eventCalls;
        /// <summary>
        /// Zones reported by discovery responses.
        /// </summary>
        private List<int> responseCalls;

        /// <summary>
        /// Lock object for packet numbers
        /// </summary>
        object lockObjectPacketNumber;

        /// <summary>
        /// Lock object for pending responses
        /// </summary>
        object lockObjectPendingResponses;

        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private ClassInstancesFunction classInstances;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private ClassMembersFunction classMembers;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private ClassNameFunction className;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private DeviceClassesFunction getDeviceClasses;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private DeviceFunctionCodesFunction getFunctionCodes;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private DeviceFunctionsFunction getFunctions;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private GetAllAttributesFunction getAllAttributes;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private GetAllMembersFunction getAllMembers;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private GetConsumerDataFunction getConsumerData;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private GetClassesFunction getClasses;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private SetClassesFunction setClasses;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private GetRandomAttributesFunction getRandomAttributes;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private SetRandomAttributesFunction setRandomAttributes;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private GetValueFunction getValue;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private SetValueFunction setValue;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private MemberAttributeFunction getMemberAttribute;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private UiMenuElementsFunction getUiMenuElements;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private UiMenusFunction getUiMenus;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private UiPagesFunction getUiPages;
        /// <summary>
        /// Watbus Function Instance
        /// </summary>
        private VersionFunction getVersion;

        /// <summary>
        /// if false, Talvevan device is considered to be online.
        /// </summary>
        private bool portClosed;

        // --- Resetting Stuff

        /// <summary>
        /// True while we are busy resetting a device.
        /// </summary>
        private bool resetting;
        /// <summary>
        /// When true it indicates that our call to verify a device to be reset has timed out
        /// which implies that the reset has indeed been successfully completed.
        /// </summary>
        private bool resetCompleted;
        /// <summary>
        /// This flag allows the device reset process to continue.
        /// </summary>
        private bool resetDeviceOnline;
        /// <summary>
        /// The type of the device being reset, ie device, display, or analog input.
        /// </summary>
        private DeviceType resettingDeviceType;
        /// <summary>
        /// The zone being reset at the present time.
        /// </summary>
        private int resettingZone;
        /// <summary>
        /// The callback response function to call when the reset process is completed..
        /// </summary>
        private DeviceResetResponse resetCallback;

        // ---
           
        /// <summary>
        /// This constructor passes along the LinkLayer of choice and sets defaults for all the private elements.
        /// </summary>
        /// <param name="myLinkLayer">The connection that has already been opened and configured that will be used
        /// for communications.
        /// </param>
        /// <exception cref="System.ArgumentNullException">Thrown if myLinkLayer is null</exception>
        public WatbusConnection(IWatbusLink myLinkLayer)
        {
            // The link must already be open and configured. The null check runs before anything is
            // registered with it.
            if (myLinkLayer == null)
            {
                throw new ArgumentNullException("IWatbusLink", "Watbus Link cannot be null when instantiating a WatbusConnection.");
            }
            connection = myLinkLayer;
            // The response pool is static and created by the first connection, then shared by all
            // later ones.
            if (responseDataPool == null)
            {
                responseDataPool = new Pool<ResponseData>();
            }

            packetNumber = 0;
            isClosing = false;
            pendingResponses = new Dictionary<uint, ResponseData>(13);
            busPopulation = new Dictionary<int, DeviceData>(7);
            disposed = false;
            closeLock = new Object();
            listOfZonesLookingFor = new List<int>();
            waitForDiscoveryHandle = new AutoResetEvent(false);
            eventCalls = new List<int>();
            responseCalls = new List<int>();
            lockObjectPacketNumber = new object();
            lockObjectPendingResponses = new object();

            // Setup the handler delegate methods here

            connection.RegisterReceivedPacketMethod(new ReceivedPacket(this.ReceivedPacket));
            // Received packets and device changes are routed into this instance from the moment of
            // registration.
            connection.RegisterDeviceChangedMethod(new DeviceChanged(this.DeviceChanged));

            // These are the watbus functions we support which may require multiple packet transactions.

            classInstances = new ClassInstancesFunction(myLinkLayer, this);
            classMembers = new ClassMembersFunction(myLinkLayer, this);
            className = new ClassNameFunction(myLinkLayer, this);
            getDeviceClasses = new DeviceClassesFunction(myLinkLayer, this);
            getFunctionCodes = new DeviceFunctionCodesFunction(myLinkLayer, this);
            getFunctions = new DeviceFunctionsFunction(myLinkLayer, this);
            getAllAttributes = new GetAllAttributesFunction(myLinkLayer, this);
            getAllMembers = new GetAllMembersFunction(myLinkLayer, this);
            getConsumerData = new GetConsumerDataFunction(myLinkLayer, this);
            getClasses = new GetClassesFunction(myLinkLayer, this);
            setClasses = new SetClassesFunction(myLinkLayer, this);
            getRandomAttributes = new GetRandomAttributesFunction(myLinkLayer, this);
            setRandomAttributes = new SetRandomAttributesFunction(myLinkLayer, this);
            getValue = new GetValueFunction(myLinkLayer, this);
            setValue = new SetValueFunction(myLinkLayer, this);
            getMemberAttribute = new MemberAttributeFunction(myLinkLayer, this);
            getUiMenuElements = new UiMenuElementsFunction(myLinkLayer, this);
            getUiMenus = new UiMenusFunction(myLinkLayer, this);
            getUiPages = new UiPagesFunction(myLinkLayer, this);
            getVersion = new VersionFunction(myLinkLayer, this);

            // Runs last, creating the handles for the blocking calls and the batch size.
            LabVIEWConnection();
        }

        ~WatbusConnection()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        public void Dispose()
        {
            // Do not change this code.  Put clean-up code in Dispose(bool disposing).
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing once disposed is set.
            if (disposed)
            {
                return;
            }

            // The function objects are disposed only on an explicit Dispose, not from the
            // finalizer.
            if (disposing)
            {
                // Dispose only managed resources.

                classInstances.Dispose();
                classMembers.Dispose();
                className.Dispose();
                getDeviceClasses.Dispose();
                getFunctionCodes.Dispose();
                getFunctions.Dispose();
                getAllAttributes.Dispose();
                getAllMembers.Dispose();
                getConsumerData.Dispose();
                getClasses.Dispose();
                setClasses.Dispose();
                getRandomAttributes.Dispose();
                setRandomAttributes.Dispose();
                getValue.Dispose();
                setValue.Dispose();
                getMemberAttribute.Dispose();
                getUiMenuElements.Dispose();
                getUiMenus.Dispose();
                getUiPages.Dispose();
                getVersion.Dispose();               
            }
            // A bus still open is closed with flush. This runs on both the Dispose and the
            // finalizer path.
            if (connection != null)
            {
                closeBus(true);
            }
            disposed = true;
        }

        private void DebugException(Exception ex)
        {
        }

        /// <summary>
        /// Helper method to determine if the port is open. Differs somewhat from ILink.IsOpen
        /// </summary>
        /// <returns>boolean indicating if the port actually opened</returns>
        public bool IsOpen()
        {
            // portClosed takes precedence over the link's own IsOpen.
            if (portClosed)
            {
                return false;
            }

            return connection.IsOpen;
        }

        // --- Closing Section

        /// <summary>
        /// This method closes (synchronously, ie in the current thread) the bus and de-allocates itself. 
        /// Once this method is called the this class is no longer usable.
        /// </summary>
        public void CloseSync(bool abort)
        {
            // Runs the close on the calling thread. It proceeds only when no close is under way
            // and no BusClosing handler set Cancel. closeBus sets connection to null, so the
            // Dispose that follows does not close the bus a second time.
            if (initiateClose() == false)
            {
                closeBus(!abort);
            }
            this.Dispose();
        }

        /// <summary>
        /// This method closes the bus, it is asynchronous.
        /// </summary>
        public void Close(bool abort)
        {
            // Clearing the reset callback first means a reset in progress reports nothing after a
            // close has been requested.
            resetCallback = null;

            // If we return false, it means everything is cool for us to proceed.

            if (initiateClose() == false)
            {
                // abort is inverted into the flush flag. Close(false) waits for queued packets to
                // go out, and Close(true) does not.
                busClosingThread = new Thread(() => { closeBus(!abort); });
                busClosingThread.Name = "busClosingThread";
                busClosingThread.Start();
            }
        }

        /// <summary>
        /// Generic method to handle the pre-close operations for both sync and async close methods.
        /// </summary>
        /// <returns>returns true if the close should be cancelled, false otherwise.
        /// Also guaranteed to return true if the connection is already in the process of closing or 
        /// has already been closed. Essentially: if true is returned the close should NOT be initiated
        /// </returns>
        private bool initiateClose()
        {
            // Only the flag test and set are locked. This is enough to let exactly one caller
            // past, and isClosing is not cleared again in this class.
            lock (closeLock)
            {
                if (isClosing)
                {
                    return true;
                }
                else
                {
                    isClosing = true;
                }
            }

            WatbusEventArgs eventArgs = new WatbusEventArgs();
            eventArgs.busInterfaceType = connection.BusInterfaceType;
            eventArgs.busLocation = connection.BusLocation;

            // Send out our BusClosing event
            if (BusClosing != null)
            {
                // A BusClosing handler exception is wrapped and reaches the caller of Close or
                // CloseSync before any closing work is done.
                try
                {
                    BusClosing(this, eventArgs);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Error attempting to call BusClosing event in Close() in WatbusConnection", ex);
                }
            }

            // A handler that sets Cancel on the event data stops the close from starting.
            return (eventArgs.Cancel);
        }

        /// <summary>
        /// Performs all of the steps required to close the bus, except for firing off the initial events. This allows
        /// us to reuse the same code for both our asynchronous and synchronous close methods. It also provides the 
        /// benefit of minimally impacting performance as this class becomes sub-classed.
        /// </summary>
        /// <param name="flush">true to gracefully close the bus by waiting until all outbound packets have been transmitted, false to 
        /// close immediately, regardless of pending outbound messages.</param>
        private void closeBus(bool flush)
        {
            // IsOpen reports the bus closed from here on, before connection is set to null below.
            portClosed = true;

            // Close the Link Layer...
            try
            {
                // The link is closed first, so no further packets arrive while the departures
                // below are raised. Link errors go to DebugException and do not stop the rest of
                // the close.
                if (connection != null)
                {               
                    connection.Close(flush);
                }
            }
            catch (Exception exception)
            {
                DebugException(exception);
            }

            // Now fire off our device left events, we want to do this first before the Bus closed event to preserve
            // order, plus we need to capture the key values.

            if (DeviceLeftBus != null)
            {
                // For each device that is still connected remove it to generate a DeviceLeftBus event
                foreach (int key in busPopulation.Keys)
                {
                    //callback on this thread like the other events
                    DeviceLeftBus(this, busPopulation[key].DeviceParameters);
                }
                // Every remaining device gets its DeviceLeftBus before BusClosed, and on this
                // thread, so subscribers see departures before the bus closes.
                busPopulation.Clear();
            }

            // Fire off our bus closed event

            if (BusClosed != null)
            {
                // Bus type and location are read here, before connection is set to null below.
                WatbusEventArgs args = new WatbusEventArgs();
                args.busInterfaceType = connection.BusInterfaceType;
                args.busLocation = connection.BusLocation;
                try
                {
                    BusClosed(this, args);
                }
                catch (Exception exception)
                {
                    DebugException(exception);
                }
            }

            // Cleanup - in C# it appears that this is unnecessary, just let go of the resource.
            connection = null;
            // Transactions still pending are dropped without their callbacks being called.
            pendingResponses.Clear();
        }

        // --- Discovering Section

        /// <summary>
        /// This is a standard, common discover method that will discover all the elements within a range of addresses to see if 
        /// a Talvevan device is present.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="startingZone">The minimum zone to be checked for a Talvevan device.</param>
        /// <param name="endingZone">The maximum zone to be checked for a Talvevan device.</param>
        public void DiscoverDevices(DeviceType deviceType, int startingZone, int endingZone)
        {
            // A start below zero or above the end is rejected before any request goes out. The
            // upper end is not range-checked here.
            if (startingZone < 0 || startingZone > endingZone)
            {
                throw new ArgumentOutOfRangeException("startingZone needs to be between 0 and endingZone");
            }
            // Discover all devices between - incorporates each device's Device Joined and Device Left events

            for (int zone = startingZone; zone <= endingZone; ++zone)
            {
                // An unknown zone is probed with GetAllMembers on class 1, instance 1. Its reply
                // goes to DiscoverDeviceResponseHandler, which decides between DeviceJoinedBus and
                // DeviceNotOnBus.
                if (busPopulation.ContainsKey(DeviceHash(deviceType, zone)) == false)
                {
                    GetAllMembers(deviceType, zone, 1, 1, new GetAllMembersResponse(DiscoverDeviceResponseHandler));
                    //Values 1, 1 used for classId, instanceId to get Device joined info
                }
                else
                {
                    // A zone already known is announced at once from cached data, before any
                    // traffic, on the calling thread.
                    if (DeviceJoinedBus != null)
                    {
                        try
                        {
                            DeviceJoinedBus(this, busPopulation[DeviceHash(deviceType, zone)].DeviceParameters);
                        }
                        catch (Exception ex)
                        {
                            DebugException(ex);
                        }
                    }
                    // Probe read of class 1, instance 1, member 1 with a callback that ignores the
                    // result. Its only effect is that a timeout makes ReceivedPacket raise
                    // DeviceLeftBus and drop the zone.
                    GetValue(deviceType, zone, 1, 1, 1, VerifyDeviceExistence);
                }
            }
        }

        /// <summary>
        /// Synchronous version of discover devices
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="startingZone"></param>
        /// <param name="endingZone"></param>
        /// <returns></returns>
        public Dictionary<int, WatbusEventArgs> DiscoverDevicesSync(DeviceType deviceType, int startingZone, int endingZone)
        {
            Dictionary<int, WatbusEventArgs> deviceList = new Dictionary<int, WatbusEventArgs>();
            WatbusEventHandler localDeviceJoinedBus = DeviceJoinedBus;
            WatbusEventHandler localDeviceNotOnBus = DeviceNotOnBus;
            DeviceJoinedBus = new WatbusEventHandler(WatbusConnection_DeviceJoinedBus);
            DeviceNotOnBus = new WatbusEventHandler(WatbusConnection_DeviceNotOnBus);

            // Only zones with no entry for this device type are awaited. Known zones still get the
            // verification probe, because DiscoverDevices below covers the whole range.
            listOfZonesLookingFor.Clear();

            for (int zone = startingZone; zone <= endingZone; ++zone)
            {
                //Check to see if the device is in our bus population list first, if it is no need for extra work!
                if (busPopulation.ContainsKey(DeviceHash(deviceType, zone)) == false)
                {
                    listOfZonesLookingFor.Add(zone);
                }
            }

            // When every zone in the range is already known, no traffic is sent and the result
            // comes straight from busPopulation.
            if (listOfZonesLookingFor.Count > 0)
            {
                responseCalls.Clear(); 
                eventCalls.Clear();     

                try
                {
                    DiscoverDevices(deviceType, startingZone, endingZone);
                }
                catch
                {
                    // The caller's handlers are put back when DiscoverDevices refuses the range.
                    DeviceJoinedBus = localDeviceJoinedBus;
                    DeviceNotOnBus = localDeviceNotOnBus;
                    throw;
                }

                // Waits at most 30 seconds. For a new device the Joined event fires only after its
                // function codes come back, so the wait spans two round trips. Zones still
                // unanswered after the timeout are simply absent from the result.
                waitForDiscoveryHandle.WaitOne(30000);
            }

            // The result is built from busPopulation, not from the events. It is keyed by zone and
            // holds only devices of this type that are known when the wait ends.
            for (int zone = startingZone; zone <= endingZone; zone++)
            {
                if (busPopulation.ContainsKey(DeviceHash(deviceType, zone)) == true)
                {
                    deviceList.Add(zone, busPopulation[DeviceHash(deviceType, zone)].DeviceParameters);
                }
            }
            // The caller's handlers are restored on the normal path too.
            DeviceJoinedBus = localDeviceJoinedBus;
            DeviceNotOnBus = localDeviceNotOnBus;

            return (deviceList);
        }

        // --- Core Functions
        
        /// <summary>
        /// This method gets all device classes (ie function blocks) supported by the selected address of a device.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">Zone of the device.</param>
        /// <param name="deviceClassesResponseCallback">Callback function to call when the operation completes.</param>
        public void GetDeviceClasses(DeviceType deviceType, int zone, DeviceClassesResponse deviceClassesResponseCallback)
        {
            getDeviceClasses.AsyncGet(deviceType, zone, deviceClassesResponseCallback);
        }

        /// <summary>
        /// Synchronous version of GetDeviceClasses
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <returns></returns>
        public List<int> GetDeviceClasses(DeviceType deviceType, int zone)
        {
            return getDeviceClasses.SyncGet(deviceType, zone);
        }

        /// <summary>
        /// This method gets all instances of a device class, ie function block, for a selected sensor controller on a device. The results are
        /// passed to the selected callback function when the operation completes.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">Zone of the device.</param>
        /// <param name="classId">Class Id of the instance being checked for.</param>
        /// <param name="classInstanceResponseCallback">Callback function to call when the operation completes.</param>
        public void GetClassInstances(DeviceType deviceType, int zone, int classId, ClassInstanceResponse classInstanceResponseCallback)
        {
            classInstances.AsyncGet(deviceType, zone, classId, classInstanceResponseCallback);
        }

        /// <summary>
        /// Synchronous version of GetClassInstances
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <param name="classId"></param>
        /// <returns></returns>
        public List<int> GetClassInstances(DeviceType deviceType, int zone, int classId)
        {
            return classInstances.SyncGet(deviceType, zone, classId);
        }

        /// <summary>
        /// This method gets a list of all supported members, ie attributes, within a certain class, ie function block, for the selected zone.
        /// The results are returned in a list by the selected callback function when the operation competes.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">Zone of the device.</param>
        /// <param name="classId">Class Id of the instance being checked for members.</param>
        /// <param name="classMembersResponseCallback">Callback function to call when the operation completes.</param>
        public void GetClassMembers(DeviceType deviceType, int zone, int classId, ClassMembersResponse classMembersResponseCallback)
        {
            classMembers.AsyncGet(deviceType, zone, classId, classMembersResponseCallback);
        }

        /// <summary>
        /// Synchronous version of GetClassMembers
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <param name="classId"></param>
        /// <returns></returns>
        public List<int> GetClassMembers(DeviceType deviceType, int zone, int classId)
        {
            return classMembers.SyncGet(deviceType, zone, classId);
        }

        /// <summary>
        /// This method gets the defining text string for a certain class, ie function block, from a selected zone. The result is
        /// passed to the callback method when the operation completes.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">Zone of the device.</param>
        /// <param name="classId">Class ID of the class to get the name of.</param>
        /// <param name="classNameResponseCallback">Callback function to call when the operation completes.</param>
        public void GetClassNameId(DeviceType deviceType, int zone, int classId, ClassNameResponse classNameResponseCallback)
        {
            className.AsyncGet(deviceType, zone, classId, classNameResponseCallback);
        }

        /// <summary>
        /// Synchronous version of GetClassNameId
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <param name="classId"></param>
        /// <returns></returns>
        public int GetClassNameId(DeviceType deviceType, int zone, int classId)
        {
            return className.SyncGet(deviceType, zone, classId);
        }

        /// <summary>
        /// This method gets a specific attribute for a device's, display's or analog input's specific member. This method also populates
        /// the value where appropriate. As this is inconsistent on the Talvevan devices, this should be used instead of the attribute bitmask
        /// in the GetValue response whenever a Talvevan device is being checked. The other attributes are considered extremely server.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class being checked</param>
        /// <param name="instanceId">The instance being checked</param>
        /// <param name="memberId">The member being checked</param>
        /// <param name="attribute">The type of attribute to test for.</param>
        /// <param name="discoverAttributeResponseCallback">Callback function to call when the operation completes.</param>
        public void GetMemberAttribute(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, AttributeId attribute, DiscoverAttributeResponse discoverAttributeResponseCallback)
        {
            getMemberAttribute.AsyncGet(deviceType, zoneId, classId, instanceId, memberId, attribute, discoverAttributeResponseCallback);
        }

        /// <summary>
        /// Synchronous version of GetMemberAttribute
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zoneId"></param>
        /// <param name="classId"></param>
        /// <param name="instanceId"></param>
        /// <param name="memberId"></param>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public WatbusAttributes GetMemberAttribute(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, AttributeId attribute)
        {
            return getMemberAttribute.SyncGet(deviceType, zoneId, classId, instanceId, memberId, attribute);
        }

        /// <summary>
        /// This method gets all the supported Watbus function codes for a Talvevan device. This is very useful in determining if complex / advanced
        /// functions like multi-read of discrete members is supported without sending individual members and such. This function is primarily
        /// used internally to the Watbus Connection class.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">The zone to check - can only be a device.</param>
        /// <param name="callback">Callback function to call when the operation completes.</param>
        private void GetDeviceFunctionCodes(DeviceType deviceType, int zone, DeviceFunctionsResponse callback)
        {
            getFunctionCodes.AsyncGet(deviceType, zone, callback);
        }

        /// <summary>
        /// This methodology gets the value of a member.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">The zone the device being accessed is on.</param>
        /// <param name="classId">The class of the member being accessed, see the device function block list.</param>
        /// <param name="instance">The instance of the class of the member being accessed, normally 1, 2 or 3 for sensor / channel 1, 2 or 3.</param>
        /// <param name="member">The member id being accessed within the class.</param>
        /// <param name="getValueResponseCallback">Callback function to call when the operation completes.</param>
        public void GetValue(DeviceType deviceType, int zone, int classId, int instance, int member, GetSetValueResponse getValueResponseCallback)
        {
            getValue.AsyncGet(deviceType, zone, classId, instance, member, getValueResponseCallback);
        }
        /// <summary>
        /// This method gets a member's or an attribute's value.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">The zone the device being accessed is on.</param>
        /// <param name="classId">The class of the member being accessed, see the device function block list.</param>
        /// <param name="instance">The instance of the class of the member being accessed, normally 1, 2 or 3 for sensor / channel 1, 2 or 3.</param>
        /// <param name="member">The member id being accessed within the class.</param>
        /// <param name="readType">Read type to do.
        /// For reading member attributes, use Member.
        /// For ALL other data, use Member Value
        /// Enum.</param>
        /// <param name="temperatureUnits">Enum specifying temperature unit preference.</param>
        /// <param name="getResponseCallback">Callback function to call when the operation completes.</param>
        public void GetValue(DeviceType deviceType, int zone, int classId, int instance, int member, eReadType readType, eTemperatureUnits temperatureUnits, Delegate getResponseCallback)
        {
            // The callback is passed as a plain Delegate and must be one of the delegate types the
            // value handler dispatches on for the chosen read type.
            getValue.AsyncGet(deviceType, zone, classId, instance, member, readType, temperatureUnits, getResponseCallback);
        }
        /// <summary>
        /// Synchronous version of GetValue
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <param name="classId"></param>
        /// <param name="instance"></param>
        /// <param name="member"></param>
        /// <returns></returns>
        public WatbusAttributes GetValue(DeviceType deviceType, int zone, int classId, int instance, int member)
        {
            return getValue.SyncGet(deviceType, zone, classId, instance, member);
        }

        /// <summary>
        /// This method sets a long (32-bit) value for the selected registry value, attribute and zone.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">The zone the device being accessed is on.</param>
        /// <param name="classId">The class of the member being accessed, see the device function block list.</param>
        /// <param name="instance">The instance of the class of the member being accessed, normally 1, 2 or 3 for sensor / channel 1, 2 or 3.</param>
        /// <param name="member">The member id being accessed within the class.</param>
        /// <param name="dataType">The type of data from the enum that will be sent to the device.</param>
        /// <param name="value">The numeric value to be sent to the device.</param>
        /// <param name="setValueResponseCallback">Callback function to call when the operation completes.</param>
        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation dataType, long value, GetSetValueResponse setValueResponseCallback)
        {
            setValue.AsyncSet(deviceType, zone, classId, instance, member, dataType, value, setValueResponseCallback);
        }
        /// <summary>
        /// Synchronous version of SetValue
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <param name="classId"></param>
        /// <param name="instance"></param>
        /// <param name="member"></param>
        /// <param name="dataType"></param>
        /// <param name="value"></param>
        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation dataType, long value)
        {
            setValue.SyncSet(deviceType, zone, classId, instance, member, dataType, value);
        }
        /// <summary>
        /// This method sets a real (floating point) value for the selected registry value, attribute and zone.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">The zone the device being accessed is on.</param>
        /// <param name="classId">The class of the member being accessed, see the device function block list.</param>
        /// <param name="instance">The instance of the class of the member being accessed, normally 1, 2 or 3 for sensor / channel 1, 2 or 3.</param>
        /// <param name="member">The member id being accessed within the class.</param>
        /// <param name="dataType">The type of data from the enum that will be sent to the device.</param>
        /// <param name="value">The real (floating point) number to send to the device.</param>
        /// <param name="setValueResponseCallback">Callback function to call when the operation completes.</param>
        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation dataType, float value, GetSetValueResponse setValueResponseCallback)
        {
            setValue.AsyncSet(deviceType, zone, classId, instance, member, dataType, value, setValueResponseCallback);
        }
        /// <summary>
        /// Synchronous version of SetValue
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <param name="classId"></param>
        /// <param name="instance"></param>
        /// <param name="member"></param>
        /// <param name="dataType"></param>
        /// <param name="value"></param>
        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation dataType, float value)
        {
            setValue.SyncSet(deviceType, zone, classId, instance, member, dataType, value);
        }
        /// <summary>
        /// This method sets a string value for the selected registry value, attribute and zone.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">The zone the device being accessed is on.</param>
        /// <param name="classId">The class of the member being accessed, see the device function block list.</param>
        /// <param name="instance">The instance of the class of the member being accessed, normally 1, 2 or 3 for sensor / channel 1, 2 or 3.</param>
        /// <param name="member">The member id being accessed within the class.</param>
        /// <param name="dataType">The type of data from the enum that will be sent to the device.</param>
        /// <param name="value">The string to send to the device.</param>
        /// <param name="setValueResponseCallback">Callback function to call when the operation completes.</param>
        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation dataType, string value, GetSetValueResponse setValueResponseCallback)
        {
            setValue.AsyncSet(deviceType, zone, classId, instance, member, dataType, value, setValueResponseCallback);
        }
        /// <summary>
        /// Synchronous version of SetValue
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <param name="classId"></param>
        /// <param name="instance"></param>
        /// <param name="member"></param>
        /// <param name="dataType"></param>
        /// <param name="value"></param>
        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation dataType, string value)
        {
            setValue.SyncSet(deviceType, zone, classId, instance, member, dataType, value);
        }
        /// <summary>
        /// This method sets a list of values for the selected registry value, attribute and zone.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">The zone the device being accessed is on.</param>
        /// <param name="classId">The class of the member being accessed, see the device function block list.</param>
        /// <param name="instance">The instance of the class of the member being accessed, normally 1, 2 or 3 for sensor / channel 1, 2 or 3.</param>
        /// <param name="member">The member id being accessed within the class.</param>
        /// <param name="dataType">The type of data from the enum that will be sent to the device.</param>
        /// <param name="value">The list of values to send to the device.</param>
        /// <param name="setValueResponseCallback">Callback function to call when the operation completes.</param>
        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation dataType, List<int> value, GetSetValueResponse setValueResponseCallback)
        {
            setValue.AsyncSet(deviceType, zone, classId, instance, member, dataType, value, setValueResponseCallback);
        }
        /// <summary>
        /// Synchronous version of SetValue
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <param name="classId"></param>
        /// <param name="instance"></param>
        /// <param name="member"></param>
        /// <param name="dataType"></param>
        /// <param name="value"></param>
        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation dataType, List<int> value)
        {
            setValue.SyncSet(deviceType, zone, classId, instance, member, dataType, value);
        }
        /// <summary>
        /// This method sets a cmi (class, member, instance) for the selected registry value, attribute and zone.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">The zone the device being accessed is on.</param>
        /// <param name="classId">The class of the member being accessed, see the device function block list.</param>
        /// <param name="instance">The instance of the class of the member being accessed, normally 1, 2 or 3 for sensor / channel 1, 2 or 3.</param>
        /// <param name="member">The member id being accessed within the class.</param>
        /// <param name="dataType">The type of data from the enum that will be sent to the device.</param>
        /// <param name="value">Watbus CMI to set the member to.</param>
        /// <param name="setValueResponseCallback">Callback function to call when the operation completes.</param>
        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation dataType, Cmi value, GetSetValueResponse setValueResponseCallback)
        {
            setValue.AsyncSet(deviceType, zone, classId, instance, member, dataType, value, setValueResponseCallback);
        }
        /// <summary>
        /// Synchronous version of SetValue
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <param name="classId"></param>
        /// <param name="instance"></param>
        /// <param name="member"></param>
        /// <param name="dataType"></param>
        /// <param name="value"></param>
        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation dataType, Cmi value)
        {
            setValue.SyncSet(deviceType, zone, classId, instance, member, dataType, value);
        }
        // --- Member Attributes

        /// <summary>
        /// This method retrieves all supported attributes of a selected member. This is a very useful method to 
        /// confirm if a certain device supports or not supports a certain action. If the attributes are supported,
        /// the value is passed along if it is supported for the member attribute requested.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">The zone the device being accessed is on.</param>
        /// <param name="classId">The class of the member being accessed, see the device function block list.</param>
        /// <param name="instance">The instance of the class of the member being accessed, normally 1, 2 or 3 for sensor / channel 1, 2 or 3.</param>
        /// <remarks>The Talvevan Proprietary devices are very inconsistent with their supported attributes. This method
        /// should only be used to check for cmi existence, and not attribute support.</remarks>
        /// <param name="callback">Callback function to call when the operation completes.</param>
        public void GetAllMembers(DeviceType deviceType, int zone, int classId, int instance, GetAllMembersResponse callback)
        {
            getAllMembers.AsyncGet(deviceType, zone, classId, instance, callback);
        }

        /// <summary>
        /// Retrieves all the attributes for a certain member within the class, instance and zone. 
        /// </summary>
        /// <remarks>
        /// This method retrieves all supported attributes of a selected member. This is a very useful method to 
        /// confirm if a certain device supports or not supports a certain action. If the attributes are supported,
        /// the value is passed along if it is supported for the member attribute requested.
        /// </remarks>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">Contains the specified zone to be addressed for the defined type of device.</param>
        /// <param name="classId">The class of the member being accessed, see the device function block list.</param>
        /// <param name="instance">The instance of the class of the member being accessed, normally 1, 2 or 3 for sensor / channel 1, 2 or 3.</param>
        /// <param name="member">The member id being accessed within the class.</param>
        /// <param name="callback">Callback function to call when the operation completes.</param>
        public void GetAllAttributes(DeviceType deviceType, int zone, int classId, int instance, int member, GetAllAttributesResponse callback)
        {
            getAllAttributes.AsyncGet(deviceType, zone, classId, instance, member, callback);
        }

        /// <summary>
        /// Synchronous version of GetAllAttributes
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <param name="classId"></param>
        /// <param name="instance"></param>
        /// <param name="member"></param>
        /// <returns></returns>
        public WatbusAttributes GetAllAttributes(DeviceType deviceType, int zone, int classId, int instance, int member)
        {
            return getAllAttributes.SyncGet(deviceType, zone, classId, instance, member);
        }      

        // --- Composite Members

        /// <summary>
        /// Determines if multi-read (get) of discrete members on the requested device is supported.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device (not display, only device or analog input) to be discovered.</param>
        /// <param name="zone">Contains the specified zone to be addressed for the defined type of device.</param>
        /// <returns>Returns a boolean to indicate if the message type is supported or not supported.</returns>
        public bool GetMultipleSupported(DeviceType deviceType, int zone)
        {
            // Zones 0 and above 255 are rejected before busPopulation is read.
            if ((zone < 1) || (zone > 255))
            {
                throw new ArgumentOutOfRangeException("zone", string.Format("zone value of {0} passed into GetMultipleSupported, valid range of 1 to 255", zone));
            }
             
            lock (busPopulation)
            {
                // True only once the device is known and its function codes have arrived and
                // include 29. ReceivedPacket routes function 29 to the get-multiple handler.
                // Before DeviceFunctionsResponse runs, the codes are null and this returns false.
                if (busPopulation.ContainsKey(DeviceHash(deviceType, zone))
                    && busPopulation[DeviceHash(deviceType, zone)].SupportedFunctionCodes != null
                    && busPopulation[DeviceHash(deviceType, zone)].SupportedFunctionCodes.Contains(29))
                {
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Gets values for a composite list of members, which is a collection of instance/class/member tuples.
        /// This is different from a Watbus Block in that each member in the collection can be from any
        /// arbitrary class/instance/member - it is a mix of whatever you need.
        /// 
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be discovered, which is always Device 
        /// for Device and AnalogInput and Display for Display.</param>
        /// <param name="zone">Contains the specified zone to be addressed for the defined type of device.</param>
        /// <param name="members">List of CMI's to be queried - is a collection of CMI's in the other overloaded variants.</param>
        /// <param name="attributes">Attributes to be read - all attributes returned in the same order that Cmi's are provided.</param>
        /// <param name="getMultipleAttributesResponseCallback">Callback function to call when the operation completes.</param>
        public void GetMultipleMembersAttributes(DeviceType deviceType, int zone, List<Cmi> members, List<AttributeId> attributes, GetMultipleAttributesResponse getMultipleAttributesResponseCallback)
        {
            getRandomAttributes.AsyncGet(deviceType, zone, members, attributes, getMultipleAttributesResponseCallback);
        }
        /// <summary>
        /// Synchronous version of GetMultipleMembersAttributes
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <param name="members"></param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public List<WatbusAttributes> GetMultipleMembersAttributes(DeviceType deviceType, int zone, List<Cmi> members, List<AttributeId> attributes)
        {
            return getRandomAttributes.SyncGet(deviceType, zone, members, attributes);
        }

        // --- UI Functions

        /// <summary>
        /// Gets UI Page Information.
        /// </summary>
        public void GetUiPageInfo(DeviceType deviceType, int zone, int interfaceSet, UiPageInfoResponse uiPageInfoResponseCallback)
        {
            getUiPages.AsyncGet(deviceType, zone, interfaceSet, uiPageInfoResponseCallback);
        }

        /// <summary>
        /// Gets UI information.
        /// </summary>
        public void GetUiMenuInfo(DeviceType deviceType, int zone, int interfaceSet, int pageId, UiMenuInfoResponse uiMenuInfoResponseCallback)
        {
            getUiMenus.AsyncGet(deviceType, zone, interfaceSet, pageId, uiMenuInfoResponseCallback);
        }

        /// <summary>
        /// Gets Menu Information.
        /// </summary>
        public void GetMenuElements(DeviceType deviceType, int zone, int interfaceSet, int menuId, int menuInstance, MenuElementsResponse menuElementsResponseCallback)
        {
            getUiMenuElements.AsyncGet(deviceType, zone, interfaceSet, menuId, menuInstance, menuElementsResponseCallback);
        }

        /// <summary>
        /// Determines if Get Consumer Data is supported by the device.
        /// </summary>
        public bool GetConsumerDataSupported(DeviceType deviceType, int zone)
        {
            if ((zone < 1) || (zone > 255))
            {
                throw new ArgumentOutOfRangeException("zone", string.Format("zone value of {0} passed into GetMultipleSupported, valid range of 1 to 255", zone));
            }

            lock (busPopulation)
            {
                // Same rule as GetMultipleSupported, with code 23, which ReceivedPacket routes to
                // the consumer-data handler.
                if (busPopulation.ContainsKey(DeviceHash(deviceType, zone)) 
                    && (busPopulation[DeviceHash(deviceType, zone)].SupportedFunctionCodes != null)
                    && busPopulation[DeviceHash(deviceType, zone)].SupportedFunctionCodes.Contains(23))
                {
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// This method gets the consumer data (ie current operations data) for a specifically requested
        /// device. If the function returns an error due to a non-existent function block instance, the addressed 
        /// function block and memeber contains the next valid location which should be queried.
        /// </summary>
        /// <param name="deviceType">Contains the specified type of device to be queried.</param>
        /// <param name="zone">Contains the zone where the device to be queried can be found.</param>
        /// <param name="functionBlock">The function block (ie class) of the data to be queried.</param>
        /// <param name="startingInstance">The instance to start querying the consumer data from. Generally begins at 1.</param>
        /// <param name="consumerDataResponseCallback">The callback function to call to deliver the results to.</param>
        public void GetConsumerData(DeviceType deviceType, int zone, int functionBlock, int startingInstance, ConsumerDataResponse consumerDataResponseCallback)
        {
            getConsumerData.AsyncGet(deviceType, zone, functionBlock, startingInstance, consumerDataResponseCallback);
        }

        // --- Device Reset

        public void ResetDevice(DeviceType deviceType, int zoneId, DeviceResetResponse response)
        {
            if ((zoneId < 1) || (zoneId > 255))
            {
                throw new ArgumentOutOfRangeException("zone", string.Format("zone value of {0} passed into ResetDevice, valid range of 1 to 255", zoneId));
            }

            // Sleeps on the caller's thread, so this call takes at least 3 seconds before anything
            // is sent.
            Thread.Sleep(TimeSpan.FromSeconds(3));  // Wait a bit to ensure any pending updates are complete        

            const byte protectedKey = 239;

            byte[] payload = new byte[] 
            {
                0x3,            // Reset device function
                protectedKey,   // Protection key
                0x22,           // Factory reset = 0x90
                0x33,
                0x44,
                0x55
            };

            // The reset state lives in single fields, so only one reset is tracked at a time. A
            // second ResetDevice call overwrites the zone, type and callback of the first.
            resetting = true;       
            this.resettingDeviceType = deviceType;
            this.resettingZone = zoneId;
            this.resetCallback = response;
            // The frame expects no reply and carries transaction id 0, so no callback is
            // registered. Completion is observed only by the polling in ResetCheck.
            connection.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestNotExpectingReply, payload, 0);
            this.resetDeviceOnline = false;
            this.ResetCompleted = false;


            // Polling runs on a pool task, so this call returns once the packet has been sent.
            Task.Factory.StartNew(() => { ResetCheck(); });            
        }

        private void ResetCheck()
        {            
            // At most RESET_MAX_CHECKS passes, one second apart, which with the value 20 is about
            // 20 seconds in all.
            for (int i = 0; i < RESET_MAX_CHECKS; i++)
            {
                // ResetCompleted is written through its locked setter elsewhere, and seeing it set
                // ends the polling.
                if (this.ResetCompleted == true)
                {
                    return;
                }
                if (this.resetDeviceOnline)
                {
                    this.DeviceChanged(true);                                                    
                }
                // Probes until the device answers, and calls back once it has or, as timed out,
                // on the last pass.
                if (!this.resetDeviceOnline && i < RESET_MAX_CHECKS - 1)
                {
                    // Probe read of class 1, instance 1, member 1. Its answer sets
                    // resetDeviceOnline, and a timeout drops the zone from busPopulation in
                    // ReceivedPacket.
                    GetValue(this.resettingDeviceType, this.resettingZone, 1, 1, 1, VerifyDeviceExistence);
                }
                else
                {
                    this.resetCallback(this.resettingZone, this.resetDeviceOnline ? new CallbackStatusInfo(CallbackStatus.CompletedSuccessfully, null, String.Empty) : new CallbackStatusInfo(CallbackStatus.Incomplete, null, "Time out"));
                    this.resetting = false;
                    this.resetCallback = null;
                    return;
                }
                
                Thread.Sleep(TimeSpan.FromSeconds(1));           
            }                        
        }

        public void ResetDevice(DeviceType deviceType, int zone)
        {
            if ((zone < 1) || (zone > 255))
            {
                throw new ArgumentOutOfRangeException("zone", string.Format("zone value of {0} passed into ResetDevice, valid range of 1 to 255", zone));
            }

            const byte protectedKey = 239;

            byte[] payload = new byte[] 
            {
                0x3,            // Reset device function
                protectedKey,   // Protection key
                0x22,           // Factory reset = 0x90
                0x33,
                0x44,
                0x55
            };
            // Unlike the callback overload, this sends at once with no delay and no polling. The
            // probe read that follows leaves any timeout handling to ReceivedPacket.
            connection.SendPacket(deviceType, zone, WatbusLinkFrameType.RequestNotExpectingReply, payload, 0);
            GetValue(deviceType, zone, 1, 1, 1, VerifyDeviceExistence);
        }               

        /// <summary>
        /// Changes the zone assignment of a device by its current zone.
        /// </summary>
        /// <param name="deviceType">Device to change</param>
        /// <param name="currentZoneNumber">The current zone number for a device. Valid range of 1-255</param>
        /// <param name="newZoneNumber">The new, desired, zone number for a device. Valid range of 1-255</param>
        public void ChangeZone(DeviceType deviceType, int currentZoneNumber, int newZoneNumber)
        {
            if (currentZoneNumber < 1 || currentZoneNumber > 255)
            {   
                throw new ArgumentOutOfRangeException("currentZoneNumber", string.Format("zone value of {0} passed into ChangeZone, valid range of 1 to 255", currentZoneNumber));
            }
            if (newZoneNumber < 1  || newZoneNumber > 255)
            {   
                throw new ArgumentOutOfRangeException("newZoneNumber", string.Format("zone value of {0} passed into ChangeZone, valid range of 1 to 255", newZoneNumber));               
            }

            const byte functionLength = 4;

            // The new zone goes out as a single byte. BitConverter returns little-endian bytes on
            // the platforms .NET Framework runs on, so index 0 is the low byte. For example, 200
            // is sent as 0xC8. The checks above keep both zones within 1 to 255, which fits in
            // that byte.
            byte[] payload = new byte[] 
            {
                1,              // Quantity
                functionLength, // Function, length of data
                0x11,           // Change device address
                1,              // Class
                1,              // Instance
                1,              // Member
                BitConverter.GetBytes(newZoneNumber)[0]
            };

            // The zones and type are saved, and the handler is attached, before the packet is
            // sent. The completion event therefore cannot arrive before it can be handled. The
            // acknowledgement reply itself is not used. Only one change can be in flight, because
            // a second call overwrites these fields.
            oldZoneChanging = currentZoneNumber;
            newZoneChanging = newZoneNumber;
            deviceTypeChanging = deviceType;

            // Ensure we catch the next event for a changed device address - we have to do this before sending the packet
            // We will get an "ACK" from the packet however, we don't want to do anything with this, we need more information.

            connection.ReceivedBufferEmptyWhilePaused += new EventHandler(ReceivedBufferEmptyWhilePaused);

            // Send the packet off

            connection.SendPacket(deviceType, currentZoneNumber, WatbusLinkFrameType.ChangeAddressRequest, payload, 0);
        }

        // --- Explicit Class Interfaces

        /// <summary>
        /// This method lets the Talvevan Device Connection class know a device has changed, so
        /// it is therefore appropriate to close the bus.
        /// </summary>
        /// <param name="deviceAdded">
        /// Specifies whether or not the device has been added (true) or removed (false).
        /// </param>
        public void DeviceChanged(bool deviceAdded)
        {
            // Only a removal closes the bus. Close(true) is the abort form, so queued packets are
            // not flushed and the close runs on its own thread.
            if (deviceAdded == false)
            {
                Close(true);               
            }
        }
        /// <summary>
        /// Called when the receive buffer is empty while transmission is paused, thus allowing a 
        /// change address event to be completed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReceivedBufferEmptyWhilePaused(object sender, EventArgs e)
        {
            DeviceData deviceData;

            // The busPopulation entry moves from the old key to the new one, keeping its function
            // codes. The zone inside its parameters is updated as well. If the old zone was never
            // discovered, sending is resumed and nothing else changes. Dictionary.Add throws if
            // the new zone already has an entry for this type, so the new zone must not already be
            // known.
            lock (busPopulation)
            {
                if (busPopulation.ContainsKey(DeviceHash(deviceTypeChanging, oldZoneChanging)))
                {
                    // Update our info in the bus population list

                    deviceData = busPopulation[DeviceHash(deviceTypeChanging, oldZoneChanging)];
                    busPopulation.Remove(DeviceHash(deviceTypeChanging, oldZoneChanging));
                    busPopulation.Add(DeviceHash(deviceTypeChanging, newZoneChanging), deviceData);
                    // After the move, PauseSending is cleared and the handler is detached. A new
                    // delegate over the same method and target compares equal, so the -= removes
                    // the one added in ChangeZone.
                    deviceData.DeviceParameters.zone = newZoneChanging;
                }
            }
            // Resume sending packets now...

            connection.PauseSending = false;

            // Make sure we get rid of this event since we no longer need it!
            connection.ReceivedBufferEmptyWhilePaused -= new EventHandler(ReceivedBufferEmptyWhilePaused);
        }

        // --- Watbus Helper for Server

        /// <summary>
        /// Gets a list of supported devices.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zoneId"></param>
        /// <param name="options">A value of 0x10 will request both both proprietary and non-proprietary comms to identify supported products. 
        /// Value of 0x00 will request support for proprietary products only.</param>
        /// <param name="response">Callback function to call when the operation completes.</param>
        public void Version(DeviceType deviceType, int zoneId, Byte options, VersionResponse response)
        {
            getVersion.AsyncGet(deviceType, zoneId, options, response);
        }

        /// <summary>
        /// This method gets a list of the supported function codes for the device.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="Response">Callback function to call when the operation completes.</param>
        public void DiscoverFunctions(DeviceType deviceType, int zoneId, DiscoverFunctionsResponse Response)
        {
            getFunctions.AsyncGet(deviceType, zoneId, Response);
        }

        /// <summary>
        /// This method obtains a list of all the supported classes for the device.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="Response">Callback function to call when the operation completes.</param>
        public void DiscoverClasses(DeviceType deviceType, int zoneId, DeviceClassesResponse Response)
        {
            GetDeviceClasses(deviceType, zoneId, Response);
        }

        /// <summary>
        /// This method gets a list of all supported instances for the selected device and class.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class that's being checked for supported instances.</param>
        /// <param name="Response">Callback function to call when the operation completes.</param>
        public void DiscoverInstances(DeviceType deviceType, int zoneId, int classId, ClassInstanceResponse Response)
        {
            GetClassInstances(deviceType, zoneId, classId, Response);
        }

        /// <summary>
        /// This method gets a list of the supported members within a class for a zone.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class that the members being discovered belong to.</param>
        /// <param name="Response">Callback function to call when the operation completes.</param>
        public void DiscoverMembers(DeviceType deviceType, int zoneId, int classId, ClassMembersResponse Response)
        {
            GetClassMembers(deviceType, zoneId, classId, Response);
        }

        /// <summary>
        /// This method determines the class name for the class id being requested and the addressed zone. 
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class id the name is being requested for.</param>
        /// <param name="Response">Callback function to call when the operation completes.</param>
        public void DiscoverName(DeviceType deviceType, int zoneId, int classId, ClassNameResponse Response)
        {
            GetClassNameId(deviceType, zoneId, classId, Response);
        }

        /// <summary>
        /// Discovers a member's attribute, and looks at those attributes to determine if the member is supported or not.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class being checked</param>
        /// <param name="instanceId">The instance being checked</param>
        /// <param name="memberId">The member being checked</param>
        /// <param name="attribute">The type of attribute to test for.</param>
        /// <param name="response">Callback function to call when the operation completes.</param>
        public void DiscoverAttribute(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, AttributeId attribute, DiscoverAttributeResponse response)
        {
            GetMemberAttribute(deviceType, zoneId, classId, instanceId, memberId, attribute, response);
        }

        /// <summary>
        /// Gets the value for a member.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class being checked.</param>
        /// <param name="instanceId">The instance being checked (sensor being accessed).</param>
        /// <param name="memberId">The member being checked and returned.</param>
        /// <param name="temperatureUnits">The temperature units for the request.</param>
        /// <param name="Response">Callback function to call when the operation completes.</param>
        public void GetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, eTemperatureUnits temperatureUnits, GetSetValueResponse Response)
        {
            // The value-only read type is fixed by this overload. The overload below differs only
            // in its delegate type and asks for all attributes.
            getValue.AsyncGet(deviceType, zoneId, classId, instanceId, memberId, eReadType.eREAD_TYPE_VALUE_ONLY, temperatureUnits, Response);
        }

        /// <summary>
        /// Gets the value for a member.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class being checked.</param>
        /// <param name="instanceId">The instance being checked (sensor being accessed).</param>
        /// <param name="memberId">The member being checked and returned.</param>
        /// <param name="temperatureUnits">The temperature units for the request.</param>
        /// <param name="Response">Callback function to call when the operation completes.</param>
        public void GetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, eTemperatureUnits temperatureUnits, GetAllAttributesResponse Response)
        {
            getValue.AsyncGet(deviceType, zoneId, classId, instanceId, memberId, eReadType.eREAD_TYPE_VALUE_AND_ATTRIBUTES, temperatureUnits, Response);
        }

        /// <summary>
        /// Sets a long (32-bit integer) value for a certain member.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class being checked.</param>
        /// <param name="instanceId">The instance being checked (sensor being accessed).</param>
        /// <param name="memberId">The member being checked and returned.</param>
        /// <param name="representation">The format of the data being sent to the device.</param>
        /// <param name="value">The value being sent to the device.</param>
        /// <param name="temperatureUnits">The temperature units for the request.</param>
        /// <param name="response">Callback function to call when the operation completes.</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, long value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            setValue.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, temperatureUnits, response);
        }
        /// <summary>
        /// Synchronous version of SetValue
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zoneId"></param>
        /// <param name="classId"></param>
        /// <param name="instanceId"></param>
        /// <param name="memberId"></param>
        /// <param name="representation"></param>
        /// <param name="value"></param>
        /// <param name="temperatureUnits"></param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, long value, eTemperatureUnits temperatureUnits)
        {
            setValue.SyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, temperatureUnits);
        }

        /// <summary>
        /// Sets a floating point value for a certain member.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class being checked.</param>
        /// <param name="instanceId">The instance being checked (sensor being accessed).</param>
        /// <param name="memberId">The member being checked and returned.</param>
        /// <param name="value">The value being sent to the device.</param>
        /// <param name="temperatureUnits">The temperature units for the request.</param>
        /// <param name="response">Callback function to call when the operation completes.</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, float value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            setValue.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, value, temperatureUnits, response);
        }

        /// <summary>
        /// Synchronous version of SetValue
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zoneId"></param>
        /// <param name="classId"></param>
        /// <param name="instanceId"></param>
        /// <param name="memberId"></param>
        /// <param name="representation"></param>
        /// <param name="value"></param>
        /// <param name="temperatureUnits"></param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, float value, eTemperatureUnits temperatureUnits)
        {
            setValue.SyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, temperatureUnits);
        }

        /// <summary>
        /// Sets a string value for a certain member.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class being checked.</param>
        /// <param name="instanceId">The instance being checked (sensor being accessed).</param>
        /// <param name="memberId">The member being checked and returned.</param>
        /// <param name="value">The value being sent to the device.</param>
        /// <param name="temperatureUnits">The temperature units for the request.</param>
        /// <param name="response">Callback function to call when the operation completes.</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, string value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            setValue.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, value, temperatureUnits, response);
        }

        /// <summary>
        /// Synchronous version of SetValue
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zoneId"></param>
        /// <param name="classId"></param>
        /// <param name="instanceId"></param>
        /// <param name="memberId"></param>
        /// <param name="representation"></param>
        /// <param name="value"></param>
        /// <param name="temperatureUnits"></param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, string value, eTemperatureUnits temperatureUnits)
        {
            setValue.SyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, temperatureUnits);
        }

        /// <summary>
        /// Sets a Cmi value for a certain member.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class being checked.</param>
        /// <param name="instanceId">The instance being checked (sensor being accessed).</param>
        /// <param name="memberId">The member being checked and returned.</param>
        /// <param name="value">The value being sent to the device.</param>
        /// <param name="temperatureUnits">The temperature units for the request.</param>
        /// <param name="response">Callback function to call when the operation completes.</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, Cmi value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            setValue.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, value, temperatureUnits, response);
        }

        /// <summary>
        /// Synchronous version of SetValue
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zoneId"></param>
        /// <param name="classId"></param>
        /// <param name="instanceId"></param>
        /// <param name="memberId"></param>
        /// <param name="representation"></param>
        /// <param name="value"></param>
        /// <param name="temperatureUnits"></param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, Cmi value, eTemperatureUnits temperatureUnits)
        {
            setValue.SyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, temperatureUnits);
        }

        /// <summary>
        /// Sets an array (list) of values for a certain member.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class being checked.</param>
        /// <param name="instanceId">The instance being checked (sensor being accessed).</param>
        /// <param name="memberId">The member being checked and returned.</param>
        /// <param name="representation">The format of the array being sent to the device.</param>
        /// <param name="value">The value being sent to the device.</param>
        /// <param name="temperatureUnits">The temperature units for the request.</param>
        /// <param name="response">Callback function to call when the operation completes.</param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, List<int> value, eTemperatureUnits temperatureUnits, GetSetValueResponse response)
        {
            setValue.AsyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, temperatureUnits, response);
        }
        /// <summary>
        /// Synchronous version of SetValue
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zoneId"></param>
        /// <param name="classId"></param>
        /// <param name="instanceId"></param>
        /// <param name="memberId"></param>
        /// <param name="representation"></param>
        /// <param name="value"></param>
        /// <param name="temperatureUnits"></param>
        public void SetValue(DeviceType deviceType, int zoneId, int classId, int instanceId, int memberId, DataRepresentation representation, List<int> value, eTemperatureUnits temperatureUnits)
        {
            setValue.SyncSet(deviceType, zoneId, classId, instanceId, memberId, representation, value, temperatureUnits);
        }

        /// <summary>
        /// Gets all the values for a class/instance.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class being checked.</param>
        /// <param name="instanceId">The instance being checked (sensor being accessed).</param>
        /// <param name="temperatureUnits">The temperature units for the request.</param>
        /// <param name="response">Callback function to call when the operation completes.</param>
        public void GetClass(DeviceType deviceType, int zoneId, int classId, int instanceId, eTemperatureUnits temperatureUnits, GetAllValueResponse response)
        {
            getClasses.AsyncGet(deviceType, zoneId, classId, instanceId, temperatureUnits, response);
        }

        /// <summary>
        /// Sets all the values for the class/instance.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="classId">The class being checked.</param>
        /// <param name="instanceId">The instance being checked (sensor being accessed).</param>
        /// <param name="members">A list of all the members for that class / instance combination.</param>
        /// <param name="temperatureUnits">The temperature units for the request.</param>
        /// <param name="response">Callback function to call when the operation completes.</param>
        public void SetClass(DeviceType deviceType, int zoneId, int classId, int instanceId, List<WatbusAttributes> members, eTemperatureUnits temperatureUnits, GetAllValueResponse response)
        {
            setClasses.AsyncSet(deviceType, zoneId, classId, instanceId, members, temperatureUnits, response);
        }

        /// <summary>
        /// Gets multiple values, specified in the same manner as a Watbus block, from a certain member. If
        /// they are not contiguous within a block, the device will ignore the ones outside the set block and
        /// automatically sequence through the block as part of its native implementation.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="members">A list of all the CMI's to be examined.</param>
        /// <param name="attributes">And array of attributes to retrieve information for.</param>
        /// <param name="temperatureUnits">The temperature units for the request.</param>
        /// <param name="response">Callback function to call when the operation completes.</param>
        public void GetRandomAttributes(DeviceType deviceType, int zoneId, List<Cmi> members, List<AttributeId> attributes, eTemperatureUnits temperatureUnits, GetMultipleAttributesResponse response)
        {
            getRandomAttributes.AsyncGet(deviceType, zoneId, members, attributes, temperatureUnits, response);
        }
        /// <summary>
        /// Sets multiple values random device attributes. The list provides the cmi/value
        /// combinations.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zoneId">The zone the device can be found at.</param>
        /// <param name="members">A list of the CMI's and associated values to be set.</param>
        /// <param name="temperatureUnits">The temperature units for the request.</param>
        /// <param name="response">Callback function to call when the operation completes.</param>
        public void SetRandomValues(DeviceType deviceType, int zoneId, List<WatbusAttributes> members, eTemperatureUnits temperatureUnits, SetRandomValuesResponse response)
        {
            setRandomAttributes.AsyncSet(deviceType, zoneId, members, temperatureUnits, response);
        }

        // --- Explicit Event Handler and Misc. Private Functions

        /// <summary>
        /// Handler for when a device left the bus
        /// </summary>
        /// <param name="o">watbus connection</param>
        /// <param name="e">arg</param>
        private void WatbusConnection_DeviceNotOnBus(object o, WatbusEventArgs e)
        {
            eventCalls.Add(e.zone);

            // Zones not being awaited, such as known devices announced again, are recorded but do
            // not change the count.
            if (listOfZonesLookingFor.Contains(e.zone))
            {
                listOfZonesLookingFor.Remove(e.zone);
            }

            // The wait ends when the last awaited zone has answered, whether it joined or was
            // absent.
            if (listOfZonesLookingFor.Count == 0)
            {
                // AutoResetEvent stays set until one wait takes it. The flag is therefore not lost
                // if the last zone answers before DiscoverDevicesSync starts waiting.
                waitForDiscoveryHandle.Set();
            }
        }

        /// <summary>
        /// Handler for when a device joined the bus
        /// </summary>
        /// <param name="o">watbus connection</param>
        /// <param name="e">arg</param>
        private void WatbusConnection_DeviceJoinedBus(object o, WatbusEventArgs e)
        {
            eventCalls.Add(e.zone);

            if (listOfZonesLookingFor.Contains(e.zone))
            {
                listOfZonesLookingFor.Remove(e.zone);
            }

            if (listOfZonesLookingFor.Count == 0)
            {
                waitForDiscoveryHandle.Set();
            }
        }

        /// <summary>
        /// Records whether the device answered the probe, which a reset in progress waits for.
        /// </summary>
        /// <param name="memberAttributes"></param>
        /// <param name="statusInfo"></param>
        private void VerifyDeviceExistence(WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo)
        {
            resetDeviceOnline = statusInfo.Status == CallbackStatus.CompletedSuccessfully;
        }

        /// <summary>
        /// Maps a device type and zone to a unique sequence.
        /// </summary>
        /// <param name="deviceType">The type of device being resolved with a hash code - from the Device enum.</param>
        /// <param name="zone">The zone address of the device - between 1 and 255.</param>
        /// <returns>An integer representing the hash - guaranteed unique.</returns>
        private int DeviceHash(DeviceType deviceType, int zone)
        {
            // Gives each device type its own block of 256 keys, so type and zone map to one int.
            // For example, a type whose value is 0 at zone 5 gives 1*256+5 = 261, and a type whose
            // value is 1 at zone 5 gives 517. Keys stay distinct only while zone is within 0 to
            // 255.
            return ((int)deviceType + 1) * 256 + zone;
        }

        /// <summary>
        /// Gets all supported device function codes, if supported. 
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zone"></param>
        /// <param name="functionCodeList"></param>
        /// <param name="statusInfo"></param>
        private void DeviceFunctionsResponse(DeviceType deviceType, int zone, List<int> functionCodeList, CallbackStatusInfo statusInfo)
        {
            // A failed request leaves the device listed with null SupportedFunctionCodes. In that
            // case no DeviceJoinedBus is raised for it, and both Get*Supported checks report
            // false.
            if (statusInfo.Status == CallbackStatus.CompletedSuccessfully)
            {
                lock (busPopulation)
                {
                    if (busPopulation.ContainsKey(DeviceHash(deviceType, zone)))
                    {
                        busPopulation[DeviceHash(deviceType, zone)].SupportedFunctionCodes = functionCodeList;

                        // DeviceJoinedBus runs while busPopulation is locked. A handler must not
                        // wait on another thread that needs that lock.
                        if (DeviceJoinedBus != null)
                        {
                            try
                            {
                                DeviceJoinedBus(this, busPopulation[DeviceHash(deviceType, zone)].DeviceParameters);
                            }
                            catch (Exception ex)
                            {
                                DebugException(ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method responds to a WatbusConnection discover for all devices, to attempt to locate all devices of
        /// a given type on the given zone. This verifies the existence of a device and stores its address in the bus
        /// population collection and fires off the appropriate event notification.
        /// </summary>
        /// <param name="deviceType">The type of device to check for.</param>
        /// <param name="zone">The zone where the device was verified to exist at.</param>
        /// <param name="memberCollection">The collection of attributes and member values that were returned from the GetAllMembers.</param>
        /// <param name="statusInfo">Information about the status of the call.</param>
        private void DiscoverDeviceResponseHandler(DeviceType deviceType, int zone, Dictionary<int, WatbusAttributes> memberCollection, CallbackStatusInfo statusInfo)
        {
            WatbusEventArgs discoveredDevice = new WatbusEventArgs();

            // Every reply is recorded, whether it succeeded or failed.
            responseCalls.Add(zone);

            discoveredDevice.busInterfaceType = connection.BusInterfaceType;
            discoveredDevice.busLocation = connection.BusLocation;
            discoveredDevice.deviceType = deviceType;
            discoveredDevice.zone = zone;

            if (statusInfo.Status == CallbackStatus.CompletedSuccessfully)
            {
                // The Dictionary indexer throws KeyNotFoundException for a missing key. A
                // successful reply must therefore hold members 1, 2, 3, 4, 5, 7, 8, 9, 11, 16 and
                // 17.
                discoveredDevice.hardwareId = (int)memberCollection[1].ValueAsLong;
                discoveredDevice.partNumber = memberCollection[9].ValueAsString;
                discoveredDevice.prototypeVersion = (int)memberCollection[4].ValueAsLong;
                discoveredDevice.releaseVersion = (int)memberCollection[3].ValueAsLong;
                discoveredDevice.revision = memberCollection[17].ValueAsString;
                discoveredDevice.serialNumber = (int)memberCollection[7].ValueAsLong;
                discoveredDevice.buildNumber = (int)memberCollection[5].ValueAsLong;
                discoveredDevice.dateCode = (int)memberCollection[8].ValueAsLong;
                // deviceOK is true only for this exact value of member 16.
                if (memberCollection[16].ValueAsLong == 0x8a)
                {
                    discoveredDevice.deviceOK = true;
                }
                else
                {
                    discoveredDevice.deviceOK = false;
                }
                discoveredDevice.firmwareId = (int)memberCollection[2].ValueAsLong;
                discoveredDevice.name = memberCollection[11].ValueAsString;

                // A new device is added first and announced later. DeviceJoinedBus for it fires
                // from DeviceFunctionsResponse, once the function-code request succeeds.
                if (busPopulation.ContainsKey(DeviceHash(deviceType, zone)) == false)
                {
                    // Device joined bus...
                    busPopulation.Add(DeviceHash(deviceType, zone), new DeviceData(discoveredDevice));
                    // Need to now find the supported function codes, then we can fire off the DeviceJoinedBus event.
                    GetDeviceFunctionCodes(deviceType, zone, new DeviceFunctionsResponse(this.DeviceFunctionsResponse));
                }
                else
                {
                    // Check for part number changes. If part numbers have changed, we need to consider it as a 
                    // device left the bus followed immediately by a new device joining the bus.

                    if ((discoveredDevice.partNumber != busPopulation[DeviceHash(deviceType, zone)].DeviceParameters.partNumber)
                        || (discoveredDevice.serialNumber != busPopulation[DeviceHash(deviceType, zone)].DeviceParameters.serialNumber))
                    {
                        // A changed part number or serial number on a known zone is reported as a
                        // departure followed by a new arrival. DeviceLeftBus fires now with the
                        // old parameters, and DeviceJoinedBus fires later from
                        // DeviceFunctionsResponse with the new ones.
                        if (DeviceLeftBus != null)
                        {
                            try
                            {
                                DeviceLeftBus(this, busPopulation[DeviceHash(deviceType, zone)].DeviceParameters);
                            }
                            catch (Exception ex)
                            {
                                DebugException(ex);
                            }
                        }

                        // Remove the device from our device collection
                        lock (busPopulation)
                        {
                            busPopulation.Remove(DeviceHash(deviceType, zone));
                        }

                        // Setup to call DeviceJoinedBus event
                        busPopulation.Add(DeviceHash(deviceType, zone), new DeviceData(discoveredDevice));
                        // Need to now find the supported function codes, then we can fire off the DeviceJoinedBus event.
                        GetDeviceFunctionCodes(deviceType, zone, new DeviceFunctionsResponse(this.DeviceFunctionsResponse));                       
                    }
                    else
                    {
                        // Since the device was already in our list we can go ahead and fire off our event for a device joining the bus.

                        if (DeviceJoinedBus != null)
                        {
                            // An unchanged device is announced at once. Here a handler exception
                            // is not caught.
                            DeviceJoinedBus(this, busPopulation[DeviceHash(deviceType, zone)].DeviceParameters);
                        }
                    }
                }
            }
            else
            {
                // On failure, only the bus, type and zone fields of the event data are filled in.
                if (DeviceNotOnBus != null)
                {
                    try
                    {
                        DeviceNotOnBus(this, discoveredDevice);
                    }
                    catch (Exception ex)
                    {
                        DebugException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a new Watbus transaction to await further processing as a callback. Transaction ID's are allocated
        /// through this function - do not use your own. This prevents ID contention.
        /// </summary>
        /// <param name="function">The Watbus function being used for the packet.</param>
        /// <param name="subFunction">The Watbus subfunction being used for the packet.</param>
        /// <param name="callbackFunction">The function to pass the packet response data to once the response is received.</param>
        /// <returns>A packet number that is guaranteed unique.</returns>
        internal uint RegisterCallback(byte function, byte subFunction, Delegate callbackFunction)
        {
            ResponseData response;

            // The lock order here is packet number first, then pending responses. ReceivedPacket
            // takes only the pending-responses lock, so the two paths cannot block each other in
            // opposite order. The id is returned while the outer lock is still held, so another
            // caller cannot advance packetNumber between choosing the id and returning it.
            lock (lockObjectPacketNumber)
            {
                packetNumber++;

                //just in case the packetNumber has already been used...
                lock (lockObjectPendingResponses)
                {
                    //packetNumber will rollover within a year. we should have the requests timeout by then.
                    while (pendingResponses.ContainsKey(packetNumber) || packetNumber == 0) 
                    {
                        packetNumber++;
                    }

                    // Response objects come from a static pool shared by every connection in the
                    // process. ReceivedPacket clears ResponseHandler and hands the object back
                    // once the reply or timeout has been dispatched.
                    response = responseDataPool.Get();

                    response.WatbusFunction = function;
                    response.WatbusSubFunction = subFunction;
                    response.ResponseHandler = callbackFunction;
                    //Add the response object to the list
                    pendingResponses.Add(packetNumber, response);
                }

                //returns the packet number - this will be the transaction identifier of the entire sent packet
                return (packetNumber);
            }
        }

        /// <summary>
        /// Called when a packet has been received by the ILink Layer. This translates the incoming packet into a regular .NET input message
        /// for processing. This function also translates Watbus generic errors into CallbackStatusInfo translated errors as well, including
        /// timeouts.
        /// </summary>
        /// <param name="deviceType">The type of device the response was received from.</param>
        /// <param name="frameType">The type of packet that was returned (always "Reply", "ReplyTimeout" etc.) </param>
        /// <param name="packetLength">Length of the packet.</param>
        /// <param name="packet">Payload of the packet.</param>
        /// <param name="transactionId">The transaction ID of the packet.</param>
        private void ReceivedPacket(DeviceType deviceType, int sourceZone, WatbusLinkFrameType frameType, int packetLength, Byte[] packet, uint transactionId)
        {
            ResponseData response;
            bool timeoutInduced = false;

            // The entry is taken out of pendingResponses under the lock, so each transaction id is
            // handled at most once. If a reply and a timeout for the same id both arrive, only the
            // first finds it.
            lock (lockObjectPendingResponses)
            {
                if (pendingResponses.ContainsKey(transactionId))
                {              
                        response = pendingResponses[transactionId];
                        pendingResponses.Remove(transactionId);
                }
            
                else
                {
                    response = null;
                }
            }

            if (frameType == WatbusLinkFrameType.Reply)
            {
                CallbackStatusInfo statusInfo;
                Delegate responseHandler;

                // A reply with no pending entry is dropped. That covers an id already answered or
                // timed out, and one never registered through RegisterCallback.
                if (response == null)
                {
                    return;
                }

                // Fewer than two bytes cannot be parsed. The waiting callback is still called,
                // with a CompletedException status, so a blocking wrapper waiting on it is
                // released and throws.
                if (packetLength < 2)
                {
                    // We don't have enough to go on, so let's provide bogus results and send off the 
                    // info... 

                    statusInfo = new CallbackStatusInfo();
                    statusInfo.Status = CallbackStatus.CompletedException;
                    statusInfo.Message = string.Format("Incorrect packet size was received in ReceivedPacket, got:{0}, need at least a size of 2.", packetLength);

                    responseHandler = response.ResponseHandler;

                    // The delegate's runtime type decides the call shape. Every argument apart
                    // from the status is a zero or null placeholder, so callbacks must check the
                    // status before reading the other arguments. A callback delegate type used
                    // elsewhere in this class needs a branch here, or this path throws
                    // ArgumentException.
                    if (responseHandler is DeviceResetResponse)
                    {
                        ((DeviceResetResponse)responseHandler)(0, statusInfo);
                    }
                    else if (responseHandler is DeviceClassesResponse)
                    {
                        ((DeviceClassesResponse)responseHandler)(deviceType, sourceZone, null, statusInfo);
                    }
                    else if (responseHandler is ClassInstanceResponse)
                    {
                        ((ClassInstanceResponse)responseHandler)(deviceType, sourceZone, 0, null, statusInfo);
                    }
                    else if (responseHandler is ClassMembersResponse)
                    {
                        ((ClassMembersResponse)responseHandler)(deviceType, sourceZone, 0, null, statusInfo);
                    }
                    else if (responseHandler is ClassNameResponse)
                    {
                        ((ClassNameResponse)responseHandler)(deviceType, sourceZone, 0, 0, statusInfo);
                    }
                    else if (responseHandler is GetSetValueResponse)
                    {
                        ((GetSetValueResponse)responseHandler)(null, statusInfo);
                    }
                    else if (responseHandler is GetAllAttributesResponse)
                    {
                        ((GetAllAttributesResponse)responseHandler)(null, statusInfo);
                    }
                    else if (responseHandler is GetMultipleAttributesResponse)
                    {
                        ((GetMultipleAttributesResponse)responseHandler)(null, statusInfo);
                    }
                    else if (responseHandler is GetAllValueResponse)
                    {
                        ((GetAllValueResponse)responseHandler)(deviceType, sourceZone, null, statusInfo);
                    }
                    else if (responseHandler is GetAllMembersResponse)
                    {
                        ((GetAllMembersResponse)responseHandler)(deviceType, sourceZone, null, statusInfo);
                    }
                    else if (responseHandler is DeviceFunctionsResponse)
                    {
                        ((DeviceFunctionsResponse)responseHandler)(deviceType, sourceZone, null, statusInfo);
                    }
                    else if (responseHandler is VersionResponse)
                    {
                        ((VersionResponse)responseHandler)(0, 0, 0, statusInfo);
                    }
                    else if (responseHandler is DiscoverFunctionsResponse)
                    {
                        ((DiscoverFunctionsResponse)responseHandler)(null, statusInfo);
                    }
                    else if (responseHandler is DiscoverAttributeResponse)
                    {
                        ((DiscoverAttributeResponse)responseHandler)((AttributeId)0, null, statusInfo);
                    }
                    else if (responseHandler is SetRandomValuesResponse)
                    {
                        ((SetRandomValuesResponse)responseHandler)(null, statusInfo);
                    }
                    else if (responseHandler is GenericResponse)
                    {
                        ((GenericResponse)responseHandler)(packet, statusInfo);
                    }
                    else if (responseHandler is UiPageInfoResponse)
                    {
                        ((UiPageInfoResponse)responseHandler)(0, null, statusInfo);
                    }
                    else if (responseHandler is UiMenuInfoResponse)
                    {
                        ((UiMenuInfoResponse)responseHandler)(0, 0, null, statusInfo);
                    }
                    else if (responseHandler is MenuElementsResponse)
                    {
                        ((MenuElementsResponse)responseHandler)(0, 0, 0, null, statusInfo);
                    }
                    else if (responseHandler is ConsumerDataResponse)
                    {
                        ((ConsumerDataResponse)responseHandler)(0, 0, null, statusInfo);
                    }
                    else
                    {
                        throw new ArgumentException("The response handler that was received is not valid.");
                    }

                    // Free up resources and return!
                    response.ResponseHandler = null;
                    responseDataPool.Free(response);

                    return;
                }
                else
                {
                    // These two checks throw on the receive path rather than reporting through the
                    // callback. The exception goes to whoever in the link layer invoked
                    // ReceivedPacket.
                    if (packet == null)
                    {
                        throw new ArgumentNullException("packet", "Received packet was null.");
                    }

                    if (packetLength > packet.Length)
                    {
                        throw new ArgumentOutOfRangeException("packetLength", "Incorrect packetLength of " + packetLength + ", the actual packet only has a length of " + packet.Length);
                    }
                }
            }
            else if (frameType == WatbusLinkFrameType.ReplyTimeout)
            {
                // The packet timed out

                timeoutInduced = true;

                // We need to unadvertise the device! The link layer does not do this for us...

                lock (busPopulation)
                {
                    // Is our device still in the bus population? Treat this as a told device left the bus
                    // event since a timeout essentially assumes the device in not responding.
                    // Only do this however if we have a response handler ready to handle something!

                    if (busPopulation.ContainsKey(DeviceHash(deviceType, sourceZone)))
                    {
                        // A timeout is taken to mean the device has gone. Its DeviceLeftBus fires,
                        // the link layer flushes that zone's queued requests, and the entry leaves
                        // busPopulation. This happens whether or not a pending response was found
                        // for the transaction.
                        if (DeviceLeftBus != null)
                        {
                            try
                            {
                                DeviceLeftBus(this, busPopulation[DeviceHash(deviceType, sourceZone)].DeviceParameters);
                            }
                            catch (Exception ex)
                            {
                                // Unlike most event calls in this class, an exception from a
                                // DeviceLeftBus handler is wrapped and rethrown here, not passed
                                // to DebugException.
                                throw new ApplicationException("Error attempting to call DeviceLeftBus event in ReceivedPacket in WatbusConnection", ex);
                            }
                        }

                        // Re-flush the link layer of all these commands since there were timeouts!
                        connection.Flush(sourceZone);

                        // Remove the device from our listing
                        busPopulation.Remove(DeviceHash(deviceType, sourceZone));
                    }
                }

                // Everything else will be at the end of our function, so we don't have to worry about that
                if (response == null)
                {
                    // When a pending response exists, control falls through to the dispatch below
                    // with timeoutInduced set. The function object is then told that this is a
                    // timeout, not a reply.
                    return;
                }
            }
            else if (frameType == WatbusLinkFrameType.Broadcast)
            {
                // We need to see if we have a device that has joined the bus by checking
                // our list of Talvevan devices to see if we have the device already

                if (busPopulation.ContainsKey(DeviceHash(deviceType, sourceZone)) == false)
                {
                    // We don't, so let's do a discovery of our new device...
                    // First let's make sure we're being told about it - ie have registered
                    // an event handler...

                    if (DeviceJoinedBus != null)
                    {
                        // A broadcast from a device not yet in busPopulation starts discovery of
                        // that single zone. This happens only when something is subscribed to
                        // DeviceJoinedBus; otherwise the broadcast is ignored.
                        DiscoverDevices(deviceType, sourceZone, sourceZone);
                    }
                }
                // Broadcasts never reach the dispatch below.
                return;
            }
            else
            {
                // Any other frame type is ignored.
                return;
            }

            byte function = response.WatbusFunction;
            byte subFunction = response.WatbusSubFunction;

            // Routing uses the function and subfunction stored by RegisterCallback, not bytes from
            // the reply. The pairs 3/19, 4/20, 5/21, 9/25 and 10/26 each share their handling. A function or
            // subfunction with no case here gets no handler call, so its callback never runs. The
            // blocking wrappers wait without a timeout, so one waiting on such a callback would
            // not return. A new function registered through RegisterCallback needs its own case in
            // this switch.
            switch (function)
            {
                case 1:     // Version
                    getVersion.ProcessResponse(packetLength, packet, response, timeoutInduced);
                    break;
                case 2:     // Discovery

                    switch (subFunction)
                    {
                        case 1:     // Supported function codes
                            getFunctionCodes.ProcessResponse(deviceType, sourceZone, packetLength, packet, response, timeoutInduced);
                            break;
                        case 2:     // Class list
                            getDeviceClasses.ProcessResponse(deviceType, sourceZone, packetLength, packet, response, timeoutInduced);
                            break;
                        case 3:     // Instance list
                            classInstances.ProcessResponse(deviceType, sourceZone, packetLength, packet, response, timeoutInduced);
                            break;
                        case 4:     // Members list
                            classMembers.ProcessResponse(deviceType, sourceZone, packetLength, packet, response, timeoutInduced);
                            break;
                        case 5:     // Class name id
                            className.ProcessResponse(deviceType, sourceZone, packetLength, packet, response, timeoutInduced);
                            break;
                        case 6:     // Member attribute
                            getMemberAttribute.ProcessResponse(packetLength, packet, response, timeoutInduced);
                            break;
                    }
                    break;
                case 3:     // Get
                case 19:

                    switch (subFunction)
                    {
                        case 1:     // Value
                            getValue.ProcessResponse(packetLength, packet, response, timeoutInduced);
                            break;
                        case 2:     // All attributes
                            getAllAttributes.ProcessResponse(packetLength, packet, response, timeoutInduced);
                            break;
                    }
                    break;
                case 4:     // Set
                case 20:
                    // The set handler is the only one that also receives the transaction id.
                    setValue.ProcessResponse(packetLength, packet, response, timeoutInduced, transactionId);
                    break;
                case 5:     // Get class
                case 21:
                    // GetClass registers the same function with a GetAllValueResponse.
                    if (response.ResponseHandler is GetAllValueResponse)
                    {
                        getClasses.ProcessResponse(deviceType, sourceZone, packetLength, packet, response, timeoutInduced);
                    }
                    else
                    {
                        getAllMembers.ProcessResponse(deviceType, sourceZone, packetLength, packet, response, timeoutInduced);
                    }
                    break;
                case 10:    // Set class, answered in the get class layout
                case 26:
                    getClasses.ProcessResponse(deviceType, sourceZone, packetLength, packet, response, timeoutInduced);
                    break;
                case 9:     // Set random
                case 25:
                    setRandomAttributes.ProcessResponse(packetLength, packet, response, timeoutInduced);
                    break;
                case 13:    // User interface

                    switch (subFunction)
                    {
                        case 6:     // Menu elements
                            getUiMenuElements.ProcessResponse(packetLength, packet, response, timeoutInduced);
                            break;
                        case 8:     // Page list
                            getUiPages.ProcessResponse(packetLength, packet, response, timeoutInduced);
                            break;
                        case 9:     // Menu list
                            getUiMenus.ProcessResponse(packetLength, packet, response, timeoutInduced);
                            break;
                    }
                    break;
                case 29:    // Get multiple
                case 30:    // Get random
                    getRandomAttributes.ProcessResponse(packetLength, packet, response, timeoutInduced);
                    break;
                case 23:    // Consumer data

                    switch (subFunction)
                    {
                        case 1:     // By instance
                            getConsumerData.ProcessResponse(packetLength, packet, response, timeoutInduced);
                            break;
                    }
                    break;
            }

            // The handler reference is cleared before the object goes back to the shared pool. A
            // reused object then cannot call the old callback and does not keep it reachable.
            response.ResponseHandler = null;
            responseDataPool.Free(response);
        }

        /// <summary>
        /// Since .NET does not provide a convenient "hash" structure, we use a two-level dictionary for all hash
        /// related structures. In this case the zone is identified by its address, and each zone is identified 
        /// by its own tuple containing the actual device information, and all known function codes that are supported.
        /// </summary>
        private class DeviceData
        {
            /// <summary>
            /// The information about a device that has been discovered on the bus.
            /// </summary>
            public WatbusEventArgs DeviceParameters;
            /// <summary>
            /// Contains all supported function codes with the device.
            /// </summary>
            public List<int> SupportedFunctionCodes;
            /// <summary>
            /// Indicates whether or not we have called the Device Joined Bus event for the device.
            /// </summary>
            public bool CalledDeviceJoinedBusEvent;

            /// <summary>
            /// Default constructor sets us up not to call the Device Joined Bus event ever, and sets us
            /// up ready for our own preperation.
            /// </summary>
            public DeviceData()
            {
                // SupportedFunctionCodes and DeviceParameters are left null by this constructor.
                CalledDeviceJoinedBusEvent = false;
            }

            /// <summary>
            /// This constructor is used to start us loaded with device data to later up our CalledDeviceJoinedBusEvent 
            /// parameter.
            /// </summary>
            /// <param name="data">The device arguments to start with.</param>
            public DeviceData(WatbusEventArgs data)
            {
                // SupportedFunctionCodes stays null until DeviceFunctionsResponse fills it.
                DeviceParameters = data;
            }
        }
    }
}
