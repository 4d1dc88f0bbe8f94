/*
 * Turns high-level requests into SiemensBSBMessage frames. Requests by object number go through
 * CreateObjectNumberMessage, which adds the number to DEFAULT_DESTINATION_ADRESS and sizes the
 * frame as 15 bytes plus any data. Datapoints with a nonzero physical address use that address
 * instead. Received bytes become a message only when they are at least 15 bytes long.
 */
using Galdetor.Xml.Elements;

namespace Galdetor.Communication.SiemensBSB
{
    public class SiemensBSBMessageFactory : IMessageFactory
    {
        private const ushort READ_DATAPOINT_SIZE = 15;

        #region COMMANDS

        public Message CreateEnableTrendBlockMessage(ushort objectNumber)
        {
            // Two data bytes make a 17-byte frame.
            return this.CreateObjectNumberMessage(objectNumber, new byte[] { 0x01, 0xFF });
        }
        public Message CreateDisableTrendBlockMessage(ushort objectNumber)
        {
            return this.CreateObjectNumberMessage(objectNumber, new byte[] { 0x01, 0x00 });
        }
        public Message CreateResetErrorsAndFailuresMessage()
        {
            return this.CreateObjectNumberMessage(SiemensBSBProtocol.RESET_ERRORS_AND_FAILURES_OBJECT_NR, new byte[] { 0x01, 0xFF });
        }

        public Message CreateIdentificationMessages()
        {
            SiemensBSBMessage deviceTypeMessage = this.CreateObjectNumberMessage(SiemensBSBProtocol.DEVICE_TYPE_OBJECT_NR, null);
            // The service byte changes after the checksum was already set, so SetChecksum must run
            // again or the frame carries a checksum that no longer matches.
            deviceTypeMessage.Content[SiemensBSBMessage.SERVICE_INDEX] = 0x06;
            SiemensBSBMessage.SetChecksum(deviceTypeMessage);

            return deviceTypeMessage;
        }

        public Message CreateReadDatapointMessage(SiemensBSBDatapointElement datapointElement)
        {
            Message readMessage;

            // A physical address of 0 means none is set, so the object number is used; both paths
            // give a 15-byte frame with no data.
            if (datapointElement.PhysicalAddress == 0)
            {
                readMessage = this.CreateObjectNumberMessage(datapointElement.ObjectNumber, null);
            }
            else
            {
                readMessage = new SiemensBSBMessage(datapointElement.PhysicalAddress, null, READ_DATAPOINT_SIZE);
            }


            return readMessage;
        }

        public Message CreateWriteDatapointMessage(SiemensBSBDatapointElement datapointElement, byte[] data)
        {
            Message writeMessage;

            // data.Length is read before the branch, so data must not be null.
            uint messageSize = SiemensBSBMessage.MINIMUM_SIZE_MESSAGE + (uint)data.Length;

            if (datapointElement.PhysicalAddress == 0)
            {
                writeMessage = this.CreateObjectNumberMessage(datapointElement.ObjectNumber, data);
            }
            else
            {
                writeMessage = new SiemensBSBMessage(datapointElement.PhysicalAddress, data, messageSize);
            }

            return writeMessage;
        }

        private SiemensBSBMessage CreateObjectNumberMessage(ushort objectNumber, byte[] data)
        {
            uint messageSize = SiemensBSBMessage.MINIMUM_SIZE_MESSAGE;

            if (data != null)
            {
                messageSize += (uint)data.Length;
            }

            // Object number 1767 gives 0x050000 + 0x06E7 = 0x0506E7, so index 10 holds 0x05 and
            // indices 11 and 12 hold the object number.
            return new
                SiemensBSBMessage(SiemensBSBProtocol.DEFAULT_DESTINATION_ADRESS + objectNumber, data, messageSize);
        }

        public Message CreateAnswerMessage(byte[] messageContent)
        {
            SiemensBSBMessage answer = null;
            // Shorter input returns null instead of a message.
            if (messageContent.Length >= SiemensBSBMessage.MINIMUM_SIZE_MESSAGE)
            {
                answer = new SiemensBSBMessage(messageContent);
            }
            return answer;
        }

        public bool CheckMessage(Message message)
        {
            return false;
        }
        #endregion

        #region CHECKING
        public bool CheckMessageCrc(Message message)
        {
            return false;
        }

        public void SetMessageCrc(Message message)
        {
        }

        private byte CalculateDataCrc(Message message)
        {
            return 0x00;
        }
        #endregion

    }
}
