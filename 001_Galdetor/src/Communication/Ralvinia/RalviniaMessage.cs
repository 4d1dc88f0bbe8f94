using System;

namespace Galdetor.Communication.Ralvinia
{
    /// <summary>
    /// Message that conforms to the RALVINIA DATASHEET V.1.xx protocol. This class describes the basics of the 
    /// protocol and should implement a specific message (WDF, RDF, etc...)
    /// </summary>
    public abstract class RalviniaMessage : Message
    {
        #region properties
        /// <summary>
        /// Index of the messagepart in content that this ralviniaMessage asks.
        /// </summary>
        public int AnswerDataByteIndex
        {
            // Offset in the controller's assembled response buffer where this question's answer is
            // copied.
            get;
            set;
        }

        /// <summary>
        /// Length of the datamessagepart in content of the corresponding answerMessage.
        /// </summary>
        public int AnswerMessageLength
        {
            get;
            set;
        }

        /// <summary>
        /// The type of the message that reacts on this messageq. E.g., on a WDF is a WDA expected 
        /// from the boiler.
        /// </summary>
        public RalviniaProtocol.MessageType AnswerMessageType
        {
            get;
            set;
        }
        #endregion

        public RalviniaMessage()
        {
        }

        public RalviniaMessage(byte[] message)
            : base(message)
        {
        }


        public override bool IsAcknowledged()
        {
            byte ackMask = 0x40;
            byte nackMask = 0x50;
            // Both masks share bit 0x40, so any first byte with that bit set returns true, a NACK
            // included. Empty content throws.
            if ((content[0] & ackMask) == ackMask ||
                    (content[0] & nackMask) == nackMask)
                return true;
            else
                return false;
        }

        public override byte[] GetData()
        {
            // Returns the content array itself, so changes by the caller alter the message. Unlike
            // the datalog message, nothing is stripped.
            return content;
        }

        public override int MessageLength
        {
            get
            {
                return content.Length;
            }
        }
    }
}
