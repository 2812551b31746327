/*
 * Holds one frame taken off the bus, with its source address, frame type, length and packet id, in
 * a 512-byte buffer allocated once per object.
 */
namespace Talvevan.EZZone.Watbus.Connection
{
    using System;

    internal class ReceivePacketInfo
    {
        #region Fields
        internal Byte sourceAddress;
        internal WatbusLinkFrameType frameType;
        internal int packetLength;
        internal Byte[] packet;
        internal UInt32 packetId;
        #endregion

        public ReceivePacketInfo()
        {
            this.packet = new Byte[512];
        }
    }
}
