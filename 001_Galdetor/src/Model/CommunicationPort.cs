/*
 * Wraps a serial port name that is fixed at construction and read-only afterwards.
 */
namespace Galdetor.Model
{
	public class CommunicationPort
	{
		private string serialPort;
		public string SerialPort {
			get { return serialPort; }
		}
		
		public CommunicationPort(string serialPort)
		{
			this.serialPort = serialPort;
		}
	}
}
