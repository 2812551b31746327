/*
 * Plain data holders for the Watbus connection layer: a callback outcome, a class/member/instance
 * triple, page and menu descriptions, consumer bindings per function block, device information
 * carried in an event argument, and an attribute snapshot that holds its value in several typed
 * forms. The types keep no shared state and hold only public fields or auto properties. Several
 * offer copy constructors, but these copy to different depths: WatbusAttributes clones its Cmi and
 * lists, while MenuStructure shares its Instances list with the source.
 */
using System;
using System.ComponentModel;

using Talvevan.EZZone.Watbus.Connection;

namespace Talvevan.EZZone.Watbus
{
    /// <summary>
    /// Bundles a status, an exception and a message so that one object can report a callback's
    /// outcome. The parameterless constructor leaves Status at its enum default and both references
    /// null.
    /// </summary>
    public class CallbackStatusInfo
    {
        public CallbackStatus Status;
        public Exception CallbackException;
        public string Message;

        public CallbackStatusInfo()
        {
        }

        public CallbackStatusInfo(CallbackStatus returnStatus, Exception returnException, string returnMessage)
        {
            Status = returnStatus;
            CallbackException = returnException;
            Message = returnMessage;
        }
    }

    public class Cmi
    {
        #region Public Fields
        public int ClassId;
        public int MemberId;
        public int InstanceId;
        #endregion

        #region Constructors
        public Cmi()
        {
        }

        public Cmi(int myClass, int myMember, int myInstance)
        {
            ClassId = myClass;
            MemberId = myMember;
            InstanceId = myInstance;
        }

        /// <summary>
        /// Copies the three ints field by field, so the new Cmi is independent of the source; a
        /// null copy throws NullReferenceException.
        /// </summary>
        public Cmi(Cmi copy)
        {
            ClassId = copy.ClassId;
            MemberId = copy.MemberId;
            InstanceId = copy.InstanceId;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Formats the triple in class, member, instance order. For example, ClassId 4, MemberId 1
        /// and InstanceId 2 give "[4, 1, 2]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}, {1}, {2}]", ClassId, MemberId, InstanceId);
        }
        #endregion
    }

    public class PageStructure
    {
        public int PageId;
        public int NameId;
        public int Security;

        public PageStructure()
        {
        }

        public PageStructure(int myPageId, int myNameId, int mySecurity)
        {
            PageId = myPageId;
            NameId = myNameId;
            Security = mySecurity;
        }

        /// <summary>
        /// Copies the three ints; a null copy throws NullReferenceException.
        /// </summary>
        public PageStructure(PageStructure copy)
        {
            PageId = copy.PageId;
            NameId = copy.NameId;
            Security = copy.Security;
        }
    }

    public class MenuStructure
    {
        public int MenuId;
        public int NameId;
        public int Security;
        /// <summary>
        /// Stays null unless a caller assigns it or uses the four-argument constructor; the
        /// parameterless constructor does not create a list.
        /// </summary>
        public System.Collections.Generic.List<int> Instances;

        public MenuStructure()
        {
        }

        public MenuStructure(int myMenuId, int myNameId, int mySecurity, System.Collections.Generic.List<int> myInstances)
        {
            MenuId = myMenuId;
            NameId = myNameId;
            Security = mySecurity;
            Instances = myInstances;
        }

        public MenuStructure(MenuStructure copy)
        {
            MenuId = copy.MenuId;
            NameId = copy.NameId;
            Security = copy.Security;
            // The list reference is shared, not cloned, so adding to Instances on the copy also
            // changes the source's list.
            Instances = copy.Instances;
        }
    }

    public class FunctionBlockConsumerData
    {
        #region fields
        public int FunctionBlock;
        public int InstanceId;
        #endregion

        #region Data
        /// <summary>
        /// Neither constructor sets this list, so it stays null until a caller assigns one.
        /// </summary>
        public System.Collections.Generic.List<ConsumerData> Consumers;
        #endregion

        public FunctionBlockConsumerData(int myFunctionBlock, int myInstance)
        {
            FunctionBlock = myFunctionBlock;
            InstanceId = myInstance;
         }
    }

    public class ConsumerData
    {
        #region fields
        public int ConsumerId;
        public int SourceEnum;
        public int SourceInstance;
        public int SourceZone;
        #endregion

        #region Constructors
        public ConsumerData(int myId, int myEnum, int myInstance, int myZone)
        {
            ConsumerId = myId;
            SourceEnum = myEnum;
            SourceInstance = myInstance;
            SourceZone = myZone;
        }
        #endregion
    }

    /// <summary>
    /// Inherits the Cancel flag from CancelEventArgs, so a handler can set it; the remaining
    /// properties carry the bus connection and the device's identity.
    /// </summary>
    public class WatbusEventArgs : CancelEventArgs
    {
        #region Connection
        public InterfaceType busInterfaceType { get; set; }
        public string busLocation { get; set; }
        #endregion

        #region Information
        public DeviceType deviceType { get; set; }
        public int zone { get; set; }
        public int releaseVersion { get; set; }
        public int prototypeVersion { get; set; }
        public int buildNumber { get; set; }
        public int hardwareId { get; set; }
        public int firmwareId { get; set; }
        public int serialNumber { get; set; }
        public int dateCode { get; set; }
        public bool deviceOK { get; set; }
        public string partNumber { get; set; }
        public string revision { get; set; }
        public string name { get; set; }
        #endregion

        public string message { get; set; }
        /// <summary>
        /// Shows zone, part number and revision. For example, zone 3, partNumber "P" and revision
        /// "A" give "3: P (A)"; a null string shows as empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1} ({2})", zone, partNumber, revision);
        }
    }

    public class WatbusAttributes
    {
        #region Constructors
        public WatbusAttributes()
        {
        }

        /// <summary>
        /// Makes a deep copy. Value types and strings are assigned directly (strings are
        /// immutable), while the Cmi and both lists are rebuilt so that editing the copy leaves the
        /// source unchanged.
        /// </summary>
        public WatbusAttributes(WatbusAttributes copy)
        {
            ClassId = copy.ClassId;
            Instance = copy.Instance;
            MemberId = copy.MemberId;
            NameId = copy.NameId;
            Representation = copy.Representation;
            ValueAsLong = copy.ValueAsLong;
            ValueAsFloat = copy.ValueAsFloat;
            ValueAsString = copy.ValueAsString;
            // The null checks keep an absent value absent: a null source stays null instead of
            // becoming an empty Cmi or list.
            if (copy.ValueAsCmi != null)
            {
                ValueAsCmi = new Cmi(copy.ValueAsCmi);
            }
            else
            {
                ValueAsCmi = null;
            }
            if (copy.ValueAsListOfNumbers != null)
            {
                ValueAsListOfNumbers = new System.Collections.Generic.List<int>(copy.ValueAsListOfNumbers);
            }
            else
            {
                ValueAsListOfNumbers = null;
            }
            MaxFloatValue = copy.MaxFloatValue;
            MaxLongValue = copy.MaxLongValue;
            MinFloatValue = copy.MinFloatValue;
            MinLongValue = copy.MinLongValue;
            Active = copy.Active;
            Access = copy.Access;
            Security = copy.Security;
            Presentation = copy.Presentation;
            if (copy.EnumerationList != null)
            {
                EnumerationList = new System.Collections.Generic.List<int>(copy.EnumerationList);
            }
            else
            {
                EnumerationList = null;
            }
        }
        #endregion

        #region Data
        public int ClassId { get; set; }
        public int Instance { get; set; }
        public int MemberId { get; set; }
        public int NameId { get; set; }
        public DataRepresentation Representation { get; set; }
        /// <summary>
        /// Holds the same attribute value in several typed forms side by side; nothing in this
        /// class keeps them consistent with one another.
        /// </summary>
        public long ValueAsLong { get; set; }
        public float ValueAsFloat { get; set; }
        public string ValueAsString { get; set; }
        public Cmi ValueAsCmi { get; set; }
        public System.Collections.Generic.List<int> ValueAsListOfNumbers { get; set; }
        public float MaxFloatValue { get; set; }
        public long MaxLongValue { get; set; }
        public float MinFloatValue { get; set; }
        public long MinLongValue { get; set; }
        public int Active { get; set; }
        public int Access { get; set; }
        public int Security { get; set; }
        public int Presentation { get; set; }
        public System.Collections.Generic.List<int> EnumerationList { get; set; }
        #endregion
    }

    /// <summary>
    /// As a struct it is copied on assignment. Its default value has IsDynamic false and
    /// DynamicRule null.
    /// </summary>
    public struct WatbusAttributeProperties
    {
        #region Data
        public bool IsDynamic;
        public string DynamicRule;
        #endregion

        #region Constructors
        public WatbusAttributeProperties(bool myIsDynamic, string myDynamicRule)
        {
            IsDynamic = myIsDynamic;
            DynamicRule = myDynamicRule;
        }
        #endregion
    }
}
