using System;
using System.IO;
using System.IO.Ports;
using Galdetor.Framework;

namespace Galdetor.Communication
{
	/// <summary>
	/// DisposableSerialPort base on System.IO.Port.SerialPort
	/// </summary>
	public class DisposableSerialPort : SerialPort
	{
		public DisposableSerialPort(string portName) : base(portName) {

		}
		
		public DisposableSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
			:base(portName, baudRate, parity, dataBits, stopBits)
		{

		}
		
		public DisposableSerialPort(DisposableSerialPort other)
			:base(other.PortName, other.BaudRate, other.Parity, other.DataBits, other.StopBits)
		{
			this.ReadTimeout = other.ReadTimeout;
			this.WriteTimeout = other.WriteTimeout;
			this.RtsEnable = other.RtsEnable;
			this.DtrEnable = other.DtrEnable;
			this.Handshake = other.Handshake;
		}
		
		public bool IsDisposed { get; private set; }
		
		/// <summary>
		/// Open the serial port.
		/// </summary>
		public new void Open()
		{
			try
			{
				base.Open();
				// Finalization of the base stream is suppressed while open and restored in
				// Dispose.
				System.GC.SuppressFinalize(this.BaseStream);
			}
			catch
			{
				// Passed on: BoilerController.OpenImpl reports a port that cannot be opened as
				// FAILED, and CommunicationUtils.IsPortBusy tells a busy port
				// (UnauthorizedAccessException) from a free one.
				throw;
			}
		}
		
		/// <summary>
		/// Close the serial port.
		/// </summary>
		public void Close()
		{
			Dispose();
		}
		
		public new void Dispose()
		{
			Dispose(true);
		}
		
		/// <summary>
		/// Releases the unmanaged resources used by the SerialPort and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if(disposing && Container != null)
				Container.Dispose();
		
			try
			{
				if (IsOpen)
				{
					Stream baseStream = this.BaseStream;
					baseStream.Close();
					// Re-registers the stream so the finalizer suppressed on Open can run again.
					System.GC.ReRegisterForFinalize(baseStream);
				}
				System.GC.Collect();
				
			}
			catch
			{
			}
			finally
			{
				// Set even if closing failed, so callers see the port as disposed.
				IsDisposed = true;
			}
			base.Dispose(disposing);
		}
	}
}
