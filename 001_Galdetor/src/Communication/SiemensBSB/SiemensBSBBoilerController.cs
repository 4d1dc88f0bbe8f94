/*
 * Drives a boiler over a point-to-point link through a native wrapper DLL, turning the base
 * controller's model requests into datapoint reads and writes. Native calls go through Connect,
 * SendMessage and ReceiveMessage, which hold one lock. SendAndReceiveMessage adds retries, answer
 * checking and connection-state updates on top of them. GetBoilerIdentifierImpl must run first,
 * because it loads the datapoint configuration that every later read, write and answer check uses.
 * Samples arrive in one of two ways: when the configuration lists no sample datapoints, pushed
 * trend-block messages fill a fixed 58-byte cache; otherwise a rotating queue of datapoints is
 * polled into a cache laid out from the configuration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

using Galdetor.Data;
using Galdetor.Model;
using Galdetor.Framework;
using Galdetor.Service;
using Galdetor.Xml.Elements;
using Galdetor.Configuration;
using Galdetor.IO;

namespace Galdetor.Communication.SiemensBSB
{
    public class SiemensBSBBoilerController : BoilerController, IPropertyListener
    {
        /// <summary>
        /// Milliseconds kept back from the application's sample time when polling sample
        /// datapoints, so a round of polling ends before the next sample is due.
        /// </summary>
        public const int SAMPLE_DATAPOINT_INTERVAL = 300;

        private PropertyService propertyService;

        /// <summary>
        /// Serializes the native connect, disconnect, write and read calls. Each helper takes the
        /// lock only for its own call, so a send followed by a receive is two separate critical
        /// sections.
        /// </summary>
        private object mutex = new object();

        private SiemensBSBMessageFactory siemensBSBMessageFactory;

        /// <summary>
        /// Starts at 58 bytes, which is the event-driven layout: three 17-byte blocks at offsets 0,
        /// 17 and 34, then bytes 51 to 57. LoadConfigurationFile resizes it when sample datapoints
        /// are configured.
        /// </summary>
        private Byte[] samplesCache = new Byte[58];

        private string portName;

        /// <summary>
        /// Stays empty until a configuration with sample datapoints is loaded. It is rotated rather
        /// than drained, so each polling call resumes where the previous one stopped.
        /// </summary>
        private Queue<SiemensBSBDatapointElement> sampleQueue = new Queue<SiemensBSBDatapointElement>();

        private bool IsSamplingEventDriven
        {
            get
            {
                // Being empty is what selects push-based sampling through trend blocks over
                // polling each datapoint.
                return sampleQueue.Count == 0;
            }
        }

        /// <summary>
        /// Byte offset of each sampled datapoint inside samplesCache, filled in configuration order
        /// by LoadConfigurationFile.
        /// </summary>
        private Dictionary<SiemensBSBDatapointElement, int> sampleDatapointIndexMapping = new Dictionary<SiemensBSBDatapointElement, int>();        

        /// <summary>
        /// Set to the construction time, then refreshed after every successful enable.
        /// EnableTrendingBlocks re-sends the enable messages once this is more than two hours old.
        /// </summary>
        private DateTime timeTrendingBlocksEnabled = DateTime.Now;
        
        /// <summary>
        /// A separate lock, so the flag can be read from the property listener without waiting on
        /// the communication mutex.
        /// </summary>
        private Object mutexIsTrendingBlocksEnabled = new Object();

        private bool isTrendingBlocksEnabled;

        public bool TrendingBlocksEnabled
        {
            get
            {
                lock (mutexIsTrendingBlocksEnabled)
                {
                    return isTrendingBlocksEnabled;
                }
            }

            set
            {
                lock (mutexIsTrendingBlocksEnabled)
                {
                    isTrendingBlocksEnabled = value;
                }
            }
        }

        /// <summary>
        /// The code treats a zero return from the wrapper's connect, disconnect, read and write
        /// calls as success. For WrapperIsConnected it treats zero as connected.
        /// </summary>
        [DllImport("OCI700.dll")]
        private static extern int WrapperConnect(long eMedium);

        [DllImport("OCI700.dll")]
        private static extern int WrapperIsConnected(long eMedium);

        [DllImport("OCI700.dll")]
        private static extern int WrapperDisconnect(long eMedium);

        /// <summary>
        /// The wrapper fills data and writes the received byte count into length. ReceiveMessage
        /// passes a 255-byte buffer and a 100 ms timeout for each call.
        /// </summary>
        [DllImport("OCI700.dll")]
        private static extern int WrapperRead([MarshalAs(UnmanagedType.LPStr)] StringBuilder msgcode, byte[] data, ref UIntPtr length, UInt32 timeout_ms, int medium);

        [DllImport("OCI700.dll")]
        private static extern int WrapperWrite(byte msgcode, byte[] data, uint length, int medium);

        [DllImport("OCI700.dll")]
        private static extern void WrapperCleanUp();

        /// <summary>
        /// The base class receives the message factory, and the constructor then keeps a typed
        /// reference to it for the create methods that only the derived factory offers.
        /// </summary>
        public SiemensBSBBoilerController(BoilerIdentifierBuilder boilerIdentifierBuilder, string portName):
            base(new SiemensBSBMessageFactory(), boilerIdentifierBuilder)
        {
            this.propertyService = ApplicationExpert.Instance.PropertyService;
            this.siemensBSBMessageFactory = messageFactory as SiemensBSBMessageFactory;

            this.portName = portName;
        }

        public void OnPropertyEvent(Property property, object propertyArguments)
        {
            // When the sampling source property switches to the event source while connected,
            // trend blocks are turned off. The next event-driven sample read turns them back on
            // through EnableTrendingBlocks.
            if (Property.SAMPLING_SOURCE_EVENT == property)
            {
                if (((DataSource)propertyArguments).Equals(DataSource.OCI700_EVENT) && (Connection.State == ConnectionState.CONNECTED))
                {
                    DisableTrendingBlocks();
                }
            }
        }

        protected override bool OpenImpl()
        {
            // Only this exact port name is accepted. Any other name fails the open without
            // touching the native library.
            if (!portName.Equals("OCI700/LPB"))
            {
                return false;
            }

            try
            {
                // A connect failure is logged and reported as a failed open rather than passed to
                // the caller.
                Connect();
            }
            catch (CommunicationException ce)
            {
                ApplicationExpert.Instance.Logger.Error(ce.Message);
                return false;
            }

            // Called only after a successful connect.
            WrapperCleanUp();
            return true;
        }

        private string configurationFileName;

        private SiemensBSBConfigurationFile configurationFile;

        /// <exception cref="ConfigurationException" />
        private void LoadConfigurationFile(IBoilerIdentifier newBoilerIdentifier)
        {
            // already loaded
            if (!string.IsNullOrEmpty(configurationFileName) && (configurationFileName == newBoilerIdentifier.BoilerType.FileName))
            {
                return;
            }

            // none found
            if (string.IsNullOrEmpty(newBoilerIdentifier.BoilerType.FileName))
            {
                throw new ConfigurationException(string.Format("Cannot determine datapoints filename for this boiler: {0}", newBoilerIdentifier.BoilerType.Description));
            }

            configurationFileName = newBoilerIdentifier.BoilerType.FileName;
            FileManager fileManager = (FileManager)ApplicationExpert.Instance.FileManager;
            // The datapoint file is named after the boiler configuration name with
            // "_datapoints.xml" appended, not after the BoilerType.FileName checked above.
            configurationFile = fileManager.LoadSiemensBSBConfigurationFile(newBoilerIdentifier.GetBoilerConfigurationFileName() + "_datapoints.xml");

            List<SiemensBSBDatapointElement> samples = configurationFile.GetSamples();
            if (samples.Count > 0)
            {
                UInt32 cacheSize = 0;
                // Gives each sample datapoint the next free offset. For example, types of sizes 2
                // and 1 followed by an LBLOCK of length 5 get offsets 0, 2 and 3, and the cache
                // becomes 8 bytes.
                foreach (var datapoint in samples)
                {
                    sampleDatapointIndexMapping.Add(datapoint, (int) cacheSize);
                    cacheSize += (datapoint.DataType != "LBLOCK") ? SiemensBSBProtocol.GetDataTypeSize(datapoint.DataType) : datapoint.Length;
                }

                samplesCache = new Byte[cacheSize];
            }
            else
            {
                // With no sample datapoints the cache goes back to the fixed event-driven layout,
                // and the empty queue below switches sampling to trend blocks.
                samplesCache = new Byte[58];
            }

            sampleQueue = new Queue<SiemensBSBDatapointElement>(samples);
        }

        protected override void CloseImpl()
        {
            // Runs while the link is still open, so the disable messages are written before the
            // disconnect.
            DisableTrendingBlocks();
            Disconnect();

            UpdateConnection(ConnectionState.NOT_CONNECTED, portName);
        }

        /// <exception cref="ArgumentException" />
        protected override DataModel GetDataModelImpl(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
        {
            if (DeviceIdentifier.PSU != deviceIdentifier)        // Because Siemens BSB protocol is point-to-point, device is always the PSU.
            {
                throw new ArgumentException(string.Format("Cannot get {0} from device {1}.", modelIdentifier.Name, deviceIdentifier.DeviceType.ToString()));
            }
            ApplicationExpert.Instance.Logger.Debug(string.Format("SiemensBSBBoilerController.GetDataModel({0}, {1})", modelIdentifier.Name, deviceIdentifier.DeviceType));

            // Each branch reads from the device on demand. A null result means that read failed,
            // or, for SET_OF_PARAMETER, that this controller offers no such model.
            DataModel dataModel = null;
            switch (modelIdentifier.DataType)
            {
                case DataType.PARAMETER:
                    dataModel = GetParameterModel();
                    break;

                case DataType.SAMPLE:
                    dataModel = GetSampleModel();
                    break;

                case DataType.IDENTIFICATION:
                    dataModel = GetIdentificationModel();
                    break;

                case DataType.COUNTER:
                    dataModel = GetCounterModel();
                    break;

                case DataType.ERROR:
                    dataModel = GetErrorOrFailureModel(ModelIdentifier.ERROR);
                    break;

                case DataType.FAILURE:
                    dataModel = GetErrorOrFailureModel(ModelIdentifier.FAILURE);
                    break;

                case DataType.SET_OF_PARAMETER:
                    dataModel = null;
                    break;

                default:
                    throw new ArgumentException("Retrieve Model by Invalid modelIdentifier");
            }

            return dataModel;
        }

        protected override IBoilerIdentifier GetBoilerIdentifierImpl()
        {
            IBoilerIdentifier boilerIdentifier = null;

            // An identifier is only built when the identification request gets a valid answer.
            // Otherwise null is returned and no configuration is loaded.
            DataModel identifierModel = GetIdentifierModel();
            if (identifierModel != null)
            {
                Byte[] identifierData = identifierModel.GetData((long)DeviceIdentifier.PSU.Address);
                // Device version and parameter type are both extracted from the identification
                // bytes with the same 0x04 argument that is passed to CreateIdentifierModel below.
                UInt32 boilerVersion = DeviceIdentifier.GetDeviceVersion(DeviceType.PSU, 0x04, identifierData);
                UInt16 parameterType = DeviceIdentifier.GetParameterType(DeviceType.PSU, 0x04, identifierData);

                boilerIdentifier = boilerIdentifierBuilder.CreateBoilerIdentifier(identifierModel, (byte)0x04, 11, boilerVersion, parameterType);
                // Loading the configuration here is what makes the parameter, sample, counter and
                // error reads, and the answer check, usable afterwards.
                LoadConfigurationFile(boilerIdentifier);
            }

            return boilerIdentifier;
        }

        protected override void SetDataModelImpl(DataModel dataModel)
        {
            // Only parameter writes and error/failure resets reach the device. Any other model
            // type is accepted and ignored.
            switch (dataModel.ModelIdentifier.DataType)
            {
                case DataType.PARAMETER:
                    SetParameterModel(dataModel);
                    break;
                case DataType.ERROR:
                case DataType.FAILURE:
                    ResetErrorsAndFailures();
                    break;
                default:
                    //nathing to do
                    break;
            }
        }

        /// <returns>Returns false on null</returns>
        protected override bool CheckMessageImpl(Message questionMessage, Message answerMessage)
        {
            if (questionMessage != null && answerMessage != null)
            {
                var question = questionMessage as SiemensBSBMessage;
                var answer = answerMessage as SiemensBSBMessage;
                // For object number 100 only the object numbers are compared. This is the object
                // the identification request uses here, since no configuration is loaded yet when
                // it is sent.
                if (question.ObjectNumber == 100)
                {
                    return answer.ObjectNumber == question.ObjectNumber;
                }
                if (answer.ObjectNumber != question.ObjectNumber)
                {
                    return false;
                }

                // Every other answer needs the loaded configuration to know the expected length,
                // so an answer that arrives before GetBoilerIdentifierImpl has run is always
                // rejected.
                if (configurationFile == null)
                {
                    return false;
                }
                String datatype = configurationFile.GetDatatype(answer.ObjectNumber);
                if (datatype == null)
                {
                    return false;
                }
                uint desiredContentSize = 0;
                if (datatype != "LBLOCK")
                {
                    desiredContentSize = SiemensBSBProtocol.GetDataTypeSize(datatype);
                }
                else
                {
                    desiredContentSize = configurationFile.GetLength(answer.ObjectNumber);
                }
                byte[] desiredContent = answerMessage.GetData();
                if (desiredContent == null)
                {
                    return false;
                }
                // The payload carries one leading byte before the value. For a 2-byte datatype the
                // answer data must therefore be exactly 3 bytes long, and any other length rejects
                // it.
                return ((desiredContent.Length == desiredContentSize + 1));
            }
            return false;
        }

        private void Connect()
        {
            lock (mutex)
            {
                // Does nothing when already connected, so callers can invoke it before every
                // exchange.
                if (WrapperIsConnected((long)RS_232_INTERFACE.OCI700) != 0)
                {
                    int ret = WrapperConnect((long)RS_232_INTERFACE.OCI700);
                    if (ret == 0)
                    {
                        // The connection is confirmed with a second status query after a zero
                        // return from connect. Only then is the listener for sampling-source
                        // changes registered.
                        if (WrapperIsConnected((long)RS_232_INTERFACE.OCI700) == 0)
                        {
                            propertyService.RegisterPropertyListener(this, Property.SAMPLING_SOURCE_EVENT);
                        }
                        else
                        {
                            // A failed connect marks the connection as failed unless it is already
                            // NOT_CONNECTED, and then throws to the caller.
                            if (!Connection.State.Equals(ConnectionState.NOT_CONNECTED))
                            {
                                UpdateConnection(ConnectionState.FAILED, portName);
                            }
                            throw new CommunicationException("Not connected to Siemens OCI700");
                        }
                    }
                    else
                    {
                        if (!Connection.State.Equals(ConnectionState.NOT_CONNECTED))
                        {
                            UpdateConnection(ConnectionState.FAILED, portName);
                        }
                        throw new CommunicationException("Failed connecting to Siemens OCI700");
                    }
                }
            }
        }

        private void Disconnect()
        {
            lock (mutex)
            {
                // Only unregisters the listener when the wrapper reports an open connection, which
                // is the same state in which Connect registered it.
                if (WrapperIsConnected((long)RS_232_INTERFACE.OCI700) == 0)
                {
                    WrapperDisconnect((long)RS_232_INTERFACE.OCI700);
                    propertyService.UnregisterPropertyListener(this, Property.SAMPLING_SOURCE_EVENT);
                }
            }
        }

        /// <exception cref="CommunicationException" />
        private void SendMessage(Message message)
        {
            lock (mutex)
            {
                // Always passes message code 0 and the message's full content to the native write.
                int ret = WrapperWrite(0, message.Content, (uint)message.MessageLength, (int)RS_232_INTERFACE.OCI700);
                if (ret != 0)
                {
                    throw new CommunicationException("Failed writing data");
                }
            }
        }

        /// <exception cref="CommunicationException" />
        private Message ReceiveMessage(SiemensBSBProtocol.READ_TIMEOUT_MS receiveTimeout)
        {
            lock (mutex)
            {
                Message receivedMessage = null;

                // Keeps polling in 100 ms native reads until a message arrives or the timeout
                // passes. A read returning zero bytes is not an error and simply polls again.
                DateTime endTime = DateTime.Now;
                endTime = endTime.AddMilliseconds((int) receiveTimeout);

                while ((receivedMessage == null) && (endTime > DateTime.Now))
                {
                    StringBuilder msgcode = new StringBuilder("");
                    msgcode.Capacity = 1;
                    UIntPtr length = new UIntPtr();
                    Byte[] buffer = new byte[255];
                    // Any non-zero return ends the wait at once with an exception, even if time
                    // remains.
                    int ret = WrapperRead(msgcode, buffer, ref length, 100, (int)RS_232_INTERFACE.OCI700);
                    if (ret == 0)
                    {
                        if (length.ToUInt32() != 0)
                        {
                            Byte[] content = null;

                            content = new byte[length.ToUInt32()];
                            // Only the reported number of bytes is copied out of the 255-byte
                            // buffer before it is parsed into an answer message.
                            Array.Copy(buffer, 0, content, 0, length.ToUInt32());

                            receivedMessage = messageFactory.CreateAnswerMessage(content);
                        }
                    }
                    else
                    {
                        throw new CommunicationException("Failed reading data");
                    }
                }

                return receivedMessage;
            }
        }

        private Message SendAndReceiveMessage(Message questionMessage_, SiemensBSBProtocol.READ_TIMEOUT_MS receiveTimeout)
        {
            SiemensBSBMessage answerMessage = null;
            SiemensBSBMessage questionMessage = questionMessage_ as SiemensBSBMessage;

            bool validAnswer = false;
            try
            {
                // Up to two rounds. Each round reconnects, sends the question again and waits the
                // full timeout for a matching answer.
                for (int retry = 0; retry < 2; retry++)
                {
                    Connect();

                    ApplicationExpert.Instance.Logger.Debug(string.Format("Sent request ObjectNr={0}, Bytes={1}, Length={2}.", questionMessage.ObjectNumber, Utils.ToString(questionMessage.Content), questionMessage.Length));
                    SendMessage(questionMessage);

                    DateTime endTime = DateTime.Now;
                    endTime = endTime.AddMilliseconds((int) receiveTimeout);

                    // Answers that fail CheckMessageImpl are logged and discarded, and reading
                    // continues inside the same time window. This skips unrelated traffic on the
                    // link.
                    while ((answerMessage == null) && (endTime > DateTime.Now))
                    {
                        answerMessage = ReceiveMessage(receiveTimeout) as SiemensBSBMessage;
                        validAnswer = CheckMessageImpl(questionMessage, answerMessage);

                        if (answerMessage != null)
                        {
                            ApplicationExpert.Instance.Logger.Debug(string.Format("Received response ObjectNr={0}, Bytes={1}, Length={2} IsValid={3}.", 
                                ((SiemensBSBMessage)answerMessage).ObjectNumber, Utils.ToString(answerMessage.Content), answerMessage.Length, validAnswer));
                        }
                        else
                        {
                            ApplicationExpert.Instance.Logger.Debug(string.Format("No response."));
                        }

                        if (!validAnswer)
                        {
                            answerMessage = null;
                        }
                    }

                    if (validAnswer)
                    {
                        break;
                    }
                }
            }
            catch (CommunicationException ce)
            {
                ApplicationExpert.Instance.Logger.Error(ce.Message);
            }

            // The connection state follows the result: no answer gives NOT_CONNECTED and a valid
            // answer gives CONNECTED.
            if (answerMessage == null)
            {
                UpdateConnection(ConnectionState.NOT_CONNECTED, portName);
            }
            else if (!validAnswer)
            {
                UpdateConnection(ConnectionState.FAILED, portName);
            }
            else
            {
                UpdateConnection(ConnectionState.CONNECTED, portName);
            }

            return answerMessage;
        }

        private Byte[] SendAndReceiveDatapoint(SiemensBSBDatapointElement datapoint, SiemensBSBProtocol.READ_TIMEOUT_MS timeout)
        {
            Byte[] data = null;
            Message question = siemensBSBMessageFactory.CreateReadDatapointMessage(datapoint);
            Message answer = SendAndReceiveMessage(question, timeout);

            // Gives the size of the value to return: the datatype's size, or the configured length
            // for LBLOCK.
            UInt32 contentElementSize = 0;
            UInt32 contentStart = 1;
            if (datapoint.DataType != "LBLOCK")
            {
                contentElementSize = SiemensBSBProtocol.GetDataTypeSize(datapoint.DataType);
                contentStart = 1;
            }
            else
            {
                contentElementSize = datapoint.Length;
            }

            // Null is returned when no valid answer came back or the answer has no data. Callers
            // treat that as a failed read.
            if (answer != null)
            {
                Byte[] content = answer.GetData();
                if (content != null)
                {
                    data = new byte[contentElementSize];
                    // The copy starts at index 1 and skips the leading byte for every type,
                    // including LBLOCK.
                    Array.Copy(content, contentStart, data, 0, contentElementSize);
                }
            }

            return data;
        }

        private byte[] CreateBuffer(List<SiemensBSBDatapointElement> datapoints)
        {
            // The buffer has to reach the end of the furthest datapoint, counting one extra byte.
            // For example, datapoints at byte 0 with size 2 and at byte 4 with size 4 give max(3,
            // 9) = 9 bytes.
            uint bufferSize = 0;
            foreach (var datapoint in datapoints)
            {
                uint contentElementSize = 0;
                if (datapoint.DataType != "LBLOCK")
                {
                    contentElementSize = SiemensBSBProtocol.GetDataTypeSize(datapoint.DataType);
                }
                else
                {
                    contentElementSize = datapoint.Length;
                }

                uint requiredSize = 1 + datapoint.Byte + contentElementSize;

                bufferSize = (bufferSize > requiredSize) ? bufferSize : requiredSize;
            }

            return new byte[bufferSize];
        }

        private Byte[] SendAndReceiveDatapoint(List<SiemensBSBDatapointElement> datapoints, SiemensBSBProtocol.READ_TIMEOUT_MS timeout)
        {
            byte[] data = CreateBuffer(datapoints);
            // Reads one datapoint at a time and places each value at its configured byte offset.
            // Bytes that no datapoint covers stay zero.
            foreach (var datapoint in datapoints)
            {
                byte[] tmpData = SendAndReceiveDatapoint(datapoint, timeout);
                if (tmpData == null)
                {
                    // A single failed datapoint throws away the whole result, so callers get
                    // either a complete buffer or null.
                    return null;
                }
                Array.Copy(tmpData, 0, data, datapoint.Byte, tmpData.Length);
            }
            return data;
        }

        private void EnableTrendingBlocks()
        {
            // Sends the enable messages in event mode when the blocks are not yet on. The two-hour
            // check re-sends them whatever the mode or flag.
            if ((IsSamplingEventDriven && !TrendingBlocksEnabled) || timeTrendingBlocksEnabled.AddHours(2.0) < DateTime.Now)
            {
                UInt16[] trendingBlocks = { 9911, 9912, 9915 };
                try
                {
                    for (int i = 0; i < trendingBlocks.Length; i++)
                    {
                        Message enableMessage = siemensBSBMessageFactory.CreateEnableTrendBlockMessage(trendingBlocks[i]);

                        SendMessage(enableMessage);
                    }

                    // The timestamp and flag are only updated once all three messages are written.
                    // A write error leaves both unchanged, so the next call tries again.
                    timeTrendingBlocksEnabled = DateTime.Now;
                    TrendingBlocksEnabled = true;
                }
                catch (CommunicationException ce)
                {
                    ApplicationExpert.Instance.Logger.Error(ce.Message);
                }
            }
        }

        private void DisableTrendingBlocks()
        {
            // The flag is cleared before sending, so it reads false even when the disable messages
            // fail to go out.
            if (TrendingBlocksEnabled)
            {
                TrendingBlocksEnabled = false;

                UInt16[] trendingBlocks = { 9911, 9912, 9915 };
                try
                {
                    for (int i = 0; i < trendingBlocks.Length; i++)
                    {
                        Message enableMessage = siemensBSBMessageFactory.CreateDisableTrendBlockMessage(trendingBlocks[i]);

                        SendMessage(enableMessage);
                    }
                }
                catch (CommunicationException ce)
                {
                    ApplicationExpert.Instance.Logger.Error(ce.Message);
                }
            }
        }

        private DataModel GetParameterModel()
        {
            DataModel parameterModel = null;

            // Parameter values are placed in the buffer by each datapoint's Byte offset.
            List<SiemensBSBDatapointElement> parameters = configurationFile.GetParameters();
            Byte[] data = SendAndReceiveDatapoint(parameters, SiemensBSBProtocol.READ_TIMEOUT_MS.SAMPLE_DATAPOINT);
            if (data != null)
            {
                parameterModel = new DataModel(ModelIdentifier.PARAMETER, DeviceIdentifier.PSU);
                parameterModel.AddData(DeviceIdentifier.PSU.Address, data);
            }

            return parameterModel;
        }

        private DataModel GetSampleModel()
        {
            bool loadSuccess = false;
            // Mode is chosen by whether any sample datapoints were configured. Either way a model
            // is only built when at least one value was refreshed.
            if (IsSamplingEventDriven)
            {
                loadSuccess = GetAndCacheSampleByEventData();
            }
            else
            {
                loadSuccess = GetAndCacheSampleDataByDataPoints();
            }
            return loadSuccess ? CreateSampleModel() : null;
        }

        private bool GetAndCacheSampleDataByDataPoints()
        {
            bool loadSuccess = false;
            if (!IsSamplingEventDriven)
            {
                ApplicationModel applicationModel = ApplicationExpert.Instance.ModelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
                // The polling budget is the sample time minus SAMPLE_DATAPOINT_INTERVAL, but never
                // less than 10 ms. For example, a 1000 ms sample time gives 700 ms.
                DateTime readJobFinishTime = DateTime.Now.AddMilliseconds(Math.Max(applicationModel.SampleTimeMilliSeconds - SAMPLE_DATAPOINT_INTERVAL, 10));

                DateTime startTime = DateTime.Now;
                
                int numberOfCompletedDatapoints = 0;
                // Stops when the budget runs out, when every datapoint has been tried once in this
                // call, or when a read drops the connection.
                while ((DateTime.Now < readJobFinishTime) && sampleQueue.Count > numberOfCompletedDatapoints && Connection.State == ConnectionState.CONNECTED)
                {
                    // Moving the head to the tail before reading means the next call starts with
                    // the datapoint after the last one tried.
                    SiemensBSBDatapointElement nextDatapoint = sampleQueue.Dequeue();
                    sampleQueue.Enqueue(nextDatapoint);
                    int datapointCacheIndex = sampleDatapointIndexMapping[nextDatapoint];

                    byte[] datapointData = SendAndReceiveDatapoint(nextDatapoint, SiemensBSBProtocol.READ_TIMEOUT_MS.SAMPLE_DATAPOINT);
                    if (datapointData != null)
                    {
                        Buffer.BlockCopy(datapointData, 0, samplesCache, datapointCacheIndex, datapointData.Length);
                        // One successful datapoint is enough for the call to count as a success.
                        // Values that were not read keep their previous cache contents.
                        loadSuccess = true;
                    }
                    
                    ++numberOfCompletedDatapoints;
                }

                ApplicationExpert.Instance.Logger.Debug(string.Format("Broke out of Sampling rotation. Got {0} of {1} datapoints in {2}ms.", numberOfCompletedDatapoints, sampleQueue.Count, (int) (DateTime.Now - startTime).TotalMilliseconds));
                // After a lost connection the whole cache is zeroed, so stale values are not
                // reported as current.
                if (Connection.State != ConnectionState.CONNECTED)
                {
                    Array.Clear(samplesCache, 0, samplesCache.Length);
                }
            }
            return loadSuccess;
        }

        private bool GetAndCacheSampleByEventData()
        {
            bool loadSuccess = false;
            try
            {
                Connect();
                EnableTrendingBlocks();

                DateTime timeStart = DateTime.Now;
                // Waits up to 10 seconds for the first accepted trend-block message and stops as
                // soon as one block has updated the cache.
                DateTime timeEnd = timeStart.AddMilliseconds(10000);     // arbitary
                while (DateTime.Now < timeEnd)
                {
                    SiemensBSBMessage sampleMessage = ReceiveMessage(SiemensBSBProtocol.READ_TIMEOUT_MS.SAMPLE) as SiemensBSBMessage;
                    if (UpdateSampleCacheByEventMessage(sampleMessage))
                    {
                        loadSuccess = true;
                        break;
                    }
                }
            }
            catch (CommunicationException ce)
            {
                ApplicationExpert.Instance.Logger.Error(ce.Message);
                UpdateConnection(ConnectionState.FAILED, portName);
            }

            if (loadSuccess)
            {
                UpdateConnection(ConnectionState.CONNECTED, portName);
            }
            else
            {
                // Failure turns trend blocks off, clears the cache and marks the link as not
                // connected. The next call enables the blocks again.
                DisableTrendingBlocks();
                Array.Clear(samplesCache, 0, samplesCache.Length);
                UpdateConnection(ConnectionState.NOT_CONNECTED, portName);
            }

            return loadSuccess;
        }

        private DataModel CreateSampleModel()
        {
            DataModel sampleModel = new DataModel(ModelIdentifier.SAMPLE, DeviceIdentifier.PSU);

            // The model gets its own copy of the cache, stored under the current time as a
            // file-time key, so later cache updates do not change it.
            byte[] data = new Byte[samplesCache.Length];
            Array.Copy(samplesCache, 0, data, 0, samplesCache.Length);
            sampleModel.AddData(DateTime.Now.ToFileTime(), data);
            return sampleModel;
        }

        private DataModel GetIdentifierModel()
        {
            DataModel identifierModel = null;
            // Uses the single identification message through SendAndReceiveMessage rather than
            // configured datapoints, because the configuration is loaded from its result.
            Byte[] identificationData = GetIdentificationData();

            if (identificationData != null)
            {
                identifierModel = new DataModel(ModelIdentifier.IDENTIFICATION, DeviceIdentifier.PSU);
                identifierModel.AddData(DeviceIdentifier.PSU.Address, identificationData);
            }

            return identifierModel;
        }

        private DataModel GetIdentificationModel()
        {
            DataModel identificationModel = null;

            // Needs the loaded configuration, unlike GetIdentifierModel, and assembles the
            // configured identification datapoints by byte offset.
            List<SiemensBSBDatapointElement> identifications = configurationFile.GetIdentifications();
            Byte[] data = SendAndReceiveDatapoint(identifications, SiemensBSBProtocol.READ_TIMEOUT_MS.SAMPLE_DATAPOINT); 
            if (data != null)
            {
                identificationModel = new DataModel(ModelIdentifier.IDENTIFICATION, DeviceIdentifier.PSU);
                identificationModel.AddData(DeviceIdentifier.PSU.Address, data);
            }

            return identificationModel;
        }

        private Byte[] GetIdentificationData()
        {
            ApplicationExpert.Instance.Logger.Debug("Requesting IDENTIFICATION...");
            Byte[] identificationData = null;

            Message identificationMessage = siemensBSBMessageFactory.CreateIdentificationMessages();
            SiemensBSBMessage siemensBSBMessage = (SiemensBSBMessage)SendAndReceiveMessage(identificationMessage,
                SiemensBSBProtocol.READ_TIMEOUT_MS.SAMPLE_DATAPOINT);

            if (siemensBSBMessage != null)
            {
                identificationData = siemensBSBMessage.GetData();
            }

            ApplicationExpert.Instance.Logger.Debug(string.Format("IDENTIFICATION data={0}", Utils.ToString(identificationData)));

            return identificationData;
        }

        private DataModel GetCounterModel()
        {
            DataModel counterModel = null;

            // Counter values are placed in the buffer by each datapoint's Byte offset, like
            // parameters.
            List<SiemensBSBDatapointElement> counters = configurationFile.GetCounters();
            Byte[] data = SendAndReceiveDatapoint(counters, SiemensBSBProtocol.READ_TIMEOUT_MS.SAMPLE_DATAPOINT);
            if (data != null)
            {
                counterModel = new DataModel(ModelIdentifier.COUNTER, DeviceIdentifier.PSU);
                counterModel.AddData(DeviceIdentifier.PSU.Address, data);
            }

            return counterModel;
        }

        private DataModel GetErrorOrFailureModel(ModelIdentifier modelIdentifier)
        {
            DataModel errorOrFailureModel = new DataModel(modelIdentifier, DeviceIdentifier.PSU);
            // Only the ERROR and FAILURE identifiers produce a model. Any other identifier gives
            // null.
            if (!errorOrFailureModel.ModelIdentifier.EqualsName(ModelIdentifier.ERROR.Name) && !errorOrFailureModel.ModelIdentifier.EqualsName(ModelIdentifier.FAILURE.Name))
            {
                errorOrFailureModel = null;
            }
            else
            {
                // schleife
                List<SiemensBSBErrorElement> errors = configurationFile.GetErrors();
                foreach (SiemensBSBErrorElement error in errors)
                {
                    Byte[] errorData = SendAndReceiveDatapoint(error.Code, SiemensBSBProtocol.READ_TIMEOUT_MS.SAMPLE_DATAPOINT);
                    // A failed code read makes the whole model null, discarding entries collected
                    // so far.
                    if (errorData == null)
                    {
                        errorOrFailureModel = null;
                        break;
                    }

                    // The reversed bytes are zero-padded into 8 bytes and read with BitConverter
                    // in the machine's byte order. On a little-endian machine, received
                    // {0x00,0x00,0x01,0x02} becomes {0x02,0x01,0x00,0x00,...}, which reads as
                    // 0x0102 = 258. A code longer than 8 bytes does not fit this copy.
                    Byte[] errorDataHighToLowByte = new Byte[errorData.Length];
                    Array.Copy(errorData, 0, errorDataHighToLowByte, 0, errorData.Length);
                    Array.Reverse(errorDataHighToLowByte, 0, errorDataHighToLowByte.Length);

                    Byte[] errorCode = new Byte[8];
                    Array.Copy(errorDataHighToLowByte, 0, errorCode, 0, errorDataHighToLowByte.Length); // Note: 3 -> OEM; 0,1,2 -> Fehlercode
                    Int64 code = BitConverter.ToInt64(errorCode, 0);

                    // A zero code means there is no entry in this slot, and it is skipped.
                    if (code != 0)
                    {
                        // Whether a code counts as locking in the configuration decides which
                        // model it goes to: ERROR keeps non-locking codes and FAILURE keeps
                        // locking ones.
                        if ((modelIdentifier.Equals(ModelIdentifier.ERROR) && !configurationFile.IsConfiguredAsLocking(code))
                            || (modelIdentifier.Equals(ModelIdentifier.FAILURE) && configurationFile.IsConfiguredAsLocking(code)))
                        {
                            // Wichtig: Fehler muss dem angefragten Fehlertyp entsprechen!
                            // retrieve time of error occurence by error code -- dangerous until device sends valid error codes
                            Byte[] errorTime = SendAndReceiveDatapoint(error.Time, SiemensBSBProtocol.READ_TIMEOUT_MS.SAMPLE_DATAPOINT);

                            UInt32 contentElementSize = SiemensBSBProtocol.GetDataTypeSize(error.Time.DataType);
                            // The stored entry is the code bytes in received order followed by
                            // room for the time value. If the time read fails, those trailing
                            // bytes stay zero.
                            Array.Resize(ref errorData, errorData.Length + (int) contentElementSize);

                            if (errorTime != null)
                            {
                                Array.Copy(errorTime, 0, errorData, errorData.Length - contentElementSize, contentElementSize);
                            }
                        }
                        else
                        {
                            errorData = null;
                        }
                    }
                    else
                    {
                        errorData = null;
                    }

                    if (errorData != null)
                    {
                        // Entries get consecutive keys by adding one to the model's current data
                        // count.
                        errorOrFailureModel.AddData(errorOrFailureModel.DataCapacity + 1, errorData);
                    }
                }
            }
            return errorOrFailureModel;
        }

        private void ResetErrorsAndFailures()
        {
            ApplicationExpert.Instance.Logger.Debug("ResetErrorsAndFailures");

            // Only the FACTORY user level may reset. For any other level the call does nothing without
            // notice.
            if (ApplicationExpert.Instance.UserLevel == UserLevel.FACTORY)
            {
                Message errorResetMessage = siemensBSBMessageFactory.CreateResetErrorsAndFailuresMessage();
                try
                {
                    Connect();
                    // The reset is sent without waiting for an answer, and a failed write is only
                    // logged.
                    SendMessage(errorResetMessage);
                }
                catch (CommunicationException ce)
                {
                    ApplicationExpert.Instance.Logger.Error(ce.Message);
                }
            }
        }

        private void SetParameterModel(DataModel dataModel)
        {
            ApplicationExpert.Instance.Logger.Debug("SetParameterModel");
            try
            {
                Connect();
                // Values are taken from consecutive positions in the model's data under key 0, in
                // configuration order. For example, parameters of sizes 2 and 1 read from offsets
                // 0 and 2, not from each parameter's Byte offset as on the read side.
                int dataIndex = 0;
                List<SiemensBSBDatapointElement> parameters = configurationFile.GetParameters();
                foreach (SiemensBSBDatapointElement parameter in parameters)
                {
                    uint contentElementSize = 0;
                    uint contentStart = 0;
                    if (parameter.DataType != "LBLOCK")
                    {
                        contentElementSize = SiemensBSBProtocol.GetDataTypeSize(parameter.DataType);
                         // Non-LBLOCK writes carry the 0x01 byte set below in front of the value.
                         // For LBLOCK the value is copied from index 0, so it overwrites that
                         // byte.
                         contentStart = 1;
                    }
                    else
                    {
                        contentElementSize = parameter.Length;
                    }

                    byte[] newParameterData = new byte[contentElementSize + contentStart];
                    newParameterData[0] = 0x01;

                    Array.Copy(dataModel.GetData(0), dataIndex, newParameterData, contentStart, contentElementSize);

                    Message setMessage = siemensBSBMessageFactory.CreateWriteDatapointMessage(parameter, newParameterData);
                    // Each parameter is written as its own message with no answer check. The first
                    // failed write stops the rest and marks the link NOT_CONNECTED.
                    SendMessage(setMessage);

                    dataIndex += (int)contentElementSize;
                }
            }
            catch (CommunicationException ce)
            {
                ApplicationExpert.Instance.Logger.Error(ce.Message);
                UpdateConnection(ConnectionState.NOT_CONNECTED, portName);
            }
        }

        private bool UpdateSampleCacheByEventMessage(SiemensBSBMessage sampleMessage)
        {
            if (sampleMessage == null)
            {
                return false;
            }

            Byte[] data = null;
            uint offset = 0;
            // Each of the three accepted object numbers selects where its block lands in the
            // cache. Any other number leaves data null, and the message is ignored.
            switch (sampleMessage.ObjectNumber)
            {
                // DEVICE_VALUES
                case 9901:
                    {
                        ApplicationExpert.Instance.Logger.Debug("Received SAMPLE data from trending block 1. ObjectNumber=" + sampleMessage.ObjectNumber);
                        offset = 0;
                        data = sampleMessage.GetData();
                        break;
                    }

                // PRESSURE_POWER_SPEED_ETC
                case 9902:
                    {
                        ApplicationExpert.Instance.Logger.Debug("Received SAMPLE data from trending block 2. ObjectNumber=" + sampleMessage.ObjectNumber);
                        offset = 17;
                        data = sampleMessage.GetData();
                        break;
                    }

                // TEMPERATURES
                case 9905:
                    {
                        ApplicationExpert.Instance.Logger.Debug("Received SAMPLE data from trending block 3. ObjectNumber=" + sampleMessage.ObjectNumber);
                        offset = 34;
                        data = sampleMessage.GetData();
                        break;
                    }

                default:
                    {
                        ApplicationExpert.Instance.Logger.Info("Ignored SiemensBSBMessage, because it is not a SAMPLE message. ObjectNumber=" + sampleMessage.ObjectNumber);
                        break;
                    }
            }

            // Messages shorter than 17 bytes are rejected without changing the cache.
            if (data != null && data.Length >= 17)
            {
                Buffer.BlockCopy(data, 0, samplesCache, (int) offset, 17); // in allen BLOCK# Meldungen in C8 ist der Datenschlock enthalten

                // Every block also writes its bytes 0-1, 2-3 and 15-16 to cache bytes 51-56, so
                // the last block received decides these values.
                Buffer.BlockCopy(data, 0, samplesCache, 51, 2);
                Buffer.BlockCopy(data, 2, samplesCache, 53, 2);
                Buffer.BlockCopy(data, 15, samplesCache, 55, 2);

                Byte timeSummer = 0x00;
                Byte status = 0;
                timeSummer = 6;  // ohne "Sommerzeit", Zeitsynchr. & Brennerstart mit zusätzl.Modul

                // Cache byte 57 keeps bits 1 and 2 of the block's last byte, shifted down by one.
                // For example, 0x07 is masked to 0x06 and becomes 0x03.
                status = BitConverter.GetBytes(data[16] & timeSummer)[0];
                status = BitConverter.GetBytes(status >> 1)[0];
                samplesCache[57] = status;

                return true;
            }

            return false;
        }
    }
}
