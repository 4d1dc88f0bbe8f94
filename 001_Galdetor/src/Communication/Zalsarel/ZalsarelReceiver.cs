/*
 * Checks Zalsarel replies and tells the base receiver how many bytes remain after the length byte.
 * ValidateResponse runs its checks in order and throws CommunicationException at the first one
 * that fails.
 */
using System.Collections.Generic;

namespace Galdetor.Communication.Zalsarel
{
    class ZalsarelReceiver : Receiver
    {
        #region INIT
        public ZalsarelReceiver(int lengthIndex, int timeout, byte startByte, ZalsarelMessageFactory zalsarelMessageFactory)
            : base(lengthIndex, timeout, startByte, zalsarelMessageFactory)
        {
        }
        #endregion

        #region VALIDATE

        protected override void ValidateResponse(Message questionMessage, Message answerMessage)
        {
            if (answerMessage == null)
            {
                throw new CommunicationException("Response message is null.");
            }

            // Checked before the addresses, so a NACK reply fails here.
            if (!answerMessage.IsAcknowledged())
            {
                throw new CommunicationException("The response message is not an ACK-message.");
            }

            // A reply must swap the request's addresses: its destination is the request's source,
            // and its source is the request's destination.
            if (questionMessage.Content[1] != answerMessage.Content[2])
            {
                throw new CommunicationException("The device-address of the receiver in the response message does not match device-address of the sender in the request message.");
            }

            if (questionMessage.Content[2] != answerMessage.Content[1])
            {
                throw new CommunicationException("The device-address of the sender in the response message does not match device-address of the receiver in the request message.");
            }

            if (questionMessage.Content[5] != answerMessage.Content[5])
            {
                throw new CommunicationException("The command-value in the response message does not match the command-value in the request message.");
            }

            if (questionMessage.Content[6] != answerMessage.Content[6])
            {
                throw new CommunicationException("The extended command-value in the response message does not match the extended command-value in the request message.");
            }
        }

        protected override int CalculateBytesAfterLength(List<byte> partialMessage)
        {
            // A frame totals the length byte plus two, and five bytes lead up to and include index
            // 4, which leaves the length byte minus three; a length byte of 8 gives 5 more bytes,
            // indices 5 to 9.
            int bytesAfterLength = 1 + partialMessage[ZalsarelProtocol.MSG_INDEX_LENGTH] - 4;
            return bytesAfterLength;
        }


        #endregion
    }
}
