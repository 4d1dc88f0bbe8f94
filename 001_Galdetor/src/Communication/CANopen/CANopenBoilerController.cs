/*
 * Reads and writes boiler data over CANopen by sending SDO requests through one connector, using
 * function objects from a factory that also tracks each node's rx/tx channel. Before touching a
 * node, AuthorizeNode runs a handshake: it gets a free channel, reads a challenge and a token,
 * writes the set-user-level functions, then reads the user level back to confirm it. Discovery
 * reads the controller at node 0x01 and each detected slave into a DISCOVER model, and a boiler
 * identifier is built from it. That identifier decides which datapoints XML is loaded per device
 * into a dictionary keyed by node address, and every model read or write looks up that dictionary.
 * desiredUserLevel drives both the handshake and which datapoints may be read or written.
 */
using System.Collections.Generic;
using Galdetor.Framework;
using Galdetor.Data;
using Galdetor.IO;
using Galdetor.Model;
using Galdetor.Configuration;
using System;

namespace Galdetor.Communication.CANopen
{
    public class CANopenBoilerController : BoilerController
    {
        /// <summary>
        /// Every SDO read and write goes through this single connector; CloseImpl closes it.
        /// </summary>
        private CANopenConnector canopenConnector = new CANopenConnector();
        /// <summary>
        /// Holds the per-node channel state: RequestAndSetFreeChannels changes it, GetData and
        /// SetData reset it on message timeouts, and IsChannelDefault reads it to decide whether a
        /// handshake is needed.
        /// </summary>
        private CANopenFunctionFactory canopenFunctionFactory = new CANopenFunctionFactory();
    
    	/// <summary>
    	/// Target level for the handshake, and the level compared against each datapoint's read or
    	/// write level in GetModelData and SetParameterData.
    	/// </summary>
    	private UserLevel desiredUserLevel;
        /// <summary>
        /// Keyed by node address and filled only by LoadConfigurations, which never replaces an
        /// existing entry; indexer lookups elsewhere throw KeyNotFoundException for a node with no
        /// loaded file.
        /// </summary>
        private Dictionary<byte, CANopenConfigurationFile> canopenConfigurationFiles = new Dictionary<byte, CANopenConfigurationFile>();
    	
		public CANopenBoilerController(BoilerIdentifierBuilder boilerIdentifierBuilder)
            : base(null, boilerIdentifierBuilder)
        {
			// Starts at GUEST level until SetUserLevelImpl asks for another.
			desiredUserLevel = UserLevel.GUEST;
        }
		
		#region Base class implementations
		
        /// <summary>
        /// Nothing is opened here; connection state is only changed by GetData, SetData and
        /// CloseImpl.
        /// </summary>
        protected override bool OpenImpl()
        {
            return true;
        }

        protected override void CloseImpl()
        {
            canopenConnector.Close();

            // The state is reported as not connected even if the connector was never used.
            UpdateConnection(ConnectionState.NOT_CONNECTED, "RENDALIX CAN");
        }
        
        /// <summary>
        /// The level is stored before Authorize runs, so both the skip check in
        /// AuthenticationRequired and the handshake compare against the new level; master and
        /// slaves are re-authorized now rather than on the next access.
        /// </summary>
        protected override void SetUserLevelImpl(UserLevel newUserLevel)
        {
            desiredUserLevel = newUserLevel;
            Authorize();
        }
        
        protected override IBoilerIdentifier GetBoilerIdentifierImpl()
        {
			// Controller's NodeId is always 0x1
			IBoilerIdentifier boilerIdentifier = null;

			// Discovery goes on only if the master node passes the handshake; otherwise null is
			// returned and no configuration can be loaded from it.
			if (AuthorizeNode((byte) 0x01))
			{
				// detect slave devices
				List<byte> nodeIds = CANopenRENDALIXProtocol.DetectSlaveDevices(this, canopenFunctionFactory);
				// Master data is stored under key 1 and each slave under its own node id, all in
				// one model.
				DataModel discoveryModel = null;
				
				List<CANopenFunction> discoveryControllerFunctions =
                                canopenFunctionFactory.CreateDiscoveryFunctions(0x01);
                        // Functions whose read fails leave zeros in their slot of the 31-byte
                        // buffer rather than failing the whole discovery.
                        byte[] outGoingdata = GetDiscoveryData(discoveryControllerFunctions, 31);

				if (outGoingdata != null)
				{
					discoveryModel = new DataModel(ModelIdentifier.DISCOVER, DeviceIdentifier.GetDefaultDevice((byte) 0x06, ModelIdentifier.IDENTIFICATION, (byte) 0x01));
					// The master's raw discovery bytes go in under key 1, and the type fields
					// below are also taken from them.
					discoveryModel.AddData(1L, outGoingdata);

					/* controller outgoingdata:
                    * [0,1] device type; [2,3] device type model. */
					byte[] controllerType = new byte[(ushort) CANopenProtocol.GetDatatypeSize("UINT16")];
					controllerType[0] = outGoingdata[0];
					controllerType[1] = outGoingdata[1];
					// BitConverter uses the machine's byte order; on a little-endian machine bytes
					// 0x34, 0x12 give 0x1234.
					ushort controllerTypeClass = BitConverter.ToUInt16(controllerType, 0);

					byte[] controllerModel = new byte[(ushort) CANopenProtocol.GetDatatypeSize("UINT16")];
					controllerModel[0] = outGoingdata[2];
					controllerModel[1] = outGoingdata[3];
					ushort controllerModelCode = BitConverter.ToUInt16(controllerModel, 0);
					
					// A slave that fails its handshake, or whose discovery read returns null, is
					// left out of the model instead of stopping discovery.
					foreach (byte nodeId in nodeIds)
					{
						if (AuthorizeNode(nodeId))
						{
							List<CANopenFunction> discoveryFunctions = canopenFunctionFactory.CreateDiscoveryFunctions(nodeId);
							byte[] data = GetDiscoveryData(discoveryFunctions, 31);
							
							if (data != null)
							{
								discoveryModel.AddData(nodeId, data);
							}
						}
					}
					
					boilerIdentifier = boilerIdentifierBuilder.CreateBoilerIdentifier(discoveryModel, (byte) 0x06, 11, (uint) controllerTypeClass, controllerModelCode);
				}
			}
			
			return boilerIdentifier;
        }
		
        /// <summary>
        /// The read passes RaiseError false, so communication failures arrive as null here instead
        /// of as exceptions; only the first byte of the reply is mapped to a level.
        /// </summary>
        private UserLevel GetCurrentUserLevel(byte nodeId)
		{
			byte[] userLevelRaw = GetData(canopenFunctionFactory.CreateRequestUserLevelFunction(nodeId), false);
			if (userLevelRaw == null)
			{
				ApplicationExpert.Instance.Logger.Debug(string.Format("Failed to get userlevel on the current channel for device with nodeId {0}!", nodeId));
				// A failed read is treated as GUEST level. The caller can then see a mismatch and
				// try to log in again.
				return UserLevel.GUEST;
			}
            return CANopenProtocol.GetUserLevel(userLevelRaw[0]);
		} 
		
        /// <summary>
        /// A channel value of 0 throws CANopenException and a missing or wrong-length reply throws
        /// CommunicationException; AuthorizeNode catches both. On success TX and RX are switched to
        /// the same channel number for this node.
        /// </summary>
        private void RequestAndSetFreeChannels(byte nodeId)
		{
			byte[] freeChannel = GetData(canopenFunctionFactory.CreateRequestFreeChannelFunction(nodeId), true);
			
			if (freeChannel != null
			    && freeChannel.Length == 1)
			{
				ApplicationExpert.Instance.Logger.Debug(string.Format("Requested channel for nodeId {0} is {1}.", nodeId, freeChannel[0]));
				byte newChannel = freeChannel[0];
				if (newChannel == 0)
				{
					throw new CANopenException("User authentication has failed. No free channel available");
				}
				else
				{
					canopenFunctionFactory.ChangeChannel(ChannelType.TX, newChannel, nodeId);
					
					canopenFunctionFactory.ChangeChannel(ChannelType.RX, newChannel, nodeId);
				}
			}
			else
			{
				throw new CommunicationException("Requesting a free channel failed. No data was received.");
			}
		}    	
        
		/// <summary>
		/// Results of each AuthorizeNode call are ignored here, so a failing node is only logged
		/// and the rest are still tried, master first.
		/// </summary>
		private void Authorize()
		{
			// Update channels
			// Master device
			AuthorizeNode((byte) 0x01);
			
			// Slave devices
			foreach (byte nodeId in CANopenRENDALIXProtocol.DetectSlaveDevices(this, canopenFunctionFactory))
			{
				AuthorizeNode(nodeId);
			}
		}
		
		/// <summary>
		/// A node still on its default channel always gets the full handshake. Only on a
		/// non-default channel is the level read; for example, with GUEST desired, a node reporting
		/// GUEST (or whose read fails, which also yields GUEST) is skipped.
		/// </summary>
		private bool AuthenticationRequired(byte nodeId)
		{
			if (!canopenFunctionFactory.IsChannelDefault(nodeId))
			{
				// Check if the nodeId already has the desired userlevel on its current channel -> no need
				// for the authentication handshake, if this is the case
				UserLevel currentUserLevel = GetCurrentUserLevel(nodeId);
				if (currentUserLevel == desiredUserLevel)
				{
					ApplicationExpert.Instance.Logger.Debug(string.Format("CANopen authentication INGORED, because the desired UserLevel is already achieved: {0}",
					                                        currentUserLevel));
					
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Returns true when no handshake is needed or the reread level matches, and false when a
		/// CANopenException or CommunicationException is caught; any other exception passes to the
		/// caller.
		/// </summary>
		private bool AuthorizeNode(byte nodeId)
		{
			try
			{
				if(AuthenticationRequired(nodeId))
				{
					// Request freeChannel and set rx/tx channels
					RequestAndSetFreeChannels(nodeId);

					// Get challenge and response: is serialnumber/progress token
					byte[] challengeArray = GetData(canopenFunctionFactory.CreateRequestSerialNumberFunction(nodeId), false);
					byte[] responseArray = GetData(canopenFunctionFactory.CreateRequestTokenFunction(nodeId), false);
					
					// If the challenge or token is missing or not exactly 4 bytes, no
					// set-user-level functions are written, yet the level check below still runs,
					// so the node passes only if it already holds the desired level.
					if (challengeArray != null
					    && challengeArray.Length == 4
					    && responseArray != null
					    && responseArray.Length == 4)
					{
						byte[] challenge = new byte[(uint) CANopenProtocol.GetDatatypeSize("UINT32")];
						challenge[0] = challengeArray[0];
						challenge[1] = challengeArray[1];
						challenge[2] = challengeArray[2];
						challenge[3] = challengeArray[3];
                        // Same byte-order rule as BitConverter elsewhere: on little-endian, bytes
                        // 01 00 00 00 give 1.
                        uint iChallenge = System.BitConverter.ToUInt32(challenge, 0);
						
						byte[] response = new byte[(uint) CANopenProtocol.GetDatatypeSize("UINT32")];
						response[0] = responseArray[0];
						response[1] = responseArray[1];
						response[2] = responseArray[2];
						response[3] = responseArray[3];
                        uint iResponse = System.BitConverter.ToUInt32(response, 0);

						// The functions are built from challenge, token and the numeric level and
						// are written in list order; a timeout inside SetData throws
						// CommunicationException, which is caught below.
						foreach (CANopenFunction canopenFunction in canopenFunctionFactory.CreateSetUserLevelFunctions(iChallenge, iResponse, CANopenProtocol.GetCANopenUserLevel(desiredUserLevel), nodeId))
						{
							SetData(canopenFunction);
						}
					}
					
					// Rereading confirms the handshake instead of trusting the writes; a mismatch
					// becomes a CANopenException handled by the catch blocks.
					UserLevel currentUserLevel = GetCurrentUserLevel(nodeId);
					// Check if the new userlevel has been achieved
					if(desiredUserLevel != currentUserLevel)
					{
						throw new CANopenException(string.Format("User authentication has failed. Requested: {0}, Current: {1}",
						                                         desiredUserLevel,
						                                         currentUserLevel));
					}
					else
					{
						ApplicationExpert.Instance.Logger.Info(string.Format("CANopen authentication SUCCEEDED. UserLevel: {0}",
						                                       currentUserLevel));
						return true;
					}
				}				
			}
			catch (CANopenException canopenException)
			{
				ApplicationExpert.Instance.Logger.Error(string.Format("Failed to authorize on nodeId {0}", nodeId));
				return false;
			}
			catch (CommunicationException communicationException)
			{
				ApplicationExpert.Instance.Logger.Error(string.Format("Failed to authorize on nodeId {0}", nodeId));
				return false;
			}
			return true;
		}

        /// <summary>
        /// The handshake result is not checked, so the read goes ahead on whatever channel the node
        /// is on.
        /// </summary>
        protected override DataModel GetDataModelImpl(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
        {
        	DataModel model = null;

			AuthorizeNode(deviceIdentifier.Address);

			ApplicationExpert.Instance.Logger.Debug(string.Format("CANopenBoilerController getting DataModel (ModelIdentifier={0} for NodeId={1}.",
			                                        modelIdentifier.Name, deviceIdentifier.Address));

			// Without a loaded configuration no model can be read, so null is returned.
			if (!AssertDatapointsConfigurationLoaded(deviceIdentifier.Address))
			{
				return model;
			}

			// Error and failure models are read as arrays and split into entries; all other types
			// are read as one flat buffer.
			DataType dataType = modelIdentifier.DataType;
			if(dataType == DataType.ERROR || dataType == DataType.FAILURE)
			{
				model = GetErrorOrFailureModel(modelIdentifier, deviceIdentifier);
			}
			else
			{
				model = GetModel(modelIdentifier, deviceIdentifier);
			}

			return model;
        }
        
		/// <summary>
		/// Builds a model with one row per error or failure entry, numbered from 1; returns null if
		/// no functions exist, the read fails or the buffer cannot be split.
		/// </summary>
		private DataModel GetErrorOrFailureModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			DataModel model = null;
			
			// get the array? consisting of single events (in canopen there wont be an arrayable system)
			List<CANopenFunction> arrayCANopenFunctions = canopenFunctionFactory.CreateFunctions(modelIdentifier.DataType, canopenConfigurationFiles[deviceIdentifier.Address], deviceIdentifier.Address);
			if (arrayCANopenFunctions.Count == 0)
			{
				return model;
			}

			// this is not for 1 error, this is for the whole arrayable data
			int dataLength = canopenFunctionFactory.GetDataLength(modelIdentifier.DataType, canopenConfigurationFiles[deviceIdentifier.Address]);
			// The entry count is read separately from the first function's array count, and
			// GetErrorsFromData later caps it by how many entries fit in the data.
			int nrOfErrors = CANopenRENDALIXProtocol.GetArrayCount(this, arrayCANopenFunctions[0], canopenFunctionFactory);

			// this gets the errors in ONE array
			byte[] data = GetModelData(arrayCANopenFunctions, dataLength);
			
			// now convert this array to single arrays for each type(error and failure are stored in different arryas)
			if (data != null)
			{
				List<byte[]> errors = CANopenRENDALIXProtocol.GetErrorsFromData(modelIdentifier, data, canopenFunctionFactory, canopenConfigurationFiles[deviceIdentifier.Address], nrOfErrors, deviceIdentifier.Address);
				if (errors != null)
				{
					// A successful split with no matching entries still gives a model, just an
					// empty one, rather than null.
					model = new DataModel(modelIdentifier, deviceIdentifier);
					int errorIndex = 1;
					foreach (byte[] error in errors)
					{
						model.AddData(errorIndex, error);
						errorIndex++;
					}
				}
			}
			return model;
		}

        /// <summary>
        /// Reads one flat buffer and stores it as row 0, except for IDENTIFICATION, which is keyed
        /// by the node address as in discovery.
        /// </summary>
        private DataModel GetModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
        {
        	DataModel model = null;
			byte[] data = null;
			
			// get the array? consisting of single events (in canopen there wont be an arrayable system)
			List<CANopenFunction> canopenFunctions = canopenFunctionFactory.CreateFunctions(modelIdentifier.DataType, canopenConfigurationFiles[deviceIdentifier.Address], deviceIdentifier.Address);
			if (canopenFunctions.Count == 0)
			{
				return null;
			}
			
			// normal 1 amount of data!
			int dataLength = canopenFunctionFactory.GetDataLength(modelIdentifier.DataType, canopenConfigurationFiles[deviceIdentifier.Address]);
			// this gets the data in one line
			data = GetModelData(canopenFunctions, dataLength);

			if (data != null)
			{
				model = new DataModel(modelIdentifier, deviceIdentifier);
				if (modelIdentifier.Equals(ModelIdentifier.IDENTIFICATION))
				{
					model.AddData(deviceIdentifier.Address, data);
				}
				else
				{
					model.AddData(0, data);
				}
			}

			return model;
        }
        
        /// <summary>
        /// Each reply is copied to its function's ByteIndex for BufferLength bytes; failed reads
        /// leave zeros and the buffer is returned anyway, never null.
        /// </summary>
        private byte[] GetDiscoveryData(List<CANopenFunction> listOfCANopenFunctions, int modelDataLength)
        {
            byte[] result = new byte[modelDataLength];
            byte[] singleData = null;

            foreach (CANopenFunction canopenFunction in listOfCANopenFunctions)
            {
                singleData = GetData(canopenFunction, false);

                if (singleData != null)
				{
					Buffer.BlockCopy(singleData, 0, result, (int) canopenFunction.ByteIndex, (int) canopenFunction.BufferLength);
				}
            }
             return result;
        }
        
        /// <summary>
        /// Unlike GetDiscoveryData, any failed read returns null for the whole model, while
        /// datapoints skipped for user level just stay zero in the result.
        /// </summary>
        private byte[] GetModelData(List<CANopenFunction> listOfCANopenFunctions, int modelDataLength)
        {
            byte[] result = new byte[modelDataLength];
            byte[] singleData = null;

            foreach (CANopenFunction canopenFunction in listOfCANopenFunctions)
            {
            	// Readlevel 0 or above 5 falls back to 1. For example, Readlevel 7 becomes 1 and
            	// is read by any level mapping to at least 1, while Readlevel 3 needs a numeric
            	// user level of 3 or more.
            	uint readLevel = 1;
                // Only use readlevel values between 1-5
				if (canopenFunction.Readlevel != 0
                    && 5 >= canopenFunction.Readlevel)
                {
                	readLevel = canopenFunction.Readlevel;
                }
                // Only fetch data if the user level is high enough
                if (CANopenProtocol.GetCANopenUserLevel(desiredUserLevel) >= readLevel)
                {
		            // Arrays are read through the protocol helper with the configuration of the
		            // function's own node, and the whole returned array is copied in at ByteIndex.
		            if (canopenFunctionFactory.IsArray(canopenFunction))
		            {
						byte[] arrayData = CANopenRENDALIXProtocol.GetArrayData(this, canopenConfigurationFiles[canopenFunction.NodeId], canopenFunction, 
						                                                   canopenFunctionFactory);
		                if (arrayData == null)
		                {
		                    return null;
		                }
		                else
		                {
		                	Buffer.BlockCopy(arrayData, 0, result, canopenFunction.ByteIndex, arrayData.Length);
		                }
		            }
		            else
		            {
		                singleData = GetData(canopenFunction, false);
		                if (singleData == null)
		                {
		                    return null;
		                }
		                Buffer.BlockCopy(singleData, 0, result, canopenFunction.ByteIndex, (int) canopenFunction.BufferLength);
		            }
                }
            }
            
            return result;
        }
        
        /// <summary>
		/// Be aware that you have to close the active channel that belongs to the given nodeId with a logout message to free the channel
		/// </summary>
        public byte[] GetData(CANopenFunction canopenFunction, bool RaiseError)
        {
            // At most two attempts. A message timeout (error 31) on the first attempt falls into
            // the else branch and is retried; on the second it resets the node's channels and
            // returns null even when RaiseError is true. Other errors are rethrown only on the
            // second attempt and only with RaiseError true.
            for (int index = 0; index < 2; index++)
            {
                try
                {
					byte[] data = canopenConnector.ReadSDO(canopenFunction);
                    UpdateConnection(ConnectionState.CONNECTED, "RENDALIX CAN");

                    return data;
                }
				//Try-catch clause for: The errors -sysWAIT_CHCFREE_TIMEOUT- Time out waiting for a free Channel
				//  and the -sysWAIT_FOR_MESSAGE_TIMEOUT- Time out waiting for a desired Message(Message not received) errors.
                catch (CommunicationException ce)
                {
                	// The explicit communication object is not supported by the remote endpoint
                	if (ce.Message.Contains(CANopenProtocol.GetBDRcanLibErrorstring(54)))
                	{
						ApplicationExpert.Instance.Logger.Warning(ce.Message);
						// A zero-filled buffer of BufferLength is returned, not null, so callers
						// treat the object as read with value 0.
						return new byte[canopenFunction.BufferLength];
                	}
                	if (ce.Message.Contains(CANopenProtocol.GetBDRcanLibErrorstring(31))
                	    && index + 1 >= 2)
                	{
						ApplicationExpert.Instance.Logger.Warning(ce.Message);
						// Resetting the channels returns the node to its default channel, so the
						// next AuthenticationRequired call forces a full handshake.
						canopenFunctionFactory.ResetChannels(canopenFunction.NodeId);
                        UpdateConnection(ConnectionState.NOT_CONNECTED, "RENDALIX CAN");
                	}
                	else
                	{
                        ApplicationExpert.Instance.Logger.Error(ce.Message);
                        UpdateConnection(ConnectionState.NOT_CONNECTED, "RENDALIX CAN");

                        if (RaiseError)
                        {
                            if (index + 1 >= 2)
                            {
                                throw;
                            }
                        }
                	}
                }
            }
            // Reached only after two failed attempts that did not rethrow.
            return null;
        }

        /// <summary>
        /// Authorizes the node, then dispatches by data type; an unsupported type throws
        /// ArgumentException carrying the model identifier.
        /// </summary>
        protected override void SetDataModelImpl(DataModel dataModel)
        {
       		byte nodeId = dataModel.DeviceIdentifier.Address;
        	AuthorizeNode(nodeId);
        	
        	DataType modelType = dataModel.ModelIdentifier.DataType;
        	// The return value is ignored; the PARAMETER and COUNTER handlers index the
        	// configuration dictionary directly and throw KeyNotFoundException if nothing was
        	// loaded.
        	AssertDatapointsConfigurationLoaded(nodeId);
       		
       		switch (modelType)
            {
                case DataType.PARAMETER:
                    SetParameterModel(dataModel, nodeId);
                    break;
                case DataType.COUNTER:
                    ResetCounters(dataModel, nodeId);
                    break;
                case DataType.ERROR:
                case DataType.FAILURE:
                	ResetErrorsAndFailures(nodeId);
                    break;
                case DataType.BOILER_CONFIG_NR:
                    SetBoilerConfigurationNumbers(dataModel, nodeId);
                    break;
                case DataType.RESET_DEVICE:	
        	    	ResetDevice(nodeId);
                	break;
                default :
                    throw new ArgumentException(dataModel.ModelIdentifier.ToString());
            }
        }
        
        /// <summary>
        /// The whole of row 0 is handed on, and each function picks its part through the factory.
        /// </summary>
        private void SetParameterModel(DataModel parameterModel, byte nodeId)
        {
            List<CANopenFunction> canopenFunctions = canopenFunctionFactory.CreateFunctions(DataType.PARAMETER, canopenConfigurationFiles[nodeId], nodeId);
            SetParameterData(canopenFunctions, parameterModel.GetData(0));
        }
        
        /// <summary>
        /// Same level rule as reads: Writelevel 0 or above 5 counts as 1, and functions above the
        /// current numeric level are simply not written.
        /// </summary>
        private void SetParameterData(List<CANopenFunction> listOfCANopenFunctions, byte[] parameterData)
        {
            foreach (CANopenFunction canopenFunction in listOfCANopenFunctions)
            {
            	uint writeLevel = 1;
                // Only use writelevel values between 1-5
				if (canopenFunction.Writelevel != 0
                    && 5 >= canopenFunction.Writelevel)
                {
                	writeLevel = canopenFunction.Writelevel;
                }
                // Only write data if the user level is high enough
                if (CANopenProtocol.GetCANopenUserLevel(desiredUserLevel) >= writeLevel)
                {
					CANopenFunction functionToSet = canopenFunctionFactory.AddDataToFunction(canopenFunction, parameterData);
                    SetData(functionToSet);
                }
            }
        }
        
        /// <summary>
        /// No user-level check is made here, unlike SetParameterData; arrays are written element by
        /// element through the protocol helper.
        /// </summary>
        private void SetModelData(List<CANopenFunction> listOfCANopenFunctions, byte[] modelData)
        {
            foreach (CANopenFunction canopenFunction in listOfCANopenFunctions)
            {
                if (canopenFunctionFactory.IsArray(canopenFunction))
                {
					CANopenRENDALIXProtocol.SetArrayData(this, canopenConfigurationFiles[canopenFunction.NodeId], canopenFunction, 
					                                canopenFunctionFactory, modelData);
					                               
                }
                else
                {
                    CANopenFunction functionToSet = canopenFunctionFactory.AddDataToFunction(canopenFunction, modelData);
                    SetData(functionToSet);
                }
            }
        }
        
        /// <summary>
		/// Be aware that you have the privilage to write i.e. you need AD authority
		/// </summary>
        public void SetData(CANopenFunction canopenFunction)
        {
            // Set only after WriteSDO returns, so the finally block reports CONNECTED only for a
            // real write; failures never set NOT_CONNECTED here.
            bool connected = false;
            try
            {
                canopenConnector.WriteSDO(canopenFunction);
                connected = true;
            }
            // Try-catch clause for: The errors -sysWAIT_CHCFREE_TIMEOUT- Time out waiting for a free Channel
			//  and the -sysWAIT_FOR_MESSAGE_TIMEOUT- Time out waiting for a desired Message(Message not received) errors.
            catch(CommunicationException communicationException)
            {
            	// The explicit communication object is not supported by the remote endpoint
            	if (communicationException.Message.Contains(CANopenProtocol.GetBDRcanLibErrorstring(54)))
            	{
					ApplicationExpert.Instance.Logger.Warning(communicationException.Message);
            	}
            	// sysWAIT_FOR_MESSAGE_TIMEOUT
            	else if (communicationException.Message.Contains(CANopenProtocol.GetBDRcanLibErrorstring(31)))
            	{
					ApplicationExpert.Instance.Logger.Warning(communicationException.Message);
					// After a message timeout the node falls back to its default channel before
					// the exception is rethrown, so the next access re-authorizes.
					canopenFunctionFactory.ResetChannels(canopenFunction.NodeId);
					throw;
            	}
				else
            	{
            		throw;
            	}
            }
            finally
            {
                if (connected)
                {
                    UpdateConnection(ConnectionState.CONNECTED, "RENDALIX CAN");
                }
            }
        }
        
        /// <summary>
        /// Reset all counters that are set.
        /// </summary>
        /// <param name="counterModel">
        /// A <see cref="Galdetor.Model.DataModel"/>
        /// </param>
        private void ResetCounters(DataModel counterModel, byte nodeId)
        {
            // Reads current counter values first so that only the counters chosen for reset are
            // changed when the whole block is written back.
            List<CANopenFunction> canopenFunctions = canopenFunctionFactory.CreateFunctions(DataType.COUNTER, canopenConfigurationFiles[nodeId], nodeId);
            int dataLength = canopenFunctionFactory.GetDataLength(DataType.COUNTER, canopenConfigurationFiles[nodeId]);
            byte[] currentData = GetModelData(canopenFunctions, dataLength);
            byte[] reset = counterModel.GetData(0);
            if (currentData != null)
            {
                // Merge rule: where the requested byte is 0 the counter becomes 0, otherwise the
                // current value stays. For example, current [5,7,9] and requested [0,1,0] give
                // [0,7,0]. The requested row must be at least as long as the current data.
                for (int index = 0; index < currentData.Length; index++)
                {
                    // Each counter should be 0 according to Galdetor protocol
                    byte counter = reset[index];
                    if (counter == 0)
                    {
                        currentData[index] = counter;
                    }
                }
            }
            else
            {
                // If the current values cannot be read, nothing is written.
                return;
            }

			// The function list is built again before writing, rather than reusing the list passed
			// to GetModelData.
			canopenFunctions = canopenFunctionFactory.CreateFunctions(DataType.COUNTER, canopenConfigurationFiles[nodeId], nodeId);
            SetModelData(canopenFunctions, currentData);
        }
        
        /// <summary>
        /// Reset all errors and failures that are set for the device with the given nodeId.
        /// </summary>
        private void ResetErrorsAndFailures(byte nodeId)
        {
            // Function index for errors: all errors and failures, there is no need to
            // use a Model the parameter is a list of functions
            CANopenFunction canopenFunction = canopenFunctionFactory.CreateResetErrorsFunction(nodeId);
            
            List<CANopenFunction> resetAllErrorFunctions = new List<CANopenFunction>();
            resetAllErrorFunctions.Add(canopenFunction);
			// A single zero byte is the value written to the reset function.
			byte[] processedData = new byte[1];
			processedData[0] = 0;
			
			SetModelData(resetAllErrorFunctions, processedData);
        }

        /// <summary>
        /// Reset the device, with this there will be a total reset of the device
        /// </summary>
        private void ResetDevice(byte nodeId)
        {
            CANopenFunction canopenFunction = canopenFunctionFactory.CreateResetDeviceFunction(nodeId);
            
            // Runs through the command handshake; the returned result is not used here.
            CANopenRENDALIXProtocol.SendCommand(this, canopenFunctionFactory, canopenFunction);
        }
        
        /// <summary>
        /// Sets BoilerConfigurationNumbers on controller's Component Struct (device function).
        /// </summary>
        /// <param name="boilerConfigurationNumbersModel">
        /// A <see cref="Galdetor.Model.DataModel"/>
        /// </param>
        /// <exception cref="ArgumentException">
        /// </exception>
        /// <exception cref="Galdetor.Communication.CommunicationException">
        /// </exception>
        private void SetBoilerConfigurationNumbers(DataModel boilerConfigurationNumbersModel, byte nodeId)
        {
            CANopenFunction canopenFunction = canopenFunctionFactory.CreateSetBoilerConfigNrFunction(boilerConfigurationNumbersModel, nodeId);
            
            // SendCommand returns null only when the final result read fails; the other failures
            // throw from inside it.
            byte[] result = CANopenRENDALIXProtocol.SendCommand(this, canopenFunctionFactory, canopenFunction);
			if (result == null)
			{
                throw new CommunicationException("Failed to change BoilerConfiguration codes: no response was received from the boiler.");
			}

            string savedConfigurationCodes = Utils.ToString(boilerConfigurationNumbersModel.TableRows[0]);

            // Verifies by reading the model back through the base GetDataModel and comparing
            // string forms of row 0; a mismatch is only logged as a warning, not thrown.
            DataModel loadedBoilerConfigurationNumbersModel = GetDataModel(boilerConfigurationNumbersModel.ModelIdentifier, boilerConfigurationNumbersModel.DeviceIdentifier);
            string loadedConfigurationCodes = string.Empty;
            if (loadedBoilerConfigurationNumbersModel != null && loadedBoilerConfigurationNumbersModel.TableRows.ContainsKey(0))
            {
                loadedConfigurationCodes = Utils.ToString(loadedBoilerConfigurationNumbersModel.TableRows[0]);
            }

            if (savedConfigurationCodes == loadedConfigurationCodes)
            {
                ApplicationExpert.Instance.Logger.Info(string.Format("Successfully changed BoilerConfigurationNumbers to {0}.", loadedConfigurationCodes));
            }
			else
			{
				ApplicationExpert.Instance.Logger.Warning(string.Format("Failed to change BoilerConfiguration codes: values not set properly. Expected={0}, Actual={1}",
				                                          savedConfigurationCodes, loadedConfigurationCodes));
			}
        }

		/// <summary>
		/// On a missing entry this reruns full discovery, including handshakes on every node, and
		/// loads configurations; returns whether this node now has a file.
		/// </summary>
		private bool AssertDatapointsConfigurationLoaded(byte nodeId)
        {
            if (!canopenConfigurationFiles.ContainsKey(nodeId))
            {
                // Try to load datapoint configurations based on the most recently identified boiler
                IBoilerIdentifier boilerIdentifier = GetBoilerIdentifierImpl();
                if (boilerIdentifier != null)
                {
                	LoadConfigurations(boilerIdentifier);
                }
                // Fail
                if (!canopenConfigurationFiles.ContainsKey(nodeId))
                {
                    ApplicationExpert.Instance.Logger.Debug(string.Format("Failed to load datapoints configuration for nodeId {0}!", nodeId));
                    
                    return false;
                }
            }
            
            return true;
        }
        
		/// <summary>
		/// The master's file name comes from the boiler type and every other device's from a
		/// prefix, each with "_datapoints.xml" appended, so prefix "X" loads "X_datapoints.xml". An
		/// empty name throws and stops the remaining devices, a file that fails to load is skipped
		/// with a warning, and entries already present are kept.
		/// </summary>
		private void LoadConfigurations(IBoilerIdentifier boilerIdentifier)
		{
			FileManager fm = (FileManager) ApplicationExpert.Instance.FileManager;
			foreach (DeviceIdentifier device in boilerIdentifier.ConnectedDevices)
			{
				// get the filename
                string configurationName;
				if (device.Address == 0x1)
                {
					configurationName = boilerIdentifier.BoilerType.FileName;
                    if (String.IsNullOrEmpty(configurationName))
                    {
                        throw new ConfigurationException(string.Format("Cannot determine datapoints filename for this boiler: {0}", ((BoilerTypeBase) boilerIdentifier.BoilerType).Description));
                    }
                }
                else
                {
                    configurationName = boilerIdentifier.CreateConfigurationNamePrefix(device);
                    if (String.IsNullOrEmpty(configurationName))
                    {
                        throw new ConfigurationException(string.Format("Cannot determine datapoints filename for this device: {0}", device.ToString()));
                    }
                }
				CANopenConfigurationFile configurationFile = null;
				try
				{
					configurationFile = fm.LoadCANopenConfigurationFile(configurationName + "_datapoints" + ".xml");
				}
				catch (ConfigurationException ce)
				{
                    ApplicationExpert.Instance.Logger.Warning(ce);
                    continue;
				}

				if (!canopenConfigurationFiles.ContainsKey(device.Address))
				{
					canopenConfigurationFiles.Add(device.Address, configurationFile);
				}
				
	        }
		}       
        
        /// <summary>
        /// Messages are never checked on this transport; every pair is accepted.
        /// </summary>
        protected override bool CheckMessageImpl(Message questionMessage, Message answerMessage)
        {
            return true;
        }
		#endregion
    }
}
