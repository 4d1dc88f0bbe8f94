using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;
using System;

namespace Galdetor.Communication.MCBA
{
    public class MCBABoilerController : BoilerController
    {
        protected MCBAMessageFactory mcbaMessageFactory;

        #region BoilerCodes

        private const byte W40W21Exp_BoilerCode = 1;
        private const byte W40W21CExp_BoilerCode = 22;
        private const byte W21NL_BoilerCode = 7;

        #endregion

        #region Constructor
        public MCBABoilerController(BoilerIdentifierBuilder boilerIdentifierBuilder)
            : base(new MCBAMessageFactory(), boilerIdentifierBuilder)
        {
            this.mcbaMessageFactory = this.messageFactory as MCBAMessageFactory;
        }
        #endregion

        #region Communication methods

        /// <summary>
        /// Only the PSU device is served on this bus, and any other device throws. CONTROLLER
        /// models always give null.
        /// </summary>
        protected override DataModel GetDataModelImpl(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
        {
            if (DeviceIdentifier.PSU != deviceIdentifier)
            {
                throw new ArgumentException(
                    string.Format("Cannot get {0} from device {1}.", modelIdentifier.Name, deviceIdentifier.DeviceType.ToString()));
            }

            ApplicationExpert.Instance.Logger.Debug(
                string.Format("MCBABoilerController.GetDataModel(modelIdentifier={0})", modelIdentifier.Name));

            DataModel dataModel = null;

            switch (modelIdentifier.DataType)
            {
                case DataType.PARAMETER:
                    dataModel = GetParameterModel(modelIdentifier, deviceIdentifier);
                    break;

                case DataType.SAMPLE:
                    dataModel = GetSampleModel(deviceIdentifier);
                    break;

                case DataType.IDENTIFICATION:
                    dataModel = GetIdentificationModel(deviceIdentifier);
                    break;

                case DataType.CONTROLLER:
                    dataModel = null;
                    break;

                case DataType.ERROR:
                    dataModel = GetErrorModel(modelIdentifier, deviceIdentifier);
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
        /// Gets a model with all data in the eeprom section between start- and endindex.
        /// </summary>
        /// <param name="eepromModelIdentifier">The model identifier containing the Eeprom start- and endindex.</param>
        /// <returns>The Eeprom model</returns>
        private DataModel GetEepromModel(EepromModelIdentifier eepromModelIdentifier, DeviceIdentifier deviceIdentifier)
        {
            // Integer division drops any tail that does not fill a whole 8-byte block. For
            // example, a length of 20 reads 2 blocks (16 bytes).
            int blockCount = eepromModelIdentifier.Length / MCBAProtocol.MCBA_BYTES_PER_BLOCK;
            // This uses TryGetEepromData, so a partial read still yields a shorter model, unlike
            // the parameter and failure reads.
            byte[] eepromData = TryGetEepromData(eepromModelIdentifier.StartIndex, blockCount, MCBAProtocol.MSG_SIZE_ANSWER_READ_EEPROM, MCBAProtocol.TIMEOUT_SHORT);

            return GetDataCompleteModel(eepromModelIdentifier, deviceIdentifier, eepromData);
        }

        /// <summary>
        /// Gets an identification model reading out the identification bytes.
        /// </summary>
        /// <param name="deviceIdentifier">The device identifier.</param>
        /// <returns>The identificationmodel or null if the communication failed.</returns>
        private DataModel GetIdentificationModel(DeviceIdentifier deviceIdentifier)
        {
            DataModel dataModel = null;
            byte[] identificationData = this.GetIdentificationData();

            if (null != identificationData)
            {
                dataModel = new DataModel(ModelIdentifier.IDENTIFICATION, deviceIdentifier);
                dataModel.AddData(DeviceIdentifier.PSU.Address, identificationData);
            }

            return dataModel;
        }

        /// <summary>
        /// Gets a sample model.
        /// </summary>
        /// <param name="deviceIdentifier">The device identifier.</param>
        /// <returns>The sample model or null if the communication failed.</returns>
        protected virtual DataModel GetSampleModel(DeviceIdentifier deviceIdentifier)
        {
            DataModel dataModel = null;
            byte[] identificationData = this.GetIdentificationData();

            if (null != identificationData)
            {
                // Identification byte 0 is the status and byte 2 is the boiler code.
                byte boilerCode = identificationData[2];
                byte status = identificationData[0];

                int statusBlockOffset = MCBAProtocol.BYTE_COUNT_VALUES_MCBA;

                // These three boiler codes have 24 sample bytes (3 blocks). All others have 32 (4
                // blocks) and need block 5 as well.
                if ((boilerCode == W40W21CExp_BoilerCode) || (boilerCode == W40W21Exp_BoilerCode) || (boilerCode == W21NL_BoilerCode))
                {
                    statusBlockOffset = MCBAProtocol.BYTE_COUNT_VALUES_W40W21_W21NL;
                }

                // The array is the sample bytes plus 8 more, and the status bytes go at
                // statusBlockOffset onward.
                byte[] sampleData = new byte[statusBlockOffset + MCBAProtocol.MCBA_BYTES_PER_BLOCK];

                // A boiler in failure returns no sample reads. The sample bytes stay zero and only
                // the status fields are filled.
                if (MCBAProtocol.STATUS_BOILER_IN_FAILURE != status)
                {
                    // Get the first 3 samplemessages.
                    for (int i = 0; i < 3; i++)
                    {
                        Message readSampleMessage = this.mcbaMessageFactory.CreateReadSampleMessage(i);
                        Message answerValues = this.SendAndRecieveMessage(readSampleMessage, 400, MCBAProtocol.MSG_SIZE_ANSWER_READ_VALUES);

                        if (null != answerValues && answerValues.IsAcknowledged())
                        {
                            // The 8 payload bytes start at frame offset 4, and block i lands at
                            // sampleData[i * 8].
                            Array.Copy(answerValues.Content, 4, sampleData, i * 8, 8);
                        }
                        else
                        {
                            // Any failed block discards the whole sample, so a partial sample is
                            // never returned.
                            return null;
                        }
                    }

                    // The default boilers have an extra sample block to get.
                    if (statusBlockOffset == MCBAProtocol.BYTE_COUNT_VALUES_MCBA)
                    {
                        int nextIndex = 5;
                        Message failureMessage = this.mcbaMessageFactory.CreateReadSampleMessage(nextIndex);
                        Message failureAnswer = this.SendAndRecieveMessage(failureMessage, 400, MCBAProtocol.MSG_SIZE_ANSWER_READ_VALUES);

                        if (null != failureAnswer && failureAnswer.IsAcknowledged())
                        {
                            // Block 5 is stored as the fourth 8-byte slot, at offset 24.
                            Array.Copy(failureAnswer.Content, 4, sampleData, 24, 8);
                        }
                        else
                        {
                            return null;
                        }
                    }
                }

                // Index 26 is read as the error status byte when byte 14 is 9.
                this.UpdateSampleDataStatus(statusBlockOffset, sampleData, status, 26);

                dataModel = new DataModel(ModelIdentifier.SAMPLE, deviceIdentifier);

                // Use current date, because sample block does not contain a time signature.
                dataModel.AddData(DateTime.Now.ToFileTime(), sampleData);
            }

            return dataModel;
        }

        /// <summary>
        /// Updates the sampledatastatus.
        /// </summary>
        /// <param name="statusBlockOffset">The index within the sampledata array that holds the target status. (byte0)</param>
        /// <param name="sampleData">The array containing the samples.</param>
        /// <param name="status">The status of the samples. (byte 1)</param>
        /// <param name="errorStatusIndex">The index within the sampledata array that holds the error status. (byte2)</param>
        protected void UpdateSampleDataStatus(int statusBlockOffset, byte[] sampleData, byte status, byte errorStatusIndex)
        {
            // 255 marks "unknown" for each status field until a real value is read.
            byte failureState = 255;
            byte stateError = 255;
            byte status2 = 255;

            byte tempStatus = sampleData[14];

            // The order of these writes matters: the defaults go in first and are then overwritten
            // by the branches below.
            sampleData[statusBlockOffset + 2] = stateError;
            sampleData[statusBlockOffset] = failureState;
            sampleData[statusBlockOffset + 1] = tempStatus;

            // A value of 9 in sample byte 14 takes the error status from the sample data, without
            // another bus read.
            if (tempStatus == 9)
            {
                stateError = sampleData[errorStatusIndex];
                status2 = stateError;

                sampleData[statusBlockOffset + 2] = stateError;
            }
            else
            {
                if (MCBAProtocol.STATUS_BOILER_IN_FAILURE == status)
                {
                    // The actual status is stored at another address.
                    sampleData[statusBlockOffset + 1] = 10;
                    Message statusMessage = this.mcbaMessageFactory.CreateReadBlockMessage(MCBAProtocol.ADRESS_STATUS, 3);
                    Message statusAnswer = this.SendAndRecieveMessage(statusMessage, 100, MCBAProtocol.MSG_SIZE_ANSWER_READ_STATUS);

                    if (null != statusAnswer && statusAnswer.IsAcknowledged())
                    {
                        failureState = statusAnswer.Content[2];
                        status2 = failureState;
                    }

                    // If the status read fails, 255 stays as the failure state.
                    sampleData[statusBlockOffset] = status2;
                }
            }
        }

        /// <summary>
        /// Gets a failure model.
        /// </summary>
        /// <param name="deviceIdentifier">The device identifier.</param>
        /// <returns>A failure model or null if the communication failed.</returns>
        protected virtual DataModel GetFailureModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
        {
            DataModel dataModel = null;
            byte[] identificationData = this.GetIdentificationData();

            if (null != identificationData)
            {
                // A count of 0 skips the bus read and returns null rather than an empty model.
                byte failureCount = identificationData[MCBAProtocol.IDENTIFICATION_FAILURE_COUNT_INDEX];

                if (failureCount > 0)
                {
                    byte[] failureData = this.GetEepromData(
                        MCBAProtocol.ADRESS_FAILURES,
                        MCBAProtocol.BLOCK_COUNT_FAILURES,
                        MCBAProtocol.MSG_SIZE_ANSWER_READ_FAILURE,
                        MCBAProtocol.TIMEOUT_READ_FAILURE);

                    // Only as many of the 7 failure blocks as the count says are kept. See
                    // GetDataDevidedModel for the numbering.
                    dataModel = this.GetDataDevidedModel(modelIdentifier, deviceIdentifier, failureData, failureCount);
                }
            }

            return dataModel;
        }

        /// <summary>
        /// Gets the parameter model.
        /// The defined blockcount times 8 bytes are loaded from the eeprom.
        /// </summary>
        /// <param name="deviceIdentifier">The device identifier.</param>
        /// <returns>A parameter model or null if the communication failed.</returns>
        protected virtual DataModel GetParameterModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
        {
            DataModel dataModel = null;
            byte[] parameterData = this.GetEepromData(
                MCBAProtocol.ADRESS_PARAMETERS,
                MCBAProtocol.NR_OF_PARAM_BLOCKS_TO_READ,
                MCBAProtocol.MSG_SIZE_ANSWER_READ_PARAMETERS,
                MCBAProtocol.TIMEOUT_READ_PARAMETERS);

            if (null != parameterData)
            {
                dataModel = this.GetDataCompleteModel(modelIdentifier, deviceIdentifier, parameterData);
            }

            return dataModel;
        }

        /// <summary>
        /// Gets the error model.
        /// Reserved for Mgas boilers. Mcba does not support an error model.
        /// </summary>
        /// <param name="deviceIdentifier">The device identifier.</param>
        /// <returns>null</returns>
        protected virtual DataModel GetErrorModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
        {
            return null;
        }

        #region GetHelpers

        /// <summary>
        /// Gets a data devided model. The data gets devided in blocks of 8 bytes. All blocks are added to the model with
        /// an addresscounter.
        /// </summary>
        /// <param name="modelIdentifier">The model identifier.</param>
        /// <param name="deviceIdentifier">The device identifier.</param>
        /// <param name="eepromData">The data array that should be part of the devided model.</param>
        /// <param name="modelCount">The amount of devided data blocks that are needed for the model.</param>
        /// <returns>A devided DataModel or null.</returns>
        private DataModel GetDataDevidedModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier, byte[] eepromData, int? modelCount)
        {
            DataModel devidedModel = null;

            if (null != eepromData)
            {
                devidedModel = new DataModel(modelIdentifier, deviceIdentifier);
                // Blocks are numbered from indexOffset. With 7 blocks and a count of 3, keys 1 to
                // 3 are kept. With a count of 9, all 7 are kept as keys 3 to 9, so the last block
                // always carries the count.
                int dataBlockCount = eepromData.Length / MCBAProtocol.MCBA_BYTES_PER_BLOCK;

                int indexOffset = 1;
                if ((modelCount.HasValue) && (null != modelCount))
                {
                    if (modelCount.Value < dataBlockCount)
                    {
                        dataBlockCount = (int)modelCount;
                    }
                    else
                    {
                        indexOffset = modelCount.Value - dataBlockCount + 1;
                    }
                }

                for (int i = 0; i < dataBlockCount; i++)
                {
                    byte[] dataBlock = new byte[MCBAProtocol.MCBA_BYTES_PER_BLOCK];
                    Array.Copy(eepromData, (i * MCBAProtocol.MCBA_BYTES_PER_BLOCK), dataBlock, 0, MCBAProtocol.MCBA_BYTES_PER_BLOCK);
                    devidedModel.AddData(indexOffset + i, dataBlock);
                }
            }

            return devidedModel;
        }

        /// <summary>
        /// Gets a complete data model.
        /// </summary>
        /// <param name="modelIdentifier">The model identifier.</param>
        /// <param name="deviceIdentifier">The device identifier.</param>
        /// <param name="eepromData">The data array that should be part of the model.</param>
        /// <returns>The model containing all data in the eepromData array.</returns>
        private DataModel GetDataCompleteModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier, byte[] eepromData)
        {
            DataModel dataModel = null;
            if (null != eepromData)
            {
                dataModel = new DataModel(modelIdentifier, deviceIdentifier);
                // The start address serves as the row key for EEPROM models, and 0 for others.
                // SetEepromModel relies on this key.
                long timestamp = 0;
                if (modelIdentifier is EepromModelIdentifier)
                {
                    timestamp = (modelIdentifier as EepromModelIdentifier).StartIndex;
                }

                dataModel.AddData(timestamp, eepromData);
            }

            return dataModel;
        }

        /// <summary>
        /// Gets the eepromdata from the boilers eeprom.
        /// </summary>
        /// <param name="startIndex">The startindex.</param>
        /// <param name="blockCount">The amount of data blocks.</param>
        /// <param name="answerSize"></param>
        /// <returns>The data in an array or null if the communication failed.</returns>
        protected byte[] GetEepromData(int startIndex, int blockCount, int answerSize, int timeout)
        {
            // Unlike TryGetEepromData, a partial read is rejected here, so callers get either
            // every block or null.
            int eepromLength = blockCount * MCBAProtocol.MCBA_BYTES_PER_BLOCK;
            byte[] eepromData = this.TryGetEepromData(startIndex, blockCount, answerSize, timeout);

            if (null != eepromData && eepromData.Length != eepromLength)
            {
                eepromData = null;
            }

            return eepromData;
        }

        /// <summary>
        /// Try to get the eepromdata from the boilers eeprom.
        /// </summary>
        /// <param name="startIndex">The startindex.</param>
        /// <param name="blockCount">The amount of data blocks.</param>
        /// <param name="answerSize"></param>
        /// <returns>The data in an array or null if no data is available.</returns>
        private byte[] TryGetEepromData(int startIndex, int blockCount, int answerSize, int timeout)
        {
            int eepromLength = blockCount * MCBAProtocol.MCBA_BYTES_PER_BLOCK;

            byte[] eepromData = new byte[eepromLength];

            int adress = 0;
            for (adress = 0; adress < blockCount; adress++)
            {
                Message readBlockMessage = this.mcbaMessageFactory.CreateReadBlockMessage(
                    startIndex + (adress * MCBAProtocol.MCBA_BYTES_PER_BLOCK), MCBAProtocol.MCBA_BYTES_PER_BLOCK);
                // CreateReadBlockMessage already set the checksum, so recalculating here gives the
                // same byte.
                this.messageFactory.SetMessageCrc(readBlockMessage);

                Message answerFrame = this.SendAndRecieveMessage(readBlockMessage, timeout, answerSize);

                if ((null == answerFrame) || !answerFrame.IsAcknowledged())
                {
                    break;
                }

                int index = adress * MCBAProtocol.MCBA_BYTES_PER_BLOCK;
                // The answer payload starts at frame offset 2.
                Array.Copy(answerFrame.Content, 2, eepromData, index, MCBAProtocol.MCBA_BYTES_PER_BLOCK);
            }

            // Stopping after some blocks returns only the blocks read. Stopping on the first block
            // returns null. A block count of 0 returns an empty array.
            if ((adress < blockCount) && (adress > 0))
            {
                int byteLength = adress * MCBAProtocol.MCBA_BYTES_PER_BLOCK;
                byte[] newData = new byte[byteLength];
                Array.Copy(eepromData, newData, byteLength);

                eepromData = newData;
            }
            else if ((adress == 0) && (eepromLength != 0))
            {
                eepromData = null;
            }

            return eepromData;
        }

        /// <summary>
        /// Gets boiler status.
        /// </summary>
        /// <returns>Boiler status if available otherwise null.</returns>
        protected byte? GetBoilerStatus()
        {
            byte? status = null;

            byte[] identificationData = this.GetIdentificationData();
            if (null != identificationData)
            {
                status = identificationData[0];
            }

            return status;
        }

        /// <summary>
        /// Gets the boileridentifier.
        /// </summary>
        /// <returns>The boiler identifier.</returns>
        protected override IBoilerIdentifier GetBoilerIdentifierImpl()
        {
            IBoilerIdentifier boilerIdentifier = null;

            DataModel identificationDataModel = this.GetIdentificationModel(DeviceIdentifier.PSU);

            if (null != identificationDataModel)
            {
                byte[] identificationData = identificationDataModel.GetData((long)DeviceIdentifier.PSU.Address);

                // Identification bytes 2 and 3 are passed on together with the fixed values 3 and
                // 11.
                boilerIdentifier = this.boilerIdentifierBuilder.CreateBoilerIdentifier(identificationDataModel,
                                                                                       3,
                                                                                       11,
                                                                                       identificationData[2],
                                                                                       identificationData[3]);
            }

            return boilerIdentifier;
        }

        #endregion

        #endregion

        #region DataSender methods


        /// <summary>
        /// Sends the datamodel.
        /// </summary>
        /// <param name="dataModel">The datamodel to be sended.</param>
        protected override void SetDataModelImpl(DataModel dataModel)
        {
            switch (dataModel.ModelIdentifier.DataType)
            {
                case DataType.PARAMETER:
                    this.SetParameterModel(dataModel);
                    break;

                case DataType.FAILURE:
                    this.SetFailureModel();
                    break;

                case DataType.ERROR:
                    this.SetErrorModel();
                    break;

                case DataType.EEPROM:
                    this.SetEepromModel(dataModel.ModelIdentifier as EepromModelIdentifier, dataModel);
                    break;
            }

        }

        /// <summary>
        /// Checks the answer to a question.
        /// Always true is returned.
        /// </summary>
        /// <param name="questionMessage">The question message.</param>
        /// <param name="answerMessage">The answer message.</param>
        /// <returns>Always true.</returns>
        protected override bool CheckMessageImpl(Message questionMessage, Message answerMessage)
        {
            return true;
        }


        /// <summary>
        /// Sends an EepromModel to the boiler.
        /// </summary>
        /// <param name="eepromModelIdentifier">The identifier holding the startindex to send the data to.</param>
        /// <param name="dataModel">The model to get the data from.</param>
        private void SetEepromModel(EepromModelIdentifier eepromModelIdentifier, DataModel dataModel)
        {
            // The source row may start before startIndex. Its key is the start address it was read
            // from, so startIndex - key is the offset into it. For example, key 0x40 and
            // startIndex 0x48 copy from offset 8.
            int startIndex = eepromModelIdentifier.StartIndex;
            int length = eepromModelIdentifier.Length;

            byte[] data = new byte[length];

            // eepromModelIdentifier.StartIndex is defined when the datamodel is created.
            // The modelIdentifier provided by the datamodel always has a startIndex of 0
            // Use the modelIdentifier of the datamodel to copy the content into a new byte[].
            byte[] sourceData = dataModel.GetData(0);

            // The key of dataModel.TableRows is the index pair(0, TableRows[0]) - (Length, TableRows[Length]);
            // Within a send datamodel there is always only a single key in the TableRows.
            long key = dataModel.TableRows.Keys[0];


            Array.Copy(sourceData, startIndex - key, data, 0, length);

            this.SetEepromData(data, startIndex);
        }

        /// <summary>
        /// Sets the failuremodel.
        /// </summary>
        private void SetFailureModel()
        {
            byte[] identificationData = this.GetIdentificationData();

            if (null == identificationData)
            {
                throw new CommunicationException(String.Empty);
            }
            // Only the identification bytes are written back, not the extra data that a subclass adds.
            Array.Resize(ref identificationData, MCBAProtocol.BYTE_COUNT_IDENTIFICATION);

            //The definition of the failure amount is always 0. (according to the same configurationsoftware).
            identificationData[MCBAProtocol.IDENTIFICATION_FAILURE_COUNT_INDEX] = 0;
            this.SetEepromData(identificationData, MCBAProtocol.ADRESS_IDENTIFICATION);
        }

        /// <summary>
        /// Sends a parameterdata model.
        /// </summary>
        /// <param name="dataModel">The model to send containing the parameterdata.</param>
        private void SetParameterModel(DataModel dataModel)
        {
            // Parameters are written from address 0x40, which matches where they are read.
            this.SetEepromData(dataModel.GetData(0), MCBAProtocol.ADRESS_PARAMETERS);
        }

        /// <summary>
        /// Gets the identificationdata from the boiler.
        /// </summary>
        /// <returns>The eepromdata or null if communication failed.</returns>
        protected virtual byte[] GetIdentificationData()
        {
            byte[] eepromData = null;

            Message readIdentificationMessage = this.mcbaMessageFactory.CreateReadIdentificationMessage(DeviceIdentifier.PSU);

            // The 8-byte answer carries 5 identification bytes at offset 2.
            Message answerIdentification = this.SendAndRecieveMessage(readIdentificationMessage, 100, MCBAProtocol.MSG_SIZE_ANSWER_READ_VERSION);

            if (null != answerIdentification && answerIdentification.IsAcknowledged())
            {
                eepromData = new byte[MCBAProtocol.BYTE_COUNT_IDENTIFICATION];

                Array.Copy(answerIdentification.Content, 2, eepromData, 0, MCBAProtocol.BYTE_COUNT_IDENTIFICATION);
            }

            // For back to back communications a small delay is required.
            System.Threading.Thread.Sleep(20);

            return eepromData;
        }

        /// <summary>
        /// Sets the errordata.
        /// The default mcbaboiler does not have an errormodel.
        /// </summary>
        protected virtual void SetErrorModel()
        {
        }

        /// <summary>
        /// Writes eeprom data.
        /// </summary>
        /// <param name="data">The eepromdata</param>
        /// <param name="adress">The startadress.</param>
        protected void SetEepromData(byte[] data, int adress)
        {
            // For example, a length of 10 sends 4-byte block writes at offsets 0 and 4, then
            // single-byte writes for offsets 8 and 9.
            int i;
            // The default number of bytes that the bus message can contain = 4.
            for (i = 0; i + 3 < data.Length; i += 4)
            {
                Message writeBlockMessage = this.mcbaMessageFactory.CreateWriteBlockMessage(adress + i);
                writeBlockMessage.Content[4] = data[i];
                writeBlockMessage.Content[5] = data[i + 1];
                writeBlockMessage.Content[6] = data[i + 2];
                writeBlockMessage.Content[7] = data[i + 3];

                // Overwrite the belonging crc.
                this.mcbaMessageFactory.SetMessageCrc(writeBlockMessage);

                // Send the message to the boiler.
                Message answerMessage = this.SendAndRecieveMessage(writeBlockMessage, 200, MCBAProtocol.MSG_SIZE_ANSWER_WRITE_BYTE);

                if ((null == answerMessage) || !answerMessage.IsAcknowledged())
                {
                    // Because writing bytes could cause an eeprom write error,
                    // generate a retry mechanism on this location.
                    // Retry resend 3 times, with a 1.5s delay between the retry's.
                    // With the delay, the boiler has a chance to restart the
                    // EEPROM2 Interface if needed.
                    // Datasheet(B153/26): Response time = 200ms
                    // DevDataSheet(0100024077): Timeout time = 1.5s
                    for (int retryCount = 0; retryCount < 3 && (answerMessage == null || !answerMessage.IsAcknowledged()); retryCount++)
                    {
                        //1.5s delay
                        System.Threading.Thread.Sleep(1500);
                        // resend message and recheck:
                        answerMessage = this.SendAndRecieveMessage(writeBlockMessage, MCBAProtocol.TIMEOUT_WRITE_BYTE, MCBAProtocol.MSG_SIZE_ANSWER_WRITE_BYTE);
                    }

                    // throw exception if message has timedout after retrying.
                    if ((null == answerMessage) || !answerMessage.IsAcknowledged())
                    {
                        // A failed write stops the sequence, and GiveSigns is not sent, so earlier
                        // blocks stay written.
                        throw new CommunicationException(String.Empty);
                    }
                }
            }

            // At this point the remaining data is < 4.
            for (i = (data.Length - (data.Length % 4)); i < data.Length; i++)
            {
                Message writeByteMessage = this.mcbaMessageFactory.CreateWriteByteMessage(adress + i, data[i]);

                this.mcbaMessageFactory.SetMessageCrc(writeByteMessage);

                Message answeByteMessage = this.SendAndRecieveMessage(writeByteMessage, 200, MCBAProtocol.MSG_SIZE_ANSWER_WRITE_BYTE);

                if ((null == answeByteMessage) || !answeByteMessage.IsAcknowledged())
                {
                    throw new CommunicationException(String.Empty);
                }
            }

            // After all writes, the boiler must acknowledge a give-signs message. Otherwise a
            // lockout exception follows.
            this.GiveSigns();
        }

        /// <summary>
        /// Sends givesign messages to the boiler.
        /// </summary>
        protected void GiveSigns()
        {
            bool isAnswerOk = false;

            // The first acknowledged message ends the loop. If both message 0 and message 1 fail,
            // the method throws.
            for (int i = 0; i < 2; i++)
            {
                isAnswerOk = false;
                Message giveSignsMessage = this.mcbaMessageFactory.CreateGiveSignsMessage(i);
                Message answerMessage = this.SendAndRecieveMessage(giveSignsMessage, MCBAProtocol.TIMEOUT_GIVESIGNS, MCBAProtocol.MSG_SIZE_ANSWER_GIVE_SIGNS);

                if (null != answerMessage && answerMessage.IsAcknowledged())
                {
                    isAnswerOk = true;
                    break;
                }
            }

            if (!isAnswerOk)
            {
                throw new BoilerInLockoutException();
            }
        }

        /// <summary>
        /// Sends a question message and receives a answer message.
        /// </summary>
        /// <param name="questionMessage">Message to send</param>
        /// <param name="timeout">Time to wait for the answer message</param>
        /// <param name="expectedLength">The length of the expected message</param>
        /// <returns>Message if received in time, otherwise null</returns>
        protected Message SendAndRecieveMessage(Message questionMessage, int timeout, int expectedLength)
        {
            // A new sender and receiver are created for every exchange. The receiver validates
            // frames with this factory's checksum.
            MCBASender sender = new MCBASender(questionMessage, timeout);
            MCBAReceiver receiver = new MCBAReceiver(0, timeout, (byte)expectedLength, mcbaMessageFactory);
            
            return SendAndRecieve(sender, receiver);
        }
        #endregion
    }
}
