using System;
using System.Collections.Generic;

namespace Talvevan.EZZone.Watbus
{
    /// <summary>
    /// The valid WatBus Attributes IDs
    /// </summary>
    public enum AttributeId
    {
        /// <summary>
        /// The Name / ID of the decribed member
        /// </summary>
        Name = 0x01,

        /// <summary>
        /// The raw, NetworkOrder, data type of the Value (10) attribute
        /// </summary>
        Representation = 0x02,

        /// <summary>
        /// The maximum data value allowed for a setting (10)
        /// </summary>
        MaxValue = 0x03,

        /// <summary>
        /// The minimum data value allowed for a setting (10)
        /// </summary>
        MinValue = 0x04,

        /// <summary>
        /// If the current Member has a Value
        /// </summary>
        Active = 0x05,

        /// <summary>
        /// The access level of the current Member
        /// </summary>
        Access = 0x06,

        /// <summary>
        /// The list of elements associated with the attribute element as an array of uint16_t.
        /// The first uint16_t is how many 16 bit values make up the number, and the following
        /// 16 bit values are the actual enumeration numbers. Obviously, a list of 32 bit
        /// values will then requirte two 16 bit values
        /// </summary>
        EnumerationList = 0x07,

        /// <summary>
        /// The numeric representation of the value. This is not the data type. For floating
        /// point it will indicate the decimal placement
        /// </summary>
        Presentation = 0x08,

        /// <summary>
        /// If this value has security
        /// </summary>
        Security = 0x09,

        /// <summary>
        /// The Value associated with the attribute element
        /// </summary>
        Value = 0x0A,
    }

    /// <summary>
    /// Enum CallbackStatus
    /// </summary>
    public enum CallbackStatus
    {
        /// <summary>
        /// The completed successfully
        /// </summary>
        CompletedSuccessfully  = 0,

        /// <summary>
        /// The completed exception
        /// </summary>
        CompletedException     = 1,

        /// <summary>
        /// The incomplete
        /// </summary>
        Incomplete             = 2,
    }

    /// <summary>
    /// Asynch response for each Watbus ClassId.
    /// </summary>
    /// <param name="deviceType"><see cref="DeviceType"/> Device Type addressed</param>
    /// <param name="zone">Zone number of the Instance being requested</param>
    /// <param name="classId">WatBus Class ID associated with this response</param>
    /// <param name="instanceList">Array ofinstances id for the ClassId</param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void ClassInstanceResponse(DeviceType deviceType, int zone, int classId, List<int> instanceList, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Asynch response for GetClassMemebers method call.
    /// </summary>
    /// <param name="deviceType"><see cref="DeviceType"/> Device Type addressed</param>
    /// <param name="zone">Zone number of the Members being requested</param>
    /// <param name="classId">WatBus Class ID associated with the Members</param>
    /// <param name="membersList">The array of member id for the Class Id</param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void ClassMembersResponse(DeviceType deviceType, int zone, int classId, List<int> membersList, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Asynch response for DiscoverName method call
    /// </summary>
    /// <param name="deviceType"><see cref="DeviceType"/> Device Type addressed</param>
    /// <param name="zone">ZOne num ber of the ID to discover</param>
    /// <param name="classId">WatBus Class ID associated with the NameId</param>
    /// <param name="nameId">A WatBus Name ID for the requested ClassId</param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void ClassNameResponse(DeviceType deviceType, int zone, int classId, int nameId, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Async response for the GetConsumerData method
    /// </summary>
    /// <param name="functionBlock">The function block associated with the Id</param>
    /// <param name="instanceQty">Number of Instance Datas in the InstanceData list.</param>
    /// <param name="instanceData">A <see cref="List{FunctionBlockConsumerData}"/> of blocks containing the ID numbers.</param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void ConsumerDataResponse(int functionBlock, int instanceQty, List<FunctionBlockConsumerData> instanceData, CallbackStatusInfo statusInfo);

    /// <summary>
    /// The valid WatBus Data Types
    /// </summary>
    public enum DataRepresentation
    {
        /// <summary>
        /// Unsigned 8-bit number, with a range of 0 to 255, represented by the
        /// data type uint8_t.
        /// </summary>
        Unsigned8Bit            = 0x01,

        /// <summary>
        /// Signed 8-bit number, with a range of -128 to +127, represented by the
        /// data type int8_t.
        /// </summary>
        Signed8Bit              = 0x02,

        /// <summary>
        /// Unsigned 16-bit number, with a range of 0 to 65,535, represented
        /// by the data type uint16_t.
        /// </summary>
        Unsigned16Bit           = 0x03,

        /// <summary>
        /// Signed 16-bit number, with a range of -32,768 to +32,767, represented
        /// </summary>
        Signed16Bit             = 0x04,

        /// <summary>Unsigned 32-bit number, with a range of 0 to 4,294,967,295, represented
        /// by the data type uint32_t.</summary>
        Unsigned32Bit           = 0x05, //!< Unsigned 32-bit number, with a range of 0 to 4,294,967,295, represented by the data type uint32_t.

        /// <summary>
        /// Signed 32-bit number, with a range of -2,147,483,648 to +2,147,483,647,
        /// represented by the data type int32_t. This is the native data type for the
        /// EZ-ZONE® PM Controller.
        /// </summary>
        Signed32Bit             = 0x06,

        /// <summary>
        /// A number, ranging from 0 to 65,535, represented by the data type uint16_t.
        /// It represents a list index indicating preprogrammed functionality; for
        /// example, 1=off, 2=heat, and 3=cool. In this example, the list would require
        /// three strings, one for each item in the list.
        /// </summary>
        EnumeratedList          = 0x07,

        /// <summary>
        /// A 32-bit floating point number, represented by either of the data types
        /// float or REAL4 (see the IEEE Standard for Binary Floating-Point Arithmetic).
        /// </summary>
        FloatingPoint           = 0x08,

        /// <summary>
        /// A string of ASCII characters terminated with a NULL (0x00) byte, represented
        /// by the unit8_t array. The NULL character is required for all strings. The
        /// data format is [d0][d1][d2]...[dn][0x00]
        /// </summary>
        NullTerminatedString    = 0x09,

        /// <summary>
        /// A list of bytes without a NULL character. You can extract a byte with the
        /// TLWatBus_UintByte function.
        /// </summary>
        ListOfBytes             = 0x0A,

        /// <summary>
        /// An Event takes the form of a 32-bit unsigned number (with the same bit configuration as an enumerated list) 
        /// as a message in the Value (10) attribute, but differs from an enumerated list in several important respects:
        /// I There is no list of legitimate enumerations associated with the Event data type.
        /// I Unless otherwise defined, the Value (10) attribute of an event is not read_only,
        /// I To successfully complete a write to an Event, this data value must be within its supported set of values must precisely match the desired value
        /// </summary>
        Event                   = 0x0B,

        /// <summary>
        /// A unique Member identifier, typically referenced by a Model Predefined Parameter (Linked_Param_Id)
        /// </summary>
        ParameterReference      = 0x0C,

        /// <summary>
        /// An Action execution involves sending a value of 0 to the controller, 
        /// and this action cannot exchange data with any device or take any further steps to execute the action.
        /// </summary>
        Action                  = 0x0D,

        /// <summary>
        /// An indicator is a list of bit enumerations used to indicate hardware or software conditions.
        /// </summary>
        IndicatorList           = 0x0E,

        /// <summary>
        /// A wide enumeration list is a method to support enumerated lists with more than 65,535 items of string tables, while still using the enumerated list protocol.
        /// The base enumerated value of [0x8000 0000] + is reserved for wide enumerations, and is 31 bits wide instead of the normal 16 bits.
        /// The value of zero is also a valid wide enumerated list entry
        /// </summary>
        WideEnumerationList     = 0x0F,

        /// <summary>
        /// A list of any data type. 
        /// The Flexlist differs from all other WatBus data types, in that it defines the structure of a number of bytes following the command header,
        ///  and is thus different than any other attribute media type
        /// </summary>
        FlexList                = 0x10,

        /// <summary>
        /// I = a variable number of bytes, according to the data stu
        /// </summary>
        Raw                     = 0x11,

        /// <summary>
        /// I = data whose length is 127 bytes or less, uint8_t [nbytes]
        /// Note: . Do not pass a data structure when you are using the Raw data representatioin.
        /// DO offer a pointer to the data structure you intend to send
        /// </summary>
        RawShort                = 0x12,

        /// <summary>
        /// This data type is the same as the eDATA_TYPE_NT_STRING Datatype, but the string is UTF-16 based
        /// </summary>
        NullTerminatedUTF16String = 0x13,

        /// <summary>
        /// A buffer of int_32_t values. In general, the EZZone values that can be set/got with this
        /// representation are the menu ranges and filter values for temperature USer RUIs
        /// </summary>
        ListOfInts = 0x14,
    }

    /// <summary>
    /// Asynch response for the method DiscoverDevices
    /// </summary>
    /// <param name="deviceType"><see cref="DeviceType"/> Device Type addressed</param>
    /// <param name="zone">Zone number for the </param>
    /// <param name="classList">The array of ClassIDs supported by the device addressed</param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void DeviceClassesResponse(DeviceType deviceType, int zone,  List<int> classList, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Asynch response for the method GetDeviceFunctions
    /// </summary>
    /// <param name="deviceType"><see cref="DeviceType"/> Device Type addressed</param>
    /// <param name="zone">The zone of the device being reguuested. </param>
    /// <param name="functionCodeList">The list of supported function codes supported by the device.</param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void DeviceFunctionsResponse(DeviceType deviceType, int zone, List<int> functionCodeList, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Callback Delegate definition for
    /// <see cref="ResetDevice"/> method.
    /// </summary>
    /// <param name="zone">The zone of the reset complete</param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void DeviceResetResponse(int zone,  CallbackStatusInfo statusInfo);

    /// <summary>
    /// The possible Devices attached to the EZZone Talvevan WatBus
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Represents device type of Controller (PM, Omega). Device
        /// type is eDEVICE_TYPE_CONTROLLER = 0(0x00). This is the
        /// default device type.
        /// </summary>
        Controller = 0,

        /// <summary>
        /// Represents device type of RUI. Device type is
        /// eDEVICE_TYPE_RUI = 1(0x01).
        /// </summary>
        RUI = 1,

        /// <summary>
        /// Represents device type of PC. Device type is
        /// eDEVICE_TYPE_PC = 2(0x02).</summary>
        PC = 2,

        /// <summary>
        /// Represents device type of Communications Card. Device
        /// type is eDEVICE_TYPE_COMMSCARD = 3(0x03).
        /// Generally, this is the Serial Word 50A Card or the (NAMUR) 
        /// Ethernet / USB Card.
        /// </summary>
        CommsCard = 3,
    }

    /// <summary>
    /// Asynch calllback for the method DiscoverAttribute
    /// </summary>
    /// <param name="Attribute">The requested <see cref="WatbusAttributes"/>.</param>
    /// <param name="Value">The returned <see cref="WatbusAttributes"/> object that contains the attribute.</param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void DiscoverAttributeResponse(AttributeId Attribute, WatbusAttributes Value, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Asynch callback for the method DiscoverFunctions
    /// </summary>
    /// <param name="ListOfFunctions">List of functions supported by the device. </param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void DiscoverFunctionsResponse(List<int> ListOfFunctions, CallbackStatusInfo statusInfo);

    /// <summary>
    /// The call back delegate to use if the Response is not know before hand.
    /// </summary>
    /// <param name="Adu">Talvevan Application Data Unit containing the data</param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void GenericResponse(byte[] Adu, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Asynch callback associated with GetAllattributes Method Call.
    /// </summary>
    /// <param name="memberAttributes"><see cref="WatbusAttributes"/> object that contains all of the attributes for the requested member.</param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void GetAllAttributesResponse(WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Callback for GetAllMembers. The dictionary maps each member id to its attributes for the
    /// addressed device type and zone.
    /// </summary>
    public delegate void GetAllMembersResponse(DeviceType deviceType, int zone, Dictionary<int, WatbusAttributes> memberCollection, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Has the same shape as GetAllMembersResponse but is a separate delegate type. The two cannot
    /// be swapped without a conversion, because C# delegate types with identical signatures are not
    /// interchangeable.
    /// </summary>
    public delegate void GetAllValueResponse(DeviceType deviceType, int zone, Dictionary<int, WatbusAttributes> memberCollection, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Callback for multi-member attribute reads. The list holds one WatbusAttributes per returned
    /// member.
    /// </summary>
    public delegate void GetMultipleAttributesResponse(List<WatbusAttributes> memberAttributes, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Callback shared by the value get and set methods. After a set, it carries the member's
    /// attributes as the response reports them.
    /// </summary>
    public delegate void GetSetValueResponse(WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo);

    /// <summary>
    /// The Valid WatBus interface types.
    /// </summary>
    public enum InterfaceType
    {
        /// <summary>
        /// Indicates that the device is connected via a Watbus USB cable.
        /// </summary>
        Usb = 0,

        /// <summary>
        /// Indicates that that the device is connected via a watbus Serial cable.
        /// </summary>
        Serial = 1,

        /// <summary>
        /// Indicates that the device is connected via an the Watbus Ethernet cable.
        /// </summary>
        Ethernet = 2,

        /// <summary>
        /// This device is not connected to the watbus.
        /// </summary>
        Unconnected = 3
    }

    /// <summary>
    /// Asynchmethod callback for the GetMenuElements method.
    /// </summary>
    public delegate void MenuElementsResponse(int interfaceSet, int menuId, int menuInstance, List<Cmi> menuElements, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Delegate for the Async call back for Set Random Values
    /// </summary>
    /// <param name="ListOfErrors">The list of Member Ids that were not actually set.</param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void SetRandomValuesResponse(List<Cmi> ListOfErrors, CallbackStatusInfo statusInfo);


    /// <summary>
    /// Callback for GetUiMenuInfo. It echoes back the interface set and page id so one handler can
    /// serve several outstanding requests.
    /// </summary>
    public delegate void UiMenuInfoResponse(int interfaceSet, int pageId, List<MenuStructure> menuInfo, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Callback for GetUiPageInfo. It echoes back the interface set the pages belong to.
    /// </summary>
    public delegate void UiPageInfoResponse(int interfaceSet, List<PageStructure> pageInfo, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Asynch event method for the GetVersion method call.
    /// </summary>
    /// <param name="MajorVersion">The Major Watbus version number. </param>
    /// <param name="MinorVersion">The Minor Watbus version number</param>
    /// <param name="Options">List of options supported by the device.</param>
    /// <param name="statusInfo"><see cref="CallbackStatusInfo"/> Status related to the callback.</param>
    public delegate void VersionResponse(byte MajorVersion, byte MinorVersion, byte Options, CallbackStatusInfo statusInfo);

    /// <summary>
    /// Callback delegate for the Disocver Devices method.
    /// </summary>
    /// <param name="o">The objecct that contains a device.</param>
    /// <param name="e"><see cref="WatbusEventHandler"/> arguments that contain the full response.</param>
    public delegate void WatbusEventHandler(object o, WatbusEventArgs e);




    /// <summary>
    /// A list od valid values for the temperature call.
    /// </summary>
    public enum eReadType : byte
    {
        /// <summary>
        /// Returns the Member value (attribute 10).
        /// </summary>
        eREAD_TYPE_VALUE_ONLY = 0x01,

        /// <summary>
        /// Returns the Member value (attribute 10) and its attributes.
        /// </summary>
        eREAD_TYPE_VALUE_AND_ATTRIBUTES = 0x02,
    }

    /// <summary>
    /// Valid options for watbus values as certain default <see cref="Watbus.eTemperatureUnits"/>
    /// </summary>
    public enum eTemperatureUnits : byte
    {
        /// <summary>
        /// Native and Fahrenheit share the byte 0x00, so they compare equal and cannot be told
        /// apart at run time. Enum.ToString or Enum.GetName on 0 may give either name.
        /// </summary>
        eTEMPERATURE_UNITS_NATIVE = 0x00,

        /// <summary>
        /// Same value as eTEMPERATURE_UNITS_NATIVE. A switch over this enum cannot have a case for
        /// both names, because the compiler rejects duplicate case values.
        /// </summary>
        eTEMPERATURE_UNITS_FAHRENHEIT = 0x00,

        /// <summary>
        /// Passed as a byte, because the enum's underlying type is byte.
        /// </summary>
        eTEMPERATURE_UNITS_CELSIUS = 0x01,

        /// <summary>
        /// Values above 0x02 are still valid casts to this enum, so callers that cast raw bytes get
        /// no range check from the type.
        /// </summary>
        eTEMPERATURE_UNITS_KELVIN = 0x02,
    }

}
