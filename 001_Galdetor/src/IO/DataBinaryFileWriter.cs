/*
 * Writes a DataFile in the layout the binary reader expects. That layout is a bare protocol-number
 * message, then a bare version message, then key and message records for the identification
 * models, followed by those for the data models. Each table row becomes one Zalsarel answer
 * message tagged with GetCommand's value for its model, or a NAK message when the row holds no
 * data.
 */
using System;
using Galdetor.Communication.Zalsarel;
using System.Collections.Generic;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;
using System.IO;

namespace Galdetor.IO
{
    public class DataBinaryFileWriter : DataBinaryFileParser
    {
        public DataBinaryFileWriter(BoilerIdentifierBuilder boilerIdentifierBuilder)
            : base(boilerIdentifierBuilder)
        {
        }
        
        /// <summary>
        /// FileMode.Create replaces an existing file. All data messages are built before any
        /// content is written, so a failure while building them leaves the file empty. The writer
        /// is closed on every path.
        /// </summary>
        public void SaveDataFile(DataFile dataFile, string filePath)
        {
            BinaryWriter binaryWriter = null;
            
            try
            {
                binaryWriter = new BinaryWriter(File.Open(filePath, FileMode.Create));
                List<KeyMessagePair> dataMessages = new List<KeyMessagePair>();

                // Write data messages for each DataModel in the DataFile.
                foreach (DataModel dataModel in dataFile.DataModels)
                {
                    dataMessages.AddRange(GenerateMessages(dataModel));
                }
                WriteFile(dataFile, binaryWriter, dataMessages);
            }
            finally 
            {
                if (binaryWriter != null)
                {
                    binaryWriter.Close();
                }
            }
        }

        /// <summary>
        /// The order matters: the reader expects the protocol and version messages first and
        /// without keys, and only then the keyed records.
        /// </summary>
        protected void WriteFile(DataFile dataFile, BinaryWriter binaryWriter, List<KeyMessagePair> dataMessages)
        {
            // The protocol number comes from the boiler type, which must be a BoilerTypeBase; the
            // byte cast keeps only its low eight bits.
            WriteMessage(GenerateProtocolMessage((byte)((BoilerTypeBase)dataFile.BoilerIdentifier.BoilerType).ProtocolNumber), binaryWriter);
            WriteMessage(GenerateVersionMessage(dataFile.ApplicationModel.ApplicationVersion), binaryWriter);

            // Write identification data messages for each IdentificationModel in the DataFile.
            foreach (DataModel identificationModel in dataFile.IdentificationModels)
            {
                List<KeyMessagePair> identificationMessages = GenerateMessages(identificationModel);
                WriteMessages(identificationMessages, binaryWriter);
            }

            WriteMessages(dataMessages, binaryWriter);
        }

        private List<KeyMessagePair> GenerateMessages(DataModel dataModel)
        {
            List<KeyMessagePair> messages = new List<KeyMessagePair>();

            ZalsarelProtocol.COMMAND command = GetCommand(dataModel.ModelIdentifier);

            // Rows keep the model's enumeration order and their keys. A null value still yields a
            // record, so the row's key is kept in the file.
            foreach (KeyValuePair<long, byte[]> keyValuePair in dataModel.TableRows)
            {
                if (keyValuePair.Value != null)
                {
                    messages.Add(new KeyMessagePair(keyValuePair.Key,
                        zalsarelMessageFactory.GenerateAnswerMessage(dataModel.DeviceIdentifier, command, keyValuePair.Value)));
                }
                else
                {
                    messages.Add(new KeyMessagePair(keyValuePair.Key,
                        zalsarelMessageFactory.GenerateNAKMessage(dataModel.DeviceIdentifier, command)));
                }
            }

            return messages;
        }

        private void WriteMessages(List<KeyMessagePair> dataMessages, BinaryWriter binaryWriter)
        {
            foreach (KeyMessagePair keyMessagePair in dataMessages)
            {
                // Writes eight bytes in the machine's byte order, which the reader reads back with
                // BitConverter.ToInt64.
                binaryWriter.Write(BitConverter.GetBytes(keyMessagePair.Key));
                WriteMessage(keyMessagePair.Message, binaryWriter);
            }
        }

        private void WriteMessage(Communication.Message message, BinaryWriter binaryWriter)
        {
            binaryWriter.Write(message.Content);
        }

        private Communication.Message GenerateProtocolMessage(byte protocolNr)
        {
            byte[] data = new byte[] { protocolNr };
            return zalsarelMessageFactory.GenerateAnswerMessage(DeviceIdentifier.PSU,
                ZalsarelProtocol.COMMAND.CODE_FACTORY_COMMANDO, data);
        }

        /// <summary>
        /// Encodes a dotted version as one byte per segment. A segment above 255 is logged and
        /// stored as 255, so "1.2.300" becomes 1, 2, 255. Anything other than three segments throws
        /// ArgumentException, and non-numeric text makes byte.Parse throw FormatException, which is
        /// not caught.
        /// </summary>
        private Communication.Message GenerateVersionMessage(string versionText)
        {
            List<byte> data = new List<byte>();
            string[] segments = versionText.Split(new char[] { '.' });

            foreach (string segment in segments)
            {
                try
                {
                    data.Add(byte.Parse(segment));
                }
                catch (OverflowException e)
                {
                    ApplicationExpert.Instance.Logger.Error("Version text contains numbers > 255", e);
                    data.Add(byte.MaxValue);
                }
            }

            if (data.Count != 3)
            {
                throw new ArgumentException("Version text has incorrect number of segments.");
            }

            return zalsarelMessageFactory.GenerateAnswerMessage(DeviceIdentifier.PSU,
                ZalsarelProtocol.COMMAND.CODE_FACTORY_COMMANDO, data.ToArray());
        }
    }
}
