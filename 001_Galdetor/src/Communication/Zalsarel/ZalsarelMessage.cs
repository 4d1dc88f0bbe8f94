/*
 * Wraps a byte frame made of STX, source address, destination address, a type byte (ENQ or ACK), a
 * length byte equal to the total minus two, command, extended command, data, CRC low, CRC high and
 * ETX. The building constructors lay out the fixed fields and leave the data and CRC bytes zero
 * for the factory to fill.
 */
using System;
using Galdetor.Data;

namespace Galdetor.Communication.Zalsarel
{
    public class ZalsarelMessage : Message
    {
        #region PROPERTIES

        public override int MessageLength
        {
            // This is the length byte, not the array size; a 10-byte frame reports 8.
            get { return content[4]; }
        }
        #endregion

        public ZalsarelMessage(byte[] message)
            : base(message)
        {
        }

        public ZalsarelMessage(ZalsarelProtocol.COMMAND command, ZalsarelProtocol.EXT_COMMAND extCommand, DeviceIdentifier source, DeviceIdentifier destination, int messageLength)
        {
            content = new byte[messageLength];
            // GetHashCode on an enum yields its numeric value, so this passes the extended command
            // code.
            InitializeMessage(command, (byte)extCommand.GetHashCode(), source, destination.Address);
        }

        public ZalsarelMessage(ZalsarelProtocol.COMMAND command, ZalsarelProtocol.EXT_COMMAND extCommand, DeviceIdentifier source, byte destination, int messageLength)
        {
            content = new byte[messageLength];
            InitializeMessage(command, (byte)extCommand.GetHashCode(), source, destination);
        }

        public ZalsarelMessage(ZalsarelProtocol.COMMAND command, byte extCommand, DeviceIdentifier source, DeviceIdentifier destination, int messageLength)
        {
            content = new byte[messageLength];
            InitializeMessage(command, extCommand, source, destination.Address);
        }

        private void InitializeMessage(ZalsarelProtocol.COMMAND command, byte extCommand, DeviceIdentifier source, byte destination)
        {
            content[0] = (byte)ZalsarelProtocol.MESSAGE.STX;
            content[1] = source.Address;
            content[2] = destination;
            content[3] = (byte)ZalsarelProtocol.MESSAGE.ENQ;
            content[4] = (byte)(content.Length - 2);
            content[5] = (byte)command;
            content[6] = extCommand;
            content[content.Length - 1] = (byte)ZalsarelProtocol.MESSAGE.ETX;
        }

        public override bool IsAcknowledged()
        {
            // Only a type byte of ACK (0x06) counts, so ENQ requests and NACK replies both return
            // false.
            return (content[3] == ZalsarelProtocol.MESSAGE.ACK.GetHashCode());
        }

        public override byte[] GetData()
        {
            // Subtracts the seven leading bytes and the three trailing ones (the CRC pair and
            // ETX): a 26-byte frame yields 16 bytes, and a 10-byte frame yields none, returned as
            // null.
            int dataLength = this.content.Length - (ZalsarelProtocol.MSG_FIRST_DATA_INDEX + 3);

            if (dataLength > 0)
            {
                byte[] data = new byte[dataLength];
                Array.Copy(this.content, ZalsarelProtocol.MSG_FIRST_DATA_INDEX, data, 0, dataLength);
                return data;
            }
            return null;
        }
    }
}
