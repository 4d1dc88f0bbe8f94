/*
 * Builds and checks byte frames for the MCBA bus in which the first byte holds the frame length
 * and the last byte a checksum that makes all bytes sum to zero modulo 256. The Create methods
 * fill a new array, checksum every byte but the last and wrap it in an MCBAMessage. CheckMessage
 * and CheckCrc apply the same sum to received frames. The EPROM, service-mode and parameterless
 * sample requests throw NotImplementedException.
 */
using Galdetor.Data;
using System;

namespace Galdetor.Communication.MCBA
{
    /// <summary>
    /// Factory to create messages according to the Max-Com bus protokol.
    /// </summary>
    public class MCBAMessageFactory : IMessageFactory
    {
        #region IMessageFactory Members

        public Message CreateEpromReadMessage(byte destinationAdress, DeviceIdentifier destinationDevice)
        {
            throw new NotImplementedException(
                "CreateEpromReadMessage(): Not supported by MCBA protocol. Use CreateReadBlockMessage() instead.");
        }

        public Message CreateEpromWriteMessage(byte destinationAdress, DeviceIdentifier destinationDevice)
        {
            throw new NotImplementedException(
                "CreateEpromWriteMessage(): Not supported by MCBA protocol. Use CreateWriteByteMessage() instead.");
        }

        public Message CreateReadSampleMessage()
        {
            throw new NotImplementedException(
                "CreateReadSampleMessage(): Not supported by MCBA protocol. Use CreateReadSampleMessage() instead.");
        }

        public Message CreateReadIdentificationMessage(DeviceIdentifier device)
        {
            // Identification is a 5-byte block read at address 0, giving the frame 07 42 A0 00 05
            // 40 D2, since 7+66+160+0+5+64 = 302, 302 & 255 = 46 and 256 - 46 = 210.
            return
                this.CreateReadBlockMessage(0, 5);
        }

        public Message CreateServiceModeMessage(bool enable, DeviceIdentifier device)
        {
            throw new NotImplementedException("CreateServiceModeMessage(): Not supported by MCBA protocol.");
        }

        public Message CreateAnswerMessage(byte[] answerContent)
        {
            return new MCBAMessage(answerContent);
        }

        #endregion

        public void SetMessageCrc(Message message)
        {
            // Overwrites the last byte with the checksum of all bytes before it, so it must run
            // after every other byte is set.
            message.Content[message.Length - 1] = this.CalculateCrc(message as MCBAMessage);
        }

        public bool CheckMessage(Message message)
        {
            // The first byte must equal the array length; only then is the checksum compared, so
            // truncated or padded frames fail early.
            return message.Content.Length == message.Content[0] && this.CheckMessageCrc(message);
        }

        public bool CheckMessageCrc(Message message)
        {
            return this.CheckCrc(message as MCBAMessage);
        }

        public bool CheckCrc(MCBAMessage mcbaMessage)
        {
            bool crcCorrect = mcbaMessage.Content[mcbaMessage.MessageLength - 1] == this.CalculateCrc(mcbaMessage);

            return crcCorrect;
        }

        public byte CalculateCrc(MCBAMessage mcbaMessage)
        {
            return this.CalculateCrc(mcbaMessage.Content, mcbaMessage.MessageLength);
        }

        public byte CalculateCrc(byte[] rawMessage, int messageLength)
        {
            // The ushort may wrap on long frames, but wrapping leaves the low byte unchanged.
            ushort sum = 0;

            for (int i = 0; i < (messageLength - 1); ++i)
            {
                sum += rawMessage[i];
            }

            // Two's complement of the low byte; a low byte of 0 gives 256, which the next check
            // turns into 0.
            sum = (ushort)(256 - (sum & 255));

            if (sum == 256)
            {
                sum = 0;
            }

            return (byte)sum;
        }

        public Message CreateReadSampleMessage(int sampleBlockIndex)
        {
            byte[] content = new byte[6];
            content[0] = 6;
            content[1] = 0x40;
            content[2] = 0xae;
            // Block index becomes a byte offset at 8 bytes per block, so index 3 gives 24; the
            // byte cast wraps index 32 to 0.
            content[3] = (byte)(8 * sampleBlockIndex);
            content[4] = 8;
            content[5] = this.CalculateCrc(content, (int)content[0]);

            return new MCBAMessage(content);
        }

        public Message CreateWriteByteMessage(int adress, byte newValue)
        {
            byte[] content = new byte[7];
            content[0] = 7;
            content[1] = 0x43;
            content[2] = 0xa0;

            // Each 256 of the address adds 2 to byte 2 and the rest goes to byte 3: 0x43C (1084)
            // gives 0xA8 and 0x3C, while addresses up to 255 leave byte 2 at 0xA0.
            while (adress > 255)
            {
                content[2] += 2;
                adress -= 256;
            }

            content[3] = (byte)adress;
            content[4] = newValue;
            content[5] = 100;
            content[6] = this.CalculateCrc(content, (int)content[0]);

            return new MCBAMessage(content);
        }

        public Message CreateReadBlockMessage(int destinationAdress, int answerSize)
        {
            byte[] content = new byte[7];
            content[0] = 7;
            content[1] = 0x42;
            content[2] = 0xa0;

            while (destinationAdress > 255)
            {
                content[2] += 2;
                destinationAdress -= 256;
            }

            content[3] = (byte)destinationAdress;
            // The cast keeps only the low byte, so sizes above 255 wrap.
            content[4] = (byte)answerSize;
            content[5] = 0x40;
            content[6] = this.CalculateCrc(content, (int)content[0]);

            return new MCBAMessage(content);
        }

        public Message CreateGiveSignsMessage(int messageNumber)
        {
            byte[] content = new byte[7];
            content[0] = 7;
            content[1] = 0x41;
            content[2] = 0xae;
            content[3] = 0x40;
            content[4] = 0;

            // Number 0 gives 0 in byte 5; any other number, negatives included, gives 0x20.
            if (messageNumber == 0)
            {
                content[5] = 0;
            }
            else
            {
                content[5] = 0x20;
            }

            content[6] = this.CalculateCrc(content, content.Length);

            return new MCBAMessage(content);
        }

        public Message CreateWriteBlockMessage(int adress)
        {
            byte[] content = new byte[10];
            content[0] = 10;
            content[1] = 0x43;
            content[2] = 0xa0;

            while (adress > 255)
            {
                content[2] += 2;
                adress -= 256;
            }

            content[3] = (byte)adress;
            // Bytes 4 to 7 and 9 stay zero and no checksum is set here; SetMessageCrc can fill the
            // last byte once the data is in place.
            content[8] = 0x50;

            return new MCBAMessage(content);
        }
    }
}
