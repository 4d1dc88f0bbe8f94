/*
 * Sends a fixed question message as one write to a serial port, with the given timeout plus 80 ms
 * as the write timeout.
 */
namespace Galdetor.Communication
{
	/// <summary>
	/// Base class for all message senders.
	/// </summary>
	public abstract class Sender
	{
		protected Message questionMessage;
		protected int timeout;
		
		public Sender(Message questionMessage, int timeout)
		{
			this.questionMessage = questionMessage;
			// Same 80 ms margin as Receiver, e.g. 1000 becomes 1080.
			this.timeout = timeout+80;
		}
		
		public virtual void Send(DisposableSerialPort serialPort)
		{
			serialPort.WriteTimeout = timeout;
			serialPort.Write(questionMessage.Content, 0, questionMessage.Content.Length);
		}
		
		public Message Message
		{
			get
			{
				return questionMessage;
			}
		}
	}
}
