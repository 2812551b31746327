using System;
using System.Runtime.InteropServices;

namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// Packet Detail class, will be used & attached to the Send Packet Queue.
    /// </summary>
    internal class SendPacketInfo : IDisposable
    {
        internal byte targetAddress;
        internal bool expectingReply;
        internal byte functionCode;
        internal int maxTries;
        internal int timesSent;
        internal uint packetId;
        /// <summary>
        /// True if packet is of type Address change else false.
        /// </summary>
        internal bool addressChange;

        #region Member Variables
        /// <summary>
        /// To store the Packet.
        /// </summary>
        internal byte[] packet;
        /// <summary>
        /// To store the Packet length.
        /// </summary>
        internal int packetLength;
        /// <summary>
        /// To store the ADU packet.
        /// </summary>
        internal ushort aduFrameSize;
        /// <summary>
        /// To store the ADU Packet start address
        /// </summary>
        internal IntPtr aduFrame;
        /// <summary>
        /// To hold the flag for delayed Response.
        /// </summary>
        internal bool delayedResponse;
        #endregion Member Variables
        /// <summary>
        /// This function is used to create the instance for the Send Packet. 
        /// </summary>
        public SendPacketInfo()
        {
            // Fixed capacity; packetLength must stay within 512.
            packet = new byte[512];
            // Native memory the GC does not track; it stays allocated until Dispose or the
            // finalizer frees it. aduFrameSize must not exceed these 512 bytes.
            aduFrame = Marshal.AllocHGlobal(512);
        }
        /// <summary>
        /// To call dispose method
        /// </summary>
        ~SendPacketInfo()
        {
            // Runs only if Dispose was never called, so the native frame is still released.
            Dispose(false);
        }
        ///<summary>
        ///Call IDispose overloaded method .
        ///</summary>
        public void Dispose()
        {
            Dispose(true);
            // The frame is already freed, so finalizing would do nothing.
            GC.SuppressFinalize(this);
        }
        ///<summary>
        ///Dispose all Object resorces.
        ///</summary>
        ///<param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (aduFrame != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(aduFrame);
                // Clearing the pointer makes a second Dispose, or a later finalizer run, skip
                // FreeHGlobal instead of freeing the same block twice.
                aduFrame = IntPtr.Zero;
            }
        }
    }
}
