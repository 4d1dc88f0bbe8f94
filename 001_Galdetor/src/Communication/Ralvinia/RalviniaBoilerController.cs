using System;
using System.Collections.Generic;

using Galdetor.Framework;
using Galdetor.Data;
using Galdetor.Model;
using Galdetor.IO;
using Galdetor.Configuration;

namespace Galdetor.Communication.Ralvinia
{
    /// <summary>
    /// Implements and extends the abstract class <i>BoilerController</i>, to comply to the Ralvinia protocol. This class is 
    /// obliged to set the type of boiler it is going to communicate with. The controller is setup when a connection and a 
    /// reply to the boiler identifier question is verified. 
    /// </summary>
    public class RalviniaBoilerController : BoilerController
    {
        private RalviniaMessageFactory ralviniaMessageFactory;
        private RalviniaConfigurationFile ralviniaConfigurationFile;

        /// <summary>
        /// Sets type of message in right class (RalviniaMessageFactory).
        /// </summary>
        /// <param name="boilerIdentifierBuilder"></param>
        public RalviniaBoilerController(BoilerIdentifierBuilder boilerIdentifierBuilder)
            : base(new RalviniaMessageFactory(), boilerIdentifierBuilder)
        {
            ralviniaMessageFactory = messageFactory as RalviniaMessageFactory;
        }

        /// <summary>
        /// Implements the connect function 
        /// </summary>
        /// <returns></returns>
        protected override bool OpenImpl()
        {
            if (base.OpenImpl() == false)
                return false;

            // This call also loads the command file. Every later read and write uses
            // ralviniaConfigurationFile, so opening must run it first. A missing file name throws
            // ConfigurationException out of here instead of returning false.
            if (GetBoilerIdentifierImpl() == null)
                return false;

            return true;
        }

        /// <summary>
        /// Implements the abstract method using the Message classes of this protocol.
        /// </summary>
        /// <returns></returns>
        protected override IBoilerIdentifier GetBoilerIdentifierImpl()
        {
            IBoilerIdentifier boilerIdentifier = null;
            DataModel dataModel = null;
			List<RalviniaMessage> questionMessages = ralviniaMessageFactory.CreateBoilerIdentifierQuestionMessages();
			int responseDataSize = 4; // 4 bytes = length of 2 registers: (1) boiler code - (1) boiler size = 32 bits
			byte[] data = GetData(questionMessages, responseDataSize);
            if (data != null)
            {
                dataModel = new DataModel(ModelIdentifier.IDENTIFICATION, DeviceIdentifier.PSU);
                dataModel.AddData(0, data);

                // BitConverter follows machine byte order. On little-endian Windows the bytes
                // 0x34,0x12 give code 0x1234. Bytes 2 and 3 give the size the same way.
                uint boilerCode = BitConverter.ToUInt32(new byte[] { data[0], data[1], 0x00, 0x00 }, 0);
                ushort boilerSize = BitConverter.ToUInt16(new byte[] { data[2], data[3] }, 0);

                boilerIdentifier = boilerIdentifierBuilder.CreateBoilerIdentifier(dataModel, 5, 11, boilerCode, boilerSize);
                // This runs before the identifier is returned, so the configuration always matches
                // the boiler just identified.
                LoadConfiguration(boilerIdentifier);
            }
            return boilerIdentifier;
        }

        /// <summary>
        /// Sends the necessary question messages to the boiler for the given modelIdentifier, receives the asnswer messages and 
        /// constructs the dataModel with the data of the asnswer messages. Implements the abstract method using the Message 
        /// classes of this protocol.
        /// </summary>
        /// <param name="modelIdentifier"></param>
        /// <returns></returns>
        protected override DataModel GetDataModelImpl(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
        {
            ApplicationExpert.Instance.Logger.Debug(String.Format("RalviniaBoilerController.GetDataModel(modelIdentifier={0})", modelIdentifier.Name));
            DataModel dataModel = null;

            // Errors and failures are read as several fixed-size records. Every other type is read
            // as one block.
            if (modelIdentifier.DataType == DataType.ERROR || modelIdentifier.DataType == DataType.FAILURE)
            {
                dataModel = GetErrorOrFailureModel(modelIdentifier);
            }
            else
            {
                dataModel = GetModel(modelIdentifier);
            }
            return dataModel;
        }

        private DataModel GetModel(ModelIdentifier modelIdentifier)
        {
            DataModel dataModel = null;
            #region sending questions and receiving answers
            List<RalviniaMessage> questionMessages = ralviniaMessageFactory.CreateReadQuestionMessages(modelIdentifier.DataType, ralviniaConfigurationFile);
            int responseDataSize = ralviniaMessageFactory.GetLength(modelIdentifier.DataType, ralviniaConfigurationFile);
            byte[] data = GetData(questionMessages, responseDataSize);
            #endregion
            // constructing the model
            if (data != null)
            {
                dataModel = new DataModel(modelIdentifier, DeviceIdentifier.PSU);
                dataModel.AddData(0, data);
            }
            return dataModel;
        }

        private DataModel GetErrorOrFailureModel(ModelIdentifier modelIdentifier)
        {
            DataModel dataModel = null;
            int howMany;
            int answerLength;

            if (modelIdentifier.DataType == DataType.ERROR)
            {
                howMany = 7;
                answerLength = 18;
            }
            else
            {
                howMany = 3;
                answerLength = 18;
            }

            List<RalviniaMessage> questionMessages = ralviniaMessageFactory.CreateErrorOrFailureQuestionMessages(modelIdentifier.DataType, ralviniaConfigurationFile);
            // ERROR reads 7 records and FAILURE reads 3. GetLength for these types must be at
            // least 18, or the slice copies below run past the buffer and throw. With length 18,
            // ERROR gives 126 bytes, sliced at offsets 0, 18, ..., 108.
            int responseDataSize = ralviniaMessageFactory.GetLength(modelIdentifier.DataType, ralviniaConfigurationFile) * howMany; //return length * how many error
            byte[] data = GetData(questionMessages, responseDataSize);
            if (data != null)
            {
                dataModel = new DataModel(modelIdentifier, DeviceIdentifier.PSU);

                for (int i = 0; i < howMany; i++)
                {
                    byte[] dataToCopy = new byte[answerLength];
                    Array.Copy(data, i * answerLength, dataToCopy, 0, answerLength);
                    dataModel.AddData(dataModel.DataCapacity + 1, dataToCopy);
                }
            }
            return dataModel;
        }

        /// <summary>
        /// Sends the necessary question messages to the boiler for the given modelIdentifier, receives the asnswer messages.
        /// </summary>
        /// <param name="dataModel"></param>
        /// <returns></returns>
        protected override void SetDataModelImpl(DataModel dataModel)
        {
            DataType modelDataType = dataModel.ModelIdentifier.DataType;

            // Only parameter models are written. Any other data type returns without sending
            // anything.
            if (modelDataType == DataType.PARAMETER)
            {
                SetParameterModel(dataModel);
            }
        }

        private void SetParameterModel(DataModel parameterModel)
        {
            List<RalviniaMessage> questionMessages = ralviniaMessageFactory.CreateWriteQuestionMessages(parameterModel.GetData(0), DataType.PARAMETER, ralviniaConfigurationFile);
            int responseDataSize = ralviniaMessageFactory.GetLength(DataType.PARAMETER, ralviniaConfigurationFile);

            // A missing answer to any write question throws CommunicationException with an empty
            // message.
            if (GetData(questionMessages, responseDataSize) == null)
            {
                throw new CommunicationException(String.Empty);
            }
        }

        /// <summary>
        /// Every answer is accepted as matching its question.
        /// </summary>
        protected override bool CheckMessageImpl(Message questionMessage, Message answerMessage)
        {
            return true;
        }

      /* Je question list maakt voor elk gewenst datapunt een ralviniamessage; soms kunnen die twee gelijk zijn in inhoud.
       * Daarom  kun je die listOfQuestionMessages niet gebruiken om te bepalen t.o.v. welk messagepart het antwoord 
       * moet worden uitgelijnd. Daarom weegt deze GetData terug op het ondefinieerde responseDataSize. Je weegt de length 
       * van de questionMessage op bij die van het antwoord, omdat da AnswerDataSize kan verschillen van question length. 
       * */
        private byte[] GetData(List<RalviniaMessage> listOfQuestionMessages, int responseDataSize)
        {
            // Ranges that no answer fills stay zero. An empty list, or one holding only nulls,
            // yields responseDataSize zero bytes.
            byte[] data = new byte[responseDataSize];
            foreach (RalviniaMessage questionMessage in listOfQuestionMessages)
            {
                if (questionMessage != null)
                {                   
                    Message answerMessage = SendAndReceiveMessage(questionMessage);
                    if (answerMessage == null)
                    {
                        // One missing answer drops the whole read, including answers already
                        // copied.
                        return null;
                    }
                    byte[] AnswerData = answerMessage.GetData();
                    // Placement goes by AnswerDataByteIndex, not list position, because two
                    // questions can be identical. The index plus the answer length may not exceed
                    // responseDataSize, and a null answer throws.
                    Array.Copy(AnswerData, 0, data, questionMessage.AnswerDataByteIndex, AnswerData.Length); // answer en question data is gelijk
                }
            }
            return data;
        }

        private Message SendAndReceiveMessage(RalviniaMessage questionMessage)
        {
            int answerMinLength;
            // The expected frame length is the answer payload plus 2 bytes for OT, or plus 4 for
            // other types. An OT answer of 6 data bytes waits for 8.
            if (questionMessage.AnswerMessageType == RalviniaProtocol.MessageType.OT)
                answerMinLength = 2;
            else
                answerMinLength = 4;

            RalviniaSender ralviniaSender = new RalviniaSender(questionMessage, 800);
            RalviniaReceiver ralviniaReceiver;
            // DATALOG answers are received with a length of 0 instead of a computed one.
            if (questionMessage.AnswerMessageType == RalviniaProtocol.MessageType.DATALOG)
              ralviniaReceiver = new RalviniaReceiver(0, 800, ralviniaMessageFactory);
            else
              ralviniaReceiver = new RalviniaReceiver(questionMessage.AnswerMessageLength + answerMinLength, 800, ralviniaMessageFactory);

            ralviniaReceiver.MessageType = questionMessage.AnswerMessageType;
            return SendAndRecieve(ralviniaSender, ralviniaReceiver);
        }

        private void LoadConfiguration(IBoilerIdentifier boilerIdentifier)
        {
            if (String.IsNullOrEmpty(boilerIdentifier.BoilerType.FileName))
            {
                throw new ConfigurationException(String.Format("Cannot determine datapoints filename for this boiler: {0}", boilerIdentifier.BoilerType.Description));
            }
            FileManager fileManager = (FileManager)ApplicationExpert.Instance.FileManager;
            // The file name is the boiler type's FileName with "_commandos.xml" appended.
            ralviniaConfigurationFile = fileManager.LoadRalviniaConfigurationFile(boilerIdentifier.BoilerType.FileName + "_commandos.xml");
        }
    }
}
