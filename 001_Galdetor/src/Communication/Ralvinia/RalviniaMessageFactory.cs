/*
 * Turns configuration command elements into outgoing question frames, wraps received bytes as
 * answer frames and verifies them. Each question goes through CreateQuestionMessage. It picks the
 * frame class from the element's MessageType text and fills in the id, the command and the two
 * parameter bytes. It then sets the even-parity bit in byte 0, adds a CRC for OTLIKE and DATALOG
 * questions, and records the expected answer type, length and data byte index. The write and
 * error/failure builders change frame bytes afterwards, so they must rerun parity and then CRC.
 * Answers are checked by parity for OT frames and by one of two CRCs for the other types.
 */
using System.Collections.Generic;
using Galdetor.Data;

namespace Galdetor.Communication.Ralvinia
{
    /// <summary>
    /// Builds Ralvinia question frames, rebuilds answer frames from raw bytes and checks their
    /// checksums. A frame with a CRC gets its parity bit first and its CRC second, because the CRC
    /// covers byte 0, where the parity bit lives.
    /// </summary>
    public class RalviniaMessageFactory : IMessageFactory
    {
        /// <summary>
        /// These four helpers only choose the frame class: a 4-byte OT or 6-byte OTlike question
        /// frame, or an answer frame built from received bytes; parity and CRC are left to the
        /// caller.
        /// </summary>
        private RalviniaMessage CreateOTQuestionMessage(RalviniaProtocol.MESSAGEID messageId, byte commandNr, byte[] data)
        {
            return new RalviniaOTMessage(messageId, commandNr, data);
        }

        private RalviniaMessage CreateOTlikeQuestionMessage(RalviniaProtocol.MESSAGEID messageId, byte commandNr, byte[] data)
        {
            return new RalviniaOTlikeMessage(messageId, commandNr, data);
        }

        private RalviniaMessage CreateOTAnswerMessage(byte[] answerData)
        {
            return new RalviniaOTMessage(answerData);
        }

        private RalviniaMessage CreateOTlikeAnswerMessage(byte[] answerData)
        {
            return new RalviniaOTlikeMessage(answerData);
        }

        /// <summary>
        /// DATALOG answers get their own class, although DATALOG questions are sent as OTlike
        /// frames.
        /// </summary>
        private Message CreateDatalogAnswerMessage(byte[] answerData) 
        {
            return new RalviniaDatalogMessage(answerData);
        }

        /// <summary>
        /// Create the device type and parameter type question message. For details see Ralvinia Protocol specs.
        /// </summary>
        public List<RalviniaMessage> CreateBoilerIdentifierQuestionMessages()
        {
            // Two OTLIKE reads in fixed order: device type (command 199, answer byte 0), then
            // parameter type (command 203, answer byte 2). These elements are built in code rather
            // than read from the configuration, so their parameter bytes are whatever a new
            // RalviniaCommandElement holds.
            List<RalviniaMessage> list = new List<RalviniaMessage>();

            RalviniaMessage deviceTypeMessage;
            Xml.Elements.RalviniaConfigurationElements.RalviniaCommandElement readDeviceTypeCommandElement;
            //Create the device type question message.
            readDeviceTypeCommandElement = new Xml.Elements.RalviniaConfigurationElements.RalviniaCommandElement();
            readDeviceTypeCommandElement.CommandNr = RalviniaProtocol.DEVICE_TYPE_CMD_NR;
            readDeviceTypeCommandElement.ByteIndex = RalviniaProtocol.DEVICE_TYPE_DATA_INDEX;
            readDeviceTypeCommandElement.MessageType = RalviniaProtocol.MessageType.OTLIKE.ToString();

            deviceTypeMessage = CreateQuestionMessage(RalviniaProtocol.MESSAGEID.READ_DATA, readDeviceTypeCommandElement);

            RalviniaMessage parameterTypeMessage;
            Xml.Elements.RalviniaConfigurationElements.RalviniaCommandElement readParameterTypeCommandElement;
            //Create the parameter type question message.
            readParameterTypeCommandElement = new Xml.Elements.RalviniaConfigurationElements.RalviniaCommandElement();
            readParameterTypeCommandElement.CommandNr = RalviniaProtocol.PARAMETER_TYPE_CMD_NR;
            readParameterTypeCommandElement.ByteIndex = RalviniaProtocol.PARAMETER_TYPE_DATA_INDEX;
            readParameterTypeCommandElement.MessageType = RalviniaProtocol.MessageType.OTLIKE.ToString();

            parameterTypeMessage = CreateQuestionMessage(RalviniaProtocol.MESSAGEID.READ_DATA, readParameterTypeCommandElement);

            list.Add(deviceTypeMessage);
            list.Add(parameterTypeMessage);

            return list;
        }

        public List<RalviniaMessage> CreateReadQuestionMessages(Data.DataType dataType, IO.RalviniaConfigurationFile ralviniaConfigurationFile)
        {
            // One READ_DATA question per configured element of the data type, in configuration
            // order; no elements gives an empty list. The bytes are not changed afterwards, so the
            // parity and CRC from CreateQuestionMessage stand.
            List<RalviniaMessage> list = new List<RalviniaMessage>();

            foreach (Galdetor.Xml.Elements.RalviniaConfigurationElements.RalviniaCommandElement element in ralviniaConfigurationFile.GetElements(dataType))
            {
                RalviniaMessage message = CreateQuestionMessage(RalviniaProtocol.MESSAGEID.READ_DATA, element);
                list.Add(message);
            }
            return list;
        }

        public List<RalviniaMessage> CreateWriteQuestionMessages(byte[] data, Data.DataType dataType, IO.RalviniaConfigurationFile ralviniaConfigurationFile)
        {
            // typeOfCommand walks data two bytes per element, so data needs at least twice as many
            // bytes as there are elements. With two elements, bytes 0-1 go to the first frame and
            // bytes 2-3 to the second.
            int typeOfCommand = 0;
            List<RalviniaMessage> list = new List<RalviniaMessage>();

            foreach (Galdetor.Xml.Elements.RalviniaConfigurationElements.RalviniaCommandElement element in ralviniaConfigurationFile.GetElements(dataType))
            {
                RalviniaMessage message = CreateQuestionMessage(RalviniaProtocol.MESSAGEID.WRITE_DATA, element);
                for (int j = 0; j < 2; j++)
                {
                    // Positions 2 and 3 are the parameter bytes, so the written values replace
                    // Parameter0 and Parameter1 from the configuration.
                    message.Content[2 + j] = data[typeOfCommand];
                    typeOfCommand++;
                }
                // Bytes changed after CreateQuestionMessage set parity and CRC, so both are
                // redone. The old parity bit is counted again, so bit 7 flips only if the new
                // total is odd. The CRC comes second because it covers byte 0.
                SetRalviniaMessageParity(message);
                SetRalviniaMessageCrc(message);
                list.Add(message);
            }
            return list;
        }

        /// <summary>
        /// Repeats every configured element once per stored entry: 3 entries for FAILURE and 7 for
        /// any other data type. The list goes entry by entry, with all elements of entry 0 first.
        /// </summary>
        public List<RalviniaMessage> CreateErrorOrFailureQuestionMessages(Data.DataType dataType, IO.RalviniaConfigurationFile ralviniaConfigurationFile)
        {
            int nextAddressStep;
            int numberOfLockings;
            int lockingIndex;
            int nextAddressStepIndex;
            int singleDataSize;

            //Data to use.
            if (dataType == Data.DataType.FAILURE)
            {
                // FAILURE and ERROR use the same address index, address step and entry size; only
                // the entry count differs (3 against 7).
                nextAddressStep = RalviniaProtocol.FAILURE_ADDRESS_STEP;
                numberOfLockings = RalviniaProtocol.NUMBER_OF_LOCKINGS;
                nextAddressStepIndex = RalviniaProtocol.FAILURE_ADDRESS_INDEX;
                singleDataSize = RalviniaProtocol.SINGLE_FAILURE_DATA_SIZE;
            }
            else
            {
                nextAddressStep = RalviniaProtocol.ERROR_ADDRESS_STEP;
                numberOfLockings = RalviniaProtocol.NUMBER_OF_BLOCKINGS;
                nextAddressStepIndex = RalviniaProtocol.ERROR_ADDRESS_INDEX;
                singleDataSize = RalviniaProtocol.SINGLE_ERROR_DATA_SIZE;
            }

            List<RalviniaMessage> list = new List<RalviniaMessage>();
            List<Xml.Elements.RalviniaConfigurationElements.RalviniaCommandElement> commandElements =
                new List<Xml.Elements.RalviniaConfigurationElements.RalviniaCommandElement>();

            commandElements = ralviniaConfigurationFile.GetElements(dataType);
            for (int i = 0; i < numberOfLockings; i++)
            {
                // Entry i is offset by i × step, so for FAILURE entry 2 adds 20.
                lockingIndex = i * nextAddressStep;
                foreach (Galdetor.Xml.Elements.RalviniaConfigurationElements.RalviniaCommandElement element in commandElements)
                {
                    RalviniaMessage message = CreateQuestionMessage(RalviniaProtocol.MESSAGEID.READ_DATA, element);
                    // The offset goes into byte 2, the first parameter byte. The sum is cast to
                    // byte, so it wraps above 255: a configured 250 plus 20 becomes 14.
                    int address = message.Content[nextAddressStepIndex] + lockingIndex;
                    message.Content[nextAddressStepIndex] = (byte)address;
                    // Parity before CRC, since the changed byte alters both.
                    SetRalviniaMessageParity(message);
                    SetRalviniaMessageCrc(message);

                    //The byteIndex for the error data must be modified.
                    message.AnswerDataByteIndex = i * singleDataSize + message.AnswerDataByteIndex;
                    list.Add(message);
                }
            }
            return list;
        }

        private RalviniaMessage CreateQuestionMessage(RalviniaProtocol.MESSAGEID messageId, Galdetor.Xml.Elements.RalviniaConfigurationElements.RalviniaCommandElement ralviniaCommandElement)
        {
            // Starts null, so an unmatched type would return null; GetMessageType only yields the
            // three handled values.
            RalviniaMessage dr = null;
            RalviniaProtocol.MessageType messageType = GetMessageType(ralviniaCommandElement);
            switch (messageType)
            {
                case RalviniaProtocol.MessageType.OT:
                    // OT frames are 4 bytes with no room for a CRC, so only parity is set.
                    dr = CreateOTQuestionMessage(messageId, ralviniaCommandElement.CommandNr, GetParameters(ralviniaCommandElement));
                    SetRalviniaMessageParity(dr);
                    dr.AnswerMessageType = messageType;
                    // OT and OTLIKE answers expect length 2; DATALOG expects 44, which must match
                    // DATALOG_DATA_SIZE.
                    dr.AnswerMessageLength = 2;
                    dr.AnswerDataByteIndex = ralviniaCommandElement.ByteIndex;
                    break;
                case RalviniaProtocol.MessageType.OTLIKE:
                    dr = CreateOTlikeQuestionMessage(messageId, ralviniaCommandElement.CommandNr, GetParameters(ralviniaCommandElement));
                    SetRalviniaMessageParity(dr);
                    SetRalviniaMessageCrc(dr);
                    dr.AnswerMessageType = RalviniaProtocol.MessageType.OTLIKE;
                    dr.AnswerMessageLength = 2;
                    dr.AnswerDataByteIndex = ralviniaCommandElement.ByteIndex;
                    break;
                case RalviniaProtocol.MessageType.DATALOG:
                    // A DATALOG question is sent as a 6-byte OTlike frame with parity and CRC;
                    // only the expected answer type and length differ.
                    dr = CreateOTlikeQuestionMessage(messageId, ralviniaCommandElement.CommandNr, GetParameters(ralviniaCommandElement));
                    SetRalviniaMessageParity(dr);
                    SetRalviniaMessageCrc(dr);
                    dr.AnswerMessageType = RalviniaProtocol.MessageType.DATALOG;
                    dr.AnswerMessageLength = 44;
                    dr.AnswerDataByteIndex = ralviniaCommandElement.ByteIndex;
                    break;
                default:
                    return dr;
            }
            return dr;
        }

        /// <summary>
        /// Picks the answer class from the expected type; an unknown type gives null, which callers
        /// must handle.
        /// </summary>
        public Message CreateRalviniaAnswerMessage(RalviniaProtocol.MessageType messageType, byte[] answerContent)
        {
            switch (messageType)
            {
                case RalviniaProtocol.MessageType.OT:
                    return CreateOTAnswerMessage(answerContent);
                case RalviniaProtocol.MessageType.OTLIKE:
                    return CreateOTlikeAnswerMessage(answerContent);
                case RalviniaProtocol.MessageType.DATALOG:
                    return CreateDatalogAnswerMessage(answerContent);
                default:
                    return null;
            }
        }

        public int GetLength(Data.DataType dataType, IO.RalviniaConfigurationFile ralviniaConfigurationFile)
        {
            return ralviniaConfigurationFile.GetResponseDataLength(dataType);
        }

        /// <summary>
        /// Parameter0 and Parameter1 become frame positions 2 and 3 through the frame's
        /// InitializeMessage.
        /// </summary>
        public byte[] GetParameters(Xml.Elements.RalviniaConfigurationElements.RalviniaCommandElement element)
        {
            return new byte[]{ element.Parameter0 , element.Parameter1 };
        }

        public RalviniaProtocol.MessageType GetMessageType(Galdetor.Xml.Elements.RalviniaConfigurationElements.RalviniaCommandElement element)
        {
            // Matching ignores case, and any unrecognised text falls back to OTLIKE; a null
            // MessageType throws on ToUpper.
            switch (element.MessageType.ToUpper())
            {
                case "OT":
                    return RalviniaProtocol.MessageType.OT;
                case "OTLIKE":
                    return RalviniaProtocol.MessageType.OTLIKE;
                case "DATALOG":
                    return RalviniaProtocol.MessageType.DATALOG;
                default:
                    return RalviniaProtocol.MessageType.OTLIKE;
            }
        }

        /// <summary>
        /// Makes the set-bit count of bytes 0-3 even by toggling bit 7 of byte 0, which every
        /// MESSAGEID leaves clear. Command 199 (0xC7) has five set bits, so a READ_DATA frame whose
        /// parameter bytes hold an even count ends with byte 0 = 0x80.
        /// </summary>
        private void SetRalviniaMessageParity(RalviniaMessage message)
        {
            int result = 0;
            byte[] toIntBytes = new byte[4];
            System.Array.Copy(message.Content, 0, toIntBytes, 0, 4);

            // i &= i - 1 clears the lowest set bit, so the loop runs once per set bit; the byte
            // order of the conversion does not change the count.
            for (uint i = System.BitConverter.ToUInt32(toIntBytes, 0); i != 0; i &= i - 1)
                result++;

            if (result % 2 != 0)
                message.Content[0] ^= 0x80;
        }

        /// <summary>
        /// True if bytes 0 to 3 hold an even number of set bits, as SetRalviniaMessageParity leaves
        /// them; this is the only check an OT frame carries.
        /// </summary>
        private bool HasEvenParity(Message message)
        {
            int result = 0;
            for (int index = 0; index < 4; index++)
            {
                // Same lowest-bit-clearing count as the parity setter, done per byte instead of on
                // a 32-bit value.
                for (int bits = message.Content[index]; bits != 0; bits &= bits - 1)
                    result++;
            }
            return result % 2 == 0;
        }

        public void SetRalviniaMessageCrc(RalviniaMessage message)
        {
            // The CRC covers every byte except the two trailing CRC bytes. On a little-endian host
            // crc[0] is the low byte, so the frame ends high byte then low byte, the order
            // CheckRalviniaMessageCrc expects.
            byte[] crc = System.BitConverter.GetBytes(CalcOTlikeCRC(message.Content, message.Length - 2));

            message.Content[message.Length - 1] = crc[0];
            message.Content[message.Length - 2] = crc[1];
        }

        public bool CheckRalviniaMessage(Message message, RalviniaProtocol.MessageType messageType)
        {
            return CheckRalviniaMessageCrc(message, messageType);
        }

        public bool CheckRalviniaMessageCrc(Message message, RalviniaProtocol.MessageType messageType)
        {
            ushort crc;
            // OT answers carry no CRC; their parity is checked instead. The DATALOG CRC covers the 44
            // data bytes from index 2 and skips bytes 0 and 1.
            switch (messageType)
            {
                case RalviniaProtocol.MessageType.OT:
                    return HasEvenParity(message);
                case RalviniaProtocol.MessageType.OTLIKE:
                    crc = CalcOTlikeCRC(message.Content, message.Length - 2);
                    break;
                case RalviniaProtocol.MessageType.DATALOG:
                    crc = CalcDatalogCRC(message.Content, 2, 44);
                    break;
                default:
                    return false;
            }
            byte cLowByte = (byte)(crc & 0x00FF);
            byte cHighByte = (byte)((crc & 0xFF00) >> 8);

            return ((message.Content[message.Length - 2] == cHighByte) && (message.Content[message.Length - 1] == cLowByte));
        }

        /// <summary>
        /// Processes bits least significant first: the register starts at 0xFFFF, shifts right, and
        /// is XORed with 0x1021 when its low bit differs from the incoming data bit. Shifting right
        /// keeps it within 16 bits. A count past the end returns 0xFFFF without reading.
        /// </summary>
        private ushort CalcOTlikeCRC(byte[] content, int count)
        {
            uint crc = 0xffff;
            uint poly = 0x1021;
            if (count > content.Length)
                return (ushort)crc;

            for (int i = 0; i < count; i++)
            {
                uint next = content[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((byte)(crc & 1) != (next & 1))
                        crc = (crc >> 1) ^ poly;
                    else
                        crc = crc >> 1;

                    next = next >> 1;
                }
            }
            return (ushort)crc;
        }

        /// <summary>
        /// Processes bits most significant first: the register starts at 0, each byte is XORed into
        /// its high byte, then eight left shifts follow, with XOR 0x8005 whenever bit 15 was set.
        /// Bits pushed above bit 15 stay in the uint but never move back down, and the cast to
        /// ushort drops them. A range past the end returns 0.
        /// </summary>
        private ushort CalcDatalogCRC(byte[] content, int startIndex, int count)
        {
            uint crc = 0;
            uint poly = 0x8005;
            if (count + startIndex > content.Length)
                return (ushort)crc;

            for (int i = 0; i < count; i++)
            {
                uint next = content[i + startIndex];
                crc ^= next << 8;

                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) == 0x8000)
                        crc = (crc << 1) ^ poly;
                    else
                        crc <<= 1;
                }
            }
            return (ushort)crc;
        }

        /// <summary>
        /// The IMessageFactory path always builds an OTlike answer, whatever the real frame type.
        /// </summary>
        public Message CreateAnswerMessage(byte[] answerContent)
        {
            return new RalviniaOTlikeMessage(answerContent);
        }

        /// <summary>
        /// These interface checks always pass. Checksum tests go through CheckRalviniaMessage with
        /// an explicit message type.
        /// </summary>
        public bool CheckMessage(Message message)
        {
            return true;
        }

        public bool CheckMessageCrc(Message message)
        {
            return true;
        }

        /// <summary>
        /// Does nothing; frames get their CRC through SetRalviniaMessageCrc.
        /// </summary>
        public void SetMessageCrc(Message message)
        {
        }
    }
}

namespace Galdetor.Communication.Ralvinia
{
    /// <summary>
    /// A 6-byte frame: message id, command, two data bytes, then the two CRC bytes that
    /// SetRalviniaMessageCrc writes.
    /// </summary>
    public class RalviniaOTlikeMessage : RalviniaMessage
    {
        public RalviniaOTlikeMessage(byte[] message)
            : base(message)
        {
        }

        public RalviniaOTlikeMessage(RalviniaProtocol.MESSAGEID messageId, byte command, byte[] data)
        {
            content = new byte[6];
            InitializeMessage(messageId, command, data);
        }

        public override byte[] GetData()
        {
            // Length − 6 + 2: a 6-byte frame yields its 2 data bytes from index 2, and a frame of
            // 4 bytes or fewer yields null.
            int count = content.Length - RalviniaProtocol.OTLIKE_BLOCK_SIZE + RalviniaProtocol.MINIMAL_DATA_SIZE;

            if (count > 0)
            {
                byte[] data = new byte[count];
                System.Array.Copy(content,
                    RalviniaProtocol.OTLIKE_FIRST_DATA_INDEX,
                    data, 0, count);

                return data;
            }
            return null;
        }

        private void InitializeMessage(RalviniaProtocol.MESSAGEID messageId, byte command, byte[] data)
        {
            int dataIndex = 0;

            content[0] = (byte)messageId;
            content[1] = command;

            // The bound works out to data.Length + 2, so data lands from position 2 on; two
            // parameter bytes fill positions 2 and 3 and leave 4 and 5 for the CRC.
            for (int i = RalviniaProtocol.OTLIKE_FIRST_DATA_INDEX; i < data.Length + 1 + RalviniaProtocol.OTLIKE_DATA_ID_INDEX; i++)
            {
                content[i] = data[dataIndex];
                dataIndex++;
            }
        }

        /// <summary>
        /// Reports 2 whatever the actual content length.
        /// </summary>
        public override int MessageLength
        {
            get { return RalviniaProtocol.MINIMAL_DATA_SIZE; }
        }
    }
}

namespace Galdetor.Communication.Ralvinia
{
    /// <summary>
    /// This class represents the structure of an OT-Protocol message.
    /// </summary>
    public class RalviniaOTMessage : RalviniaMessage
    {
        public RalviniaOTMessage(byte[] message)
            : base(message)
        {
        }

        public RalviniaOTMessage(RalviniaProtocol.MESSAGEID messageId, byte command, byte[] data)
        {
            // Four bytes: id, command and two data bytes; OT frames carry parity only.
            content = new byte[4];
            InitializeMessage(messageId, command, data);
        }

        public override byte[] GetData()
        {
            // Length − 2 from index 2: a 4-byte frame yields its 2 data bytes, and a frame of 2
            // bytes or fewer yields null.
            int count = content.Length - RalviniaProtocol.MINIMAL_DATA_SIZE;

            if (count > 0)
            {
                byte[] data = new byte[count];

                System.Array.Copy(content, RalviniaProtocol.OT_FIRST_DATA_INDEX,
                    data, 0, count);

                return data;
            }
            return null;
        }

        /// <summary>
        /// This method initialize the bytes of the Ralvinia OT Message.
        /// </summary>
        /// <param name="messageId">See RalviniaProtocol.MESSAGEID enum</param>
        private void InitializeMessage(RalviniaProtocol.MESSAGEID messageId, byte command, byte[] data)
        {
            int dataIndex = 0;

            //Puts the info's in the content byte array.
            content[0] = (byte)messageId;
            content[1] = command;

            // The bound is data.Length + 2, so two parameter bytes fill positions 2 and 3 exactly;
            // more would run past the 4-byte frame.
            for (int i = RalviniaProtocol.OT_FIRST_DATA_INDEX; i < data.Length+1+RalviniaProtocol.OT_DATA_ID_INDEX; i++)
            {
                content[i] = data[dataIndex];
                dataIndex++;
            }
        }

        public override int MessageLength
        {
            get { return RalviniaProtocol.MINIMAL_DATA_SIZE; }
        }
    }
}
