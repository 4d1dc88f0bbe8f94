/*
 * Reads a recorded sample file made of fixed-size protocol answer records and turns it into a
 * sample DataFile. The first record is probed against both protocols to build a boiler identifier.
 * Its protocol number then selects the message factory and the record length: 74 bytes for
 * protocol 1 and 64 for protocol 2. ReadRlmFile walks the stream record by record, switching
 * between identification and sample reading by type byte, CRC and a 60-record cycle, and stamps
 * each sample one second after the previous one. Any read failure is rethrown as an exception
 * naming the file.
 */
using System;
using System.IO;
using Galdetor.Data;
using Galdetor.Communication;
using Galdetor.Communication.Zalsarel;
using Galdetor.Communication.Avanta;
using Galdetor.Model;
namespace Galdetor.IO
{
	public class RlmFileReader
	{
		
		private BoilerIdentifierBuilder boilerIdentifierBuilder;
		private ApplicationModel applicationModel;
		/// <summary>
		/// Both factories are created once per reader. GetFirstIdentificationMessage tries both,
		/// and GetMessageFactory hands out these same instances by protocol number.
		/// </summary>
		private ZalsarelMessageFactory zalsarelMessageFactory = new ZalsarelMessageFactory();
		private AvantaMessageFactory avantaMessageFactory = new AvantaMessageFactory();
		
		public RlmFileReader(ApplicationModel applicationModel, BoilerIdentifierBuilder boilerIdentifierBuilder)
		{
			this.boilerIdentifierBuilder = boilerIdentifierBuilder;
			this.applicationModel = applicationModel;
		}
		/// <summary>
		/// Reads little modified GaldeTor version 2.x files(.rlm). These files include samples and error logg.
		/// </summary>
		/// <param name="fileName">The filename which is been read</param>
		/// <returns> The samples are returned as the DataFile. If sample data is unsuccesfully read, null is returned.</returns>
		public DataFile ReadRlmFile(string fileName)
		{
			FileStream fileStream = null;
			BoilerIdentifier boilerIdentifier = null;
			DataModel identificationModel = null;
			// Sample times are not stored in the file. They start at midnight of the current day
			// and advance one second per record, so the first record is stamped 00:00:01.
			DateTime nextSampleDateTime = DateTime.Today;
			// All samples go into one model for the PSU device, created with the application's
			// maximum sample data capacity.
			SampleModel sampleModel =
				new SampleModel(DeviceIdentifier.PSU, applicationModel.MaxSampleDataCapacity);
			int dataCount = 0;
			try
			{
				fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				// If neither protocol yields an identifier, identificationMessage is null and
				// GetBoilerIdentifier throws on it; the catch below reports that as a read
				// failure.
				Message identificationMessage = GetFirstIdentificationMessage(fileStream);
				boilerIdentifier = GetBoilerIdentifier(identificationMessage);
				identificationModel =
					GetIdentificationModel(boilerIdentifier, identificationMessage.GetData());
				IMessageFactory messageFactory = GetMessageFactory(boilerIdentifier);
				int dataLength = GetDataLength(boilerIdentifier);
				byte[] buffer = new byte[dataLength];
				// Starts true, so the first record is read as an identification answer unless its
				// type byte marks error codes.
				bool isAnswerBeingRead = true;
				int commandForSamples = GetCommandValue(DataType.IDENTIFICATION, boilerIdentifier);
				int commandForSamplesAnswer = GetCommandValue(DataType.IDENTIFICATION, boilerIdentifier);
				// Loops only while full records are read; a shorter trailing fragment ends reading
				// without an error.
				while (fileStream.Read(buffer, 0, dataLength) == dataLength)
				{
					Message recievedMessage = messageFactory.CreateAnswerMessage(buffer);
					nextSampleDateTime = nextSampleDateTime.AddSeconds(1);
					// A type byte of ERRORCODE switches to sample reading and IDENTIFICATION
					// switches back. Any other value gives -1 and leaves the mode as it was.
					DataType dataType = (DataType) GetDataType(recievedMessage);
					if (dataType.Equals(DataType.ERRORCODE)) {
						isAnswerBeingRead = false;
					} else if (dataType.Equals(DataType.IDENTIFICATION)) {
						isAnswerBeingRead = true;
					}
					// If protocol version is 2
					if (isAnswerBeingRead && boilerIdentifier.BoilerType.ProtocolNumber == 2) {
						// Set the file stream position to the start of next recieve message.
						byte[] readyBuffer = new byte[24];
						// A protocol 2 identification answer is only 24 bytes long, but 64 were
						// read. The message is rebuilt from the first 24 bytes, and the stream is
						// moved back by the remaining 40 so the next record starts right after it.
						Array.Copy(buffer, readyBuffer, 24);
						int bufferCopyLength = buffer.Length;
						bufferCopyLength -= 24;
						recievedMessage = messageFactory.CreateAnswerMessage(readyBuffer);
						fileStream.Position -= bufferCopyLength;
					}
					// If message CRC ok
					if (messageFactory.CheckMessageCrc(recievedMessage)) {
						// If the data is not samples
						if (isAnswerBeingRead) {
							// One identification answer is enough to drop back to samples. A
							// record whose identifier fails EqualsType ends reading, and the
							// samples gathered so far are still returned.
							BoilerIdentifier receivedBoilerIdentifier =
							GetBoilerIdentifier(recievedMessage);
							isAnswerBeingRead = false;
							if (boilerIdentifier == null) {
								boilerIdentifier = receivedBoilerIdentifier;
							} else if (!boilerIdentifier.EqualsType(receivedBoilerIdentifier)) {
								break;
							}
						} else {
							recievedMessage.GetData();
							// Each record that passes the CRC check becomes one row, keyed by its
							// synthetic time as a file time.
							sampleModel.AddData(nextSampleDateTime.ToFileTime(), recievedMessage.GetData());
						}
					} else {
						// A record that fails the CRC check still uses up its one-second slot as a
						// null row, so later samples keep their spacing.
						sampleModel.AddData(nextSampleDateTime.ToFileTime(), null);
					}
					dataCount++;
					// After every 60th record the next record is treated as an identification
					// answer, for example records 61 and 121 (counting from 1), unless its type
					// byte says ERRORCODE.
					if (dataCount % 60 ==0) {
						isAnswerBeingRead = true;
					}
				}
			} 
			catch (Exception exception)
			{
				// Every failure, including a file that cannot be opened, comes out as one
				// exception with the file name, carrying the original exception as its inner
				// exception.
				throw new Exception("Failed to read file: " + fileName , exception);
			}
			finally
			{
				if (fileStream != null) {
					fileStream.Close();
				}
			}
			if (boilerIdentifier != null) {
				// The file type derived from SAMPLE is replaced by the rlm file type below. The
				// result holds exactly one sample model and one identification model.
				DataFile samples = new DataFile(ModelIdentifier.SAMPLE);
				samples.ApplicationModel = applicationModel;
				samples.BoilerIdentifier = boilerIdentifier;
				samples.DataModels = new DataModel[] {sampleModel};
				samples.FileType = FileType.RlmFileType;
				samples.IdentificationModels = new DataModel[] {identificationModel};
				return samples;
			}
			return null;
		}
		/// <summary>
		/// The type byte sits at offset 4 for Avanta and offset 5 for Zalsarel. Any other value
		/// gives -1.
		/// </summary>
		private int GetDataType(Message recievedMessage)
		{
			int dataType = -1;
			if (recievedMessage is AvantaMessage) {
				if (recievedMessage.Content[4] == 0x02) {
					dataType = (int)DataType.ERRORCODE;
				} else if (recievedMessage.Content[4] == 0x01) {
					dataType = (int)DataType.IDENTIFICATION;
				}
			} else if (recievedMessage is ZalsarelMessage) {
				if (recievedMessage.Content[5] == 0x02) {
					dataType = (int)DataType.ERRORCODE;
				} else if (recievedMessage.Content[5] == 0x01) {
					dataType = (int)DataType.IDENTIFICATION;
				}
			}
			return dataType;
		}
		/// <summary>
		/// Identification maps to 1 and error code maps to 2 for both identifier kinds; any other
		/// data type or identifier kind gives -1.
		/// </summary>
		private int GetCommandValue(DataType dataType, BoilerIdentifier boilerIdentifier)
		{
			int commandValue = -1;
			if (dataType.Equals(DataType.IDENTIFICATION)) {
				if (boilerIdentifier is AvantaBoilerIdentifier) {
					commandValue = 1;
				} else if (boilerIdentifier is ZalsarelBoilerIdentifier) {
					commandValue = 1;
				}
			} else if (dataType.Equals(DataType.ERRORCODE)) {
				if (boilerIdentifier is AvantaBoilerIdentifier) {
					commandValue = 2;
				} else if (boilerIdentifier is ZalsarelBoilerIdentifier) {
					commandValue = 2;
				}
			}
			return commandValue;
		}
		/// <summary>
		/// Protocol 2 gives 64 bytes, protocol 1 gives 74, and any other protocol number gives 0.
		/// </summary>
		private int GetDataLength(BoilerIdentifier boilerIdentifier)
		{
			int dataLength = 0;
			if (boilerIdentifier.BoilerType.ProtocolNumber == 2)
				dataLength = 64;
			else if (boilerIdentifier.BoilerType.ProtocolNumber == 1)
				dataLength = 74;
			return dataLength;
		}
		/// <summary>
		/// Protocol 2 uses the Avanta factory and protocol 1 the Zalsarel factory; any other
		/// protocol number gives null.
		/// </summary>
		private IMessageFactory GetMessageFactory(BoilerIdentifier boilerIdentifier)
		{
			IMessageFactory messageFactory = null;
			if (boilerIdentifier.BoilerType.ProtocolNumber == 2) {
				messageFactory = avantaMessageFactory;
			} else  if (boilerIdentifier.BoilerType.ProtocolNumber == 1) {
				messageFactory = zalsarelMessageFactory;
			}
			return messageFactory;
		}
		/// <summary>
		/// Zalsarel is tried first with a 74-byte read, then Avanta with 24 bytes. The stream
		/// position is restored afterwards either way.
		/// </summary>
		private Message GetFirstIdentificationMessage(FileStream fileStream)
		{
			// If boiler is not known, try both protocols
			Message firstIdentificationMessage = null;
			long filePosition = fileStream.Position;
			if (fileStream != null && fileStream.CanRead) {
				if (firstIdentificationMessage == null)
				{
					// Try to parse Zalsarel message
					fileStream.Position = 0;
					byte[] buffer = new byte[74];
					if (fileStream.Read(buffer, 0, 74) == 74) {
						Message zalsarelMessage = zalsarelMessageFactory.CreateAnswerMessage(buffer);
						if (GetBoilerIdentifier(zalsarelMessage) != null) {
							firstIdentificationMessage = zalsarelMessage;
						}
					}
				}
				if (firstIdentificationMessage == null)
				{
					// Try to parse Avanta message
					fileStream.Position = 0;
					byte[] buffer = new byte[24];
					if (fileStream.Read(buffer, 0, 24) == 24) {
						Message avantaMessage = avantaMessageFactory.CreateAnswerMessage(buffer);
						if (GetBoilerIdentifier(avantaMessage) != null) {
							firstIdentificationMessage = avantaMessage;
						}
					}
				}
			}
			fileStream.Position = filePosition;
			// Null when neither probe yields an identifier with configuration, or when the file is
			// shorter than both probe sizes.
			return firstIdentificationMessage;
		}
		/// <summary>
		/// Builds a one-row identification model at the PSU address and asks the builder for an
		/// identifier from the protocol number, 11, and two bytes of the data: indices 0 and 5 for
		/// Avanta, 0 and 7 for Zalsarel. Any exception, an identifier without configuration, or
		/// another message kind gives null, which lets GetFirstIdentificationMessage use this as a
		/// format probe.
		/// </summary>
		private BoilerIdentifier GetBoilerIdentifier(Message message)
		{
			BoilerIdentifier boilerIdentifier = null;
			DataModel receivedIdentificationModel =
				new DataModel(ModelIdentifier.IDENTIFICATION, DeviceIdentifier.PSU);
			byte[] identificationData = message.GetData();
			if (message is AvantaMessage)  {
				try {
					// Avanta data gets two zero bytes appended before use, so n data bytes become
					// n + 2; index 5 is read from this padded array.
					byte[] fixedIdentificationData = new byte[identificationData.Length + 2];
					Array.Copy(identificationData, fixedIdentificationData, identificationData.Length);
					receivedIdentificationModel.TableRows.Add(DeviceIdentifier.PSU.Address,
					                                         fixedIdentificationData);
					identificationData = fixedIdentificationData;
					boilerIdentifier =
						boilerIdentifierBuilder.CreateBoilerIdentifier(receivedIdentificationModel,
						                                              2,
						                                              11,
						                                              identificationData[0],
						                                              identificationData[5])
						as BoilerIdentifier;
					if (!boilerIdentifier.HasConfiguration) {
						boilerIdentifier = null;
					}
				} catch {
				}
			} else if (message is ZalsarelMessage) {
				try {
					receivedIdentificationModel.TableRows.Add(DeviceIdentifier.PSU.Address,
					                                         identificationData);
					boilerIdentifier =
						boilerIdentifierBuilder.CreateBoilerIdentifier(receivedIdentificationModel,
						                                              1,
						                                              11,
						                                              identificationData[0],
						                                              identificationData[7])
						as BoilerIdentifier;
					if (!boilerIdentifier.HasConfiguration) {
						boilerIdentifier = null;
					}
				} catch {
				}
			} 
			return boilerIdentifier;
		}
		/// <summary>
		/// Returns null without an identifier. Otherwise it builds a model for the first connected
		/// device, with Avanta data padded by two zero bytes exactly as in GetBoilerIdentifier, so
		/// both see the same row length.
		/// </summary>
		private DataModel GetIdentificationModel(BoilerIdentifier boilerIdentifier,
		                                        byte[] identificationData)
		{
			DataModel identificationModel = null;
			if (boilerIdentifier != null) {
				if (boilerIdentifier is AvantaBoilerIdentifier) {
					byte[] fixedIdentificationData = new byte[identificationData.Length + 2];
					Array.Copy(identificationData, fixedIdentificationData, identificationData.Length);
					identificationData = fixedIdentificationData;
				}
				DeviceIdentifier deviceIdentifier = boilerIdentifier.ConnectedDevices[0];
				identificationModel = new DataModel(ModelIdentifier.IDENTIFICATION, deviceIdentifier);
				identificationModel.AddData(deviceIdentifier.Address, identificationData);
			}
			return identificationModel;
		}
	}
}
