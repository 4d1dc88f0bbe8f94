/*
 * Holds one Avanta frame as a byte array laid out as STX, message type, ENQ or ACK, length byte,
 * command, extended command, data, checksum and ETX. The length byte equals the array length minus
 * 2, which is also the index of the checksum byte.
 */
using System;

namespace Galdetor.Communication.Avanta
{
    public class AvantaMessage : Message
    {
        public override int MessageLength
        {
            get { return content[AvantaProtocol.MSG_INDEX_LENGTH]; } 
        }

        public AvantaMessage(byte[] message)
            : base(message)
        {
        }

        public AvantaMessage(byte typeMessage, AvantaProtocol.COMMAND command, AvantaProtocol.EXT_COMMAND extCommand, int messageLength)
            : base(new byte[messageLength])
        {
            InitializeMessage(typeMessage, command, (byte)extCommand.GetHashCode());
        }

        public AvantaMessage(byte typeMessage, AvantaProtocol.COMMAND command, byte extCommand, int messageLength)
            : base(new byte[messageLength])
        {
            InitializeMessage(typeMessage, command, extCommand);
        }

        private void InitializeMessage(byte typeMessage, AvantaProtocol.COMMAND command, byte extCommand)
        {
            content[0] = (byte)AvantaProtocol.MESSAGE.STX;
            content[1] = typeMessage;
            content[2] = (byte)AvantaProtocol.MESSAGE.ENQ;
            // A 24-byte frame gets 22 here, which puts the checksum at index 22, just before ETX
            // at index 23.
            content[3] = (byte)(content.Length - 2);
            content[4] = (byte)command.GetHashCode();
            content[5] = extCommand;
            content[content.Length - 1] = (byte)AvantaProtocol.MESSAGE.ETX;
        }

        public override bool IsAcknowledged()
        {
            // Question frames carry ENQ in this byte, so this is true only for a frame that holds
            // ACK there.
            return content[2] == (byte)AvantaProtocol.MESSAGE.ACK;
        }

        public override byte[] GetData()
        {
            // Strips the 6 header bytes and the trailing checksum and ETX, so a 24-byte frame
            // yields 16 data bytes. An 8-byte frame gives null instead of an empty array.
            int dataLength = content.Length - 8;
            if (dataLength != 0)
            {
                byte[] data = new byte[dataLength];
                System.Array.Copy(content, 6, data, 0, dataLength);
                return data;
            }
            return null;
        }
    }
}
