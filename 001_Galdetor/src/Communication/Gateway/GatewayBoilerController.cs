/*
 * Drives a boiler through a native gateway library. It sends JSON strings built by
 * GatewayDataFactory through P/Invoke and turns the returned strings back into boiler identifiers
 * and data models. The cached boilerIdentifier is the central state: whenever it is null, the next
 * identify, read or write call first runs a throttled discovery. Invalid responses, a changed
 * connection string or user level, and writes of certain models set it back to null. Native status
 * and message reports arrive through callbacks and are forwarded to the model cache. Unless the
 * connection string starts with "GTW-06", a Wi-Fi check runs around the identify, read and write
 * paths and can throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web.Script.Serialization;
using Galdetor.Communication.Gateway.Wifi;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;

namespace Galdetor.Communication.Gateway
{
	public class GatewayBoilerController : BoilerController
	{
		/// <summary>
		/// The native library calls this Cdecl delegate type with a pointer to an ANSI JSON string.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void CallBackDelegate(IntPtr jsonObj);

		/// <summary>
		/// These fields hold the delegates handed to native code, which keeps them reachable so the
		/// garbage collector does not reclaim them while the library can still call back.
		/// </summary>
		private GatewayBoilerController.CallBackDelegate scbd;
		private GatewayBoilerController.CallBackDelegate mcbd;
		private IModelCache modelCache { get; set;}
		private GatewayDataFactory dataFactory;
		private GatewayModelConfiguration modelConfiguration;
		/// <summary>
		/// Sent with every discovery request and passed to CreateBoilerIdentifier; changing it
		/// through SetUserLevelImpl forces a rediscovery.
		/// </summary>
		private UserLevel desiredUserLevel;
		private string boilerConnectionString;
		/// <summary>
		/// Taken from the discovered boiler type and used when building data models and device
		/// identifiers; Discover resets it to 0 before each attempt.
		/// </summary>
		private int protocolNumber;
		private IBoilerIdentifier boilerIdentifier;
		/// <summary>
		/// Minimum gap in seconds between two discovery attempts, enforced by the wait loop in
		/// Discover.
		/// </summary>
		private const ushort MIN_DISCOVERY_INTERVAL_SEC = 1;
		private DateTime lastDiscovery;
		/// <summary>
		/// Set after a PARAMETER write whose response updated the data table, so the next PARAMETER
		/// read is served once from that table instead of from the gateway.
		/// </summary>
		private bool readFromCache = false;

		private GatewayWifiChecker wifiChecker = new GatewayWifiChecker();

		[DllImport("gtw_service_tool.dll", CallingConvention = CallingConvention.Cdecl)] private static extern void dispose();
		[DllImport("gtw_service_tool.dll", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr discoverConnectors(string serializedDiscoverConnectorsRequest);
		[DllImport("gtw_service_tool.dll", CallingConvention = CallingConvention.Cdecl)] private static extern void abortTask();
		[DllImport("gtw_service_tool.dll", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr discover(string serializedDiscoverRequest);
		[DllImport("gtw_service_tool.dll", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr read(string serializedDataRequest);
		[DllImport("gtw_service_tool.dll", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr write(string serializedDataModel);
		[DllImport("gtw_service_tool.dll", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr command(string serializedCommandModel);
		[DllImport("gtw_service_tool.dll", CallingConvention = CallingConvention.Cdecl)] private static extern void enableRawMode();
		[DllImport("gtw_service_tool.dll", CallingConvention = CallingConvention.Cdecl)] private static extern void setMessageReportHandler([MarshalAs(UnmanagedType.FunctionPtr)] GatewayBoilerController.CallBackDelegate mcbd);
		[DllImport("gtw_service_tool.dll", CallingConvention = CallingConvention.Cdecl)] private static extern void setStatusReportHandler([MarshalAs(UnmanagedType.FunctionPtr)] GatewayBoilerController.CallBackDelegate scbd);
		[DllImport("gtw_service_tool.dll", CallingConvention = CallingConvention.Cdecl)] private static extern void clearStatusReportHandler();
		[DllImport("gtw_service_tool.dll", CallingConvention = CallingConvention.Cdecl)] private static extern void clearMessageReportHandler();

		/// <summary>
		/// Writing any model in this list clears boilerIdentifier, so the next call rediscovers.
		/// </summary>
		private List<ModelIdentifier> rediscoverAfterWriteList = new List<ModelIdentifier> { ModelIdentifier.BOILER_CONFIG_NR };
		/// <summary>
		/// Models that get configuration tables, and on the next line the models that also get data
		/// tables; both lists are handed to GatewayModelConfiguration.
		/// </summary>
		private List<ModelIdentifier> modelConfigTableIdentifiers = new List<ModelIdentifier> { ModelIdentifier.PARAMETER, ModelIdentifier.COUNTER, ModelIdentifier.DF_DU, ModelIdentifier.BOILER_CONFIG_NR, ModelIdentifier.SERVICE_CODE };
		private List<ModelIdentifier> modelDataTableIdentifiers = new List<ModelIdentifier> { ModelIdentifier.PARAMETER, ModelIdentifier.COUNTER };

		public GatewayBoilerController(BoilerIdentifierBuilder boilerIdentifierBuilder, string boilerConnectionString)
			: base(null, boilerIdentifierBuilder)
		{
			modelConfiguration = new GatewayModelConfiguration(modelConfigTableIdentifiers, modelDataTableIdentifiers);
			dataFactory = new GatewayDataFactory(modelConfiguration);
			desiredUserLevel = ApplicationExpert.Instance.UserLevel;
			modelCache = ApplicationExpert.Instance.ModelCache;
			this.boilerConnectionString = boilerConnectionString;

			// Raw mode is enabled and both report handlers are registered as soon as the
			// controller is constructed, before OpenImpl runs.
			enableRawMode();
			mcbd = new GatewayBoilerController.CallBackDelegate(setMessageReport);

			scbd = new GatewayBoilerController.CallBackDelegate(setStatusReport);
			setMessageReportHandler(mcbd);
			setStatusReportHandler(scbd);
		}


		private void setMessageReport(IntPtr jsonObj)
		{
			// Parses the callback JSON into a dictionary and picks out the level and the text. A
			// missing key leaves the level at 0 or the text empty, and unknown keys are ignored.
			// The result replaces the message report in the model cache.
			JavaScriptSerializer json = new JavaScriptSerializer();

			String input = Marshal.PtrToStringAnsi(jsonObj);
			Dictionary<String, Object> dict = json.Deserialize<Dictionary<String, Object>>(input);

			String tmpMessage = "";

			int messageReportLevel = 0;

			foreach (String key in dict.Keys)
			{
				switch(key)
				{
					case "messageReportLevel":
						messageReportLevel = Convert.ToInt32(dict[key]);
						break;
					case "messageReportText":
						tmpMessage = dict[key].ToString();
						break;
				}
			}

			modelCache.UpdateMessageReport(new MessageReport { Message = tmpMessage, MessageLevel = messageReportLevel });
		}

		private void setStatusReport(IntPtr jsonObj)
		{
			// Same pattern as setMessageReport, but for connectionState and connectionMessage
			// (defaulting to 0 and empty); the result goes to the model cache as a status report.
			JavaScriptSerializer json = new JavaScriptSerializer();

			string input = Marshal.PtrToStringAnsi(jsonObj);
			Dictionary<string, Object> dict = json.Deserialize<Dictionary<string, Object>>(input);

			string tmpStatusMessage = "";
			int tmpConnectionState = 0;

			foreach (string key in dict.Keys)
			{
				switch (key){
					case "connectionState":
						tmpConnectionState = Convert.ToInt32(dict[key]);
						break;
					case "connectionMessage":
						tmpStatusMessage = dict[key].ToString();
						break;
				}
			}

			modelCache.UpdateStatusReport(new StatusReport { StatusMessage = tmpStatusMessage, StatusState = tmpConnectionState });
		}

		public static List<string> DiscoverConnections()
		{
			// Passes 2000 to the request factory and returns the strings in the response's "data"
			// array. A null response, a missing "data" key or a non-array value gives an empty
			// list.
			string serializedDataModelIn = Marshal.PtrToStringAnsi(discoverConnectors(GatewayDataFactory.CreateSerializedDiscoverConnectorsRequest(2000)));

			if (serializedDataModelIn != null)
			{
				JavaScriptSerializer json = new JavaScriptSerializer();
				Dictionary<string, Object> dict = json.Deserialize<Dictionary<string, Object>>(serializedDataModelIn);

				if (dict.ContainsKey("data"))
				{
					ArrayList dataArray = dict["data"] as ArrayList;
					if (dataArray != null)
					{
						return new List<string>((System.Collections.Generic.IEnumerable<string>)(string[])dataArray.ToArray(typeof(string)));
					}
				}
			}

			return new List<string>();
		}

		public static void AbortTask()
		{
			abortTask();
		}

		protected override bool OpenImpl()
		{
			// Handlers are registered again here because CloseImpl clears them in the native
			// library; new delegate instances replace the ones kept in the fields. Opening does
			// not contact the gateway; it only reports CONNECTED.
			mcbd = new GatewayBoilerController.CallBackDelegate(setMessageReport);
			scbd = new GatewayBoilerController.CallBackDelegate(setStatusReport);
			setMessageReportHandler(mcbd);
			setStatusReportHandler(scbd);
			UpdateConnection(ConnectionState.CONNECTED, this.boilerConnectionString);
			return true;
		}

		protected override void CloseImpl()
		{
			ClearHandlers();
			base.CloseImpl();
		}

		protected override void SetUserLevelImpl(UserLevel newUserLevel)
		{
			// Only an actual change clears boilerIdentifier, so setting the same level again does
			// not cost a rediscovery.
			if (desiredUserLevel != newUserLevel)
			{
				desiredUserLevel = newUserLevel;
				ApplicationExpert.Instance.Logger.Debug("User level has changed. Need re-discovering");

				boilerIdentifier = null;
			}
		}

		protected override void SetBoilerConnectionStringImpl(string boilerConnectionString)
		{
			// Only a different string clears the identifier and forces a rediscovery against the
			// new connection.
			if (this.boilerConnectionString != boilerConnectionString)
			{
				this.boilerConnectionString = boilerConnectionString;
				ApplicationExpert.Instance.Logger.Debug("boiler connection string has changed. Need re-discovering");
				boilerIdentifier = null;
			}
		}

		protected override IBoilerIdentifier GetBoilerIdentifierImpl()
		{
			// CheckConnection throws WifiException when a watched adapter's network changes or is
			// lost, which aborts this call before or after the gateway exchange.
			if (!this.boilerConnectionString.StartsWith("GTW-06"))
			{
				wifiChecker.CheckConnection();
			}

			// With no identifier, a full discovery runs. Otherwise the DISCOVER model is read
			// again from each known device and a fresh identifier is built; if any device answers
			// invalidly this yields null, which forces a rediscovery on the next call.
			if (DiscoverNeeded())
			{
				boilerIdentifier = Discover();
			}
			else
			{
				boilerIdentifier = ReadDiscoveryModels();

				if (boilerIdentifier != null) {
					UpdateConnection(ConnectionState.CONNECTED, this.boilerConnectionString);
				}
			}

			if (!this.boilerConnectionString.StartsWith("GTW-06"))
			{
				wifiChecker.CheckConnection();
			}

			return boilerIdentifier;
		}

		protected override DataModel GetDataModelImpl(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			if (!this.boilerConnectionString.StartsWith("GTW-06"))
			{
				wifiChecker.CheckConnection();
			}

			DataModel dataModel = null;

			// A failed discovery returns null without attempting the read.
			if (DiscoverNeeded())
			{
				boilerIdentifier = Discover();

				if (boilerIdentifier == null)
				{
					return null;
				}
			}

			if (!this.boilerConnectionString.StartsWith("GTW-06"))
			{
				wifiChecker.CheckConnection();
			}

			switch (modelIdentifier.DataType)
			{
				// BurnerTest is never read here and always yields null; every other data type goes
				// through GetGenericDataModel.
				case DataType.BurnerTest:
					return null;
				default:
					dataModel = GetGenericDataModel(modelIdentifier, deviceIdentifier);
					break;
			}

			if (!this.boilerConnectionString.StartsWith("GTW-06"))
			{
				wifiChecker.CheckConnection();
			}

			return dataModel;
		}

		private DataModel GetGenericDataModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			DataModel dataModel = null;

			// The table path is taken for PARAMETER only while readFromCache is set, and the flag
			// is cleared after one use, so the following read goes back to the gateway.
			if (modelIdentifier.Equals(ModelIdentifier.PARAMETER) && readFromCache)
			{
				dataModel = dataFactory.CreateDataModelFromDataTable(modelIdentifier, deviceIdentifier);
				readFromCache = false;
			}
			else
			{
				string serializedDataModelIn = Marshal.PtrToStringAnsi(read(dataFactory.CreateSerializedDataRequest(modelIdentifier, deviceIdentifier)));

				// An invalid response marks the connection NOT_CONNECTED and clears
				// boilerIdentifier, so the next call rediscovers before reading again.
				if (!dataFactory.ValidateResponse(serializedDataModelIn))
				{
					UpdateConnection(ConnectionState.NOT_CONNECTED, this.boilerConnectionString);
					boilerIdentifier = null;
					return null;
				}

				dataModel = dataFactory.CreateDatamodel(serializedDataModelIn, deviceIdentifier, protocolNumber);
				UpdateConnection(ConnectionState.CONNECTED, this.boilerConnectionString);
			}

			return dataModel;
		}

		protected override void SetDataModelImpl(DataModel dataModel)
		{
			if (!this.boilerConnectionString.StartsWith("GTW-06"))
			{
				wifiChecker.CheckConnection();
			}

			// A write needs a valid identifier first; if discovery fails, a CommunicationException
			// is thrown and nothing is sent.
			if (DiscoverNeeded())
			{
				// Try to reconnect
				boilerIdentifier = Discover();
				if (boilerIdentifier == null)
				{
					throw new CommunicationException(String.Format("Failed writing model {0} for device with address {1}: " +
																	"Reason: discovery failed", dataModel.ModelIdentifier.Name,
																	dataModel.DeviceIdentifier.Address));
				}
			}

			if (!this.boilerConnectionString.StartsWith("GTW-06"))
			{
				wifiChecker.CheckConnection();
			}

			bool success = false;

			// The identifier is cleared before the write, so even a successful write of such a
			// model triggers a rediscovery on the next call.
			if (rediscoverAfterWriteList.Contains(dataModel.ModelIdentifier))
			{
				boilerIdentifier = null;
			}

			try
			{
				string serializedDataModelIn = null;

				// Stored-data types are serialized as a data model and sent through write. Action
				// types are serialized as a command and sent through command. Any other type
				// throws ArgumentException.
				switch (dataModel.ModelIdentifier.DataType)
				{
					case DataType.PARAMETER:
					case DataType.COUNTER:
					case DataType.DF_DU:
					case DataType.BOILER_CONFIG_NR:
					case DataType.DateTime:
					case DataType.BoilerConfiguration:
					case DataType.BoilerSettings:
						string serializedCommandModel = dataFactory.CreateSerializedDataModel(dataModel);
						if (serializedCommandModel != null)
						{
							serializedDataModelIn = Marshal.PtrToStringAnsi(write(serializedCommandModel));
						}
						else
						{
							// A null serialized model means nothing is sent; returning here leaves
							// success false, so the finally block does not report CONNECTED.
							return;
						}
						break;

					case DataType.ERROR:
					case DataType.FAILURE:
					case DataType.SERVICE_CODE:
					case DataType.RESET_DEVICE:
					case DataType.Command:
					case DataType.ControlTemperature:
					case DataType.ResetCounters:
					case DataType.BurnerTest:
						serializedCommandModel = dataFactory.CreateSerializedCommandModel(dataModel);
						serializedDataModelIn = Marshal.PtrToStringAnsi(command(serializedCommandModel));
						break;

					default:
						throw new ArgumentException(String.Format("Failed writing model {0} for device with address {1}:" +
																	" Reason: unsupported model identifier", dataModel.ModelIdentifier.Name, dataModel.DeviceIdentifier.Address));
				}
				if (!this.boilerConnectionString.StartsWith("GTW-06"))
				{
					wifiChecker.CheckConnection();
				}

				// When a PARAMETER write's response updates the data table, readFromCache is set
				// and the method returns early; the finally block still reports CONNECTED because
				// success is already true.
				if (dataFactory.ValidateResponse(serializedDataModelIn))
				{
					success = true;

					if (dataModel.ModelIdentifier.Equals(ModelIdentifier.PARAMETER) && dataFactory.UpdateModelDataTable(serializedDataModelIn))
					{
						readFromCache = true;
						return;
					}
				}
				else
				{
					// An invalid response clears boilerIdentifier and throws, so CONNECTED is not
					// reported.
					boilerIdentifier = null;
					throw new CommunicationException(String.Format("Failed writing model {0} for device with address {1}",
																	dataModel.ModelIdentifier.Name, dataModel.DeviceIdentifier.Address));
				}
			}
			finally
			{
				if (success)
				{
					UpdateConnection(ConnectionState.CONNECTED, this.boilerConnectionString);
				}
			}
		}
		/// <summary>
		/// Messages are not checked on this path; every question/answer pair is accepted.
		/// </summary>
		protected override bool CheckMessageImpl(Message questionMessage, Message answerMessage)
		{
			return true;
		}

		private IBoilerIdentifier Discover()
		{
			// Waits in 100 ms steps until MIN_DISCOVERY_INTERVAL_SEC has passed since
			// lastDiscovery. Before the first discovery lastDiscovery is DateTime.MinValue, so
			// there is no wait. Example: a retry 0.3 s after a discovery sleeps about 0.7 s.
			while (DateTime.Now < lastDiscovery.AddSeconds(MIN_DISCOVERY_INTERVAL_SEC))
			{
				System.Threading.Thread.Sleep(100);
			}

			// The identifier, the protocol number and all configuration and data tables are reset
			// before discovering, so tables from an earlier boiler never mix with the new one's.
			boilerIdentifier = null;
			protocolNumber = 0;
			modelConfiguration.Clear();

			string serializedDiscoverRequest = dataFactory.CreateSerializedDiscoverRequest(boilerConnectionString, desiredUserLevel, Galdetor.IO.PathSettings.UserApplicationDirectory, Galdetor.IO.PathSettings.LoggerDirectory);

			// If no request can be built, nothing is sent, the connection state stays as it is and
			// lastDiscovery is not updated, so the next attempt is not throttled.
			if (serializedDiscoverRequest != null)
			{
				string serializedDataModelIn = Marshal.PtrToStringAnsi(discover(serializedDiscoverRequest));

				if (dataFactory.ValidateResponse(serializedDataModelIn))
				{
					boilerIdentifier = dataFactory.CreateBoilerIdentifier(boilerIdentifierBuilder, serializedDataModelIn, (byte)desiredUserLevel);
				}

				if (boilerIdentifier != null)
				{
					// The protocol number comes from the boiler type, which this cast requires to
					// be a BoilerTypeBase.
					protocolNumber = ((BoilerTypeBase)boilerIdentifier.BoilerType).ProtocolNumber;
					UpdateConnection(ConnectionState.CONNECTED, this.boilerConnectionString);
				}
				else
				{
					UpdateConnection(ConnectionState.NOT_CONNECTED, this.boilerConnectionString);
				}

				lastDiscovery = DateTime.Now;
			}

			return boilerIdentifier;
		}


		private IBoilerIdentifier ReadDiscoveryModels()
		{
			// Requires boilerIdentifier to be non-null; it is only reached when DiscoverNeeded is
			// false. One DISCOVER response is collected per connected device, and the first
			// invalid one aborts with null.
			List<string> serializedDataModelIns = new List<string>();
			foreach (DeviceIdentifier deviceIdentifier in boilerIdentifier.ConnectedDevices)
			{
				string serializedDataModelIn = Marshal.PtrToStringAnsi(read(dataFactory.CreateSerializedDataRequest(ModelIdentifier.DISCOVER, DeviceIdentifier.GetDevice(deviceIdentifier.Address, protocolNumber))));

				if (dataFactory.ValidateResponse(serializedDataModelIn))
				{
					serializedDataModelIns.Add(serializedDataModelIn);
				}
				else
				{
					return null;
				}
			}

			return dataFactory.CreateBoilerIdentifier(boilerIdentifierBuilder, serializedDataModelIns, (byte)desiredUserLevel);
		}

		private bool DiscoverNeeded()
		{
			return (boilerIdentifier == null);
		}

		private string GetLanguageAbbreviation()
		{
			// Looks up the abbreviation for the language set in the application model and throws
			// when the dictionary has none.
			ApplicationModel applicationModel = (ApplicationModel)ApplicationExpert.Instance.ModelCache.GetModel(ModelIdentifier.APPLICATION);

			string tmpLanguageAbbr = ApplicationExpert.Instance.LanguageDictionary.GetLanguageAbbreviation(applicationModel.LanguageName);

			if (tmpLanguageAbbr == null)
			{
				throw new Exception("Unknown language selected!");
			}

			return tmpLanguageAbbr;
		}

		public void Dispose()
		{
			// Handlers are cleared before the native dispose call; CloseImpl clears them the same
			// way but does not dispose.
			ClearHandlers();
			GatewayBoilerController.dispose();
		}

		public void ClearHandlers()
		{
			clearStatusReportHandler();
			clearMessageReportHandler();
		}
	}
}
