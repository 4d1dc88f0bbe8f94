/*
 * Frames, sends and decodes MCBA messages for two gas boiler controllers. MCBAReceiver works out
 * how many bytes of an answer are still to come from its first byte. The controllers build read
 * requests with mcbaMessageFactory, send them through SendAndRecieveMessage and copy the answers'
 * payloads into fixed-size buffers. A sample or failure read returns null as soon as one answer is
 * missing or not acknowledged. MCBAMessage counts an answer as negative only when it is three
 * bytes long with 0x80 as its second byte.
 */
using System;
using System.Collections.Generic;
using Galdetor.Data;
using Galdetor.Model;
namespace Galdetor.Communication.MCBA
{
	internal class MCBAReceiver : Receiver
	{
		public MCBAReceiver(int lengthIndex, int timeout, byte startByte, MCBAMessageFactory mcbaMessageFactory)
			: base(lengthIndex, timeout, startByte, mcbaMessageFactory)
		{
		}

		/// <summary>
		/// The first byte holds the whole message length, including itself, so one is subtracted: a
		/// first byte of 13 leaves 12 bytes to read, and a zero leaves none.
		/// </summary>
		protected override int CalculateBytesAfterLength(List<byte> partialMessage)
		{
			int result = partialMessage[0];
			if (result > 0) return result - 1;
			return 0;
		}
	}
}
namespace Galdetor.Communication.MCBA
{
	public class Gas210BoilerController : MCBABoilerController
	{
		public Gas210BoilerController(Galdetor.Data.BoilerIdentifierBuilder boilerIdentifierBuilder)
			: base(boilerIdentifierBuilder)
		{
		}

		protected override DataModel GetSampleModel(DeviceIdentifier deviceIdentifier)
		{
			DataModel result = null;
			byte[] identificationData = GetIdentificationData();	//request without checksum
			if (identificationData != null)
			{
				byte dataType = identificationData[2];
				byte status = identificationData[0];
				int dataLength = 32;
				byte[] data = new byte[64];

				// A status of 0x55 skips all table reads, so the model holds only the status
				// update on a zeroed buffer.
				if (status != 0x55)	//Controller not OK 
				{
					for (int sampleTableIndex = 0; sampleTableIndex < 6; sampleTableIndex++)
					{
						Message questionMessage = mcbaMessageFactory.CreateReadSampleMessage(sampleTableIndex);
						Message answerMessage = SendAndRecieveMessage(questionMessage, 400, 13);
						if (answerMessage != null && answerMessage.IsAcknowledged())
						{
							// Answer bytes 4 to 11 are the table's eight data bytes, placed at
							// eight times the table number: table 3 lands at offset 24.
							Array.Copy(answerMessage.Content, 4, data, sampleTableIndex * 8, 8);
						}
						else return null;
					}
					#region A seventh request is needed to calculate all values
					if (dataLength == 32)
					{
						int sampleTableIndex = 7;
						Message questionMessage = mcbaMessageFactory.CreateReadSampleMessage(sampleTableIndex);
						Message answerMessage = SendAndRecieveMessage(questionMessage, 400, 13);
						if (answerMessage != null && answerMessage.IsAcknowledged())
						{
							// Table 6 is never requested, so offsets 48 to 55 stay zero apart from
							// the status written at 0x30 (48) below.
							Array.Copy(answerMessage.Content, 4, data, 56, 8);
						}
						else return null;
					}
					#endregion
				}
				//status is always updated
				UpdateSampleDataStatus(0x30, data, status, 0x2A);

				result = new DataModel(ModelIdentifier.SAMPLE, deviceIdentifier);
				// The row id is the read time as a file time, so each sample is its own row keyed
				// by when it was taken.
				result.AddData(DateTime.Now.ToFileTime(), data);
			}
			return result;
		}
	}
}
namespace Galdetor.Communication.MCBA
{
	public class Gas310BoilerController : MCBABoilerController
	{
		public Gas310BoilerController(BoilerIdentifierBuilder boilerIdentifierBuilder)
			: base(boilerIdentifierBuilder)
		{
		}

		/// <summary>
		/// Adds 14 bytes to the base identification and fills them from two EEPROM block reads at
		/// 1084 and 1091. A package that gets no acknowledged answer leaves its bytes zero.
		/// </summary>
		protected override byte[] GetIdentificationData()
		{
			byte[] identificationData = base.GetIdentificationData();
			if (identificationData != null)
			{
				int startIndex = 1084;
				byte[] data = new byte[identificationData.Length + 14]; //add identifier data
				Array.Copy(identificationData, data, identificationData.Length);
				identificationData = data;
				for (int packageNr = 0; packageNr < 2; packageNr++)
				{
					Message dataMessage = mcbaMessageFactory.CreateReadBlockMessage(startIndex + (7 * packageNr), 8);
					messageFactory.SetMessageCrc(dataMessage);
					Message answerMessage = SendAndRecieveMessage(dataMessage, 100, 11);
					if (answerMessage != null && answerMessage.IsAcknowledged())
					{
						// Package 0 copies 7 bytes to index 5, and package 1 copies 6 bytes to 5 +
						// 6 + 1 = 12, filling indexes 5 to 17.
						int messageLength = 7 - packageNr;
						int destinationIndex = 5 + (messageLength * packageNr) + packageNr;	//skip V and H
						Array.Copy(answerMessage.Content, 2, identificationData, destinationIndex, messageLength);
					}
				}
				// The last byte of the enlarged buffer is set to 0.
				identificationData[identificationData.Length - 1] = 0; //set crc
			}
			return identificationData;
		}

		protected override DataModel GetSampleModel(DeviceIdentifier deviceIdentifier)
		{
			DataModel result = null;
			byte? status = GetBoilerStatus();	//request without checksum
			if (status.HasValue && status.HasValue)
			{
				byte[] data = new byte[64];
				if ((int?)status.GetValueOrDefault() != 0x55)
				{
					int baseIndex = 0;	//start is 0 both for EU and UK
					for (int sampleTableIndex = baseIndex; sampleTableIndex < baseIndex + 6; sampleTableIndex++)
					{
						Message questionMessage = mcbaMessageFactory.CreateReadSampleMessage(sampleTableIndex);
						Message answerMessage = SendAndRecieveMessage(questionMessage, 400, 13);
						int destinationIndex = sampleTableIndex * 8;
						if (answerMessage != null && answerMessage.IsAcknowledged()) Array.Copy(answerMessage.Content, 4, data, destinationIndex, 8);
						else return null;
					}
					//always request extra sampletables
					int extraStartIndex = 7;	
					// Only table 7 is read here, into offsets 56 to 63; table 6 is skipped as for
					// the Gas210.
					int extraEndIndex = extraStartIndex + 1;
					for (int sampleTableIndex = extraStartIndex; sampleTableIndex < extraEndIndex; sampleTableIndex++)
					{
						Message questionMessage = mcbaMessageFactory.CreateReadSampleMessage(sampleTableIndex);
						Message answerMessage = SendAndRecieveMessage(questionMessage, 400, 13);
						int destinationIndex = sampleTableIndex * 8;
						if (answerMessage != null && answerMessage.IsAcknowledged()) Array.Copy(answerMessage.Content, 4, data, destinationIndex, 8);
						else return null;
					}
				}
				//always update status
				int statusIndex = 48;
				UpdateSampleDataStatus(statusIndex, data, status.Value, 0x2a);

				result = new DataModel(ModelIdentifier.SAMPLE, deviceIdentifier);
				result.AddData(DateTime.Now.ToFileTime(), data);
			}
			return result;
		}

		/// <summary>
		/// Identification byte 1 is the number of failures. Each row joins 8 failure bytes with the
		/// 6 date bytes at the same position, 14 bytes in all.
		/// </summary>
		protected override DataModel GetFailureModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			DataModel result = null;
			byte[] identificationData = base.GetIdentificationData();
			if (identificationData != null)
			{
				int totalModelCount = identificationData[1];
				if (totalModelCount < 1) return result;
				result = new DataModel(modelIdentifier, deviceIdentifier);
				int dataMemoryModelMax = Protocol.GetBlockCountCeil(88, 14);	//total eeprom bytes
				int startModelNr = 1;
				//check for modifications
				if (totalModelCount > dataMemoryModelMax)
				{
					// When more failures are counted than memory holds, only the newest are kept
					// and numbered from count minus capacity plus one. With a capacity of 7 and a
					// count of 10, the rows are numbered 4 to 10.
					startModelNr = (totalModelCount - dataMemoryModelMax) + 1;
					totalModelCount = dataMemoryModelMax;
				}
				//update model with all failures
				byte[] failureData = GetEepromData(8, totalModelCount, 11, 400);	//read number of failures
				byte[] dateData = GetEepromData(115, totalModelCount, 11, 400);
				if (failureData == null || dateData == null) return null;
				for (int modelCount = 0; modelCount < totalModelCount; modelCount++)
				{
					byte[] block = new byte[14];
					Array.Copy(failureData, modelCount * 8, block, 0, 8);
					Array.Copy(dateData, modelCount * 6, block, 8, 6);
					result.AddData(startModelNr, block);
					startModelNr++;
				}
			}
			return result;
		}

		/// <summary>
		/// Identification byte 4 counts errors, which are kept as 14-byte entries in an 84-byte
		/// cyclic EEPROM area. The outer check on a count above zero also keeps the modulo below
		/// from dividing by zero.
		/// </summary>
		protected override DataModel GetErrorModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			DataModel result = null;
			byte[] identificationData = base.GetIdentificationData();
			if (identificationData != null)
			{
				int dataMemoryModelMax = Protocol.GetBlockCountCeil(84, 14);
				int totalModelCount = identificationData[4];
				int startModelNr = 1;
				//check for modifications
				if (totalModelCount > dataMemoryModelMax)
				{
					startModelNr = (totalModelCount - dataMemoryModelMax) + 1;
					totalModelCount = dataMemoryModelMax;
				}
				//get error data from cyclic memmory
				if (totalModelCount > 0)
				{
					int blockCount = Protocol.GetBlockCountCeil(84, 8);
					byte[] cyclicErrorData = GetEepromData(158, blockCount, 11, 100);
					if (cyclicErrorData != null)
					{
						result = new DataModel(modelIdentifier, deviceIdentifier);
						//defrag cyclic data into data buffield
						int firstEntryOffset = (identificationData[4] % totalModelCount) * 14;
						int dataLength = 84;
						byte[] data = new byte[dataLength];
						Array.Copy(cyclicErrorData, 0, data, dataLength - firstEntryOffset, firstEntryOffset);
						Array.Copy(cyclicErrorData, firstEntryOffset, data, 0, dataLength - firstEntryOffset);

						for (int modelCount = 0; modelCount < totalModelCount; modelCount++)
						{
							byte[] block = new byte[14];
							Array.Copy(data, modelCount * 14, block, 0, 14);
							result.AddData(startModelNr, block);
							startModelNr++;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Reads 51 parameter bytes from EEPROM offset 64, cuts the block-sized read down to 51 and
		/// stores them as row 0.
		/// </summary>
		protected override DataModel GetParameterModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			DataModel result = null;
			int startIndex = 64;
			int blockCount = Protocol.GetBlockCountCeil(51, 8);
			byte[] eepromData = GetEepromData(startIndex, blockCount, 11, 200);
			if (eepromData != null)
			{
				byte[] destinationData = new byte[51];
				Array.Copy(eepromData, destinationData, 51);
				result = new DataModel(modelIdentifier, deviceIdentifier);
				result.AddData(0, destinationData);
			}
			return result;
		}

		/// <summary>
		/// Clears the error counter by writing the identification block back to EEPROM offset 0
		/// with byte 4 set to zero. It throws when the identification cannot be read.
		/// </summary>
		protected override void SetErrorModel()
		{
			byte[] identificationData = base.GetIdentificationData();
			if (identificationData == null) throw new CommunicationException(String.Empty);
			identificationData[4] = 0;	//reset number of error messages
			SetEepromData(identificationData, 0);	//write to eeprom
		}
	}
}
namespace Galdetor.Communication.MCBA
{
	public class MCBAMessage : Message
	{
		public override int MessageLength
		{
			// The length is taken from the first byte, the same byte MCBAReceiver reads.
			get { return content[0]; }
		}

		public MCBAMessage(byte[] message)
			: base(message)
		{

		}

		/// <summary>
		/// Any answer other than a three-byte one with 0x80 at index 1 counts as acknowledged.
		/// </summary>
		public override bool IsAcknowledged()
		{
			bool result = false;
			if (content.Length == 3 && content[1] == 0x80)
			{
				result = false;
			}
			else result = true;
			return result;
		}

		public override byte[] GetData()
		{
			// Returns the content array itself, length byte included, so changing the result
			// changes the message.
			return content;
		}
	}
}
