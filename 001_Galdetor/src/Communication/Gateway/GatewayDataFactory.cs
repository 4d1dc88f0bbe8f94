/*
 * Translates between the JSON documents exchanged with the Gateway and the flat byte arrays held
 * in DataModel objects. Discover results are merged into one address-keyed device dictionary, the
 * master device is visited first to create the identification model, and every device then gets a
 * protocol-specific identification packet. Data responses are dispatched by their dataIdentifier
 * to a generic, identification or error builder. Each builder turns "name.offset" keyed byte lists
 * into a config table (lengths) and a data table (bytes), reports both to the shared
 * GatewayModelConfiguration, and lays the bytes out at their offsets. Outgoing serialization reads
 * those stored tables back to decide which offsets to send, so parsing and serializing share state
 * through that configuration.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using Galdetor.Data;
using System.Web.Script.Serialization;
using Galdetor.Framework;
using Galdetor.Model;

namespace Galdetor.Communication.Gateway
{
    /// <summary>
    /// The GatewayDataFactory class creates and parses the JSON models exchanged with the Gateway.
    /// </summary>
    public class GatewayDataFactory
    {
        #region members
        /// <summary>
        /// Shared by every instance method. The casts below expect nested JSON objects as
        /// Dictionary&lt;string, object&gt; and arrays as ArrayList; an `as` cast on any other
        /// shape yields null, which later surfaces as a NullReferenceException.
        /// </summary>
        private JavaScriptSerializer json;
        /// <summary>
        /// Holds, per model identifier and device address, a config table of item lengths and a
        /// data table of item bytes. NotifyModelConfiguration and UpdateModelDataTable write it;
        /// CreateSerializedDataModel and CreateDataModelFromDataTable read it.
        /// </summary>
        private GatewayModelConfiguration modelConfiguration;

        // Maps the Gateway dataidentifier to the GaldeTor modelIdentifier
        private Dictionary<string, ModelIdentifier> modelIdentifierMapping = new Dictionary<string, ModelIdentifier>()
            {   {"parameter", ModelIdentifier.PARAMETER},
                {"counter", ModelIdentifier.COUNTER},
                {"error", ModelIdentifier.ERROR},
                {"failure", ModelIdentifier.FAILURE},
                {"identification", ModelIdentifier.IDENTIFICATION},
                {"sample", ModelIdentifier.SAMPLE},
                {"df.du", ModelIdentifier.DF_DU},
                {"configuration.nr", ModelIdentifier.BOILER_CONFIG_NR},
                {"service.code", ModelIdentifier.SERVICE_CODE}
            };

        // Maps the modelIdentifier to the container, number and data keys of the error items
        private Dictionary<ModelIdentifier, string[]> errorTypeMapping = new Dictionary<ModelIdentifier, string[]>()
            {   
                {ModelIdentifier.FAILURE, new string[] {"lockings", "locking.nr", "locking.data"}},
                {ModelIdentifier.ERROR, new string[] {"blockings", "blocking.nr", "blocking.data"}}
            };

        // Maps the datamodel identifier to the command identifier
        private Dictionary<string, String> commandMapping = new Dictionary<string, String>()
            {
                {"error", "reset.blocking"},
                {"failure", "reset.locking"},
                {"service.code", "reset.servicecode"},
                {"reset.device", "reset.device"}
            };

        /// <summary>
        /// Key holding the total byte length of the flat array. ArrayListsToBytearrays skips it,
        /// and it becomes DataLength on both tables, which sizes the array built by
        /// CreateByteArrayFromModelDataTable.
        /// </summary>
        private const string RAWDATALENGTH = "raw.data.length";
        /// <summary>
        /// DATA wraps the payload in both directions, while DATAIDENTIFIER and DEVICEADDRESS route
        /// a message to a model and a device.
        /// </summary>
        private const string DATA = "data";
        private const string DATAIDENTIFIER = "dataIdentifier";
        private const string DEVICEADDRESS = "deviceAddress";
        private const string BOILERCODE = "boilercode";
        /// <summary>
        /// The fields from here down to DU are read from each device entry of a discover result. A
        /// missing one throws KeyNotFoundException, and the discover path does not catch that
        /// exception.
        /// </summary>
        private const string PARAMETERNUMBER = "parameter.nr";
        private const string PROTOCOLNUMBER = "protocol.nr";
        private const string SERIALNUMBER = "serial.number";
        private const string DEVICENAME = "name";
        private const string MANUFACTURERNUMBER = "manufacturer.nr";
        private const string DF = "dF";
        private const string DU = "dU";

        // Master address declarations
        private const byte PSUMASTERADDRESS = 0;      // PSU master address
        /// <summary>
        /// IsMaster treats this address as the master only under BDRCAN; every other protocol uses
        /// address 0.
        /// </summary>
        private const byte BDRCANMASTERADDRESS = 1;   // CAN-RENDALIX master address
        #endregion members

        #region constructors
        public GatewayDataFactory(GatewayModelConfiguration modelConfiguration)
        {
            // Created once and reused by every call except the static connectors request, which
            // builds its own serializer.
            this.json = new JavaScriptSerializer();
            // Every parse updates this configuration and every serialize reads it, so a data table
            // is only available for sending after a response has been parsed or the configuration
            // supplied it.
            this.modelConfiguration = modelConfiguration;
        }

        #endregion constructors

        #region public interface
        /// <summary>
        /// Creates the identifier model from a a libDiscoverModel that contains multiple devices.
        /// </summary>
        /// <param name="libDiscoverModel">String representation of the identification.</param>
        /// <param name="userLevel">The minimum gateway userlevel.</param>
        /// <returns>The newly created identifier model.</returns>
        public IBoilerIdentifier CreateBoilerIdentifier(BoilerIdentifierBuilder builder, String libDiscoverModel, byte userLevel)
        {
            // Expected shape: an object whose "data" holds "common" (with protocol.nr) and
            // "devices", which maps address strings to device objects. The address keys must parse
            // as bytes, because IsMaster and AddData convert them.
            Dictionary<string, object> rootObject = this.json.Deserialize<Dictionary<string, object>>(libDiscoverModel);
            Dictionary<string, object> dataObject = rootObject[DATA] as Dictionary<string, object>;
            Dictionary<string, object> commonObject = dataObject["common"] as Dictionary<string, object>;
            // Convert.ToByte throws OverflowException for values above 255.
            byte protocol = Convert.ToByte(commonObject[PROTOCOLNUMBER]);

            Dictionary<string, object> listDevices = dataObject["devices"] as Dictionary<string, object>;
            Dictionary<string, object> tempDevicesList = new Dictionary<string, object>();

            // Copy the Dictionary
            foreach (String addressKey in listDevices.Keys)
            {
                // The private overload receives this copy rather than the deserialized dictionary.
                tempDevicesList.Add(addressKey, listDevices[addressKey]);
            }

            return this.CreateBoilerIdentifier(builder, tempDevicesList, protocol, userLevel);
        }

        /// <summary>
        /// Creates the identifier model from a list of libDeviceDiscoverModels, 
        /// where each libDeviceDiscoverModel represents a device.
        /// </summary>
        /// <param name="libDeviceDiscoverModels">List of libDeviceDiscoverModel strings.</param>
        /// <param name="userLevel">The minimum gateway userlevel.</param>
        /// <returns>The newly created identifier model.</returns>
        public IBoilerIdentifier CreateBoilerIdentifier(BoilerIdentifierBuilder builder, List<string> libDeviceDiscoverModels, byte userLevel)
        {
            // With an empty list the protocol stays 0, the merged dictionary stays empty, and the
            // private overload calls the builder with a null data model.
            byte protocol = 0;
            Dictionary<string, object> listDevices = new Dictionary<string, object>();

            foreach (String libDeviceDiscoverModel in libDeviceDiscoverModels)
            {
                Dictionary<string, object> deviceRootObject = this.json.Deserialize<Dictionary<string, object>>(libDeviceDiscoverModel);
                Dictionary<string, object> deviceObject = deviceRootObject[DATA] as Dictionary<string, object>;
                Dictionary<string, object> commonObject = deviceObject["common"] as Dictionary<string,object>;
                // Each model overwrites the protocol, so the last model's protocol number is
                // applied to all devices.
                protocol = Convert.ToByte(commonObject[PROTOCOLNUMBER]);
                Dictionary<string, object> listDevice = deviceObject["devices"] as Dictionary<string, object>;

                // Copy the address and it's object to the dictionary containing all devices
                foreach (String address in listDevice.Keys)
                {
                    // Dictionary.Add throws ArgumentException when two models report the same
                    // address key.
                    listDevices.Add(address, listDevice[address]);
                }
            }

            return this.CreateBoilerIdentifier(builder, listDevices, protocol, userLevel);
        }

        /// <summary>
        /// Creates the identifier model from a list of devices.
        /// </summary>
        /// <param name="listDevices">List of devices.</param>
        /// <param name="protocolNumber">Number that represents the protocol version.</param>
        /// <param name="userLevel">The minimum gateway userlevel.</param>
        /// <returns>The newly created identifier model.</returns>
        private IBoilerIdentifier CreateBoilerIdentifier(BoilerIdentifierBuilder builder, Dictionary<string, object> listDevices, byte protocolNumber, byte userLevel)
        {
            DataModel dataModel = null;     // The identifier model we are building now
            uint boilerCode = 0;            // Needed to construct the default device right now
            ushort parameterNumber = 0;     // Needed to construct the default device right now
            // Only the master sets these three values. If no device is the master they stay 0, but
            // that path returns null before the builder is reached.
            int mfrIdentifier = 0;

            // Get the data model, the master device creates it, so the master is visited first.
            foreach (String addressKey in listDevices.Keys.OrderBy(key => !this.IsMaster(key, protocolNumber)))
            {
                // OrderBy sorts false before true, so keys for which IsMaster is true come first.
                // OrderBy is stable, so the rest keep their enumeration order. The master's
                // DataModel therefore exists before any slave's packet is added. If a device entry
                // is not a JSON object, this cast yields null, and the NullReferenceException on
                // the next read is caught below as "no master".
                Dictionary<string, object> jsonDataModel = listDevices[addressKey] as Dictionary<string, object>;

                // Get values
                try
                {
                    // All six fields are read for every device, master or slave. A missing key
                    // throws KeyNotFoundException, and a value outside the target range throws
                    // OverflowException; neither is caught here.
                    uint bC = Convert.ToUInt32(jsonDataModel[BOILERCODE]);
                    ushort pN = Convert.ToUInt16(jsonDataModel[PARAMETERNUMBER]);
                    uint sN = Convert.ToUInt32(jsonDataModel[SERIALNUMBER]);
                    String name = Convert.ToString(jsonDataModel[DEVICENAME]);
                    byte dU = Convert.ToByte(jsonDataModel[DU]);
                    byte dF = Convert.ToByte(jsonDataModel[DF]);

                    if (this.IsMaster(addressKey, protocolNumber))
                    {
                        // A BDRCAN master yields a DISCOVER model, while other protocols yield an
                        // IDENTIFICATION model. Both are bound to the default IDENTIFICATION
                        // device at the master's address.
                        if (protocolNumber == (byte)ProtocolVersion.BDRCAN)
                        {
                            dataModel = new DataModel(ModelIdentifier.DISCOVER,
                                                    DeviceIdentifier.GetDefaultDevice((int)protocolNumber, ModelIdentifier.IDENTIFICATION, Convert.ToByte(addressKey)));
                        }
                        else
                        {
                            dataModel = new DataModel(ModelIdentifier.IDENTIFICATION,
                                                      DeviceIdentifier.GetDefaultDevice((int)protocolNumber, ModelIdentifier.IDENTIFICATION, Convert.ToByte(addressKey)));
                        }

                        // The builder receives the master's boiler code and parameter number.
                        // Slaves' bC and pN go only into their own identification packets.
                        boilerCode = bC;
                        parameterNumber = pN;
                        mfrIdentifier = Convert.ToInt32(jsonDataModel[MANUFACTURERNUMBER]);
                    }

                    // dF and dU are passed in the order the parameter list expects them, so each
                    // value lands in its own slot in the identification
                    // packet.
                    byte[] identData = this.CreateDiscoveryData(protocolNumber, bC, pN, Convert.ToByte(addressKey), sN, dF, dU, userLevel, name);
                    // Without a master dataModel is still null. The NullReferenceException that
                    // follows is caught below and treated as "no master found".
                    dataModel.AddData(Convert.ToByte(addressKey), identData);
                }
                catch (NullReferenceException e)
                {
                    // The result is null, so callers must check it. This also covers any other
                    // NullReferenceException raised inside the loop body.
                    ApplicationExpert.Instance.Logger.Debug("CreateIdentifierDataModel: No master found! Errormessage: " + e.Message);
                    return null;
                }
            }
            // mfrIdentifier comes from the master's manufacturer.nr field.
            return builder.CreateBoilerIdentifier(dataModel, protocolNumber, mfrIdentifier, boilerCode, parameterNumber);
        }


        /// <summary>
        /// Examples: under BDRCAN, "1" is the master and "0" is not; under any other protocol, "0"
        /// is the master and "1" is not. A key that is not a number from 0 to 255 makes
        /// Convert.ToByte throw.
        /// </summary>
        private bool IsMaster(String addressKey, byte protocolNumber)
        {
            bool isMaster = false;

            if ((Convert.ToByte(addressKey) == 0) && (protocolNumber != (byte)ProtocolVersion.BDRCAN))
            {
                isMaster = true;
            }
            if ((Convert.ToByte(addressKey) == BDRCANMASTERADDRESS) && (protocolNumber == (byte)ProtocolVersion.BDRCAN))
            {
                isMaster = true;
            }

            return isMaster;
        }

        /// <summary>
        /// Creates a datamodel from the JSON string response.
        /// </summary>
        /// <param name="JSONdataModel">JSON string response.</param>
        /// <param name="device">Device identifier for the datamodel.</param>
        /// <param name="protocolNr">Number that represents the protocol version.</param>
        /// <returns>Datamodel.</returns>
        public DataModel CreateDatamodel(string JSONdataModel, DeviceIdentifier device, int protocolNr)
        {
            // Any failure, including a malformed JSON string, is logged and returned as null
            // rather than thrown, so callers must check for null.
            try
            {
                DataModel dataModel = null;
                Dictionary<string, object> jsonDataModel = this.json.Deserialize<Dictionary<string, object>>(JSONdataModel);
                // A dataIdentifier that is absent from modelIdentifierMapping throws
                // KeyNotFoundException here, which the first catch turns into null.
                ModelIdentifier modelIdentifier = this.modelIdentifierMapping[(string)jsonDataModel[DATAIDENTIFIER]];

                // Identifiers with a flat item list go to the generic builder. Identification has
                // a protocol-dependent layout. Error and failure use nested numbered items
                // resolved through errorTypeMapping.
                switch (modelIdentifier.Name)
                {
                    case "sample":
                    case "parameter":
                    case "counter":
                    case "df.du":
                    case "configuration.nr":
                    case "service.code":
                        dataModel = this.CreateGenericDatamodel(jsonDataModel, modelIdentifier, device);
                        break;
                    case "identification":
                        dataModel = this.CreateIdentificationDataModel(jsonDataModel, modelIdentifier, device, protocolNr);
                        break;
                    case "error":
                    case "failure":
                        dataModel = this.CreateErrorDataModel(jsonDataModel, modelIdentifier, device);
                        break;
                    default:
                        dataModel = null;
                        ApplicationExpert.Instance.Logger.Debug(String.Format("{0} is an unknown dataidentifier!", modelIdentifier.Name));
                        break;
                }
                return dataModel;
            }
            catch (KeyNotFoundException e)
            {
                ApplicationExpert.Instance.Logger.Debug("CreateDatamodel: Key not found in dictionary! Message: " + e.Message);
                return null;
            }
            catch (Exception e)
            {
                ApplicationExpert.Instance.Logger.Debug(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates the serialized datamodel from the datamodel.
        /// </summary>
        /// <param name="dataModel">Datamodel that contains the request for data from the gateway.</param>
        /// <returns>JSON string datamodel.</returns>
        public string CreateSerializedDataModel(DataModel dataModel)
        {
            Dictionary<string, object> jsonDataModel = new Dictionary<string, object>();
            Dictionary<string, object> data = new Dictionary<string, object>();

            ModelIdentifier modelIdentifier = dataModel.ModelIdentifier;
            // Both tables are looked up by model and device address, so the same model on two
            // devices keeps separate tables.
            GatewayModelConfigTable modelConfigTable = this.modelConfiguration.GetModelConfigTable(modelIdentifier, dataModel.DeviceIdentifier.Address);
            GatewayModelDataTable modelDataTable = this.modelConfiguration.GetModelDataTable(modelIdentifier, dataModel.DeviceIdentifier.Address);
            
            // Without a config table the item offsets and lengths are unknown, so nothing can be
            // serialized.
            if (modelConfigTable == null)
            {
                ApplicationExpert.Instance.Logger.Debug(String.Format("{0} model does not exist in the modelconfiguration!", dataModel.ModelIdentifier.Name));
                return null;
            }

            if (modelDataTable != null)
            {
                // Index 0 is where CreateGenericDatamodel and CreateDataModelFromDataTable store
                // the flat array.
                byte[] rawData = dataModel.GetData(0);
                foreach (String key in modelDataTable.GetKeys())
                {
                    // The offset is the number after the first '.' in the key, for example
                    // "temp.12" gives 12. A key without a '.' throws IndexOutOfRangeException.
                    int itemOffset = Convert.ToInt32(key.Split(new char[] { '.' })[1]);
                    byte[] dataTableItem = modelDataTable.GetValue(key);
                    // The loop advances index, while the BlockCopy below must start from the
                    // item's first byte, so itemOffset has to stay unchanged.
                    int index = itemOffset;    // Don't change itemOffset!

                    for (int j = 0; j < dataTableItem.Length; j++)
                    {
                        // Only items whose current bytes differ from the stored table are sent.
                        // Example: the table holds "x.4" = [1,2] and rawData[4..5] = [1,3]. The
                        // second byte differs, so bytes 4 and 5 are copied and sent as [1,3]. If
                        // all bytes match, the key is left out. Raw data shorter than offset +
                        // length throws IndexOutOfRangeException.
                        if (rawData[index] != dataTableItem[j])
                        {
                            byte[] updatedData = new byte[dataTableItem.Length];
                            Buffer.BlockCopy(rawData, itemOffset, updatedData, 0, dataTableItem.Length);
                            ArrayList dataArray = this.CreateArrayListFromByteArray(updatedData);
                            data.Add(key, dataArray);
                            // The break stops the comparison at the first mismatch, so each key is
                            // added at most once.
                            break;
                        }
                        index++;
                    }
                }
            }
            else
            {
                // Without a data table there is nothing to compare against, so every configured
                // item is sent, with its length taken from the config table.
                byte[] rawData = dataModel.GetData(0);
                foreach (String key in modelConfigTable.GetKeys())
                {
                    int itemOffset = Convert.ToInt32(key.Split(new char[] { '.' })[1]);
                    byte itemLength = modelConfigTable.GetValue(key);

                    // Copy the value of the element to a lower array
                    byte[] extractedData = new byte[itemLength];
                    // BlockCopy throws ArgumentException if the raw data ends before offset +
                    // length.
                    Buffer.BlockCopy(rawData, itemOffset, extractedData, 0, itemLength);
                    ArrayList dataArray = this.CreateArrayListFromByteArray(extractedData);
                    data.Add(key, dataArray);
                }
            }

            // The result is null both when nothing changed and when the config table is missing,
            // so callers cannot tell the two cases apart.
            if (data.Count == 0)
            {
                return null;
            }

            jsonDataModel.Add(DATA, data);
            // This is a reverse lookup of the mapping by value. For an identifier that is not in
            // the mapping, FirstOrDefault returns a default pair whose Key is null.
            jsonDataModel.Add(DATAIDENTIFIER, this.modelIdentifierMapping.Where(modelId => modelId.Value == modelIdentifier).FirstOrDefault().Key);
            // The address is sent as a decimal string, which UpdateModelDataTable reads back with
            // Convert.ToByte.
            jsonDataModel.Add(DEVICEADDRESS, Convert.ToString(dataModel.DeviceIdentifier.Address));
            jsonDataModel.Add("type", "request");

            return this.json.Serialize(jsonDataModel);
        }

        /// <summary>
        /// Creates a serialized libDiscoverModel (request).
        /// </summary>
        /// <param name="connectionString">String that represents the com port or ip adres.</param>
        /// <param name="userLevel">The userlevel used to communicate with the device.</param>
        /// <param name="configurationPath">The path to the model configuration files.</param>
        /// <param name="loggerPath">The path to the logger files.</param>
        /// <returns>String representation of the libDiscoverModel.</returns>
        public string CreateSerializedDiscoverRequest(string connectionString, UserLevel userLevel, string configurationPath, string loggerPath)
        {
            Dictionary<string, object> connectionDetails = new Dictionary<string, object>();
            Dictionary<string, object> discoverRequest = new Dictionary<string, object>();

            // Split the gateway type from the connection details
            string[] tokenizeConnectionString = connectionString.Split(new char[] { ',', ':' });

            if (tokenizeConnectionString[0].Trim().Contains("05"))
            {
                // "05V1" also contains "05", so this inner test is what separates the two 05
                // variants.
                if (tokenizeConnectionString[0].Trim().Contains("05V1"))
                {
                    connectionDetails.Add("gateway", "gtw05v1");
                }
                else
                {
                    connectionDetails.Add("gateway", "gtw05");
                }
                ushort userOffset = Utils.getUserOffset();
                // The offset is only included when it is nonzero.
                if (userOffset != 0)
                {
                    connectionDetails.Add("userOffset", userOffset);
                }
            }
            else
            {
                connectionDetails.Add("gateway", "gtw06");
                // The gtw06 path needs at least two tokens; otherwise indexing throws
                // IndexOutOfRangeException.
                string ip = tokenizeConnectionString[1].Trim();
                connectionDetails.Add("ip", ip);
                // A first token containing "TEST" adds the user offset to the gtw06 request, as on
                // the 05 path.
                if (tokenizeConnectionString[0].Trim().Contains("TEST"))
                {
                    ushort userOffset = Utils.getUserOffset();
                    if (userOffset != 0)
                    {
                        connectionDetails.Add("userOffset", userOffset);
                    }
                }
            }

            connectionDetails.Add("userLevel", userLevel);

            discoverRequest.Add("workFolder", configurationPath);
            discoverRequest.Add("loggerPath", loggerPath);
            discoverRequest.Add("connectionDetails", connectionDetails);

            return this.json.Serialize(discoverRequest);
        }

        /// <summary>
        /// Creates a serialized request to the gateway for data.
        /// </summary>
        /// <param name="modelIdentifier">Identifier for the modelconfiguration element.</param>
        /// <param name="device">Device where the configuration belongs to.</param>
        /// <returns>Serialized datastring.</returns>
        public string CreateSerializedDataRequest(ModelIdentifier modelIdentifier, DeviceIdentifier device)
        {
            Dictionary<string, object> dataRequest = new Dictionary<string, object>();

            // Unlike CreateSerializedDataModel, the identifier here is the lowercased Name, not a
            // reverse lookup in modelIdentifierMapping.
            dataRequest.Add(DATAIDENTIFIER, modelIdentifier.Name.ToLower());
            dataRequest.Add(DEVICEADDRESS, Convert.ToString(device.Address));
            dataRequest.Add("type", "request");

            return this.json.Serialize(dataRequest);
        }

        /// <summary>
        /// Creates a serialized connectorsDiscoverModel.
        /// </summary>
        /// <param name="port"></param>
        /// <returns>String representation of the connectorsDiscoverModel</returns>
        public static string CreateSerializedDiscoverConnectorsRequest(ushort port)
        {
            // The method is static, so it cannot use the instance serializer.
            JavaScriptSerializer json = new JavaScriptSerializer();
            Dictionary<string, object> connectorsDiscoverModel = new Dictionary<string, object>();
            
            connectorsDiscoverModel.Add("", port);

            return json.Serialize(connectorsDiscoverModel);
        }

        /// <summary>
        /// Serializes a command model for the Gateway
        /// </summary>
        /// <param name="model">Contains the device and dataidentifier for the command.</param>
        /// <returns>String that contains the serialized model for the gateway.</returns>
        public string CreateSerializedCommandModel(DataModel model)
        {
            Dictionary<string, object> jsonCommandModel = new Dictionary<string, object>();
            jsonCommandModel.Add(DEVICEADDRESS, Convert.ToString(model.DeviceIdentifier.Address));
            
            // Only these four names map to commands. Any other name throws ArgumentException
            // rather than returning null, unlike the parse methods.
            switch (model.ModelIdentifier.Name)
            {
                case "error": // Blockings
                case "failure": // Lockings
                case "service.code":
                case "reset.device":
                    // For example, "error" becomes "reset.blocking" and "failure" becomes
                    // "reset.locking".
                    jsonCommandModel.Add("commandIdentifier", commandMapping[model.ModelIdentifier.Name]);
                    break;
                default:
                    throw new ArgumentException(String.Format("No command supported for datatype {0}!", model.ModelIdentifier.Name));
            }

            return this.json.Serialize(jsonCommandModel);
        }

        /// <summary>
        /// Creates a datamodel from the configuration file.
        /// </summary>
        /// <param name="modelIdentifier">Identifier for the datamodel.</param>
        /// <param name="device">Device identifier.</param>
        /// <returns>Request datamodel.</returns>
        public DataModel CreateDataModelFromDataTable(ModelIdentifier modelIdentifier, DeviceIdentifier device)
        {
            DataModel dataModel = new DataModel(modelIdentifier, device);
            try
            {
                // If the configuration has no data table for this model and address, dereferencing
                // it throws. The catch then logs the failure and returns null.
                GatewayModelDataTable modelDataTable = this.modelConfiguration.GetModelDataTable(modelIdentifier, device.Address);
                // The data goes to index 0, where CreateSerializedDataModel reads it.
                dataModel.AddData(0, CreateByteArrayFromModelDataTable(modelDataTable));
            }
            catch (Exception e)
            {
                ApplicationExpert.Instance.Logger.Debug(string.Format("Failed to create datamodel from modeldatatable for modelidentifier {0} and deviceidentifier {1}. Error: {2}", modelIdentifier, device, e.Message));
                return null;
            }

            return dataModel;
        }

        /// <summary>
        /// Validates the Gateway response.
        /// </summary>
        /// <param name="response">Json string response.</param>
        /// <returns>True when response is valid.</returns>
        public bool ValidateResponse(string response)
        {
            // A null response is invalid, and so is any object with a top-level "errorMessage"
            // key; everything else counts as valid. Malformed JSON makes Deserialize throw, and
            // that exception is not caught here.
            bool isValidResponse = true;

            if (response != null)
            {
                Dictionary<string, object> jsonDataModel = this.json.Deserialize<Dictionary<string, object>>(response);

                if (jsonDataModel.ContainsKey("errorMessage"))
                {
                    isValidResponse = false;
                }
            }
            else
            {
                isValidResponse = false;
            }

            return isValidResponse;
        }
        #endregion public interface

        #region private impl.

        /// <summary>
        /// Private method to create the offline discovery data (packets).
        /// </summary>
        /// <returns>The identification data for the device.</returns>
        private byte[] CreateDiscoveryData(byte protocolNumber, uint boilerCode, ushort parameterNumber, byte address,
                                            uint serialNumber, byte dF, byte dU, byte userLevel, string name)
        {
            // Builds a fixed-size packet whose length and layout depend on the protocol, with
            // unset bytes left at zero. The byte casts keep only the low byte in the default
            // unchecked context; for example, a boilerCode of 300 is stored as 44.
            byte[] identData;

            if (protocolNumber == (byte)ProtocolVersion.PSU)
            {
                // PSU uses 18 bytes: boiler code at 0, parameter number at 5, dF at 16 and dU at
                // 17.
                identData = new byte[18];
                identData[0] = (byte)boilerCode;
                identData[5] = (byte)parameterNumber;
                identData[16] = dF;
                identData[17] = dU;
            }
            else if (protocolNumber == (byte)ProtocolVersion.BDRPSU)
            {
                // BDRPSU uses 16 bytes, with boiler code and parameter number in the first two.
                identData = new byte[16];
                identData[0] = (byte)boilerCode;
                identData[1] = (byte)parameterNumber;
            }
            else if (protocolNumber == (byte)ProtocolVersion.RENDALIX)
            {
                // RENDALIX uses the same size as BDRPSU but places the two values at bytes 2 and
                // 3.
                identData = new byte[16];
                identData[2] = (byte)boilerCode;
                identData[3] = (byte)parameterNumber;
            }
            else if (protocolNumber == (byte)ProtocolVersion.PSUCAN)
            {
                identData = new byte[16];
                identData[0] = (byte)boilerCode;

                // PSU-slave devices need identification data from parametermap due to FW-issue.
                if (address == 4)
                {
                    // Address 4 only gets the parameter number, and its bytes 2 to 7 stay zero.
                    identData[1] = (byte)parameterNumber;
                }
                else
                {
                    identData[1] = dF;
                    identData[2] = dU;
                    identData[7] = (byte)parameterNumber;
                }
            }
            else if (protocolNumber == (byte)ProtocolVersion.MODBUS)
            {
                // MODBUS uses 10 bytes. With a boilerCode other than 1, all four bytes of the code
                // go to bytes 0-3 and both bytes of the parameter number go to bytes 5-6, in the
                // machine's byte order as produced by BitConverter. A boilerCode of exactly 1
                // takes the single-byte layout in bytes 0 and 1.
                identData = new byte[10];

                // Modbus with ADR485 has a relay function, so always use boilercode & parameternumber of the master-device
                if (boilerCode != 1)
                {
                    byte[] boNumberBytes = BitConverter.GetBytes(boilerCode);
                    byte[] paNumberBytes = BitConverter.GetBytes(parameterNumber);

                    System.Buffer.BlockCopy(boNumberBytes, 0, identData, 0, boNumberBytes.Length);
                    System.Buffer.BlockCopy(paNumberBytes, 0, identData, 5, paNumberBytes.Length);
                }
                else
                {
                    identData[0] = (byte)boilerCode;
                    identData[1] = (byte)parameterNumber;
                }
            }
            else if (protocolNumber == (byte)ProtocolVersion.BDRCAN)
            {
                byte[] boNumberBytes = BitConverter.GetBytes(boilerCode);
                byte[] paNumberBytes = BitConverter.GetBytes(parameterNumber);
                byte[] serialNumberBytes = BitConverter.GetBytes(serialNumber);
                byte[] nameBytes = null;                

                // The BDRCAN packet uses 31 bytes: 11 fixed bytes followed by a 20-byte name
                // field.
                identData = new byte[31];
                
                System.Buffer.BlockCopy(boNumberBytes, 0, identData, 0, boNumberBytes.Length);
                // This copy at offset 2 overwrites bytes 2-3 of the four boilerCode bytes, so only
                // the first two boilerCode bytes remain. Bytes 4-7 then take the serial number.
                System.Buffer.BlockCopy(paNumberBytes, 0, identData, 2, paNumberBytes.Length);
                System.Buffer.BlockCopy(serialNumberBytes, 0, identData, 4, serialNumberBytes.Length);
                identData[8] = dF;
                identData[9] = dU;
                identData[10] = userLevel;

                // A null name leaves the name field zero. Encoding.ASCII turns non-ASCII
                // characters into '?'.
                if (name != null)
                {
                    nameBytes = Encoding.ASCII.GetBytes(name);
                    // Longer names are cut to 20 bytes (offsets 11-30), and shorter ones are
                    // followed by zero bytes.
                    if (nameBytes.Length > 20)
                    {
                        System.Buffer.BlockCopy(nameBytes, 0, identData, 11, 20);
                    }
                    else
                    {
                        System.Buffer.BlockCopy(nameBytes, 0, identData, 11, nameBytes.Length);
                    }
                }
            }
            else
            {
                // An unknown protocol throws a plain Exception. The discover path only catches
                // NullReferenceException, so this exception reaches its caller.
                throw new Exception(string.Format("Unknown protocol! Number: {0}.", protocolNumber));
            }

            return identData;
        }

        /// <summary>
        /// Creates a generic datamodel.
        /// </summary>
        /// <param name="dataObject">JSON deserialized dictionary.</param>
        /// <param name="modelIdentifier">Identifier for the datamodel.</param>
        /// <param name="device">Device identifier.</param>
        /// <returns>Datamodel.</returns>
        private DataModel CreateGenericDatamodel(Dictionary<string, object> dataObject, ModelIdentifier modelIdentifier, DeviceIdentifier device)
        {
            DataModel dataModel = null;
            // A missing "data" key throws KeyNotFoundException, which CreateDatamodel catches. A
            // "data" value that is not an object gives null here.
            Dictionary<string, object> data = dataObject[DATA] as Dictionary<string, object>;

            if (data == null)
            {
                return dataModel;
            }

            // Both tables are built from the same items. The config table keeps each item's
            // length, and the data table keeps the item's bytes.
            GatewayModelConfigTable modelConfigTable = this.CreateModelConfigTable(data);
            GatewayModelDataTable modelDataTable = this.CreateModelDataTable(data);
            // The tables are reported before the bytes are flattened, so the configuration holds
            // what was just received for later delta serialization.
            this.NotifyModelConfiguration(modelConfigTable, modelDataTable, modelIdentifier, device.Address);
            byte[] dataBytes = this.CreateByteArrayFromModelDataTable(modelDataTable);

            if (dataBytes != null)
            {
                dataModel = new DataModel(modelIdentifier, device);
                dataModel.AddData(0, dataBytes);
            }
            
            return dataModel;
        }

        private DataModel CreateIdentificationDataModel(Dictionary<string, object> dataObject, ModelIdentifier modelIdentifier, DeviceIdentifier device, int protocolNr)
        {
            // PSUCAN identification nests one level deeper: data, then groups, then numbered
            // entries. Each numbered entry's key becomes its data index in the model. Other
            // protocols send one flat item list, stored at the device's address.
            if (protocolNr == (byte)Galdetor.Data.ProtocolVersion.PSUCAN)
            {
                DataModel dataModel = new DataModel(modelIdentifier, device);
                Dictionary<string, object> data = dataObject[DATA] as Dictionary<string, object>;

                if (data == null)
                {
                    return null;
                }

                foreach (String key in data.Keys)
                {
                    Dictionary<string, object> temp1 = data[key] as Dictionary<string, object>;
                    // A group that is not an object leaves temp1 null, and the
                    // NullReferenceException is turned into null by CreateDatamodel.
                    foreach (String key2 in temp1.Keys)
                    {
                        Dictionary<string, object> temp2 = temp1[key2] as Dictionary<string, object>;
                        // Entries that are not objects are skipped.
                        if (temp2 != null)
                        {
                            GatewayModelConfigTable modelConfigTable = this.CreateModelConfigTable(temp2);
                            GatewayModelDataTable modelDataTable = this.CreateModelDataTable(temp2);
                            this.NotifyModelConfiguration(modelConfigTable, modelDataTable, modelIdentifier, device.Address);
                            byte[] dataBytes = this.CreateByteArrayFromModelDataTable(modelDataTable);

                            if (dataBytes != null)
                            {
                                // The entry key must be numeric; otherwise Convert.ToInt64 throws
                                // FormatException, which CreateDatamodel turns into null.
                                dataModel.AddData(Convert.ToInt64(key2), dataBytes);
                            }
                        }
                    }
                }
                return dataModel;
            }
            else
            {
                DataModel dataModel = new DataModel(modelIdentifier, device);
                Dictionary<string, object> data = dataObject[DATA] as Dictionary<string, object>;

                if (data == null)
                {
                    return null;
                }

                // Same sequence as the generic builder, but the data is stored at the device's
                // address instead of index 0.
                GatewayModelConfigTable modelConfigTable = this.CreateModelConfigTable(data);
                GatewayModelDataTable modelDataTable = this.CreateModelDataTable(data);
                this.NotifyModelConfiguration(modelConfigTable, modelDataTable, modelIdentifier, device.Address);
                byte[] dataBytes = this.CreateByteArrayFromModelDataTable(modelDataTable);

                if (dataBytes != null)
                {
                    dataModel.AddData(device.Address, dataBytes);
                }
                return dataModel;
            }
        }

        private DataModel CreateErrorDataModel(Dictionary<string, object> dataObject, ModelIdentifier modelIdentifier, DeviceIdentifier device)
        {
            byte userNr = 0;
            DataModel dataModel = new DataModel(modelIdentifier, device);
            Dictionary<string, object> data = dataObject[DATA] as Dictionary<string, object>;
            // For example, FAILURE reads the "lockings" container; each item's "locking.nr"
            // becomes its index and "locking.data" holds its bytes. An identifier not in
            // errorTypeMapping throws KeyNotFoundException.
            string[] errorProperties = this.errorTypeMapping[modelIdentifier];
            string container = errorProperties[0];
            string blockNrKey = errorProperties[1];
            string dataKey = errorProperties[2];

            // A missing "data" object makes this line throw NullReferenceException, which
            // CreateDatamodel catches and turns into null.
            Dictionary<string, object> errorContainer = data[container] as Dictionary<string, object>;
            if (errorContainer == null)
            {
                return null;
            }
            
            foreach (String errorItem in errorContainer.Keys)
            {
                Dictionary<string, object> item = errorContainer[errorItem] as Dictionary<string, object>;

                // The number value must lie from 0 to 255, or Convert.ToByte throws
                // OverflowException.
                userNr = Convert.ToByte(item[blockNrKey]);
                Dictionary<string, object> temp = item[dataKey] as Dictionary<string, object>;

                // Items without an object under the data key are skipped, but their number has
                // already been read.
                if (temp != null)
                {
                    GatewayModelConfigTable modelConfigTable = this.CreateModelConfigTable(temp);
                    GatewayModelDataTable modelDataTable = this.CreateModelDataTable(temp);
                    this.NotifyModelConfiguration(modelConfigTable, modelDataTable, modelIdentifier, device.Address);
                    byte[] dataBytes = this.CreateByteArrayFromModelDataTable(modelDataTable);

                    if (dataBytes != null)
                    {
                        dataModel.AddData(userNr, dataBytes);
                    }
                }
            }

            return dataModel;
        }

        /// <summary>
        /// Notifies the model configuration of the new config and data tables.
        /// </summary>
        /// <param name="modelConfigTable">modelConfigTable</param>
        /// <param name="modelDataTable">ModelDataTable</param>
        /// <param name="modelIdentifier">modelIdentifier</param>
        /// <param name="deviceAddress">deviceAddress</param>
        private void NotifyModelConfiguration(GatewayModelConfigTable modelConfigTable, GatewayModelDataTable modelDataTable, ModelIdentifier modelIdentifier, byte deviceAddress)
        {
            // Only identifiers that the configuration already lists are stored. A data table is
            // stored only when its identifier is listed for config tables too. For example, an
            // identifier listed for config tables but not for data tables stores its lengths only,
            // so CreateSerializedDataModel later sends every item.
            if (this.modelConfiguration.GetModelConfigTableIdentifiers().Contains(modelIdentifier))
            {
                this.modelConfiguration.NotifyModelConfigTable(modelIdentifier, deviceAddress, modelConfigTable);

                if (this.modelConfiguration.GetModelDataTableIdentifiers().Contains(modelIdentifier))
                {
                    this.modelConfiguration.NotifyModelDataTable(modelIdentifier, deviceAddress, modelDataTable);
                }
            }
        }

        private GatewayModelConfigTable CreateModelConfigTable(Dictionary<string, object> jsonDataModel)
        {
            GatewayModelConfigTable modelConfigTable = new GatewayModelConfigTable();
            
            foreach (KeyValuePair<string, byte[]> x in this.ArrayListsToBytearrays(jsonDataModel))
            {
                // Item lengths over 255 make Convert.ToByte throw OverflowException.
                modelConfigTable.Add(x.Key, Convert.ToByte(x.Value.Length));
            }
            // Without raw.data.length, DataLength keeps whatever value the new table starts with.
            if (jsonDataModel.ContainsKey(RAWDATALENGTH))
            {
                modelConfigTable.DataLength = Convert.ToUInt16(jsonDataModel[RAWDATALENGTH]);
            }
            return modelConfigTable;
        }

        private GatewayModelDataTable CreateModelDataTable(Dictionary<string, object> jsonDataModel)
        {
            GatewayModelDataTable modelDataTable = new GatewayModelDataTable();

            foreach (KeyValuePair<string, byte[]> x in this.ArrayListsToBytearrays(jsonDataModel))
            {
                modelDataTable.Add(x.Key, x.Value);
            }
            // DataLength sizes the array in CreateByteArrayFromModelDataTable, so it must cover
            // the highest offset + length.
            if (jsonDataModel.ContainsKey(RAWDATALENGTH))
            {
                modelDataTable.DataLength = Convert.ToUInt16(jsonDataModel[RAWDATALENGTH]);
            }
            return modelDataTable;
        }

        /// <summary>
        /// Merges the items of a response into the data table already stored for its model and
        /// address. A missing table, a missing key or an unparsable item makes this return false
        /// after logging the full JSON. No config table is updated here.
        /// </summary>
        public bool UpdateModelDataTable(string JSONdataModel)
        {
            try
            {
                GatewayModelDataTable modelDataTable = null;
                Dictionary<string, object> jsonDataModel = this.json.Deserialize<Dictionary<string, object>>(JSONdataModel);
                ModelIdentifier modelIdentifier = this.modelIdentifierMapping[(string)jsonDataModel[DATAIDENTIFIER]];
                byte deviceAddress = Convert.ToByte(jsonDataModel[DEVICEADDRESS]);

                // Always update the datatable, the datatables contain our data
                modelDataTable = this.modelConfiguration.GetModelDataTable(modelIdentifier, deviceAddress);
                // "data" is assumed to be an object here; a null result makes
                // ArrayListsToBytearrays throw, and the method returns false.
                Dictionary<string, object> data = jsonDataModel[DATA] as Dictionary<string, object>;
                
                foreach (KeyValuePair<string, byte[]> x in this.ArrayListsToBytearrays(data))
                {
                    modelDataTable.Add(x.Key, x.Value);
                }

                return true;
            }
            catch (Exception e)
            {
                ApplicationExpert.Instance.Logger.Debug(string.Format("Failed to update modeldatatable. JSONdatamodel: {0}. Error: {1}", JSONdataModel, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Every key except raw.data.length must hold an array of numbers from 0 to 255 and follow
        /// the "name.offset" form. A non-array value leaves dataList null and throws
        /// NullReferenceException. An offset that is not a number throws FormatException.
        /// </summary>
        private Dictionary<string, byte[]> ArrayListsToBytearrays(Dictionary<string, object> jsonDataModel)
        {
            Dictionary<string, byte[]> concatenatedArrayLists = new Dictionary<string, byte[]>();

            foreach (String key in jsonDataModel.Keys)
            {
                if (key != RAWDATALENGTH)
                {
                    ArrayList dataList = jsonDataModel[key] as ArrayList;
                    // Each element is converted individually; for example, [12, 0, 255] becomes
                    // the bytes 0x0C, 0x00, 0xFF.
                    byte[] concatArrayList = new byte[dataList.Count];
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        concatArrayList[i] = Convert.ToByte(dataList[i]);
                    }

                    List<uint> usedOffsets = new List<uint>();
                    uint offset = Convert.ToUInt32(key.Split(new char[] { '.' })[1]);

                    if (!usedOffsets.Contains(offset))
                    {
                        concatenatedArrayLists.Add(key, concatArrayList);
                        usedOffsets.Add(offset);
                    }
                }
            }
            return concatenatedArrayLists;
        }

        /// <summary>
        /// A helper method to create the byte array of the data array.
        /// </summary>
        /// <param name="modelDataTable">Model data table that contains the data.</param>
        /// <returns>Array that contains the data.</returns>
        private byte[] CreateByteArrayFromModelDataTable(GatewayModelDataTable modelDataTable)
        {
            // Gaps between items stay zero, and a later item overwrites an earlier one where they
            // overlap. Example: with DataLength 6, "a.0" = [1,2] and "b.4" = [9] give
            // [1,2,0,0,9,0]. An item that reaches past DataLength makes BlockCopy throw
            // ArgumentException.
            byte[] data = new byte[modelDataTable.DataLength];

            foreach (String key in modelDataTable.GetKeys())
            {
                int itemOffset = Convert.ToInt32(key.Split(new char[] { '.' })[1]);
                byte[] dataTableItem = modelDataTable.GetValue(key);

                Buffer.BlockCopy(dataTableItem, 0, data, itemOffset, dataTableItem.Length);
            }
            return data;
        }

        /// <summary>
        /// A helper method to create an ArrayList from a Byte Array.
        /// </summary>
        /// <param name="byteArray">Byte array.</param>
        /// <returns>ArrayList.</returns>
        private ArrayList CreateArrayListFromByteArray(byte[] byteArray)
        {
            // Boxing the bytes into an ArrayList lets the serializer emit a JSON array of numbers,
            // the same shape that ArrayListsToBytearrays reads back.
            ArrayList arrayList = new ArrayList();
            foreach (byte value in byteArray)
            {
                arrayList.Add(value);
            }
            return arrayList;
        }

        private byte[] CreateByteArrayFromArrayList(ArrayList arrayList)
        {
            // Same element conversion as ArrayListsToBytearrays; values outside 0 to 255 throw
            // OverflowException.
            byte[] byteArray = new byte[arrayList.Count];
            for (int i = 0; i < arrayList.Count; i++)
            {
                byteArray[i] = Convert.ToByte(arrayList[i]);
            }
            return byteArray;
        }

        #endregion private impl.

    }
}
