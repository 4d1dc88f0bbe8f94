/*
 * Builds and parses frames with a fixed layout: a start byte, a length byte, an eight-byte header,
 * a destination byte at index 10, a big-endian object number at 11 and 12, optional data from 13,
 * and a two-byte checksum at the end. The request constructor writes each field in place and calls
 * SetChecksum last, because the checksum covers every byte before it. The parsing constructor
 * copies the received bytes and rebuilds the 24-bit physical address from bytes 10 to 12.
 */
using System;

namespace Galdetor.Communication.SiemensBSB
{
    public class SiemensBSBMessage : Message
    {
        #region CONSTANTS

        // Byte Definitions
        public const byte REQUEST_START_BYTE = 0x78;

        // Indices and Length
        public const ushort LENGTH_INDEX = 1;

        /// <summary>
        /// Copied to indices 2 through 9, so SERVICE_INDEX and COMMAND_INDEX fall inside it; the
        /// constructor later overwrites indices 2 and 8.
        /// </summary>
        public static readonly byte[] HEADER = new byte[]{
			0x00,
			0x28,
			0xCC,
			0x02,
			0x00,
			0x14,
			0x01,
			0x05
		};
        public const ushort HEADER_INDEX = 2;
        public const ushort SERVICE_INDEX = 8;
        public const ushort COMMAND_INDEX = 9;
        public const ushort DESTINATION_AK_INDEX = 10;
        public const ushort DESTINATION_AK_RAW_INDEX = 2;
        public const ushort OBJECTNUMBER_SIZE = 2;

        public const ushort OBJECTNUMBER_INDEX = 11;
        public const ushort DATA_INDEX = 13;

        public const ushort CHECKSUM_SIZE = 2;

        /// <summary>
        /// Thirteen bytes before the data plus the two checksum bytes, so a frame with no data is
        /// exactly this long.
        /// </summary>
        public const uint MINIMUM_SIZE_MESSAGE = 15;

        // Values
        public const byte DEFAULT_DESTINATION_AK_RAW_VALUE = 0x00;
        public const byte SOURCE_AK_RAW_VALUE = 0x28;

        // Commands
        public const byte PDU_READ_COMMAND = 0x05;
        #endregion

        #region PROPERTIES

        public override int MessageLength
        {
            get { return content.Length; }
        }

        public uint ObjectNumber
        {
            get
            {
                uint objectNumber = ((uint)content[SiemensBSBMessage.OBJECTNUMBER_INDEX] << 8) + content[SiemensBSBMessage.OBJECTNUMBER_INDEX + 1];
                return objectNumber;
            }
        }

        #endregion

        uint physicalAddress;


        public SiemensBSBMessage(byte[] data)
            : base(new byte[data.Length])
        {
            Array.Copy(data, 0, content, 0, data.Length);

            // Byte 10 becomes bits 16 to 23 and the object number the low 16 bits, so 0x05, 0x06,
            // 0xE7 give 0x0506E7.
            physicalAddress = ((uint)data[DESTINATION_AK_INDEX] << 16) + ObjectNumber;
        }

        public SiemensBSBMessage(uint physicalAddress, byte[] data, uint size, byte destinationAddress)
            : base(new byte[size])
        {
            this.content[0] = REQUEST_START_BYTE;
            // Stores the first byte BitConverter yields for size minus one, which is the low byte
            // on little-endian hosts; a 15-byte frame gets 14.
            this.content[LENGTH_INDEX] = BitConverter.GetBytes(size - 1)[0];
            Array.Copy(HEADER, 0, this.content, HEADER_INDEX, HEADER.Length);
            // Runs after the header copy, so the destination replaces the header's first byte.
            this.content[DESTINATION_AK_RAW_INDEX] = destinationAddress;

            // 0x050064 puts 0x05 at index 10, 0x00 at 11 and 0x64 at 12; bits above 23 are
            // dropped.
            this.content[DESTINATION_AK_INDEX] = (byte)((physicalAddress >> 16) & 0x00FF);
            this.content[OBJECTNUMBER_INDEX] = (byte)((physicalAddress >> 8) & 0x00FF);
            this.content[OBJECTNUMBER_INDEX + 1] = (byte)(physicalAddress & 0x00FF);
            // When data is given, size must leave room for it and the checksum, or Array.Copy
            // throws.
            if (data == null)
            {
                this.content[SERVICE_INDEX] = 0x01;
            }
            else
            {
                Array.Copy(data, 0, this.content, DATA_INDEX, data.Length);
                this.content[SERVICE_INDEX] = 0x00;
            }

            SetChecksum(this);
        }

        public SiemensBSBMessage(uint physicalAddress, byte[] data, uint size)
            : this(physicalAddress, data, size, 0x00)
        {

        }

        public override bool IsAcknowledged()
        {
            return true;
        }

        public override byte[] GetData()
        {
            byte[] returnData = null;

            // A result of 0 or 1 yields null, so a single data byte is never returned; a 17-byte
            // frame gives 2 bytes.
            int dataLength = this.MessageLength - SiemensBSBMessage.DATA_INDEX - SiemensBSBMessage.CHECKSUM_SIZE;
            if (dataLength > 1)
            {
                returnData = new byte[dataLength];
                Array.Copy(this.content, SiemensBSBMessage.DATA_INDEX, returnData, 0, dataLength);
            }

            return returnData;
        }

        public static void SetChecksum(SiemensBSBMessage message)
        {
            if (message == null)
                return;

            int messageLength = message.content.Length;

            byte[] messageContent = new byte[message.content.Length - CHECKSUM_SIZE];
            Array.Copy(message.content, 0, messageContent, 0, messageContent.Length);

            Array.Copy(CalculateChecksum(messageContent), 0, message.content, messageLength - CHECKSUM_SIZE, CHECKSUM_SIZE);
        }

        public static byte[] CalculateChecksum(byte[] data)
        {
            ushort checksum = 0;

            // The ushort sum wraps past 65535 and is then complemented; for the single byte 0x01
            // the sum is 0xFE and the result is 0xFF01.
            foreach (byte b in data)
            {
                checksum += (byte)~b;
            }

            // On little-endian hosts index 1 is the high byte, so the result is sent high byte
            // first: 0xFF, then 0x01.
            return new byte[]{
				BitConverter.GetBytes((ushort)(~checksum))[1],
				BitConverter.GetBytes((ushort)(~checksum))[0]
			};
        }
    }
}
