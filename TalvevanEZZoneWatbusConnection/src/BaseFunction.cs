using System;
using System.Threading;
using ExtendedObjectPool;

namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// Not publicly visible base class don't use this
    /// </summary>
    internal class BaseFunction : IDisposable
    {
        #region Constants
        /// <summary>
        /// The maximum time to wait on a response
        /// </summary>
        internal const int WAIT_FOR_TIMEOUT = 5000;

        /// <summary>
        /// Offset of the function code in a packet.
        /// </summary>
        internal const int FUNCTION = 1;

        /// <summary>
        /// Offset of the subfunction code in a packet.
        /// </summary>
        internal const int SUB_FUNCTION = 2;

        /// <summary>
        /// A reply whose function code is at or above this is an exception response.
        /// </summary>
        internal const int EXCEPTION_RESPONSE = 0x50;
        #endregion

        #region Constructors
        /// <summary>
        /// constructor accepts override of devices
        /// </summary>
        /// <param name="link">Link for send/recv</param>
        /// <param name="connection">Callee that maintains asynchronous requests made</param>
        internal BaseFunction(IWatbusLink link, WatbusConnection connection)
        {
            this.link = link;
            this.connection = connection;
            this.waitForCompletion = new AutoResetEvent(false);
            this.callbackStatus = new CallbackStatusInfo();
            disposed = false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// A common function that checks to see if an appropriate value is passed into the class and method call
        /// </summary>
        /// <param name="methodName">the name of the method that is being called</param>
        /// <param name="zoneId">the zone address value for processing</param>
        /// <param name="classId">the class value for processing</param>
        /// <param name="instanceId">the instance value for processing</param>
        /// <param name="memberId">the collection (member) value for processing</param>
        internal void PerformRangeChecks(string methodName, int zoneId, int classId, int instanceId, int memberId)
        {
            // check for out of bound values
            if (zoneId < 1 || zoneId > 255)
            {
                throw new ArgumentOutOfRangeException("zone", string.Format(
                    "zone value of {0} passed into {1}, valid range of {2} to {3}"
                    , zoneId, methodName, 1, 255));
            }
            if (classId < 1 || classId > 255)
            {
                throw new ArgumentOutOfRangeException("classId", string.Format(
                    "classId value of {0} passed into {1}, valid range of {2} to {3}"
                    , classId, methodName, 1, 255));
            }
            if (instanceId < 1 || instanceId > 255)
            {
                throw new ArgumentOutOfRangeException("instance", string.Format(
                    "instance value of {0} passed into {1}, valid range of {2} to {3}"
                    , instanceId, methodName, 1, 255));
            }
            if (memberId < 1 || memberId > 255)
            {
                throw new ArgumentOutOfRangeException("member", string.Format(
                    "member value of {0} passed into {1}, valid range of {2} to {3}"
                    , memberId, methodName, 1, 255));
            }
        }

        /// <summary>
        /// Instead of cleaning code in all functions, replace with a single debug symbol in one place, upper layers shouldn't
        /// get an exception, because it's harder to debug with noise
        /// </summary>
        internal void DebugException(Exception ex)
        {
#if DEBUG
            throw ex;
#endif
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Dispose of all my resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (waitForCompletion != null)
                        waitForCompletion.Dispose();
                }
                disposed = true;
            }
        }
        #endregion
        #region Variables
        internal IWatbusLink link;
        internal WatbusConnection connection;
        internal AutoResetEvent waitForCompletion;
        internal CallbackStatusInfo callbackStatus;
        internal bool disposed;
        // in lieu of doing new over and over
        internal static Pool<CallbackStatusInfo> callbackStatusPool = new Pool<CallbackStatusInfo>();
        internal static Pool<System.Collections.Generic.List<int>> intListPool = new Pool<System.Collections.Generic.List<int>>();
        internal static Pool<WatbusAttributes> attributesPool = new Pool<WatbusAttributes>();
        #endregion
    }

    /// <summary>
    /// Function code of the user interface requests.
    /// </summary>
    internal enum WatbusIfcSubfunctions : byte
    {
        UiSetup = 13,
    }

    /// <summary>
    /// User interface operation that lists the pages of an interface set.
    /// </summary>
    internal enum UiPagesFunctions : byte
    {
        GetUiPageInfo = 8,
    }

    /// <summary>
    /// User interface operations on menus.
    /// </summary>
    internal enum UiMenusFunctions : byte
    {
        GetMenuElements = 6,
        GetMenuPageInfo = 9,
    }
}
