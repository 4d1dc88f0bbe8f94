/*
 * Moves data between a boiler and DataModel objects over the Zalsarel message exchange: raw memory
 * in 16-byte blocks, identification data, samples and a few settings commands. GetDataModelImpl
 * and SetDataModelImpl choose a path from the model's DataType. Reads go through TryGetEepromData
 * or GetEepromData and are wrapped by GetDataCompleteModel or GetDataDevidedModel, and writes go
 * through SetEepromData. Every message goes through SendAndRecieveMessage. Every SetEepromData
 * call sits between enabling service mode on the target device and disabling it again in a finally
 * block. Block 16 holds the error and failure counts that decide how many logged blocks become
 * model rows.
 */
using System.Collections.Generic;
using Galdetor.Data;
using Galdetor.Model;
using System;
namespace Galdetor.Communication.Zalsarel
{
	public class ZalsarelBoilerController : BoilerController
	{
		private ZalsarelMessageFactory zalsarelMessageFactory;

		public ZalsarelBoilerController(BoilerIdentifierBuilder boilerIdentifierBuilder)
			: base(new ZalsarelMessageFactory(), boilerIdentifierBuilder)
		{
			// Keeps the base factory as its concrete type so the Zalsarel-specific message
			// builders can be called without a cast each time.
			zalsarelMessageFactory = messageFactory as ZalsarelMessageFactory;
		}
		
		/// <summary>
		/// Reads blockCount consecutive 16-byte blocks starting at block number startIndex. It
		/// stops at the first missing or unacknowledged answer. For example, a request for 5 blocks
		/// where only 3 answer returns 48 bytes, a failure on the first block returns null, and
		/// blockCount 0 returns an empty array.
		/// </summary>
		private byte[] TryGetEepromData(int startIndex, int blockCount, DeviceIdentifier destinationDevice)
		{
			int dataLength = blockCount * 16;
			byte[] destinationData = new byte[dataLength];			
			int index = 0;
			// PCU, or no device at all, gets 300 ms per block, and any other device gets 1000 ms.
			int timeout = 300;
			if (destinationDevice != null)
			{
				if (!destinationDevice.Equals(DeviceIdentifier.PCU)) timeout = 1000;
			}
			for (index = 0; index < blockCount; index++)
			{
				// The block number is sent as a single byte.
				Message questionMessage = zalsarelMessageFactory.CreateEpromReadMessage((byte)(startIndex + index), destinationDevice);
				messageFactory.SetMessageCrc(questionMessage);
				Message answerMessage = SendAndRecieveMessage(questionMessage, timeout);
				if ((answerMessage == null) || (!answerMessage.IsAcknowledged()))
				{
					break;
				}
				int destinationIndex = index * 16;
				// The 16 data bytes of an answer start at content offset 7.
				Array.Copy(answerMessage.Content, 7, destinationData, destinationIndex, 16);
			}

			// Trims the buffer to the blocks that were actually received.
			if (index < blockCount && index > 0)
			{
				int newDataLength = (int)index * 16;
				byte[] newData = new byte[newDataLength];
				Array.Copy(destinationData, newData, newDataLength);
				destinationData = newData;
			}
			else if (index == 0 && dataLength != 0)
			{
				destinationData = null;
			}
			return destinationData;
		}

		/// <summary>
		/// Only an answer that arrives but is not acknowledged throws. When no answer arrives, the
		/// method returns normally.
		/// </summary>
		public void SetAutoDetect()
		{
			Message autoDetectMessage = ((ZalsarelMessageFactory)messageFactory).CreateAutoDetectMessage();
			Message answerMessage = SendAndRecieveMessage(autoDetectMessage, 1000);
			if (answerMessage != null && !answerMessage.IsAcknowledged())
			{
				throw new CommandNotAcknowledgedException();
			}
		}

		public void SetDfDu(DataModel dataModel)
		{
			// Byte 0 of row 0 is sent as dF and byte 1 as dU, so row 0 must hold at least two
			// bytes.
			byte dF = dataModel.GetData(0)[0];
			byte dU = dataModel.GetData(0)[1];
			Message setDFDUMessage = ((ZalsarelMessageFactory)messageFactory).CreateSetDfDuMessage(dF, dU);
			Message answerMessage = SendAndRecieveMessage(setDFDUMessage, 1000);
			if (answerMessage != null && !answerMessage.IsAcknowledged())
			{
				throw new CommandNotAcknowledgedException();
			}
		}

		public void SetServiceCodeModel(DataModel dataModel)
		{
			// Accepts exactly one row of exactly two bytes and sends only the second byte. Any
			// other shape throws before anything is sent.
			if (dataModel.TableRows.Count == 1 && dataModel.GetData(0).Length == 2)
			{
				byte serviceCode = dataModel.GetData(0)[1];
				Message serviceCodeMessage = ((ZalsarelMessageFactory)messageFactory).CreateWriteServiceCodeMessage(serviceCode);
				Message answerMessage = SendAndRecieveMessage(serviceCodeMessage, 1000);
				if (answerMessage != null && !answerMessage.IsAcknowledged()) throw new CommandNotAcknowledgedException();
			}
			else throw new CommunicationException("The data to send to the boiler is not valid.");
		}

		/// <summary>
		/// Parameter and counter reads are fixed block ranges: 8 blocks from block 20 (128 bytes)
		/// and 4 blocks from block 28 (64 bytes). Both go through GetEepromData, so a partial read
		/// yields a null model.
		/// </summary>
		protected override DataModel GetDataModelImpl(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			Galdetor.Framework.ApplicationExpert.Instance.Logger.Debug(string.Format("ZalsarelBoilerController.GetDataModel(modelIdentifier={0})", modelIdentifier.Name));
			DataModel result = null; 
			DataType dataType = modelIdentifier.DataType;
			byte[] eepromData = null;
			switch (dataType)
			{
				case DataType.PARAMETER:
					eepromData = GetEepromData(20, 8, deviceIdentifier);
					result = GetDataCompleteModel(modelIdentifier, deviceIdentifier, eepromData);
					break;
				case DataType.SAMPLE:
					result = GetSampleModel(deviceIdentifier);
					break;
				case DataType.IDENTIFICATION:
					result = GetIdentificationModel();
					break;
				case DataType.COUNTER:
					eepromData = GetEepromData(28, 4, deviceIdentifier);
					result = GetDataCompleteModel(modelIdentifier, deviceIdentifier, eepromData);
					break;
				case DataType.ERROR:
					result = GetErrorModel(modelIdentifier, deviceIdentifier);
					break;
				case DataType.FAILURE:
					result = GetFailureModel(modelIdentifier, deviceIdentifier);
					break;
				case DataType.EEPROM:
					result = GetEepromModel(modelIdentifier as EepromModelIdentifier, deviceIdentifier);
					break;
				case DataType.SERVICE_CODE:
					result = GetServiceCodeModel(deviceIdentifier);
					break;
				case DataType.AUTO_DETECT:
					// Auto-detect returns an empty PCU model without sending any message.
					result = new DataModel(ModelIdentifier.AUTO_DETECT, DeviceIdentifier.PCU);
					break;
				case DataType.DF_DU:
					{
						result = GetDfDuModel(deviceIdentifier);
						break;
					}
				default:
					throw new ArgumentException("Retrieve Model by Invalid modelIdentifier");
			}
			return result;
		}

		/// <summary>
		/// Builds a new sender and receiver pair for each call and lets the base class run the
		/// exchange. Callers treat a null result as no answer.
		/// </summary>
		protected Message SendAndRecieveMessage(Message questionMessage, int timeout)
		{
			ZalsarelSender sender = new ZalsarelSender(questionMessage, timeout);
			ZalsarelReceiver receiver = new ZalsarelReceiver(4, timeout, 2, zalsarelMessageFactory);
			return SendAndRecieve(sender, receiver);
		}

		/// <summary>
		/// Builds the identifier from the PSU row of the identification model, passing its bytes 0
		/// and 7. When identification fails, the result is null.
		/// </summary>
		protected override IBoilerIdentifier GetBoilerIdentifierImpl()
		{
			IBoilerIdentifier boilerIdentifier = null;
			DataModel identificationModel = GetIdentificationModel();
			if (identificationModel != null)
			{
				byte[] psuData = identificationModel.GetData((long)DeviceIdentifier.PSU.Address);
				boilerIdentifier = boilerIdentifierBuilder.CreateBoilerIdentifier(identificationModel, (byte)1, 11, psuData[0], psuData[7]);
			}
			return boilerIdentifier;
		}

		/// <summary>
		/// Examines the 16 bytes at offsets 16 to 31 of the PSU identification data, one per bus
		/// address 0 to 15. It adds each device that DeviceIdentifier.GetDevice recognises. The
		/// returned list always contains PSU, which is added once if no address produced it.
		/// </summary>
		private List<DeviceIdentifier> GetConnectedDevices(byte[] identifierData)
		{
			List<DeviceIdentifier> devices = new List<DeviceIdentifier>();
			int dataStartIndex = 16;
			for (byte deviceAdr = 0; deviceAdr < 16; deviceAdr++)
			{
				DeviceIdentifier device = DeviceIdentifier.GetDevice(deviceAdr, identifierData[dataStartIndex + deviceAdr], (byte)1);
				if (device != null)
				{
					devices.Add(device);
				}
				if (!devices.Contains(DeviceIdentifier.PSU))
				{
					devices.Add(DeviceIdentifier.PSU);
				}
			}
			return devices;

		}

		/// <summary>
		/// Parameter, counter, failure and error writes always target the PSU, whatever device the
		/// model names. Data types without a case are ignored without an error.
		/// </summary>
		protected override void SetDataModelImpl(DataModel dataModel)
		{
			ModelIdentifier modelIdentifier = dataModel.ModelIdentifier;
			switch (modelIdentifier.DataType)
			{
				case DataType.PARAMETER:
					SetParameterModel(dataModel, DeviceIdentifier.PSU);
					break;
				case DataType.COUNTER:
					SetCounterModel(dataModel, DeviceIdentifier.PSU);
					break;
				case DataType.FAILURE:
					SetFailureModel(dataModel, DeviceIdentifier.PSU);
					break;
				case DataType.ERROR:
					SetErrorModel(dataModel, DeviceIdentifier.PSU);
					break;
				case DataType.EEPROM:					
					SetEepromModel(modelIdentifier as EepromModelIdentifier, dataModel);
					break;
				case DataType.SERVICE_CODE:
					SetServiceCodeModel(dataModel);
					break;
				case DataType.AUTO_DETECT:
					SetAutoDetect();
					break;
				case DataType.DF_DU:
					SetDfDu(dataModel); 
					break;
			}
		}

		protected override bool CheckMessageImpl(Message questionMessage, Message answerMessage)
		{
			// An answer matches its question when content bytes 5 and 6 are equal in both.
			return questionMessage.Content[5] == answerMessage.Content[5] && questionMessage.Content[6] == answerMessage.Content[6];
		}


		/// <summary>
		/// Splits the data into 16-byte rows. When modelCount is given and smaller than the number
		/// of blocks, only the first modelCount blocks are kept; for example, 256 bytes hold 16
		/// blocks, and a count of 5 keeps 5. Without a count, rows are keyed 1, 2, 3 and so on.
		/// With a count, Protocol.CalculateBlockNr decides each key.
		/// </summary>
		private DataModel GetDataDevidedModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier, byte[] eepromData, int? modelCount)
		{
			DataModel result = null;
			if (eepromData != null)
			{
				result = new DataModel(modelIdentifier, deviceIdentifier);
				int eepromDataBlockCount = eepromData.Length / 16;
				if (modelCount.HasValue && modelCount.Value < eepromDataBlockCount) eepromDataBlockCount = modelCount.Value;
				for (int blockIndex = 0; blockIndex < eepromDataBlockCount; blockIndex++)
				{
					byte[] data = new byte[16];
					Array.Copy(eepromData, blockIndex * 16, data, 0, 16);
					int blockNr = blockIndex + 1;
					if (modelCount.HasValue)
					{
						blockNr = Protocol.CalculateBlockNr(blockIndex, modelCount.Value, eepromDataBlockCount);
					}
					result.AddData(blockNr, data);
				}
			}
			return result;
		}

		private DataModel GetDataCompleteModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier, byte[] eepromData)
		{
			DataModel result = null;
			if (eepromData != null)
			{
				result = new DataModel(modelIdentifier, deviceIdentifier);
				long key = 0;
				// Raw memory models are keyed by the address of their first block, all others by 0.
				if (modelIdentifier is EepromModelIdentifier) key = (modelIdentifier as EepromModelIdentifier).StartIndex / 16 * 16;
				// For example, a StartIndex of 37 gives the key 32.
				result.AddData(key, eepromData);
			}
			return result;
		}

		/// <summary>
		/// Unlike TryGetEepromData, a partial read counts as failure here. The result is either all
		/// blockCount * 16 bytes or null.
		/// </summary>
		private byte[] GetEepromData(int startIndex, int blockCount, DeviceIdentifier destinationDevice)
		{
			int dataLength = blockCount * 16;
			byte[] destinationData = TryGetEepromData(startIndex, blockCount, destinationDevice);
			if (destinationData != null && destinationData.Length != dataLength)
			{
				destinationData = null;
			}
			return destinationData;
		}

		/// <summary>
		/// Treats row 0 as two 64-byte halves of a 128-byte parameter image. It asks the factory
		/// for a CRC for each half, starting at offsets 0 and 64, and stores it low byte first in
		/// that half's last two bytes: 62–63 and 126–127. The row must be at least 128 bytes long.
		/// </summary>
		private void ValidateDataModel(DataModel dataModel)
		{
			ZalsarelMessageFactory factory = messageFactory as ZalsarelMessageFactory;
			if (factory != null)
			{
				byte[] data = dataModel.GetData(0);
				ushort crc = factory.CalculateDataCrc(data, 0, 62);
				data[62] = (byte)(crc & 0xff);
				data[63] = (byte)((crc >> 8) & 0xff);
				crc = factory.CalculateDataCrc(data, 64, 62);
				data[126] = (byte)(crc & 0xff);
				data[127] = (byte)((crc >> 8) & 0xff);
			}
			else throw new ArgumentException("Invalid Message Factory DeviceType");
		}

		/// <summary>
		/// Writes blocks in order and throws on the first one that is not acknowledged, so the
		/// blocks written before it stay changed. The data must hold at least blockCount * 16
		/// bytes.
		/// </summary>
		private void SetEepromData(byte[] data, int startIndex, int blockCount, DeviceIdentifier destinationDevice)
		{
			for (int index = 0; index < blockCount; index++)
			{
				Message eepromMessage = zalsarelMessageFactory.CreateEpromWriteMessage((byte)(startIndex + index), destinationDevice);
				int contentIndex = index * 16;
				Array.Copy(data, contentIndex, eepromMessage.Content, 7, 16);
				messageFactory.SetMessageCrc(eepromMessage);
				Message answerMessage = SendAndRecieveMessage(eepromMessage, 1000);
				if (answerMessage == null || !answerMessage.IsAcknowledged())
				{
					throw new CommunicationException(string.Empty);
				}
			}
		}

		private DataModel GetFailureModel(ModelIdentifier failureModelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			DataModel failureModel = null;
			// Block 16 holds the counts: byte 9 limits how many of the 16 failure blocks read from
			// block 48 become rows. Both reads must succeed, or the result is null.
			byte[] failureDescriptionsEepromData = GetEepromData(16, 1, deviceIdentifier);
			byte[] failureEepromData = GetEepromData(48, 16, deviceIdentifier);
			if (failureEepromData != null && failureDescriptionsEepromData != null)
			{
				failureModel = GetDataDevidedModel(failureModelIdentifier, deviceIdentifier, failureEepromData, failureDescriptionsEepromData[9]);	
			}
			return failureModel;
		}

		private DataModel GetEepromModel(EepromModelIdentifier eepromModelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			// Converts byte offsets to block numbers by integer division. For example, StartIndex
			// 37 and Length 40 read blocks 2 and 3.
			int startIndex = eepromModelIdentifier.StartIndex / 16;
			int blockCount = eepromModelIdentifier.Length / 16;
			// Reads from the device named in the identifier, not from deviceIdentifier, and
			// accepts a partial read.
			byte[] data = TryGetEepromData(startIndex, blockCount, eepromModelIdentifier.Device);
			return GetDataCompleteModel(eepromModelIdentifier, deviceIdentifier, data);
		}

		private DataModel GetErrorModel(ModelIdentifier errorModelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			DataModel errorModel = null;
			// Byte 8 of block 16 limits how many of the 16 error blocks read from block 32 become
			// rows.
			byte[] errorDescriptionsEepromData = GetEepromData(16, 1, deviceIdentifier);
			byte[] errorEepromData = GetEepromData(32, 16, deviceIdentifier);
			if (errorEepromData != null && errorDescriptionsEepromData != null)
			{
				errorModel = GetDataDevidedModel(errorModelIdentifier, deviceIdentifier, errorEepromData, errorDescriptionsEepromData[8]);	
			}
			return errorModel;
		}

		/// <summary>
		/// The PSU row is keyed by the PSU address and is always present when the model exists. The
		/// other connected devices each add a row under their own address only when they answer, so
		/// a silent device is simply left out.
		/// </summary>
		private DataModel GetIdentificationModel()
		{
			DataModel identificationModel = null;
			byte[] psuIdentificationData = GetIdentificationData(DeviceIdentifier.PSU);
			if (psuIdentificationData != null)
			{
				identificationModel = new DataModel(ModelIdentifier.IDENTIFICATION, DeviceIdentifier.PSU);
				identificationModel.AddData(DeviceIdentifier.PSU.Address, psuIdentificationData);
				List<DeviceIdentifier> devices = GetConnectedDevices(psuIdentificationData);
				devices.Remove(DeviceIdentifier.PSU);
				foreach (DeviceIdentifier device in devices)
				{
					byte[] identificationData = GetIdentificationData(device);
					if (identificationData != null) identificationModel.AddData(device.Address, identificationData);
				}
			}
			return identificationModel;
		}

		private byte[] GetIdentificationData(DeviceIdentifier device)
		{
			Message questionMessage = zalsarelMessageFactory.CreateReadIdentificationMessage(device);
			messageFactory.SetMessageCrc(questionMessage);
			Message answerMessage = null;
			int timeout = 300;
			// SCU_C gets 600 ms and every other device gets 300 ms.
			if (DeviceIdentifier.SCU_C == device)
			{
				timeout = 600;
			}
			answerMessage = SendAndRecieveMessage(questionMessage, timeout);
			if (answerMessage != null && answerMessage.IsAcknowledged())
			{
				return answerMessage.GetData();
			}
			return null;
		}

		public DataModel GetSampleModel(DeviceIdentifier deviceIdentifier)
		{
			// A PSU request is answered by the PCU. The resulting model is labelled PSU again
			// further down.
			if (DeviceIdentifier.PSU == deviceIdentifier) deviceIdentifier = DeviceIdentifier.PCU;
			Message sampleMessage = ((ZalsarelMessageFactory)messageFactory).CreateReadSampleMessage(deviceIdentifier);
			messageFactory.SetMessageCrc(sampleMessage);
			int timeout = 300;
			if (DeviceType.SCU == deviceIdentifier.DeviceType)
			{
				timeout = 600;
			}
			Message answerMessage = SendAndRecieveMessage(sampleMessage, timeout);
			int sampleDataLength = 64;
			byte[] returnData = new byte[sampleDataLength];
			// The answer must come from the addressed device (content byte 1) and be acknowledged.
			// Its 64 sample bytes start at offset 7.
			if (answerMessage != null && answerMessage.Content[1] == deviceIdentifier.Address && answerMessage.IsAcknowledged())
			{
				Array.Copy(answerMessage.Content, 7, returnData, 0, sampleDataLength);
				//return status from PSU
				if (deviceIdentifier == DeviceIdentifier.PCU) deviceIdentifier = DeviceIdentifier.PSU;
				DataModel result = new DataModel(ModelIdentifier.SAMPLE, deviceIdentifier);
				// Samples carry no time of their own, so the current local time as a file time
				// becomes the row key.
				result.AddData(DateTime.Now.ToFileTime(), returnData);
				return result;
			}
			else return null;
		}

		/// <summary>
		/// Does nothing when service mode cannot be enabled. Otherwise it always tries to disable
		/// service mode again, even if the write throws.
		/// </summary>
		private void SetEepromModel(EepromModelIdentifier eepromModelIdentifier, DataModel dataModel)
		{
			DeviceIdentifier destinationDevice = eepromModelIdentifier.Device;
			if (EnableServiceMode(true, destinationDevice))
			{
				// Rounds the start down to a block boundary, so Length bytes are taken from the
				// model's data at that address minus the key of its first row. For example, a
				// start of 37 with a first key of 32 copies from offset 0.
				int startIndex = eepromModelIdentifier.StartIndex / 16 * 16;
				int length = eepromModelIdentifier.Length;
				byte[] dataToWrite = new byte[length];
				byte[] data = dataModel.GetData(0);
				long baseIndex = dataModel.TableRows.Keys[0];
				try
				{
					Array.Copy(data, (startIndex - baseIndex), dataToWrite, 0, length);
					int contentStartIndex = eepromModelIdentifier.StartIndex / 16;
					int blockCount = eepromModelIdentifier.Length / 16;
					SetEepromData(dataToWrite, contentStartIndex, blockCount, destinationDevice);
				}
				finally
				{
					EnableServiceMode(false, destinationDevice);
				}
			}
		}

		/// <summary>
		/// The model's content is not used. Only the error count at byte 8 of the PSU's block 16 is
		/// cleared, and the rest of that block is written back unchanged.
		/// </summary>
		private void SetErrorModel(DataModel dataModel, DeviceIdentifier destinationDevice)
		{
			if (EnableServiceMode(true, destinationDevice))
			{
				try
				{
					byte[] data = GetEepromData(16, 1, DeviceIdentifier.PSU);
					if (data == null) throw new CommunicationException(string.Empty);
					data[8] = 0; //reset message number field
					SetEepromData(data, 16, 1, DeviceIdentifier.PSU);
				}
				finally
				{
					EnableServiceMode(false, destinationDevice);
				}
			}
		}

		/// <summary>
		/// Works like SetErrorModel but clears the failure count at byte 9.
		/// </summary>
		private void SetFailureModel(DataModel dataModel, DeviceIdentifier destinationDevice)
		{
			if (EnableServiceMode(true, destinationDevice))
			{
				try
				{
					byte[] data = GetEepromData(16, 1, DeviceIdentifier.PSU);
					if (data == null) throw new CommunicationException(string.Empty);
					data[9] = 0; //reset message number field
					SetEepromData(data, 16, 1, DeviceIdentifier.PSU);
				}
				finally
				{
					EnableServiceMode(false, destinationDevice);
				}
			}
		}

		private void SetParameterModel(DataModel dataModel, DeviceIdentifier destinationDevice)
		{
			if (EnableServiceMode(true, destinationDevice))
			{
				try
				{
					// The CRCs are filled in before the 8 parameter blocks at block 20 are
					// written.
					ValidateDataModel(dataModel);
					SetEepromData(dataModel.GetData(0), 20, 8, destinationDevice);
				}
				finally
				{
					EnableServiceMode(false, destinationDevice);
				}
			}			
		}

		/// <summary>
		/// Only zero values from the model overwrite the device's counters, so counters can be
		/// reset but not set. For example, device bytes [5, 7] and model bytes [0, 9] are written
		/// as [0, 7]. Row 0 of the model must hold at least 64 bytes.
		/// </summary>
		private void SetCounterModel(DataModel dataModel, DeviceIdentifier destinationDevice)
		{
			if (EnableServiceMode(true, destinationDevice))
			{
				try
				{
					byte[] eepromCounter = GetEepromData(28, 4, destinationDevice);
					if (eepromCounter == null) throw new CommunicationException(string.Empty);
					byte[] modelCounter = dataModel.GetData(0);
					for (int index = 0; index < eepromCounter.Length; index++)
					{
						byte value = modelCounter[index];
						if (value == 0) //reset counter value
						{
							eepromCounter[index] = value;
						}
					}

					SetEepromData(eepromCounter, 28, 4, destinationDevice);
				}
				finally
				{
					EnableServiceMode(false, destinationDevice);
				}
			}
		}

		/// <summary>
		/// Returns true only for an acknowledged answer. A false result makes the calling write
		/// skip its work.
		/// </summary>
		private bool EnableServiceMode(bool enable, DeviceIdentifier device)
		{
			Message serviceModMessage = zalsarelMessageFactory.CreateServiceModeMessage(enable, device);
			messageFactory.SetMessageCrc(serviceModMessage);
			Message answerMessage = SendAndRecieveMessage(serviceModMessage, 1000);
			return answerMessage != null && answerMessage.IsAcknowledged();
		}

		/// <summary>
		/// Only the PSU is supported. No answer gives null, while an answer that is not
		/// acknowledged throws.
		/// </summary>
		private DataModel GetServiceCodeModel(DeviceIdentifier deviceIdentifier)
		{
			if (!DeviceIdentifier.PSU.Equals(deviceIdentifier)) throw new NotSupportedException(string.Format("Cannot get servicecode data from {0}-device.", deviceIdentifier.DeviceType));
			DataModel serviceCodeModel = null;
			Message serviceCodeMessage = zalsarelMessageFactory.CreateReadServiceCodeMessage();
			Message answerMessage = SendAndRecieveMessage(serviceCodeMessage, 1000);
			if (answerMessage != null)
			{
				if (!answerMessage.IsAcknowledged()) throw new CommandNotAcknowledgedException();
				serviceCodeModel = new DataModel(ModelIdentifier.SERVICE_CODE, deviceIdentifier);
				serviceCodeModel.AddData(0, answerMessage.GetData());
			}
			return serviceCodeModel;
		}

		/// <summary>
		/// Uses the PSU identification data unchanged, keyed by the PSU address. Only the PSU is
		/// supported.
		/// </summary>
		private DataModel GetDfDuModel(DeviceIdentifier deviceIdentifier)
		{
			if (!DeviceIdentifier.PSU.Equals(deviceIdentifier)) throw new NotSupportedException(string.Format("Cannot get dF/dU data from {0}-device.", deviceIdentifier.DeviceType));
			DataModel dfduModel = null;
			byte[] identificationData = GetIdentificationData(DeviceIdentifier.PSU);
			if (identificationData != null)
			{
				dfduModel = new DataModel(ModelIdentifier.DF_DU, deviceIdentifier);
				dfduModel.AddData(DeviceIdentifier.PSU.Address, identificationData);
			}
			return dfduModel;
		}
	}
}
