using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Galdetor.IO;
using Galdetor.Xml.Elements.CANopenConfigurationElements;
using Galdetor.Data;
using Galdetor.Model;

namespace Galdetor.Communication.CANopen
{
    /// <summary>
    /// Creates canopen functions for device-pc communication.
    /// </summary>
    public class CANopenFunctionFactory
    {
        /// <summary>
        /// Both helpers are owned by this factory. Channel changes made through it affect only the
        /// functions it creates afterwards.
        /// </summary>
        private CANopenProtocol canopenProtocol;
        private CANopenChannelController canopenChannelController;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CANopenFunctionFactory()
        {
            canopenProtocol = new CANopenProtocol();
            canopenChannelController = new CANopenChannelController();
        }

        /// <summary>
        /// Changes the canopen function's channel.
        /// </summary>
        /// <param name="channelType">the channel type (tx or rx)</param>
        /// <param name="channel">the new channel number</param>
        /// <param name="nodeId">the node's node id</param>
        public void ChangeChannel(ChannelType channelType, ushort channel, byte nodeId)
        {
            canopenChannelController.ChangeChannel(channelType, channel, nodeId);
        }

        /// <summary>
        /// Returns whether the node's channel is default or not.
        /// If not, then a device discovery is to be made on channel 7FF.
        /// </summary>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>true if default, otherwise false</returns>
        public bool IsChannelDefault(byte nodeId)
        {
            return canopenChannelController.IsChannelDefault(nodeId);
        }

        /// <summary>
        /// Resets a node's channel to default
        /// </summary>
        /// <param name="nodeId">the node's node id</param>
        public void ResetChannels(byte nodeId)
        {
            canopenChannelController.ResetChannels(nodeId);
        }

        /// <summary>
        /// Returns list of canopen functions for connected node discovery on default channel.
        /// </summary>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>list of canopen functions to be executed for connected node discovery</returns>
        public List<CANopenFunction> CreateDiscoveryFunctions(byte nodeId)
        {
            // The four reads are placed into one discovery data block by ByteIndex: device type at
            // 0, vendor id at 2, serial number at 4 and the configuration string at 11.
            List<CANopenFunction> discoveryFunctions = new List<CANopenFunction>();
            CANopenFunction deviceTypeFunction = new CANopenFunction();
            CANopenFunction vendorIdFunction = new CANopenFunction();
            CANopenFunction serialNumberFunction = new CANopenFunction();
            CANopenFunction boilerConfigurationStringFunction = new CANopenFunction();
            deviceTypeFunction.ByteIndex = 0;
            deviceTypeFunction.NodeId = nodeId;
            // 8193 is 0x2001, the same index the serial-number request uses with subindex 0x0A.
            deviceTypeFunction.Index = 8193;
            deviceTypeFunction.Subindex = 2;
            deviceTypeFunction.Datatype = CANopenProtocol.GetDatatypeCode("UINT16");
            deviceTypeFunction.BufferLength = CANopenProtocol.GetDatatypeSize("UINT16");
            deviceTypeFunction.Buffer = new byte[deviceTypeFunction.BufferLength];
            deviceTypeFunction.TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId);
            deviceTypeFunction.RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId);
            vendorIdFunction.ByteIndex = 2;
            vendorIdFunction.NodeId = nodeId;
            vendorIdFunction.Index = 8193;
            vendorIdFunction.Subindex = 5;
            vendorIdFunction.Datatype = CANopenProtocol.GetDatatypeCode("UINT16");
            vendorIdFunction.BufferLength = CANopenProtocol.GetDatatypeSize("UINT16");
            vendorIdFunction.Buffer = new byte[vendorIdFunction.BufferLength];
            vendorIdFunction.TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId);
            vendorIdFunction.RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId);
            // This replaces the instance created above. The serial request's ByteIndex of 0 is
            // then moved to 4, after the two UINT16 values.
            serialNumberFunction = CreateRequestSerialNumberFunction(nodeId);
            serialNumberFunction.ByteIndex = 4;
            // 12303 is 0x300F. The string is read into a fixed 20-byte buffer.
            boilerConfigurationStringFunction.Index = 12303;
            boilerConfigurationStringFunction.Subindex = 0;
            boilerConfigurationStringFunction.NodeId = nodeId;
            boilerConfigurationStringFunction.Buffer = new byte[20];
            boilerConfigurationStringFunction.BufferLength = (ushort)boilerConfigurationStringFunction.Buffer.Length;
            boilerConfigurationStringFunction.ByteIndex = 11;
            boilerConfigurationStringFunction.Datatype = CANopenProtocol.GetDatatypeCode("VISIBLESTRING");
            boilerConfigurationStringFunction.TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId);
            boilerConfigurationStringFunction.RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId);
            discoveryFunctions.Add(deviceTypeFunction);
            discoveryFunctions.Add(vendorIdFunction);
            discoveryFunctions.Add(serialNumberFunction);
            discoveryFunctions.Add(boilerConfigurationStringFunction);
            return discoveryFunctions;
        }

        /// <summary>
        /// Creates all canopen functions for the given node from the AppData.xml file.
        /// </summary>
        /// <param name="dataType">the data type (values, settings, etc)</param>
        /// <param name="canopenConfigurationFile">the xml file holding canopen function information</param>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>list of canopen functions</returns>
        public List<CANopenFunction> CreateFunctions(DataType dataType, CANopenConfigurationFile canopenConfigurationFile, byte nodeId)
        {
            List<CANopenFunction> canopenFunctions = new List<CANopenFunction>();
            
            foreach (CANopenSDOelement element in canopenConfigurationFile.GetElements(dataType))
            {
                CANopenFunction canopenFunction = CreateFunction(element, nodeId);
                canopenFunctions.Add(canopenFunction);
            }
            
            return canopenFunctions;
        }

        /// <summary>
        /// Creates a canopen function to read array type from the given array canopen function.
        /// </summary>
        /// <param name="_canopenFunction">the array canopen function that holds array type subindex</param>
        /// <returns>a new canopen function that can read the array's number of entries on execution</returns>
        public CANopenFunction CreateArrayCountFunction(CANopenFunction _canopenFunction)
        {
            // This works on a clone, so the array prototype keeps its subindex and buffer.
            // Subindex 0 carries the entry count as one UINT8.
            CANopenFunction canopenFunction = (CANopenFunction)_canopenFunction.Clone();
            canopenFunction.Subindex = 0;
            canopenFunction.Datatype = CANopenProtocol.GetDatatypeCode("UINT8");
            ushort length = CANopenProtocol.GetDatatypeSize("UINT8");
            canopenFunction.BufferLength = length;
            canopenFunction.Buffer = new byte[length];
            return canopenFunction;
        }

        /// <summary>
        /// Creates an array of canopen functions from the given array canopen function prototype.
        /// </summary>
        /// <param name="numberOfEntries">the number of array entries</param>
        /// <param name="arrayFunction">the array canopen function prototype</param>
        /// <param name="canopenConfigurationFile">the xml file holding canopen function information</param>
        /// <param name="getData">whether the array function is to read or write</param>
        /// <returns>list of canopen functions for the array entries</returns>
        public List<CANopenFunction> CreateArrayFunctions(byte numberOfEntries,
            CANopenFunction arrayFunction, CANopenConfigurationFile canopenConfigurationFile, bool getData)
        {
            List<CANopenFunction> arrayFunctions = new List<CANopenFunction>();
            // When reading, the entries are packed from offset 0 of the read data. This also
            // changes the ByteIndex of the passed-in prototype.
            if (getData)
            {
                arrayFunction.ByteIndex = 0;
            }
            int currentArrayIndex = arrayFunction.ByteIndex;
            // Entries use subindex 1 to numberOfEntries and sit back to back. For example, a
            // 2-byte prototype at offset 10 with 3 entries gives offsets 10, 12 and 14. Zero
            // entries gives an empty list.
            for (byte i = 1; i <= numberOfEntries; i++)
            {
                // Each clone gets its own copy of the prototype's Buffer array.
                CANopenFunction canopenFunction = (CANopenFunction)arrayFunction.Clone();
                canopenFunction.Subindex = i;
                canopenFunction.ByteIndex = currentArrayIndex;
                currentArrayIndex += canopenFunction.BufferLength;
                arrayFunctions.Add(canopenFunction);
            }
            
            return arrayFunctions;
        }

        /// <summary>
        /// Creates canopen function for boiler-configuration-numbers write.
        /// </summary>
        /// <param name="boilerConfigurationNumbersModel">e.g. ModelM that holds the boiler-configuration-numbers</param>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>canopen function for boiler-configuration-numbers write</returns>
        public CANopenFunction CreateSetBoilerConfigNrFunction(DataModel boilerConfigurationNumbersModel, byte nodeId)
        {
            CANopenFunction canopenFunction = new CANopenFunction 
            {
                NodeId = nodeId,
                Index = 0x4000,
                Datatype = CANopenProtocol.GetDatatypeCode("OCTETSTRING"),
                Subindex = 0x01,
                ByteIndex = 0
            };
            // The model's bytes are reversed before being packed into the command.
            List<byte> bytes = new List<byte>(boilerConfigurationNumbersModel.GetData(0));
            bytes.Reverse();
            // The whole command frame becomes the buffer, so BufferLength must follow the built
            // array rather than a datatype size.
            canopenFunction.Buffer = CANRendalixMessageFactory.CreateCommandSetBoilerConfigurationNr(nodeId, bytes.ToArray());
            canopenFunction.BufferLength = (ushort)canopenFunction.Buffer.Length;
            canopenFunction.TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId);
            canopenFunction.RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId);
            return canopenFunction;
        }
        /// <summary>
        /// Creates canopen function for reset device.
        /// </summary>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>canopen function for reset device</returns>
        public CANopenFunction CreateResetDeviceFunction(byte nodeId)
        {
            CANopenFunction canopenFunction = new CANopenFunction
            {
                NodeId = nodeId,
                Index = 0x4000,
                Subindex = 0x01,
                Datatype = CANopenProtocol.GetDatatypeCode("OCTETSTRING"),
                ByteIndex = 0,
                Buffer = CANRendalixMessageFactory.CreateCommandResetDevice(nodeId)
            };
            canopenFunction.BufferLength = (ushort)canopenFunction.Buffer.Length;
            canopenFunction.TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId);
            canopenFunction.RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId);
            return canopenFunction;
        }

        /// <summary>
        /// Creates a canopen function for read number of node assignments.
        /// </summary>
        /// <returns>canopen function for read number of node assignments</returns>
        public CANopenFunction CreateRequestSlaveAssignmentSubindexCountFunction()
        {
            return new CANopenFunction
            {
                Buffer = new byte[CANopenProtocol.GetDatatypeSize("UINT8")],
                BufferLength = CANopenProtocol.GetDatatypeSize("UINT8"),
                Index = 0x1f85,
                Subindex = 0,
                NodeId = 1,
                ByteIndex = 0,
                Datatype = CANopenProtocol.GetDatatypeCode("UINT8"),
                TxChannel = canopenChannelController.GetChannel(ChannelType.TX, 1),
                RxChannel = canopenChannelController.GetChannel(ChannelType.RX, 1)
            };
        }

        /// <summary>
        /// Creates a canopen function for assigning boards to nodes (slaves).
        /// </summary>
        /// <returns>canopen function for node assignments</returns>
        public CANopenFunction CreateRequestSlaveAssignmentFunction()
        {
            return new CANopenFunction
            {
                Buffer = new byte[CANopenProtocol.GetDatatypeSize("UINT32")],
                BufferLength = CANopenProtocol.GetDatatypeSize("UINT32"),
                Index = 0x1f85,
                Subindex = 3,
                NodeId = 1,
                ByteIndex = 0,
                Datatype = CANopenProtocol.GetDatatypeCode("UINT32"),
                TxChannel = canopenChannelController.GetChannel(ChannelType.TX, 1),
                RxChannel = canopenChannelController.GetChannel(ChannelType.RX, 1)
            };
        }

        /// <summary>
        /// Creates a canopen function for read token.
        /// </summary>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>canopen function for read token</returns>
        public CANopenFunction CreateRequestTokenFunction(byte nodeId)
        {
            return new CANopenFunction
            {
                Buffer = new byte[4],
                BufferLength = 4,
                Index = 0x4001,
                Subindex = 0,
                NodeId = nodeId,
                ByteIndex = 0,
                Datatype = CANopenProtocol.GetDatatypeCode("UINT32"),
                TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId),
                RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId)
            };
        }

        /// <summary>
        /// Creates a canopen function for read free channel.
        /// </summary>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>canopen function for read free channel</returns>
        public CANopenFunction CreateRequestFreeChannelFunction(byte nodeId)
        {
            // This request always uses the default channels, even if the node's channels were
            // changed, so the node can be reached before its current channel is known.
            return new CANopenFunction
            {
                Buffer = new byte[1],
                BufferLength = 1,
                Index = 0x4004,
                Subindex = 0,
                NodeId = nodeId,
                ByteIndex = 0,
                Datatype = CANopenProtocol.GetDatatypeCode("UINT8"),
                TxChannel = canopenChannelController.GetDefaultChannel(ChannelType.TX, nodeId),
                RxChannel = canopenChannelController.GetDefaultChannel(ChannelType.RX, nodeId)
            };
        }

        /// <summary>
        /// Creates a canopen function for read serial number.
        /// </summary>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>canopen function for read serial number</returns>
        public CANopenFunction CreateRequestSerialNumberFunction(byte nodeId)
        {
            return new CANopenFunction
            {
                Buffer = new byte[CANopenProtocol.GetDatatypeSize("UINT32")],
                BufferLength = CANopenProtocol.GetDatatypeSize("UINT32"),
                Index= 0x2001,
                Subindex= 0x0A,
                NodeId = nodeId,
                ByteIndex = 0,
                Datatype= CANopenProtocol.GetDatatypeCode("UINT32"),
                TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId),
                RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId)
            };
        }

        /// <summary>
        /// Creates a canopen function for read user level.
        /// </summary>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>canopen function for read user level</returns>
        public CANopenFunction CreateRequestUserLevelFunction(byte nodeId)
        {
            ushort length = CANopenProtocol.GetDatatypeSize("UINT8");
            return new CANopenFunction
            {
                Buffer = new byte[length],
                BufferLength = length,
                Index = 0x4002,
                Subindex = 0,
                NodeId = nodeId,
                ByteIndex = 0,
                Datatype = CANopenProtocol.GetDatatypeCode("UINT8"),
                TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId),
                RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId)
            };
        }

        /// <summary>
        /// Creates a list of canopen functions for user level write.
        /// </summary>
        /// <param name="serialNumber">the device's serial number</param>
        /// <param name="token">the device's token</param>
        /// <param name="canopenUserLevel">the device's canopen user level</param>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>list of canopen functions for user level write</returns>
        public List<CANopenFunction> CreateSetUserLevelFunctions(uint serialNumber, uint token, uint canopenUserLevel, byte nodeId)
        {
            List<CANopenFunction> canopenFunctions = new List<CANopenFunction>();
            // The user level fills both key words. The four words of text hold a constant, the
            // serial number, the token and the level.
            uint[] key = new uint[] { canopenUserLevel, canopenUserLevel };
            uint[] text = new uint[] { 0x00000000 /* KEY_CONSTANT_PLACEHOLDER */, serialNumber, token, canopenUserLevel };
            // Only key is read after this call, so the words sent below come from key as left by
            // encrypt.
            CANopenTEA.encrypt(key, text);
            ushort length = CANopenProtocol.GetDatatypeSize("UINT32");
            byte datatype = CANopenProtocol.GetDatatypeCode("UINT32");
            // BitConverter gives the bytes in machine order, which is little-endian on the x86
            // Windows this runs on.
            CANopenFunction setFirstAndSecondOrThirdAndFourthByteKeyFunction = new CANopenFunction
            {
                Buffer = BitConverter.GetBytes(key[0]),
                BufferLength = length,
                Index = 0x4003,
                Subindex = 1,
                NodeId = nodeId,
                Datatype = datatype,
                TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId),
                RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId)
            };
            CANopenFunction setSecondKeyFunction = (CANopenFunction)setFirstAndSecondOrThirdAndFourthByteKeyFunction.Clone();
            setSecondKeyFunction.Subindex = 2;
            setSecondKeyFunction.Buffer = BitConverter.GetBytes(key[1]);
            // Only the low byte of the level is sent, so values above 255 are truncated.
            CANopenFunction setUserLevelFunction = new CANopenFunction
            {
                Buffer = new byte[] { (byte)canopenUserLevel },
                BufferLength = CANopenProtocol.GetDatatypeSize("UINT8"),
                Index = 0x4003,
                Subindex = 3,
                NodeId = nodeId,
                Datatype = CANopenProtocol.GetDatatypeCode("UINT8"),
                TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId),
                RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId)
            };
            // The order is kept as given: the level at subindex 3 first, then key subindex 1, then
            // key subindex 2. Reordering changes the order in which they are sent.
            canopenFunctions.AddRange(new CANopenFunction[] { setUserLevelFunction, 
                setFirstAndSecondOrThirdAndFourthByteKeyFunction, setSecondKeyFunction });
            return canopenFunctions;
        }

        /// <summary>
        /// Creates a canopen function for reading the command flag.
        /// </summary>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>canopen function for reading the command flag</returns>
        public CANopenFunction CreateRequestCommandFlagFunction(byte nodeId)
        {
            CANopenFunction canopenFunction = new CANopenFunction 
            {
                NodeId = nodeId,
                Index = 0x4000,
                Subindex = 0x02,
                Datatype = CANopenProtocol.GetDatatypeCode("UINT8"),
                BufferLength = CANopenProtocol.GetDatatypeSize("UINT8")
            };
            canopenFunction.Buffer = new byte[canopenFunction.BufferLength];
            canopenFunction.ByteIndex = 0;
            canopenFunction.TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId);
            canopenFunction.RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId);
            return canopenFunction;
        }

        /// <summary>
        /// Creates a canopen function for reading the command result.
        /// </summary>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>canopen function for reading the command result</returns>
        public CANopenFunction CreateRequestCommandResultFunction(byte nodeId)
        {
            CANopenFunction canopenFunction = new CANopenFunction 
            {
                NodeId = nodeId,
                Index = 0x4000,
                Subindex = 0x03,
                Datatype = CANopenProtocol.GetDatatypeCode("OCTETSTRING"),
                BufferLength = 20
            };
            canopenFunction.Buffer = new byte[canopenFunction.BufferLength];
            canopenFunction.ByteIndex = 0;
            canopenFunction.TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId);
            canopenFunction.RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId);
            return canopenFunction;
        }

        /// <summary>
        /// Creates a canopen function for resetting critical errors.
        /// </summary>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>canopen function for resetting critical errors</returns>
        public CANopenFunction CreateResetErrorsFunction(byte nodeId)
        {
            CANopenFunction canopenFunction = new CANopenFunction 
            {
                NodeId = nodeId,
                Index = 0x1003,
                Subindex = 0,
                Datatype = CANopenProtocol.GetDatatypeCode("UINT8"),
                ByteIndex = 0,
                BufferLength = CANopenProtocol.GetDatatypeSize("UINT8")
            };
            canopenFunction.Buffer = new byte[canopenFunction.BufferLength];
            canopenFunction.TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId);
            canopenFunction.RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId);
            return canopenFunction;
        }

        /// <summary>
        /// Adds data to the canopen function's buffer.
        /// Used to prepare canopen functions for write.
        /// </summary>
        /// <param name="canopenFunction">the canopen function to be prepared</param>
        /// <param name="dataToWrite">the data read from files or gui</param>
        /// <returns>the prepared canopen function</returns>
        public CANopenFunction AddDataToFunction(CANopenFunction canopenFunction, byte[] dataToWrite)
        {
            // This copies BufferLength bytes from dataToWrite, starting at ByteIndex, into the
            // function's existing buffer. It throws ArgumentException if dataToWrite is too short.
            // The same instance is changed and returned.
            Buffer.BlockCopy(dataToWrite, canopenFunction.ByteIndex, canopenFunction.Buffer, 0, canopenFunction.BufferLength);
            return canopenFunction;
        }

        /// <summary>
        /// Creates a canopen function from the given xml element
        /// that holds canopen function information.
        /// </summary>
        /// <param name="element">the xml element holding canopen function information</param>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>a canopen function with the requested information</returns>
        private CANopenFunction CreateFunction(CANopenSDOelement element, byte nodeId)
        {
            ushort length;
            CANopenFunction canopenFunction = new CANopenFunction();
            canopenFunction.NodeId = nodeId;
            // The index text is parsed as bare hex, for example "1F85". A "0x" prefix makes Parse
            // throw FormatException.
            canopenFunction.Index = ushort.Parse(element.Index, System.Globalization.NumberStyles.HexNumber);
            canopenFunction.Subindex = element.SubIndex;
            canopenFunction.Datatype = CANopenProtocol.GetDatatypeCode(element.Type);
            canopenFunction.ByteIndex = element.ByteIndex;
            canopenFunction.TxChannel = canopenChannelController.GetChannel(ChannelType.TX, nodeId);
            canopenFunction.RxChannel = canopenChannelController.GetChannel(ChannelType.RX, nodeId);
            canopenFunction.Readlevel = element.Readlevel;
            canopenFunction.Writelevel = element.Writelevel;
            // Object and MaxCount are copied only when an object type is given. Otherwise they
            // keep their defaults, null and 0.
            if (element.Object != null)
            {
                canopenFunction.Object = element.Object;
                canopenFunction.MaxCount = element.MaxCount;
            }
            // A length of 0 in the element means the size comes from the datatype. Any other value
            // overrides it, as for strings.
            if (element.Length != 0)
            {
                length = element.Length;
            }
            else
            {
                length = CANopenProtocol.GetDatatypeSize(element.Type);
            }
            canopenFunction.BufferLength = length;
            canopenFunction.Buffer = new byte[length];
            return canopenFunction;
        }
        /// <summary>
        /// Returns whether the given canopen function if of ARRAY type or not.
        /// </summary>
        /// <param name="canopenFunction">the canopen function to be checked</param>
        /// <returns>true if array type, otherwise false</returns>
        public bool IsArray(CANopenFunction canopenFunction)
        {
            if (canopenFunction.Object != null)
            {
                // The object type is compared after ToUpper, so "array" and "Array" both count.
                if (canopenFunction.Object.ToUpper().Equals(CANopenProtocol.ObjectType.ARRAY.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the summed length of all the canopen functions.
        /// </summary>
        /// <param name="canopenConfigurationFile">the xml file holding canopen function information</param>
        /// <param name="dataType">the data type (values, settings, etc)</param>
        /// <returns>the summed canopen function length</returns>
        public int GetDataLength(DataType dataType, CANopenConfigurationFile canopenConfigurationFile)
        {
            return canopenConfigurationFile.GetModelDataLength(dataType);
        }
    }
}
