/*
 * Holds the fixed frame positions, sizes, entry counts and command numbers of the Ralvinia
 * protocol, together with the serial receiver and sender that move frames over a port. The sender
 * writes a question frame exactly as the factory finished it. The receiver must be told the
 * expected MessageType first. It then reads either a fixed-length frame or a two-byte length
 * prefix plus the remainder, and builds answers through RalviniaMessageFactory until one passes
 * its parity or CRC check. Any read failure gives null. The Avanta receiver and sender reuse the
 * Receiver and Sender bases with their own length rule.
 */
using Galdetor.Data;

namespace Galdetor.Communication.Ralvinia
{
    /// <summary>
    /// Frame layouts and fixed values of the Ralvinia protocol. OTLIKE_BLOCK_SIZE 6 is
    /// OT_BLOCK_SIZE 4 plus two CRC bytes, and DATALOG_BLOCK_SIZE 48 is 44 data bytes plus 4
    /// overhead bytes.
    /// </summary>
    public class RalviniaProtocol : Data.Protocol
    {
        /// <summary>
        /// OT and OTLIKE share positions: 0 is the message id with parity bit 7, 1 the command, 2
        /// and 3 the data; OTLIKE adds CRC bytes at 4 and 5.
        /// </summary>
        public const byte OT_MSG_ID_INDEX = 0;
        public const byte OT_DATA_ID_INDEX = 1;
        public const byte OT_FIRST_DATA_INDEX = 2;
        public const int OT_BLOCK_SIZE = 4;
        public const int OT_SIZE_OF_OVERHEAD = 2;

        public const byte OTLIKE_MSG_ID_INDEX = 0;
        public const byte OTLIKE_DATA_ID_INDEX = 1;
        public const byte OTLIKE_FIRST_DATA_INDEX = 2;
        public const int OTLIKE_BLOCK_SIZE = 6;
        public const int OTLIKE_SIZE_OF_OVERHEAD = 4;

        /// <summary>
        /// DATALOG answers start with a two-byte length, which RalviniaReceiver reads high byte
        /// first, and carry data from index 2.
        /// </summary>
        public const byte DATALOG_LENGTH_INDEX = 0;
        public const byte DATALOG_FIRST_DATA_INDEX = 2;
        /// <summary>
        /// Must match the 44 used as AnswerMessageLength and as the CRC count in
        /// RalviniaMessageFactory.
        /// </summary>
        public const int DATALOG_DATA_SIZE = 44;
        public const int DATALOG_BLOCK_SIZE = 48;
        public const int DATALOG_SIZE_OF_OVERHEAD = 4;

        public const int RALVINIA_DEVICE_ADDRESS = 0;
        public const int RALVINIA_TIMEOUT = 800;
        public const int BAUDRATE = 9600;
        /// <summary>
        /// Both RalviniaOTMessage and RalviniaOTlikeMessage report this as MessageLength and use it
        /// in GetData.
        /// </summary>
        public const int MINIMAL_DATA_SIZE = OT_SIZE_OF_OVERHEAD;
        /// <summary>
        /// Stored entries read for ERROR (blockings). NUMBER_OF_LOCKINGS is the count for FAILURE
        /// (lockings).
        /// </summary>
        public const int NUMBER_OF_BLOCKINGS = 7;
        public const int NUMBER_OF_LOCKINGS = 3;

        public const int PARAMETER_TYPE_INDEX = 1;
        /// <summary>
        /// Index 2 is the first parameter byte of a question frame, so error and failure entries
        /// are selected by offsetting Parameter0.
        /// </summary>
        public const int ERROR_ADDRESS_INDEX = 2;
        public const int FAILURE_ADDRESS_INDEX = 2;
        /// <summary>
        /// Address offset added per entry at byte index 2. With 3 failure entries the offsets are 0,
        /// 10 and 20.
        /// </summary>
        public const int ERROR_ADDRESS_STEP = 10;
        public const int FAILURE_ADDRESS_STEP = 10;
        /// <summary>
        /// Answer bytes per entry, so 3 failure entries start at 0, 18 and 36.
        /// </summary>
        public const int SINGLE_ERROR_DATA_SIZE = 18;
        public const int SINGLE_FAILURE_DATA_SIZE = 18;
        public const byte TSP_COMMAND_NR = 0x0B;
        public const byte EEPROM_COMMAND_NR = 0x96;
        public const byte RAM_COMMAND_NR = 0x97;

        public const int BOILER_CODE = 1;
        public const int BOILER_IDENTIFIER_DATA_SIZE = 4;

        /// <summary>
        /// Answer data byte indices for the device type and parameter type reads; they are two
        /// apart because each of these OTLIKE answers is set to length 2.
        /// </summary>
        public const int DEVICE_TYPE_DATA_INDEX = 0;
        public const int PARAMETER_TYPE_DATA_INDEX = 2;
        /// <summary>
        /// 199 and 203 are 0xC7 and 0xCB, each with five set bits, so their frames get the parity
        /// bit unless the parameter bytes add an odd count.
        /// </summary>
        public const byte DEVICE_TYPE_CMD_NR = 199;
        public const byte PARAMETER_TYPE_CMD_NR = 203;

        /// <summary>
        /// Every ID leaves bit 7 clear, because SetRalviniaMessageParity uses bit 7 of byte 0 as
        /// the parity bit.
        /// </summary>
        public enum MESSAGEID
        {
            READ_DATA = 0x00,
            WRITE_DATA = 0x10,
            READ_ACK = 0x40,
            WRITE_ACK = 0x50,
            DATA_INVALID = 0x60,
            ID_UNKNOWN = 0x70,
        }

        /// <summary>
        /// OT = Ralvinia old protocol, OTLIKE = Ralvinia new protocol, and DATALOG(phased out) is the Avanta protocol.
        /// </summary>
        public enum MessageType
        {
            OT = 0,
            OTLIKE,
            DATALOG
        }
    }
}

namespace Galdetor.Communication.Ralvinia
{
    using System;
    using System.Collections.Generic;
    using Galdetor.Data;
    using System.IO.Ports;

    /// <summary>
    /// Is used for receiving Ralvinia protocol messages.
    /// </summary>
    class RalviniaReceiver : Receiver
    {
        RalviniaMessageFactory ralviniaMessageFactory;
        /// <summary>
        /// Must be set through MessageType before Receive, because it picks the read path and the
        /// answer class; if never set, it is OT (0).
        /// </summary>
        RalviniaProtocol.MessageType messageType;

        public RalviniaReceiver(int lengthIndex, int timeout,
            RalviniaMessageFactory ralviniaMessageFactory)
            : base(lengthIndex, timeout, ralviniaMessageFactory)
        {
            this.ralviniaMessageFactory = ralviniaMessageFactory;
        }

        public override Message Receive(DisposableSerialPort serialPort, Message questionMessage)
        {
            Message message = null;
            // DATALOG answers carry a length prefix; OT and OTLIKE answers are read as fixed-size
            // frames.
            if (messageType == RalviniaProtocol.MessageType.DATALOG)
            {
                message = ReadSampleResponse(lengthIndex, timeout, serialPort);
            }
            else
            {
                // Here lengthIndex is passed as the full frame length.
                message = ReadOTlikeResponse(lengthIndex, timeout, serialPort);
            }

            // A CommunicationException from ValidateResponse is caught, so the message, possibly
            // null, is returned either way.
            try
            {
                ValidateResponse(questionMessage, message);
            }
            catch (CommunicationException)
            {
            }
            return message;
        }

        private Message ReadSampleResponse(int lengthIndex, int timeout, DisposableSerialPort serialPort)
        {
            Message ralviniaMessage = null;
            try
            {
                // Each ReadByte waits at most this long for a byte.
                if (serialPort.ReadTimeout != timeout)
                    serialPort.ReadTimeout = timeout;

                // A frame that fails its CRC is dropped and the next bytes are read as a new
                // frame; the loop ends only on a valid frame or an exception.
                while (true)
                {
                    List<byte> response = new List<byte>();

                    // Reads lengthIndex + 2 bytes, up to and including the byte after lengthIndex;
                    // with lengthIndex 0 these are the two length bytes.
                    for (int i = 0; i <= lengthIndex + 1; i++)
                        response.Add((byte)serialPort.ReadByte());

                    int bytesLeft = CalculateBytesAfterLength(response);
                    for (int i = 0; i < bytesLeft; i++)
                        response.Add((byte)serialPort.ReadByte());

                    ralviniaMessage = ralviniaMessageFactory.CreateRalviniaAnswerMessage(
                        messageType,
                        response.ToArray());

                    if (ralviniaMessageFactory.CheckRalviniaMessage(ralviniaMessage,
                        RalviniaProtocol.MessageType.DATALOG))
                        break;
                    else
                        ralviniaMessage = null;
                }
            }
            catch (System.TimeoutException)
            {
                ralviniaMessage = null;
            }
            catch
            {
                ralviniaMessage = null;
            }
            return ralviniaMessage;
        }

        private Message ReadOTlikeResponse(int length, int timeout, DisposableSerialPort serialPort)
        {
            Message ralviniaMessage = null;
            try
            {
                if (serialPort.ReadTimeout != timeout)
                    serialPort.ReadTimeout = timeout;

                // A frame failing its parity or CRC check is dropped and the next length bytes are
                // tried.
                while (true)
                {
                    List<byte> response = new List<byte>();
                    for (int i = 0; i < length; i++)
                        response.Add((byte)serialPort.ReadByte());

                    ralviniaMessage = ralviniaMessageFactory.CreateRalviniaAnswerMessage(
                        messageType,
                        response.ToArray());

                    //Verify if the check-sum is ok.
                    if (ralviniaMessageFactory.CheckRalviniaMessage(
                        ralviniaMessage,
                        messageType))
                        break;
                    else
                        ralviniaMessage = null;
                }
            }
            catch (TimeoutException)
            {
                //Message has timed out.
                ralviniaMessage = null;
            }
            catch
            {
                ralviniaMessage = null;
            }

            return ralviniaMessage;
        }

        protected override int CalculateBytesAfterLength(List<byte> partialMessage)
        {
            byte[] content = partialMessage.ToArray();
            Array.Reverse(content);
            // Reversing puts the last two bytes read first, so ToInt16 reads them as high byte
            // then low byte on a little-endian host. For length bytes 0x00 0x2C: 44 + 4 − 2 = 46
            // more bytes, 48 in all, matching DATALOG_BLOCK_SIZE.
            return BitConverter.ToInt16(content, 0) + RalviniaProtocol.DATALOG_SIZE_OF_OVERHEAD - partialMessage.Count;
        }

        public RalviniaProtocol.MessageType MessageType
        {
            get { return messageType; }
            set { messageType = value; }
        }
    }
}

namespace Galdetor.Communication.Ralvinia
{
    using System;
    using Galdetor.Data;

    /// <summary>
    /// This is the Ralvinia protocol Sender.
    /// </summary>
    class RalviniaSender : Sender
    {
        public RalviniaSender(Message questionMessage, int timeout) 
            : base(questionMessage, timeout) 
        {
        }

        public override void Send(DisposableSerialPort serialPort)
        {
            // The write timeout is set before each send. The frame is written unchanged, so its
            // parity and CRC must already be set.
            serialPort.WriteTimeout = timeout;

            // send question
            serialPort.Write(questionMessage.Content, 0, questionMessage.Content.Length);
        }
    }
}

namespace Galdetor.Communication.Avanta
{
    using System.Collections.Generic;

    class AvantaReceiver : Receiver
    {
        public AvantaReceiver(
            int lengthIndex, int timeout, byte startByte, AvantaMessageFactory avantaMessageFactory)
            : base(lengthIndex, timeout, startByte, avantaMessageFactory)
        {
        }

        protected override int CalculateBytesAfterLength(List<byte> partialMessage)
        {
            // Byte 3 holds a count, and the bytes still to read are that value minus 2, so byte 3
            // = 10 gives 8. At least 4 bytes must have been read.
            return 1 + partialMessage[3] - 3;
        }
    }
}

namespace Galdetor.Communication.Avanta
{
    /// <summary>
    /// Adds nothing to Sender beyond passing the question and timeout on.
    /// </summary>
    class AvantaSender : Sender
    {
        public AvantaSender(Message questionMessage, int timeout)
            : base(questionMessage, timeout)
        {
        }
    }
}
