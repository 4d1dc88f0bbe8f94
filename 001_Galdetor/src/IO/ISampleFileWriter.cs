using System;
using System.IO;
using Galdetor.Data;

namespace Galdetor.IO
{
	/// <summary>
	/// Collects sample rows and writes everything collected so far to a stream (SampleFileControl
	/// calls Save about once a minute and at each rollover).
	/// </summary>
	public interface ISampleFileWriter
	{
		void AddRow(DeviceIdentifier deviceIdentifier, DateTime dateTime, byte[] rowData);

		/// <summary>
		/// False when writing fails; the stream is closed only when closeStream is true.
		/// </summary>
		bool Save(Stream stream, bool closeStream);
	}
}
