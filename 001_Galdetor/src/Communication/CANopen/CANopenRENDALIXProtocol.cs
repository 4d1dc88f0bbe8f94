/*
 * Static helpers that run multi-step exchanges through the controller's GetData and SetData: array
 * reads and writes whose element count comes from the device and is capped at MaxCount, slave
 * detection, a command handshake polled through a command flag, and splitting a flat error buffer
 * into typed entries. Every read passes RaiseError false, so failures reach these helpers as null,
 * and each helper turns null into a return value or an exception of its own. GetArrayCount is
 * shared by the array reads and writes and by the error model in the controller.
 */
using Galdetor.Data;
using Galdetor.IO;
using System;
using System.Collections.Generic;
using Galdetor.Framework;

namespace Galdetor.Communication.CANopen
{
	public static class CANopenRENDALIXProtocol
	{
		# region Private sub classes

		/// <summary>
		/// Collects the bytes of one error entry field by field, together with the type read from
		/// its type field.
		/// </summary>
		private class Error
		{
			public CANopenProtocol.ErrorType ErrorType { get; set; }
			
			private byte[] data = new byte[0];
			
			private int dataPointer = 0;
			
			public byte[] GetData()
			{
				return data;
			}
			
			/// <summary>
			/// Appends to the end: with 2 bytes held and 3 added, the array grows to 5 and the new
			/// bytes land at offset 2.
			/// </summary>
			public void AddData(byte[] dataToAdd)
			{
				dataPointer = data.Length;
				Array.Resize(ref data, data.Length + dataToAdd.Length);
				Buffer.BlockCopy(dataToAdd, 0, data, (int) dataPointer, dataToAdd.Length);
			}
		}

        #endregion

        #region Public methods

		/// <summary>
	    /// Get the array data specified by the given CANopenFunction
	    /// </summary>
		public static byte[] GetArrayData(CANopenBoilerController canopenBoilerController, CANopenConfigurationFile canopenConfigurationFile, CANopenFunction canopenFunction, 
	    	CANopenFunctionFactory canopenFunctionFactory)
	    {
			byte[] res = null;
			byte[] singleData = null;

			var canopenFunctionArrayOfTypes = (CANopenFunction) canopenFunction.Clone();
			// Sized for MaxCount elements and filled with 255; for example, BufferLength 4 and
			// MaxCount 10 give 40 bytes, and slots past the device's count stay 255.
			res = new byte[canopenFunction.BufferLength * canopenFunctionArrayOfTypes.MaxCount];
			
			// fill with 255 = unknown value
			for (int i = 0; i < res.Length; i++)
			{
				res[i] = 255;
			}
			
			byte arrayCount = GetArrayCount(canopenBoilerController, canopenFunctionArrayOfTypes, canopenFunctionFactory);
			
			// A count of 0, which also covers a failed count read, returns the all-255 buffer
			// instead of null.
			if (arrayCount != 0)
			{
				List<CANopenFunction> arrayFunctions = canopenFunctionFactory.CreateArrayFunctions(arrayCount, canopenFunctionArrayOfTypes, canopenConfigurationFile, true);
				foreach(CANopenFunction canopenFunctionArray in arrayFunctions)
				{
					singleData = canopenBoilerController.GetData(canopenFunctionArray, false);
					if (singleData == null)
					{
						// One failed element read discards the whole array.
						return null;
					}
					Buffer.BlockCopy(singleData, 0, res, (int) canopenFunctionArray.ByteIndex, (int) canopenFunctionArray.BufferLength);
				}
			}
	    	
	        return res;
	    }
		
		/// <summary>
		/// Every element function is filled from the same full modelData through AddDataToFunction;
		/// a count of 0 writes nothing.
		/// </summary>
		public static void SetArrayData(CANopenBoilerController canopenBoilerController, CANopenConfigurationFile canopenConfigurationFile, CANopenFunction canopenFunction, CANopenFunctionFactory canopenFunctionFactory, byte[] modelData)
	    {
			var canopenFunctionArrayOfTypes = (CANopenFunction) canopenFunction.Clone();
			byte arrayCount = GetArrayCount(canopenBoilerController, canopenFunctionArrayOfTypes, canopenFunctionFactory);

			if (arrayCount != 0)
			{
				List<CANopenFunction> arrayFunctions = canopenFunctionFactory.CreateArrayFunctions(arrayCount, canopenFunctionArrayOfTypes, canopenConfigurationFile, false);
				foreach(CANopenFunction canopenFunctionArray in arrayFunctions)
				{
					CANopenFunction canopenFunctionArraySet = canopenFunctionFactory.AddDataToFunction(canopenFunctionArray, modelData);
					canopenBoilerController.SetData(canopenFunctionArraySet);
				}
			}
	    }
		
		
		/// <summary>
		/// Returns null when the data is not a whole number of entries. For example, entry length
		/// 10 with 64 bytes gives remainder 4 and null; with 60 bytes and a count of 8 the count is
		/// capped to 6.
		/// </summary>
		public static List<byte[]> GetErrorsFromData(ModelIdentifier identifier, byte[] data, CANopenFunctionFactory canopenFunctionFactory, 
			CANopenConfigurationFile canopenConfigurationFile, int nrOfErrors, byte nodeId)
		{
			int ErrorOrAlarmStructLength = canopenConfigurationFile.GetSingleErrorLength(identifier.DataType);
			if ((data.Length % ErrorOrAlarmStructLength) != 0)
			{
				return null;
			}
			else
			{
				int maxNrOfErrors = data.Length / ErrorOrAlarmStructLength;
				nrOfErrors = Math.Min(nrOfErrors, maxNrOfErrors);
				var errorsModel = new List<byte[]>();

				List<Error> errors = CreateErrorsFromData(canopenFunctionFactory, canopenConfigurationFile, data, nrOfErrors, nodeId);
				
				// remove first error (unknown is the first always)
				if (errors.Count > 0 && errors[0].GetData()[0] == 255)
				{
					errors.RemoveAt(0);
				}
				
				// only add the errors which we want
				foreach (Error error in errors)
				{
					// Types are compared by name, so the ERROR model gets only ERROR entries and
					// the FAILURE model only FAILURE entries.
					if (error.ErrorType.ToString().Equals(identifier.DataType.ToString()))
					{
						errorsModel.Add(error.GetData());
					}
				}
				return errorsModel;
			}
		}
		
		/// <summary>
		/// Determines the array count, it can never be higher than the max amount!
		/// </summary>
		public static byte GetArrayCount(CANopenBoilerController canopenBoilerController, CANopenFunction canopenFunction, 
			CANopenFunctionFactory canopenFunctionFactory)
		{
			byte[] singleData = null;
			CANopenFunction canopenFunctionArrayCount = canopenFunctionFactory.CreateArrayCountFunction(canopenFunction);
			singleData = canopenBoilerController.GetData(canopenFunctionArrayCount, false);
			
			if (singleData == null)
			{
				return 0;
			}
			
			// Only the first byte is used; a device reporting 20 with MaxCount 10 gives 10.
			byte arrayCount = singleData[0];

			// check in the case of wrong data on the receiving device
            if (arrayCount > canopenFunction.MaxCount)
            {
            	arrayCount = canopenFunction.MaxCount;
            }
            
            return arrayCount;
		}
		
		/// <summary>
		/// Probes node ids from 3 up to and including the reported subindex count, and a node is
		/// kept only if its assignment entry can be read; a count of 5 probes 3, 4 and 5, and a
		/// count below 3 gives an empty list.
		/// </summary>
		public static List<byte> DetectSlaveDevices(CANopenBoilerController boilerController, CANopenFunctionFactory canopenFunctionFactory)
		{
			byte nrOfSlaves = 0;
			var slaveDevices = new List<byte>();
			
			CANopenFunction canopenFunctionSlaveAssignmentCount = canopenFunctionFactory.CreateRequestSlaveAssignmentSubindexCountFunction();
			CANopenFunction canopenFunctionSlaveAssignment = canopenFunctionFactory.CreateRequestSlaveAssignmentFunction();
			
			byte[] slaveDevicesCountArray = boilerController.GetData(canopenFunctionSlaveAssignmentCount, false);
			if ( slaveDevicesCountArray != null)
			{
				nrOfSlaves = slaveDevicesCountArray[0];
			}
			
			// Slave devices start at nodeid 0x03
			for (byte nodeId = 3; nodeId <= nrOfSlaves; nodeId++)
			{
				// The same function object is reused for every probe by changing only its
				// Subindex.
				canopenFunctionSlaveAssignment.Subindex = nodeId;
				if (boilerController.GetData(canopenFunctionSlaveAssignment, false) != null)
				{
					slaveDevices.Add(nodeId);		
				}
			}

			return slaveDevices;
		}
		
		/// <summary>
		/// A command is sent only when the flag reads Done or Idle; the flag is then polled
		/// repeatedly until it returns to Done or Idle, and the result is read. A null flag throws,
		/// a null result is logged and returned as null, and a result whose byte at index 2 is not
		/// 6 throws.
		/// </summary>
		public static byte[] SendCommand(CANopenBoilerController boilerController, CANopenFunctionFactory canopenFunctionFactory, CANopenFunction canopenFunction)
		{
			byte[] result = null;
			
			byte[] commandFlag = boilerController.GetData(canopenFunctionFactory.CreateRequestCommandFlagFunction(canopenFunction.NodeId), false);
			if (commandFlag == null)
			{
				throw new CommunicationException("No response received from the device.");
			}
			CANopenProtocol.CommandState commandState = (CANopenProtocol.CommandState)commandFlag[0];
			if (CANopenProtocol.CommandState.Done == commandState || CANopenProtocol.CommandState.Idle == commandState)
			{
				boilerController.SetData(canopenFunction);

				commandState = CANopenProtocol.CommandState.Unknown;
				while(CANopenProtocol.CommandState.Done != commandState &&
				      CANopenProtocol.CommandState.Idle != commandState)
				{
					commandFlag = boilerController.GetData(canopenFunctionFactory.CreateRequestCommandFlagFunction(canopenFunction.NodeId), false);
					if (commandFlag == null)
					{
						throw new CommunicationException("No response received from the device.");
					}
					commandState = (CANopenProtocol.CommandState)commandFlag[0];
				}
				
				result = boilerController.GetData(canopenFunctionFactory.CreateRequestCommandResultFunction(canopenFunction.NodeId), false);
				
				if (result == null)
				{
					ApplicationExpert.Instance.Logger.Error("No response received from the device.");
				}
				else if (6 != result[2])
				{
					throw new CommunicationException("The device failed to execute the command.");
				}
			}
			else
			{
				throw new CommunicationException("Unable to send a command to the device, another command may still be active.");
			}
			
			return result;
		}
		#endregion
		
		#region Private methuds
		
		// Map the given error byte to its error type
		private static CANopenProtocol.ErrorType IsErrorOrFailure(byte errorData)
		{
			// The byte is cast to the enum and matched against its defined values; any value not
			// defined maps to UNKNOWN.
			foreach (CANopenProtocol.ErrorType errorType in Enum.GetValues(typeof(CANopenProtocol.ErrorType)))
			{
				if ((CANopenProtocol.ErrorType) errorData == errorType)
					return errorType;
			}
			
			return CANopenProtocol.ErrorType.UNKNOWN;
		}
		
		/// <summary>
		/// The data is laid out field by field: all entries' values for one field sit next to each
		/// other, and the next field starts BufferLength * 32 bytes after the previous one. For
		/// example, field A with BufferLength 2 holds entries at 0, 2, 4, and so on, and field B
		/// starts at 64. Each entry gets its fields appended in function order.
		/// </summary>
		private static List<Error> CreateErrorsFromData(CANopenFunctionFactory canopenFunctionFactory, CANopenConfigurationFile canopenConfigurationFile,
		                                                byte[] data, int numberOfErrors, byte nodeId)
		{
			int startIndex = 0;
			int destinationIndex = 0;
			
			var errors = new List<Error>();
			
			// create de x amount of errors according to the amount read
			for (int errorIndex = 0; errorIndex < numberOfErrors; errorIndex++)
			{
				var error = new Error();
				errors.Add(error);
			}
			
			// get the function factories by the configureationfiles
			// this is an array so lenght is for all data in the array
			List<CANopenFunction> canopenFunctions = canopenFunctionFactory.CreateFunctions(DataType.FAILURE, canopenConfigurationFile, nodeId);
			// get data of 1 error
			foreach (CANopenFunction canopenFunction in canopenFunctions)
			{
				// the next index is the next start index or next error
				destinationIndex += canopenFunction.BufferLength * 32;
				// One buffer is reused for every entry; AddData copies its bytes, so later
				// overwrites do not change entries already filled.
				var convertedData = new byte[canopenFunction.BufferLength];

				for (int errorIndex = 0; errorIndex < numberOfErrors; errorIndex++)
				{
					// the given data is for all errors so correct startindex and lenght to get single error from the data
					Buffer.BlockCopy(data, startIndex,
						convertedData, 0, convertedData.Length);

					errors[errorIndex].AddData(convertedData);
	
					// CHEck errors on the bytes where errors/failures are being handled -> factory singgleerrors or array with errors or array with failures
					if (canopenFunction.Index.Equals((ushort) 0x2004))
					{
						// calculate the correct byteindex
						int byteIndex = canopenFunction.ByteIndex + (errorIndex*canopenFunction.BufferLength);
						byte tt = data[byteIndex];
						errors[errorIndex].ErrorType = CANopenRENDALIXProtocol.IsErrorOrFailure(tt);
					}
					startIndex += canopenFunction.BufferLength;
				}
				// Skips to the start of the next field's block, whatever number of entries was
				// actually read.
				startIndex = destinationIndex;
			}
			
			return errors;
		}
		
		#endregion
	}
}
