/*
 * Reads a binary data file back into a DataFile. The file starts with two bare Zalsarel messages,
 * the protocol number and then the application version, followed by records of an eight-byte key
 * and a message until the end of the stream. ReadDataFile reads these in that order and stores the
 * protocol number in a field. The model builders then use that field as they sort the messages, by
 * the value at content index 5, into one identification model and one data model per device.
 * Damaged records are skipped by resynchronising on the next valid message. Such faults reach the
 * caller through errorMessage, while the partly read DataFile is still returned.
 */
using Galdetor.Communication.Zalsarel;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;
using System;
using System.Collections.Generic;
using System.IO;

namespace Galdetor.IO
{
    public class DataBinaryFileReader : DataBinaryFileParser
    {
        /// <summary>
        /// Set by ReadDataFile from the first message and read by both model builders; under
        /// protocol 6 every data row goes to device 1 and every identification row to key 1.
        /// </summary>
        private byte protocolNumber;

        public DataBinaryFileReader(BoilerIdentifierBuilder boilerIdentifierBuilder)
            : base(boilerIdentifierBuilder)
        {
        }

        /// <summary>
        /// Returns the DataFile even when part of it could not be read, with the reason placed in
        /// errorMessage. Other faults escape as a new BinaryFileReadException, and an unsupported
        /// file type raises ArgumentException before the file is opened.
        /// </summary>
        public DataFile ReadDataFile(string filePath, ref string errorMessage)
        {
            FileType fileType = FileType.GetFileType(filePath);
            string versionNumber = null;

            if (FileType.BinaryDataFileTypes.Contains(fileType))
            {
                DataFile returnDataFile = new DataFile(fileType);

                // FileShare.ReadWrite lets the file be read while other handles to it are open for
                // writing.
                BinaryReader binaryReader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                try
                {
                    // Must come first, because each read consumes the stream in file order and the
                    // model builders depend on this field. A wrong data length throws
                    // ArgumentException, which the general catch rethrows wrapped; an invalid
                    // message instead lands in the first catch.
                    protocolNumber = ReadProtocolNr(binaryReader);

                    // Version and message faults are returned rather than thrown, so reading goes
                    // on and the models are still built from whatever was read.
                    BinaryFileReadException versionNumberException = ReadVersionNumber(binaryReader, ref versionNumber);

                    List<KeyMessagePair> messages = new List<KeyMessagePair>();
                    BinaryFileReadException readMessagesException = ReadMessages(binaryReader, out messages);

                    returnDataFile.IdentificationModels = new DataModel[] { GenerateIdentificationModel(messages) };
                    returnDataFile.DataModels = GenerateDataModels(messages, fileType.ModelIdentifier);
                    returnDataFile.BoilerIdentifier = GetBoilerIdentifier(returnDataFile.IdentificationModels[0], protocolNumber);


                    returnDataFile.ApplicationModel = ApplicationExpert.Instance.ModelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;

                    // Because parameter files do not have sample data, generate parameter data message.
                    if (fileType.ModelIdentifier.Equals(ModelIdentifier.PARAMETER))
                    {
                        returnDataFile.MessageModel = new MessageModel();
                    }

                    // The stored faults are thrown only after the DataFile is filled, so the first
                    // catch records the message and the partial DataFile is still returned. A
                    // message-read fault is reported in preference to a version fault.
                    if (readMessagesException != null)
                    {
                        throw readMessagesException;
                    }

                    if (versionNumberException != null)
                    {
                        throw versionNumberException;
                    }
                }
                catch (BinaryFileReadException binaryFileReadException)
                {
                    errorMessage = binaryFileReadException.Message;
                }
                catch (Exception e)
                {
                    throw new BinaryFileReadException("A problem has occurred and (part of) the file could not be read.", e);
                }
                finally
                {
                    binaryReader.Close();
                }

                return returnDataFile;
            }
            else
            {
                string message = "File type not supported: " + filePath + ".";
                if (versionNumber != null)
                {
                    message += "\nFile was written in application version: " + versionNumber + ".";
                }
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Reads key and message records until the end of the stream. When a record fails, the scan
        /// jumps ahead to the next place where a valid message follows an eight-byte key, reads
        /// that record and carries on; only the last fault is returned. If no valid message is
        /// left, the stream is already at its end and the loop stops. A failure while reading the
        /// recovered record is not caught here.
        /// </summary>
        private BinaryFileReadException ReadMessages(BinaryReader binaryReader, out List<KeyMessagePair> messages)
        {
            BinaryFileReadException exception = null;

            messages = new List<KeyMessagePair>();
            long binaryReaderLength = binaryReader.BaseStream.Length;

            while (binaryReader.BaseStream.Position < binaryReader.BaseStream.Length)
            {
                long key = 0;
                Communication.Message message = null;
                try
                {
                    // BitConverter uses the machine's byte order, the same order the writer uses
                    // with BitConverter.GetBytes.
                    key = BitConverter.ToInt64(binaryReader.ReadBytes(8), 0);
                    message = ReadMessage(binaryReader);
                }
                catch (Exception e)
                {
                    key = 0;
                    message = null;
                    if (binaryReader.BaseStream.Position < binaryReaderLength)
                    {
                        if (FindValidKeyMessagePosition(binaryReader))
                        {
                            key = BitConverter.ToInt64(binaryReader.ReadBytes(8), 0);
                            message = ReadMessage(binaryReader);
                        }
                    }
                    exception = new BinaryFileReadException("A part of the datafile appears to be invalid. Only the valid data has been read.", e);
                }

                if (message != null)
                {
                    messages.Add(new KeyMessagePair(key, message));
                }
            }

            return exception;
        }

        /// <summary>
        /// Scans forward one byte at a time from the current position for a byte run that parses as
        /// a message and passes CheckMessage. On success it seeks to eight bytes before that
        /// message, where its key should be, and returns true. Otherwise the stream is left at its
        /// end and it returns false.
        /// </summary>
        private bool FindValidKeyMessagePosition(BinaryReader binaryReader)
        {
            bool found = false;
            long length = binaryReader.BaseStream.Length;
            long currentPosition = 0;
            while (binaryReader.BaseStream.Position < length)
            {
                Communication.Message message = null;
                currentPosition = binaryReader.BaseStream.Position;
                try
                {
                    List<byte> content = new List<byte>();
                    content.AddRange(binaryReader.ReadBytes(5));
                    content.AddRange(binaryReader.ReadBytes(content[4] - 3));
                    message = zalsarelMessageFactory.CreateAnswerMessage(content.ToArray());
                    if (!zalsarelMessageFactory.CheckMessage(message))
                    {
                        throw new BinaryFileReadException("Invalid message.");
                    }

                    found = true;
                    break;
                }
                catch
                {
                    if (binaryReader.BaseStream.Position < length && binaryReader.BaseStream.CanRead)
                    {
                        // Restarts one byte past the previous candidate start, however many bytes
                        // the failed attempt consumed.
                        binaryReader.BaseStream.Seek(currentPosition + 1, SeekOrigin.Begin);
                    }
                }
            }

            if (found)
            {
                binaryReader.BaseStream.Seek(currentPosition - 8, SeekOrigin.Begin);
            }
            return found;
        }

        /// <summary>
        /// Collects every message tagged with the identification command into one model for the
        /// default device. Keys come from the file, except under protocol 6, where each row is
        /// stored under key 1.
        /// </summary>
        private DataModel GenerateIdentificationModel(List<KeyMessagePair> messages)
        {
            DeviceIdentifier deviceIdentifier = DeviceIdentifier.GetDefaultDevice(protocolNumber,
                ModelIdentifier.IDENTIFICATION, 1);
            DataModel identificationModel = new DataModel(ModelIdentifier.IDENTIFICATION, deviceIdentifier);

            byte command = (byte)GetCommand(ModelIdentifier.IDENTIFICATION);
            foreach (KeyMessagePair messagePair in messages)
            {
                if (messagePair.Message.Content[5] == command)
                {
                    if (protocolNumber == 6)
                    {
                        identificationModel.TableRows.Add(1, messagePair.Message.GetData());
                    }
                    else
                    {
                        identificationModel.TableRows.Add(messagePair.Key, messagePair.Message.GetData());
                    }
                }
            }
            return identificationModel;
        }

        /// <summary>
        /// Groups the messages that carry the model's command into one DataModel per device,
        /// creating each model at the first message for its device. The device comes from content
        /// index 1, except under protocol 6, where all messages go to device 1. The returned array
        /// follows the dictionary's enumeration order.
        /// </summary>
        private DataModel[] GenerateDataModels(List<KeyMessagePair> messages, ModelIdentifier modelIdentifier)
        {
            Dictionary<DeviceIdentifier, DataModel> deviceModels = new Dictionary<DeviceIdentifier, DataModel>();

            byte command = (byte)GetCommand(modelIdentifier);
            foreach (KeyMessagePair messagePair in messages)
            {
                if (messagePair.Message.Content[5] == command)
                {
                    DeviceIdentifier deviceIdentifier;

                    if (protocolNumber == 6)
                    {
                        deviceIdentifier = DeviceIdentifier.GetDevice(1, protocolNumber);
                    }
                    else
                    {
                        deviceIdentifier = DeviceIdentifier.GetDevice(messagePair.Message.Content[1], protocolNumber);
                    }

                    if (!deviceModels.ContainsKey(deviceIdentifier))
                    {
                        deviceModels.Add(deviceIdentifier, new DataModel(modelIdentifier, deviceIdentifier));
                    }

                    deviceModels[deviceIdentifier].TableRows.Add(messagePair.Key, messagePair.Message.GetData());
                }
            }

            return new List<DataModel>(deviceModels.Values).ToArray();
        }

        /// <summary>
        /// Reads one message with no key in front of it. If the factory's check rejects the
        /// message, the stream is moved back to where the message began before throwing, so a
        /// caller can rescan from there.
        /// </summary>
        private Communication.Message ReadMessage(BinaryReader binaryReader)
        {
            Communication.Message message = null;

            long position = binaryReader.BaseStream.Position;
            List<byte> content = new List<byte>();
            content.AddRange(binaryReader.ReadBytes(5));
            // Byte 4 holds the length, making the message content[4] + 2 bytes long: with
            // content[4] = 10, the 5 header bytes are followed by 7 more. Fewer than five
            // remaining bytes, or a length below 3, makes this throw.
            content.AddRange(binaryReader.ReadBytes(content[4] - 3));
            message = zalsarelMessageFactory.CreateAnswerMessage(content.ToArray());
            if (!zalsarelMessageFactory.CheckMessage(message))
            {
                binaryReader.BaseStream.Seek(position, SeekOrigin.Begin);
                throw new BinaryFileReadException("Message not valid.");
            }

            return message;
        }

        private KeyMessagePair ReadKeyMessagePair(BinaryReader binaryReader)
        {
            long key = BitConverter.ToInt64(binaryReader.ReadBytes(8), 0);
            Communication.Message message = ReadMessage(binaryReader);
            return new KeyMessagePair(key, message);
        }

        /// <summary>
        /// Joins the version message's bytes with dots, so data 1, 4, 12 gives "1.4.12". A segment
        /// count other than three is reported, but the text is still built; any fault is returned
        /// rather than thrown.
        /// </summary>
        private BinaryFileReadException ReadVersionNumber(BinaryReader binaryReader, ref string versionNumber)
        {
            BinaryFileReadException exception = null;
            try
            {
                Communication.Message message = this.ReadMessage(binaryReader);
                List<string> data = new List<string>();
                List<byte> versionBytes = new List<byte>(message.GetData());
                if (versionBytes.Count != 3)
                {
                    exception = new BinaryFileReadException("Version has incorrect number of segments.");
                }
                foreach (byte versionSegment in versionBytes)
                {
                    data.Add(versionSegment.ToString());
                }
                versionNumber = String.Join(".", data.ToArray());
            }
            catch (BinaryFileReadException e)
            {
                exception = e;
            }
            catch (Exception)
            {
                exception = new BinaryFileReadException("Could not read application version.");
            }
            return exception;
        }

        /// <summary>
        /// Wrapping sends a builder failure to ReadDataFile's first catch, which reports it through
        /// errorMessage while keeping the data already read; the steps after this call are then
        /// skipped.
        /// </summary>
        private IBoilerIdentifier GetBoilerIdentifier(DataModel identificationModel, byte protocolNumber)
        {
            try
            {
                return boilerIdentifierBuilder.CreateBoilerIdentifier(identificationModel, protocolNumber);
            }
            catch (Exception e)
            {
                throw new BinaryFileReadException("Could not get boiler identifier.", e);
            }
        }

        /// <summary>
        /// The first message must carry exactly one data byte, and that byte is the protocol
        /// number.
        /// </summary>
        private byte ReadProtocolNr(BinaryReader binaryReader)
        {
            byte[] data = ReadMessage(binaryReader).GetData();
            if (data.Length != 1)
            {
                throw new ArgumentException("Cannot get protocol number because the message had an incorrect number of bytes.");
            }
            return data[0];
        }
    }
}
