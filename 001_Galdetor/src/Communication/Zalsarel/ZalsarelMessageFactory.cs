/*
 * Builds Zalsarel request frames and synthetic replies, and checks received frames. Each builder
 * picks a command, an extended command, PC as source, the target device and the total length, and
 * fills any payload bytes from index 7. Where a builder calls SetMessageCrc, it does so after the
 * payload, because the CRC covers bytes 1 through Length-4. The CRC is stored low byte at Length-3
 * and high byte at Length-2, just before ETX, and CheckMessage and CheckMessageCrc read incoming
 * frames by the same layout.
 */
using System;
using Galdetor.Data;

namespace Galdetor.Communication.Zalsarel
{
    public class ZalsarelMessageFactory : IMessageFactory
    {
        public Message CreateEpromReadMessage(byte extCommand, DeviceIdentifier destinationDevice)
        {
            // Ten bytes leave no room for payload, while the write variant's 26 bytes leave 16,
            // one SIZE_OF_BLOCK block.
            return new ZalsarelMessage(ZalsarelProtocol.COMMAND.READ_EPROM_BLOCK, extCommand, DeviceIdentifier.PC, destinationDevice, 10);
        }

        public Message CreateEpromWriteMessage(byte extCommand, DeviceIdentifier destinationDevice)
        {
            return new ZalsarelMessage(ZalsarelProtocol.COMMAND.WRITE_EPROM_BLOCK, extCommand, DeviceIdentifier.PC, destinationDevice, 26);
        }

        public Message CreateReadIdentificationMessage(DeviceIdentifier device)
        {
            return new ZalsarelMessage(ZalsarelProtocol.COMMAND.IDENTIFICATION, ZalsarelProtocol.EXT_COMMAND.IDENTIFICATION, DeviceIdentifier.PC, device, 10);
        }

        public Message CreateReadSampleMessage(DeviceIdentifier deviceIdentifier)
        {
            ZalsarelProtocol.COMMAND command = ZalsarelProtocol.COMMAND.SAMPLES;
            // The SCU_C device gets its own sample command; every other device uses SAMPLES.
            if (DeviceIdentifier.SCU_C == deviceIdentifier)
            {
                command = ZalsarelProtocol.COMMAND.SCU_C_SAMPLES;
            }

            return new ZalsarelMessage(command, ZalsarelProtocol.EXT_COMMAND.SAMPLES_FORMAT, DeviceIdentifier.PC, deviceIdentifier, 10);
        }

        public Message CreateServiceModeMessage(bool enable, DeviceIdentifier device)
        {
            if (enable)
            {
                return new ZalsarelMessage(ZalsarelProtocol.COMMAND.CODE_SERIVCE_START, ZalsarelProtocol.EXT_COMMAND.CODE_SERIVCE, DeviceIdentifier.PC, device, 10);
            }
            else
            {
                return new ZalsarelMessage(ZalsarelProtocol.COMMAND.CODE_SERIVCE_STOP, ZalsarelProtocol.EXT_COMMAND.CODE_SERIVCE, DeviceIdentifier.PC, device, 10);
            }
        }

        public Message CreateAnswerMessage(byte[] messageContent)
        {
            return new ZalsarelMessage(messageContent);
        }

        public Message CreateReadServiceCodeMessage()
        {
            Message message = new ZalsarelMessage(ZalsarelProtocol.COMMAND.SERVICE_CODE, ZalsarelProtocol.EXT_COMMAND.IDENTIFICATION, DeviceIdentifier.PC, DeviceIdentifier.PCU, 12);
            // Byte 7 is the read/write flag and byte 8 the code; a 12-byte frame has room for
            // exactly these two before CRC and ETX.
            message.Content[7] = 0;//read
            SetMessageCrc(message);

            return message;
        }

        public Message CreateWriteServiceCodeMessage(byte serviceCode)
        {
            Message message = new ZalsarelMessage(ZalsarelProtocol.COMMAND.SERVICE_CODE, ZalsarelProtocol.EXT_COMMAND.IDENTIFICATION, DeviceIdentifier.PC, DeviceIdentifier.PCU, 12);
            message.Content[7] = 1;//write
            message.Content[8] = serviceCode;
            SetMessageCrc(message);

            return message;
        }

        public Message CreateAutoDetectMessage()
        {
            Message message = new ZalsarelMessage(ZalsarelProtocol.COMMAND.AUTO_DETECT, ZalsarelProtocol.EXT_COMMAND.IDENTIFICATION, DeviceIdentifier.PC, DeviceIdentifier.PCU, 10);
            SetMessageCrc(message);

            return message;
        }

        public Message CreateSetDfDuMessage(byte dfValue, byte duValue)
        {
            Message message = new ZalsarelMessage(ZalsarelProtocol.COMMAND.SET_DFDU, ZalsarelProtocol.EXT_COMMAND.IDENTIFICATION, DeviceIdentifier.PC, DeviceIdentifier.PCU, 12);
            message.Content[7] = dfValue;
            message.Content[8] = duValue;
            SetMessageCrc(message);

            return message;
        }

        #region CHECKING

        /// <summary>
        /// All four checks must hold: the length byte plus two equals Length, the frame starts with
        /// STX, it ends with ETX, and the stored CRC matches.
        /// </summary>
        public bool CheckMessage(Message message)
        {
            int length = message.MessageLength;
            return ((message.Length == length + 2) && message.Content[message.Content.Length - 1] == ZalsarelProtocol.MESSAGE.ETX.GetHashCode() && message.Content[0] == ZalsarelProtocol.MESSAGE.STX.GetHashCode() && CheckMessageCrc(message));
        }

        public void SetMessageCrc(Message message)
        {
            // For a 10-byte frame this covers indices 1 to 6, everything between STX and the CRC
            // bytes.
            ushort crc = CalculateDataCrc(message.Content, 1, message.Length - 4);
            byte crcLow = (byte)(crc & 0x00FF);
            byte crcHigh = (byte)(crc >> 8);

            message.Content[message.Length - 2] = crcHigh;
            message.Content[message.Length - 3] = crcLow;
        }

        public bool CheckMessageCrc(Message message)
        {
            ushort crc = CalculateDataCrc(message.Content, 1, message.Length - 4);
            byte crcLow = (byte)(crc & 0x00FF);
            byte crcHigh = (byte)(crc >> 8);

            return (message.Content[message.Length - 2] == crcHigh) && (message.Content[message.Length - 3] == crcLow);
        }

        /// <summary>
        /// Each byte is XORed into the register, which is then shifted right eight times and XORed
        /// with 0xA001 whenever the dropped bit was 1. The register starts at 0xFFFF and is
        /// returned without a final XOR.
        /// </summary>
        public ushort CalculateDataCrc(byte[] content, int startIndex, int length)
        {
            const ushort POLY = 0xA001;
            int i, j;
            int index = startIndex;
            // The next byte is fetched at the end of every pass, including the last, so content
            // must hold one byte beyond the covered range; in these frames that is the CRC low
            // byte. Even a length of 0 reads content[startIndex].
            ushort dW = (ushort)(content[index] & 0xFF);
            ushort wLast;
            ushort wCrc = 0xFFFF;

            for (i = 0; i < length; i++)
            {
                wCrc ^= dW;
                for (j = 0; j < 8; j++)
                {
                    wLast = (ushort)(wCrc & 1);
                    // The mask keeps the top bit clear after the shift.
                    wCrc = (ushort)((wCrc >> 1) & 0x7FFF);
                    if ((wLast & 0x01) == 1) wCrc = (ushort)(wCrc ^ POLY);
                }
                dW = (ushort)(content[++index] & 0xFF);
            }

            return wCrc;
        }
        #endregion

        public Message GenerateAnswerMessage(DeviceIdentifier fromDeviceIdentifier, ZalsarelProtocol.COMMAND command, byte[] data)
        {
            int dataCount = 0;
            if (data != null)
            {
                dataCount = data.Length;
            }

            // Ten bytes of framing plus the data, so 16 data bytes give a 26-byte frame with
            // length byte 24; byte 6, the extended command, stays 0.
            byte[] messageByteArray = new byte[dataCount + 10];
            messageByteArray[0] = (byte)ZalsarelProtocol.MESSAGE.STX;
            messageByteArray[1] = fromDeviceIdentifier.Address;
            messageByteArray[2] = DeviceIdentifier.PC.Address;
            messageByteArray[3] = (byte)ZalsarelProtocol.MESSAGE.ACK;
            // The length byte is the total minus two, matching what ZalsarelMessage.MessageLength
            // reads.
            messageByteArray[4] = (byte)(dataCount + 8);
            messageByteArray[5] = (byte)command;
            if (data != null)
            {
                Array.Copy(data, 0, messageByteArray, 7, dataCount);
            }
            messageByteArray[messageByteArray.Length - 1] = (byte)ZalsarelProtocol.MESSAGE.ETX;

            ZalsarelMessage ackMessage = new ZalsarelMessage(messageByteArray);
            // Runs after the data copy because the CRC range, bytes 1 to Length-4, includes the
            // data.
            this.SetMessageCrc(ackMessage);

            return ackMessage;
        }

        public Message GenerateNAKMessage(DeviceIdentifier fromDeviceIdentifier, ZalsarelProtocol.COMMAND command)
        {
            // A fixed 10-byte NACK reply with length byte 8 and extended command 0 and no payload;
            // the zeros at indices 7 and 8 are the CRC slots that SetMessageCrc fills.
            ZalsarelMessage answerMessage = new ZalsarelMessage(
                new byte[]{	(byte)ZalsarelProtocol.MESSAGE.STX,
				            fromDeviceIdentifier.Address,
				            DeviceIdentifier.PC.Address,
							(byte)ZalsarelProtocol.MESSAGE.NACK,
				            8,
							(byte)command,
							0,
							0,
							0,
				            (byte)ZalsarelProtocol.MESSAGE.ETX});
            SetMessageCrc(answerMessage);

            return answerMessage;
        }

    }
}
