/*
 * Reads and writes data models on an Avanta boiler by exchanging short framed messages with its
 * PSU device. Each exchange follows the same order: a factory method builds the question,
 * SetMessageCrc fills in its checksum, SendAndRecieveMessage sends it, and the answer counts only
 * if it is acknowledged. Reads are assembled from 16-byte EEPROM blocks, one request per block,
 * plus separate identification and sample requests. The results are wrapped in DataModel rows
 * keyed by device address, block-aligned address, failure slot or time. Every write first enters
 * service mode, writes whole blocks and leaves service mode in a finally block, so a failed write
 * still ends service mode.
 */
using System;
using Galdetor.Data;

namespace Galdetor.Communication.Avanta
{
    using DataUtils;
    using Framework;
    using Model;

    public class AvantaBoilerController : BoilerController
    {
        private AvantaMessageFactory avantaMessageFactory;

        public AvantaBoilerController(BoilerIdentifierBuilder boilerIdentifierBuilder)
            : base(new AvantaMessageFactory(), boilerIdentifierBuilder)
        {
            // Recovers the factory handed to the base constructor with its Avanta type, so the
            // Avanta-specific Create methods and the base class's checksum calls use one instance.
            avantaMessageFactory = messageFactory as AvantaMessageFactory;
        }

        /// <summary>
        /// Only the PSU is served; any other device throws before anything is sent. PARAMETER reads
        /// 4 blocks from block 3 and COUNTER reads 2 blocks from block 1, and both must arrive
        /// complete. EEPROM reads the requested range and may return a partial result, and SETTING
        /// always yields null. Otherwise a null result means a read got no acknowledged answer.
        /// </summary>
        protected override DataModel GetDataModelImpl(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
        {
            if (DeviceIdentifier.PSU != deviceIdentifier)
            {
                throw new ArgumentException(string.Format("Cannot get {0} from device {1}.", modelIdentifier.Name, deviceIdentifier.DeviceType.ToString()));
            }
            ApplicationExpert.Instance.Logger.Debug(string.Format("AvantaBoilerController.GetDataModel(modelIdentifier={0}, deviceIdentifier={1})",
                modelIdentifier.Name, deviceIdentifier.DeviceType.ToString()));

            DataModel dataModel = null;
            DataType dataType = modelIdentifier.DataType;
            byte[] eepromData = null;

            switch (dataType)
            {
                case DataType.PARAMETER:
                    eepromData = GetEepromData(AvantaProtocol.PARAMETER_BLOCK_INDEX, AvantaProtocol.PARAMETER_BLOCK_COUNT);
                    dataModel = GetDataCompleteModel(modelIdentifier, deviceIdentifier, eepromData);
                    break;
                case DataType.SAMPLE:
                    dataModel = GetSampleModel(deviceIdentifier);
                    break;
                case DataType.IDENTIFICATION:
                    dataModel = GetIdentificationModel(deviceIdentifier);
                    break;
                case DataType.COUNTER:
                    eepromData = GetEepromData(AvantaProtocol.COUNTER_BLOCK_INDEX, AvantaProtocol.COUNTER_BLOCK_COUNT);
                    dataModel = GetDataCompleteModel(modelIdentifier, deviceIdentifier, eepromData);
                    break;
                case DataType.SETTING:
                    dataModel = null;
                    break;
                case DataType.FAILURE:
                    dataModel = GetFailureModel(modelIdentifier, deviceIdentifier);
                    break;
                case DataType.EEPROM:
                    dataModel = GetEepromModel(modelIdentifier as EepromModelIdentifier, deviceIdentifier);
                    break;
                default:
                    throw new ArgumentException("Retrieve Model by Invalid modelIdentifier");
            }
            return dataModel;
        }

        /// <summary>
        /// Builds the boiler identifier from a fresh identification read, or returns null when that
        /// read fails. The data is looked up under the PSU address because GetIdentificationModel
        /// stores it under the address of the device it was asked for.
        /// </summary>
        protected override IBoilerIdentifier GetBoilerIdentifierImpl()
        {
            IBoilerIdentifier boilerIdentifier = null;

            DataModel identificationDataModel = GetIdentificationModel(DeviceIdentifier.PSU);
            if (identificationDataModel != null)
            {
                byte[] identificationData = identificationDataModel.GetData((long)DeviceIdentifier.PSU.Address);

                // Passes byte 0 and byte 5 of the identification data, widened to unsigned types,
                // together with the model itself.
                boilerIdentifier = boilerIdentifierBuilder.CreateBoilerIdentifier(
                    identificationDataModel, 2, 11,
                    (uint)identificationData[0], (ushort)identificationData[5]
                    );
            }
            return boilerIdentifier;
        }

        /// <summary>
        /// Dispatches a write by data type; SAMPLE, IDENTIFICATION, SETTING and any other type fall
        /// through the switch and are ignored without error.
        /// </summary>
        protected override void SetDataModelImpl(DataModel dataModel)
        {
            ModelIdentifier modelIdentifier = dataModel.ModelIdentifier;
            switch (modelIdentifier.DataType )
            {
                case DataType.PARAMETER:
                    SetParameterModel(dataModel);
                    break;
                case DataType.COUNTER:
                    SetCounterModel(dataModel);
                    break;
                case DataType.FAILURE:
                    SetFailureModel(dataModel);
                    break;
                case DataType.EEPROM:
                    SetEepromModel(modelIdentifier as EepromModelIdentifier, dataModel);
                    break;
            }
        }

        /// <summary>
        /// An answer matches its question when it echoes the same command byte (index 4) and
        /// extended command byte (index 5); other bytes, such as the ENQ/ACK byte, are not
        /// compared.
        /// </summary>
        protected override bool CheckMessageImpl(Message questionMessage, Message answerMessage)
        {
            return (questionMessage.Content[4] == answerMessage.Content[4] &&
                    questionMessage.Content[5] == answerMessage.Content[5]);
        }

        /// <summary>
        /// Returns the data bytes of the identification answer with two extra bytes appended, or
        /// null when the answer is missing or not acknowledged.
        /// </summary>
        private byte[] GetIdentificationData(DeviceIdentifier deviceIdentifier)
        {
            byte[] identificationData = null;
            Message questionMessage = avantaMessageFactory.CreateReadIdentificationMessage(deviceIdentifier);
            // Add content size and set crc in message
            messageFactory.SetMessageCrc(questionMessage);
            Message answerMessage = SendAndRecieveMessage(questionMessage, AvantaProtocol.TIMEOUT_AVANTA);
            if (answerMessage != null && answerMessage.IsAcknowledged())
            {
                identificationData = answerMessage.GetData();

                byte[] dfduIdNumbers = null;
                // When byte 6 of the answer data is anything but 1, one EEPROM block at
                // DFDU_BLOCK_INDEX is read and its first two bytes fill the appended slots.
                // Otherwise, or when that read fails, the two slots stay zero.
                if (identificationData[6] != 1)
                {
                    dfduIdNumbers = GetEepromData(AvantaProtocol.DFDU_BLOCK_INDEX, 1);
                }

                // Add reading dfdu id:s to the identification data message only if it supports this.
                byte[] totalIdentificationData = new byte[identificationData.Length + 2];
                System.Array.Copy(identificationData, totalIdentificationData, identificationData.Length);
                if (dfduIdNumbers != null)
                {
                    totalIdentificationData[totalIdentificationData.Length - 2] = dfduIdNumbers[0];
                    totalIdentificationData[totalIdentificationData.Length - 1] = dfduIdNumbers[1];
                }
                identificationData = totalIdentificationData;
            }
            return identificationData;
        }

        /// <summary>
        /// Wraps a block read in a model with a single row, or returns null when the read failed.
        /// </summary>
        private DataModel GetDataCompleteModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier, byte[] eepromData)
        {
            DataModel dataModel = null;
            if (eepromData != null)
            {
                dataModel = new DataModel(modelIdentifier, deviceIdentifier);
                long fromIndex = 0;
                // For EEPROM models the row key is the start address rounded down to a block
                // boundary, matching the first block actually read: StartIndex 37 gives 37 / 16 *
                // 16 = 32. Other models use key 0.
                if (modelIdentifier is EepromModelIdentifier)
                {
                    // Only add start index for whole eeprom memory
                    fromIndex = (modelIdentifier as EepromModelIdentifier).StartIndex / AvantaProtocol.SIZE_OF_BLOCK * AvantaProtocol.SIZE_OF_BLOCK;
                }
                dataModel.AddData(fromIndex, eepromData);
            }
            return dataModel;
        }

        /// <summary>
        /// Stores the data under the device's address as the row key, which GetBoilerIdentifierImpl
        /// relies on when reading it back.
        /// </summary>
        private DataModel GetIdentificationModel(DeviceIdentifier deviceIdentifier)
        {
            DataModel dataModel = null;
            byte[] data = GetIdentificationData(deviceIdentifier);
            if (data != null)
            {
                dataModel = new DataModel(ModelIdentifier.IDENTIFICATION, deviceIdentifier);
                dataModel.AddData(deviceIdentifier.Address, data);
            }
            return dataModel;
        }

        /// <summary>
        /// Block index and count are both truncated by integer division, so StartIndex 40 with
        /// Length 40 reads blocks 2 and 3, which is 32 bytes from address 32. Unlike the
        /// fixed-range reads, this uses TryGetEepromData, so a model is still built from whatever
        /// leading blocks arrived.
        /// </summary>
        private DataModel GetEepromModel(EepromModelIdentifier eepromModelIdentifier, DeviceIdentifier deviceIdentifier)
        {
            int blockIndex = eepromModelIdentifier.StartIndex / AvantaProtocol.SIZE_OF_BLOCK;
            int blockCount = eepromModelIdentifier.Length / AvantaProtocol.SIZE_OF_BLOCK;

            byte[] eepromData = TryGetEepromData(blockIndex, blockCount);
            return GetDataCompleteModel(eepromModelIdentifier, deviceIdentifier, eepromData);
        }

        /// <summary>
        /// Reads the stored failure counter from byte 3 of block 1, then the failure area of 5
        /// blocks from block 11. That is 80 bytes, room for 16 five-byte entries. Returns null if
        /// either read fails.
        /// </summary>
        private DataModel GetFailureModel(ModelIdentifier failureModelIdentifier, DeviceIdentifier deviceIdentifier)
        {
            DataModel dataModel = null;
            // Get version and failure counter
            byte[] versionAndCounterData = GetEepromData(AvantaProtocol.VERSION_AND_COUNTER_BLOCK_INDEX, 1);
            if (versionAndCounterData != null)
            {
                int nrOfStoredFailures = versionAndCounterData[AvantaProtocol.VERSION_AND_COUNTER_BLOCK_FAILURE_INDEX];

                int nrOfErrors = nrOfStoredFailures;
                if (nrOfErrors > AvantaProtocol.MAX_FAILURES_IN_MEMORY)
                {
                    nrOfErrors = AvantaProtocol.MAX_FAILURES_IN_MEMORY;
                }

                int failureDataBlockCount = AvantaProtocol.FAILURE_BLOCK_COUNT;
                byte[] failureDataBuffer = GetEepromData(AvantaProtocol.FAILURE_BLOCK_INDEX, failureDataBlockCount);
                if (failureDataBuffer != null)
                {
                    dataModel = new DataModel(failureModelIdentifier, deviceIdentifier);
                    // Only the first min(counter, 16) entries are copied out: a counter of 20
                    // yields 16 rows and a counter of 0 yields an empty model. Each row's key
                    // comes from CalculateBlockNr, using the entry position and the unclamped
                    // counter.
                    for (int index = 0; index < nrOfErrors; index++)
                    {
                        byte[] failure = new byte[AvantaProtocol.SIZE_OF_FAILURE_BLOCK];
                        Array.Copy(failureDataBuffer, index * AvantaProtocol.SIZE_OF_FAILURE_BLOCK, failure, 0, AvantaProtocol.SIZE_OF_FAILURE_BLOCK);
                        dataModel.AddData(AvantaProtocol.CalculateBlockNr(index, nrOfStoredFailures, AvantaProtocol.MAX_FAILURES_IN_MEMORY), failure);
                    }
                }
            }
            return dataModel;
        }

        /// <summary>
        /// Takes the 56 bytes that follow the 6-byte header of an acknowledged answer and stores
        /// them under the current local time as a file-time key, so each call produces a
        /// time-stamped row.
        /// </summary>
        private DataModel GetSampleModel(DeviceIdentifier deviceIdentifier)
        {
            DataModel dataModelSample = null;
            Message questionMessage = avantaMessageFactory.CreateReadSampleMessage();
            // Add content size and set crc in message
            messageFactory.SetMessageCrc(questionMessage);
            Message answerMessage = SendAndRecieveMessage(questionMessage, AvantaProtocol.TIMEOUT_AVANTA);
            if (answerMessage != null && answerMessage.IsAcknowledged())
            {
                int dataLength = AvantaProtocol.SIZE_OF_SAMPLE_BLOCK;
                byte[] sampleData = new byte[dataLength];
                Array.Copy(answerMessage.Content, AvantaProtocol.MSG_FIRST_DATA_INDEX, sampleData, 0, dataLength);
                dataModelSample = new DataModel(ModelIdentifier.SAMPLE, deviceIdentifier);
                dataModelSample.AddData(DateTime.Now.ToFileTime(), sampleData);
            }
            else
            {
                dataModelSample = null;
            }
            return dataModelSample;
        }

        /// <summary>
        /// Strict form of TryGetEepromData: anything other than the full blockCount * 16 bytes,
        /// such as a partial read, becomes null.
        /// </summary>
        private byte[] GetEepromData(int startIndex, int blockCount)
        {
            int dataSize = blockCount * AvantaProtocol.SIZE_OF_BLOCK;
            byte[] eepromData = TryGetEepromData(startIndex, blockCount);
            if (eepromData != null && eepromData.Length != dataSize)
            {
                eepromData = null;
            }
            return eepromData;
        }

        /// <summary>
        /// Reads blockCount consecutive blocks, one request each, and stops at the first block
        /// whose answer is missing or unacknowledged. The block number is sent as a single byte, so
        /// startIndex + index is taken modulo 256.
        /// </summary>
        private byte[] TryGetEepromData(int startIndex, int blockCount)
        {
            int dataSize = blockCount * AvantaProtocol.SIZE_OF_BLOCK;
            byte[] eepromData = new byte[dataSize];

            int index = 0;
            for (index = 0; index < blockCount; index++)
            {
                Message questionMessage = avantaMessageFactory.CreateEpromReadMessage((byte)(startIndex + index), DeviceIdentifier.PSU);
                // Add content size and set crc in message
                messageFactory.SetMessageCrc(questionMessage);
                Message answerMessage = SendAndRecieveMessage(questionMessage, AvantaProtocol.TIMEOUT_AVANTA);
                if (answerMessage == null || !answerMessage.IsAcknowledged())
                {
                    break;
                }
                int destIndex = index * AvantaProtocol.SIZE_OF_BLOCK;
                System.Array.Copy(answerMessage.Content, AvantaProtocol.MSG_FIRST_DATA_INDEX, eepromData, destIndex, AvantaProtocol.SIZE_OF_BLOCK);
            }

            // A partial success returns only the leading blocks that arrived: asking for 4 blocks
            // and failing on the third returns 32 bytes. A failure on the first block returns
            // null, while blockCount 0 sends no request and returns an empty array.
            if (index < blockCount && index > 0)
            {
                // We got some eepromdata, but not all. Return the data we got as it isn't much more to do about it.
                int size = index * AvantaProtocol.SIZE_OF_BLOCK;
                byte[] data = new byte[size];
                System.Array.Copy(eepromData, data, size);
                eepromData = data;
            }
            else if (index == 0 && dataSize != 0)
            {
                eepromData = null;
            }
            return eepromData;
        }

        /// <summary>
        /// Writes an EEPROM range back to the PSU only; models for other devices are skipped.
        /// Nothing is written if service mode cannot be entered.
        /// </summary>
        private void SetEepromModel(EepromModelIdentifier eepromModelIdentifier, DataModel dataModel)
        {
            if (!eepromModelIdentifier.Device.Equals(DeviceIdentifier.PSU))
            {
                return;
            }
            if (EnableServiceMode(true))
            {
                // The copy offset is the block-aligned start address minus the key of the model's
                // first row. For example, a model read from address 32 with StartIndex 37 copies
                // from offset 0. Length bytes are copied, but only Length / 16 whole blocks are
                // written.
                int index = eepromModelIdentifier.StartIndex / AvantaProtocol.SIZE_OF_BLOCK * AvantaProtocol.SIZE_OF_BLOCK;
                int size = eepromModelIdentifier.Length;
                byte[] data = new byte[size];
                byte[] modelData = dataModel.GetData(0);
                long from = dataModel.TableRows.Keys[0];
                try
                {
                    System.Array.Copy(modelData, index - from, data, 0, size);
                    int blockIndex = eepromModelIdentifier.StartIndex / AvantaProtocol.SIZE_OF_BLOCK;
                    int blockCount = eepromModelIdentifier.Length / AvantaProtocol.SIZE_OF_BLOCK;
                    SetEepromData(data, blockIndex, blockCount);
                }
                finally
                {
                    EnableServiceMode(false);
                }
            }
        }

        /// <summary>
        /// Resets the failure log by a read-modify-write of block 1: the counter byte at index 3 is
        /// set to zero and the rest of the block is written back as read. If the block cannot be
        /// read, a CommunicationException is thrown before anything is written.
        /// </summary>
        private void SetFailureModel(DataModel dataModel)
        {
            if (EnableServiceMode(true))
            {
                try
                {
                    // Version and log failure counter stored in first eeprom block
                    byte[] firstBlock = GetEepromData(AvantaProtocol.VERSION_AND_COUNTER_BLOCK_INDEX, 1);
                    if (firstBlock == null)
                    {
                        throw new CommunicationException(string.Empty);
                    }
                    firstBlock[AvantaProtocol.VERSION_AND_COUNTER_BLOCK_FAILURE_INDEX] = 0;
                    SetEepromData(firstBlock, AvantaProtocol.VERSION_AND_COUNTER_BLOCK_INDEX, 1);
                }
                finally
                {
                    EnableServiceMode(false);
                }
            }
        }

        /// <summary>
        /// Counters can only be reset here. The two counter blocks are read from the device, and
        /// each byte position where the model holds 0 is zeroed, while nonzero model bytes keep the
        /// device's value. For example, device bytes [7, 9] and model bytes [0, 5] become [0, 9].
        /// The model data needs at least the 32 bytes read. Block 1 also holds the failure counter,
        /// so a zero at model byte 3 clears that as well.
        /// </summary>
        private void SetCounterModel(DataModel dataModel)
        {
            if (EnableServiceMode(true))
            {
                try
                {
                    byte[] counterBlocks = GetEepromData(AvantaProtocol.COUNTER_BLOCK_INDEX, AvantaProtocol.COUNTER_BLOCK_COUNT);
                    if (counterBlocks == null)
                    {
                        throw new CommunicationException(string.Empty);
                    }

                    byte[] tripCounterData = dataModel.GetData(0);

                    for (int index = 0; index < counterBlocks.Length; index++)
                    {
                        byte tripByte = tripCounterData[index];
                        if (tripByte == 0)
                        {
                            counterBlocks[index] = tripByte;
                        }
                    }
                    SetEepromData(counterBlocks, AvantaProtocol.COUNTER_BLOCK_INDEX, AvantaProtocol.COUNTER_BLOCK_COUNT);
                }
                finally
                {
                    EnableServiceMode(false);
                }
            }
        }

        /// <summary>
        /// Accepts exactly 64 bytes (4 blocks of 16); null or any other length is ignored without
        /// error. Before writing, the last byte is overwritten with the XOR of the first 63. For
        /// example, data starting 0x01, 0x02 with the rest zero gets 0x03 as its last byte.
        /// </summary>
        private void SetParameterModel(DataModel dataModel)
        {
            byte[] parameterData = dataModel.GetData(0);
            if (parameterData != null && parameterData.Length == AvantaProtocol.SIZE_OF_BLOCK * AvantaProtocol.PARAMETER_BLOCK_COUNT)
            {
                byte parityByte = 0;
                for (int index = 0; index < parameterData.Length - 1; index++)
                {
                    parityByte ^= parameterData[index];
                }
                parameterData[parameterData.Length - 1] = parityByte;

                if (EnableServiceMode(true))
                {
                    try
                    {
                        SetEepromData(parameterData, AvantaProtocol.PARAMETER_BLOCK_INDEX, AvantaProtocol.PARAMETER_BLOCK_COUNT);
                    }
                    finally
                    {
                        EnableServiceMode(false);
                    }
                }
            }
        }

        /// <summary>
        /// Sends one write message per block, carrying the 16 bytes found at offset index * 16 of
        /// data. Therefore data must hold at least blockCount * 16 bytes. The first unanswered or
        /// unacknowledged block throws, which leaves earlier blocks written and later ones unsent.
        /// </summary>
        private void SetEepromData(byte[] data, int startIndex, int blockCount)
        {
            for (int index = 0; index < blockCount; index++)
            {
                Message questionMessage =
                    avantaMessageFactory.CreateEpromWriteMessage((byte)(startIndex + index), DeviceIdentifier.PSU);
                int dataIndex = index * AvantaProtocol.SIZE_OF_BLOCK;
                // The data goes in before the checksum is set, because the checksum covers these
                // bytes.
                Array.Copy(data, dataIndex, questionMessage.Content, AvantaProtocol.MSG_FIRST_DATA_INDEX, AvantaProtocol.SIZE_OF_BLOCK);

                // Add content size and set crc in message
                messageFactory.SetMessageCrc(questionMessage);

                Message answerMessage = SendAndRecieveMessage(questionMessage, AvantaProtocol.TIMEOUT_AVANTA);
                
                // A missing answer (no reply) or an answer without ACK throws.
                if (answerMessage == null || !answerMessage.IsAcknowledged())
                {
                    string message = string.Empty;
                    throw new CommunicationException(message);
                }
            }
        }

        /// <summary>
        /// Sends the start or stop service command with the longer 450 timeout instead of 300, and
        /// reports whether the device acknowledged it.
        /// </summary>
        private bool EnableServiceMode(bool enable)
        {
            Message answerMessage;
            Message enableServiceModeMessage = avantaMessageFactory.CreateServiceModeMessage(enable, DeviceIdentifier.PSU);
            messageFactory.SetMessageCrc(enableServiceModeMessage);

            answerMessage = SendAndRecieveMessage(enableServiceModeMessage, AvantaProtocol.TIMEOUT_LONG);
            if (answerMessage != null && answerMessage.IsAcknowledged())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a new sender and receiver for every exchange. The receiver gets the position of
        /// the length byte, the timeout and this controller's factory, and the base SendAndRecieve
        /// runs the exchange.
        /// </summary>
        protected Message SendAndRecieveMessage(Message questionMessage, int timeout)
        {
            AvantaSender questionSender = new AvantaSender(questionMessage, timeout);
            AvantaReceiver answerReceiver = new AvantaReceiver(AvantaProtocol.MSG_INDEX_LENGTH, timeout, 2,
                avantaMessageFactory);
            return SendAndRecieve(questionSender, answerReceiver);
        }
    }
}
