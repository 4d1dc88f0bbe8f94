/*
 * Reads one framed answer from a serial port. Bytes are skipped until the start byte, then
 * lengthIndex length bytes are read, a subclass works out how many bytes remain, and the frame is
 * built and checked by the message factory. A frame that fails the check is dropped and the search
 * starts over at the next start byte. Any read failure, a timeout included, gives null; Receive
 * then runs ValidateResponse but ignores its CommunicationException and returns the answer as
 * read.
 */
using System;
using System.Collections.Generic;

namespace Galdetor.Communication
{
	/// <summary>
	/// Base class for all message receivers.
	/// </summary>
	public abstract class Receiver
	{
		protected IMessageFactory messageFactory;
		/// <summary>
		/// Number of bytes after the start byte that hold the length; they are all read before
		/// CalculateBytesAfterLength is called.
		/// </summary>
		protected int lengthIndex;
		protected int timeout;
		protected byte startByte;
		
		/// <summary>
		/// Gets the start byte plus the lengthIndex bytes read so far and returns how many bytes of
		/// the frame are still to read.
		/// </summary>
		protected abstract int CalculateBytesAfterLength(List<byte> partialMessage);
		
		/// <summary>
		/// Uses 0x00 as the start byte.
		/// </summary>
		public Receiver(int lengthIndex, int timeout, IMessageFactory messageFactory)
			:this(lengthIndex, timeout, 0x00, messageFactory)
		{
		}
		
		public Receiver(int lengthIndex, int timeout, byte startByte, IMessageFactory messageFactory)
		{
			this.lengthIndex = lengthIndex;
			// Adds an 80 ms margin to the read timeout, e.g. 500 becomes 580.
			this.timeout = timeout + 80;
			this.startByte = startByte;
			this.messageFactory = messageFactory;
		}
		
		public virtual Message Receive(DisposableSerialPort serialPort, Message questionMessage)
		{
			Message answerMessage = ReadResponse(serialPort);
			try
			{
				ValidateResponse(questionMessage, answerMessage);
			}
			catch (CommunicationException){}
			
			return answerMessage;
		}
		
		public Message ReadResponse(DisposableSerialPort serialPort)
		{
			Message answerMessage = null;
			try
			{
				// The timeout is applied per ReadByte call, so a port that keeps sending bytes
				// without a valid frame is left only through an exception.
				if (serialPort.ReadTimeout != timeout)
				{
					serialPort.ReadTimeout = timeout;
				}
				while (true)
				{
					List<byte> partialMessage = new List<byte>();
					byte firstByte;
					for (firstByte = (byte)serialPort.ReadByte(); startByte != firstByte; firstByte = (byte)serialPort.ReadByte())
					{
						// Loop until first relevant byte is encountered.
					}
					// startByte equals the byte just read, so the frame begins with it.
					partialMessage.Add(startByte);
					for (int i = 1; i <= lengthIndex; i++)
					{// Add supplementary byte(s) containing message's length specification.
						partialMessage.Add((byte)serialPort.ReadByte());
					}
					int bytesAfterLength = CalculateBytesAfterLength(partialMessage);
					for (int i = 0; i < bytesAfterLength; i++)
					{// Add remaining bytes of the message, no further calculations needed.
						partialMessage.Add((byte)serialPort.ReadByte());
					}
					
					answerMessage = messageFactory.CreateAnswerMessage(partialMessage.ToArray());
					
					// A rejected frame is thrown away with the bytes it consumed; reading resumes
					// from the current position, not from the byte after the rejected start byte.
					if (!messageFactory.CheckMessage(answerMessage))
					{
						answerMessage = null;
					}
					else
					{
						break;
					}
				}
			}
			catch (TimeoutException) {
				answerMessage = null;
			}
			catch
			{
				// Any other exception is also turned into a null answer.
				answerMessage = null;
			}
			return answerMessage;
		}
		
		/// <summary>
		/// Throws for a null answer or one that is not an ACK; the base Receive discards this
		/// exception.
		/// </summary>
		protected virtual void ValidateResponse(Message questionMessage, Message answerMessage)
		{
			if (answerMessage == null)
			{
				throw new CommunicationException("Response message is null.");
			}
			else if (!answerMessage.IsAcknowledged())
			{
				throw new CommunicationException("The response message is not an ACK-message.");
			}
		}
	}
}
