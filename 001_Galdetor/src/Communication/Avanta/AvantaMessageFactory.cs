/*
 * Builds the Avanta request frames and checks and fills in their checksums. Reads, samples,
 * identification and service-mode start or stop each get their own command and extended command
 * bytes, and block writes put the block number in the extended command byte. The checksum is a
 * single XOR byte stored at the index given by the length byte. For that reason SetMessageCrc must
 * run after the data bytes are in place and before the frame is sent.
 */
using Galdetor.Data;

namespace Galdetor.Communication.Avanta
{
    using DataUtils;

    public class AvantaMessageFactory : IMessageFactory
    {
        public Message CreateEpromReadMessage(byte extCommand, DeviceIdentifier destinationDevice)
        {
            return new AvantaMessage(AvantaProtocol.COMMANDO_TYPE_READ, AvantaProtocol.COMMAND.READ_EPROM_BLOCK, extCommand, CalculationGlobals.EIGHT_SIZEOF_UINT8);
        }

        public Message CreateEpromWriteMessage(byte extCommand, DeviceIdentifier destinationDevice)
        {
            return new AvantaMessage(AvantaProtocol.COMMANDO_TYPE_WRITE, AvantaProtocol.COMMAND.WRITE_EPROM_BLOCK, extCommand, CalculationGlobals.TWENTYFOUR_SIZEOF_UINT8);
        }

        public Message CreateReadSampleMessage()
        {
            return new AvantaMessage(AvantaProtocol.COMMANDO_TYPE_READ, AvantaProtocol.COMMAND.SAMPLES, AvantaProtocol.EXT_COMMAND.NONE, CalculationGlobals.EIGHT_SIZEOF_UINT8);
        }

        public Message CreateReadIdentificationMessage(DeviceIdentifier device)
        {
            return new AvantaMessage(AvantaProtocol.COMMANDO_TYPE_READ, AvantaProtocol.COMMAND.IDENTIFICATION, AvantaProtocol.EXT_COMMAND.IDENTIFICATION, CalculationGlobals.EIGHT_SIZEOF_UINT8);
        }

        public Message CreateServiceModeMessage(bool enable, DeviceIdentifier device)
        {
            if (enable)
            {
                return new AvantaMessage(AvantaProtocol.COMMANDO_TYPE_WRITE, AvantaProtocol.COMMAND.CODE_SERIVCE_START, AvantaProtocol.EXT_COMMAND.CODE_SERIVCE, CalculationGlobals.EIGHT_SIZEOF_UINT8);
            }
            else
            {
                return new AvantaMessage(AvantaProtocol.COMMANDO_TYPE_WRITE, AvantaProtocol.COMMAND.CODE_SERIVCE_STOP, AvantaProtocol.EXT_COMMAND.CODE_SERIVCE, CalculationGlobals.EIGHT_SIZEOF_UINT8);
            }
        }

        public Message CreateAnswerMessage(byte[] messageContent)
        {
            AvantaMessage avantaMessage = new AvantaMessage(messageContent);

            return avantaMessage;
        }

        /// <summary>
        /// A received frame passes only if its length equals the length byte plus 2, it starts with
        /// STX, it ends with ETX, and its stored checksum matches the recomputed one.
        /// </summary>
        public bool CheckMessage(Message message)
        {
            int messageLength = message.MessageLength;

            return message.Length == messageLength + 2 &&
                    message.Content[message.Content.Length - 1] == (byte)AvantaProtocol.MESSAGE.ETX &&
                    message.Content[0] == (byte)AvantaProtocol.MESSAGE.STX &&
                    CheckMessageCrc(message);
        }

        /// <summary>
        /// The checksum sits at the index named by the length byte, which is the second-to-last
        /// byte of a well-formed frame.
        /// </summary>
        public bool CheckMessageCrc(Message message)
        {
            return message.Content[message.MessageLength] == this.CalculateDataCrc(message);
        }

        /// <summary>
        /// Messages of any other type are left unchanged.
        /// </summary>
        public void SetMessageCrc(Message message)
        {
            if (message is AvantaMessage)
            {
                message.Content[message.MessageLength] = this.CalculateDataCrc(message);
            }
        }

        /// <summary>
        /// XOR of bytes 1 up to, but excluding, the checksum position, so STX, the checksum and ETX
        /// are left out. For a frame whose length byte is 6, these are bytes 1 to 5: type, ENQ,
        /// length, command and extended command.
        /// </summary>
        private byte CalculateDataCrc(Message message)
        {
            byte[] content = message.Content;
            int length = message.MessageLength;

            byte crc = 0;
            for (int index = 1; index < length; index++)
            {
                crc = (byte)(crc ^ content[index]);
            }
            return crc;
        }
    }
}
