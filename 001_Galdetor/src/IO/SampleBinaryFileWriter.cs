/*
 * Turns sample rows into Zalsarel samples answer messages, each keyed by the row time as a file
 * time, and writes them together with the data file through the inherited WriteFile.
 * zalsarelMessageFactory comes from the base class, which also receives the boiler identifier
 * builder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Galdetor.Data;
using Galdetor.Communication.Zalsarel;
using Galdetor.Model;
namespace Galdetor.IO
{
	/// <summary>
	/// Buffers every added row as a Zalsarel samples answer message, then writes the whole buffered
	/// list on each Save.
	/// </summary>
	public class SampleBinaryFileWriter : DataBinaryFileWriter, ISampleFileWriter
	{
		private DataFile dataFile;
		private List<KeyMessagePair> sampleMessages = new List<KeyMessagePair>();
		
		public SampleBinaryFileWriter(DataFile dataFile, BoilerIdentifierBuilder boilerIdentifierBuilder) : base(boilerIdentifierBuilder)
		{
			this.dataFile = dataFile;
		}
		
		public void AddRow(DeviceIdentifier deviceIdentifier, DateTime dateTime, byte[] rowData)
		{
			KeyMessagePair sampleMessage = new KeyMessagePair(dateTime.ToFileTime(),
			                                                   zalsarelMessageFactory.GenerateAnswerMessage(deviceIdentifier, 
			                                                                                          ZalsarelProtocol.COMMAND.SAMPLES, 
			                                                                                          rowData)
			                                                  );
			sampleMessages.Add(sampleMessage);
		}
		
		/// <summary>
		/// Returns false instead of throwing when writing fails. The stream is closed only when
		/// closeStream is true and the writer was created; otherwise this method leaves it open.
		/// </summary>
		public bool Save(Stream stream, bool closeStream)
		{
			bool success = false;
			BinaryWriter writer = null;
			try
			{
				writer = new BinaryWriter(stream);
				WriteFile(dataFile, writer, sampleMessages);
				success = true;
			}
			catch {} 
			finally
			{
				if (closeStream && writer != null) 
				{
					writer.Close();
				}
			}
			return success;
		}
	}
}
