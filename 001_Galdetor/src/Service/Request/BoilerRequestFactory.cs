/*
 * Builds the request objects that the communication service queues, each bound to the shared
 * communication manager, and for model reads and sampling also to the configuration cache. Most
 * methods wrap one Property code in a PropertyRequest together with a listener, a UserAction
 * priority and an optional argument such as a port name, boiler identifier, connection string or
 * user level. Writing a model, reading a model and sampling have their own request types.
 */
using Galdetor.Communication;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Service.Request {
	public class BoilerRequestFactory {

		/// <summary>
		/// Shared by every request built here; the factory keeps no other state.
		/// </summary>
		private CommunicationManager communicationManager;
		private ConfigurationCache configurationCache;

		public BoilerRequestFactory(CommunicationManager communicationManager, ConfigurationCache configurationCache) {
			this.communicationManager = communicationManager;
			this.configurationCache = configurationCache;
		}

		public BoilerRequest CreateRequestDiscoverBoiler(IPropertyListener propertyListener, UserAction userAction, string portName) {
			BoilerRequest boilerRequest = new PropertyRequest(propertyListener, communicationManager, Property.DISCOVER_BOILER, userAction, portName);
			return boilerRequest;
		}

		/// <summary>
		/// Same as plain discovery except for the FORCE_DISCOVER_BOILER property.
		/// </summary>
		public BoilerRequest CreateForceRequestDiscoverBoiler(IPropertyListener propertyListener, UserAction userAction, string portName) {
			BoilerRequest boilerRequest = new PropertyRequest(propertyListener, communicationManager, Property.FORCE_DISCOVER_BOILER, userAction, portName);
			return boilerRequest;
		}

		/// <summary>
		/// Takes no listener; the boiler identifier and port name travel as the request's
		/// arguments.
		/// </summary>
		public BoilerRequest CreateRequestConnectToBoiler(IBoilerIdentifier boilerIdentifier, string portName) {
			// an order to connect to boiler should have highest priority which is USER
			BoilerRequest boilerRequest = new PropertyRequest(null, communicationManager, Property.DO_CONNECT_TO_BOILER, UserAction.USER, boilerIdentifier, portName);
			return boilerRequest;
		}

		public BoilerRequest CreateRequestBoilerIdentifier(IPropertyListener propertyListener, UserAction userAction) {
			BoilerRequest request = new PropertyRequest(propertyListener, communicationManager, Property.DO_GET_BOILER_IDENTIFIER, userAction);
			return request;
		}

		/// <summary>
		/// Closing is also sent with USER priority, with no listener and no argument.
		/// </summary>
		public BoilerRequest CreateRequestClose() {
			BoilerRequest request = new PropertyRequest(null, communicationManager, Property.DO_CLOSE_BOILER_CONNECTION, UserAction.USER);
			return request;
		}

		/// <summary>
		/// Writing a model takes no listener or UserAction; the target boiler and data model are
		/// passed directly.
		/// </summary>
		public BoilerRequest CreateRequestSetModel(IBoilerIdentifier boilerIdentifier, DataModel dataModel) {
			BoilerRequest boilerRequest = new SetModelRequest(communicationManager, boilerIdentifier, dataModel);
			return boilerRequest;
		}

		/// <summary>
		/// The connection string is the request's argument, in the same slot the port name takes
		/// for discovery.
		/// </summary>
		public BoilerRequest CreateRequestSetBoilerConnectionString(IPropertyListener propertyListener, UserAction userAction, string boilerConnectionString) {
			BoilerRequest boilerRequest = new PropertyRequest(propertyListener, communicationManager, Property.BOILER_CONNECTION_STRING, userAction, boilerConnectionString);
			return boilerRequest;
		}

		/// <summary>
		/// The new user level travels as the request's argument.
		/// </summary>
		public BoilerRequest CreateRequestSetUserLevel(IPropertyListener propertyListener, UserAction userAction, UserLevel userLevel) {
			BoilerRequest boilerRequest = new PropertyRequest(propertyListener, communicationManager, Property.BOILER_USER_LEVEL, userAction, userLevel);
			return boilerRequest;
		}
		
		/// <summary>
		/// This method takes the device before the model identifier, but GetModelRequest's
		/// constructor takes modelIdentifier first, so keep that mapping when editing either side.
		/// </summary>
		public BoilerRequest CreateRequestModel(IBoilerIdentifier boilerIdentifier, DeviceIdentifier defaultDeviceIdentifier, ModelIdentifier modelIdentifier, bool checkBoilerIdentification, UserAction userAction) {
			BoilerRequest boilerRequest = new GetModelRequest(communicationManager, configurationCache, boilerIdentifier, modelIdentifier, defaultDeviceIdentifier, checkBoilerIdentification, userAction);
			return boilerRequest;
		}

		/// <summary>
		/// Sampling uses the configuration cache and the same identification-check flag as model
		/// reads.
		/// </summary>
		public BoilerRequest CreateRequestSample(IBoilerIdentifier boilerIdentifier, DeviceIdentifier defaultDeviceIdentifier, bool checkBoilerIdentifier, UserAction userAction) {
			BoilerRequest sampleRequest = new SampleRequest(communicationManager, configurationCache, boilerIdentifier, defaultDeviceIdentifier, checkBoilerIdentifier, userAction);
			return sampleRequest;
		}
	}
}
