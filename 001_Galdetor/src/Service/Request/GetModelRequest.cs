using System.Collections.Generic;
using Galdetor.Communication;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;

namespace Galdetor.Service.Request {
	/// <summary>
	/// Fetches a DataModel
	/// </summary>
	public class GetModelRequest : ModelRequest {

		private List<DataModel> dataModels = new List<DataModel>();
		private ConfigurationCache configurationCache;
		
		/// <summary>
		/// Fethces a DataModel
		/// </summary>
		/// <param name="modelIdentifier">Specifies which Model to fetch</param>
		/// <param name="checkBoilerIdentification">Set to true if BoilerIdentification should be verified before commands is sent to the boiler</param>
		public GetModelRequest(CommunicationManager communicationManager, ConfigurationCache configurationCache, IBoilerIdentifier boilerIdentifier, ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier, bool checkBoilerIdentification, UserAction userAction)
			: base(communicationManager, boilerIdentifier, deviceIdentifier, modelIdentifier, checkBoilerIdentification, userAction) {
			this.configurationCache = configurationCache;
		}

		/// <summary>
		/// Builds one DataModel per matching device, fills each from the boiler and returns the
		/// list, or, for AUTO_DETECT, the first raw device model.
		/// </summary>
		protected override object GetBoilerData() {
			// Multi-row models whose rows are copied with their row ids; all others keep only row
			// 0.
			List<ModelIdentifier> specialModels = new List<ModelIdentifier>() { ModelIdentifier.ERROR, ModelIdentifier.FAILURE, ModelIdentifier.IDENTIFICATION, ModelIdentifier.EPROM, ModelIdentifier.AUTO_DETECT };
			
			#region Get the models we want for a particular device
			// while we do not have a detected boiler we must hope that there only is one device
			// attached and that it is the one assigned with the default device identifier.
			if(!boilerIdentifier.HasConfiguration) {
				// only PCU-protocols will get a "default" device assigned
				// set it in the models and continue
				if(listOfPcuProtocols.Contains(boilerIdentifier.BoilerType.ProtocolNumber)) {
					DeviceIdentifier deviceIdentifier = DeviceIdentifier.GetDefaultDevice(boilerIdentifier.BoilerType.ProtocolNumber, modelIdentifier, DeviceIdentifier.PSU.Address);
					this.dataModels.Add(new DataModel(modelIdentifier, deviceIdentifier));
				}
			} else {
				if(ModelIdentifier.EPROM != modelIdentifier) {
					// get from all devices specified in the identifier
					foreach(DeviceIdentifier deviceIdentifier in boilerIdentifier.ConnectedDevices) {
						// only add those models that are meant for this device
						if(configurationCache.CheckIfModelExistsForDevice(deviceIdentifier, modelIdentifier)) {
							this.dataModels.Add(new DataModel(modelIdentifier, deviceIdentifier));
						}
					}
				} else { // use specified deviceIdentifier - always one
					// EPROM is read only from the device given to the constructor.
					this.dataModels.Add(new DataModel(modelIdentifier, deviceIdentifier));
				}
			}
			#endregion

			#region Fetch data through CommunicationManager
			foreach(DataModel dataModel in dataModels) {
				byte[] wa = null;
				// One boiler round trip per device, done on the worker thread.
				DataModel dataModelFromDevice = communicationManager.BoilerController.GetDataModel(this.modelIdentifier, dataModel.DeviceIdentifier);
				if(specialModels.Contains(this.modelIdentifier)) {
					if(ModelIdentifier.AUTO_DETECT.Equals(this.modelIdentifier)) {
						// Returns the first device's model as is, not the list, so the caller must
						// handle both result types.
						return dataModelFromDevice;
					}
					if(dataModelFromDevice != null) {
						for(int i = 0; i < dataModelFromDevice.Count; i++) {

							long rowId = dataModelFromDevice.GetRowId(i);
							wa = dataModelFromDevice.GetData(i);

							dataModel.AddData(rowId, wa);
						}
					}
				} else {
					if(dataModelFromDevice != null) {
						wa = dataModelFromDevice.GetData(0);
					}
					// Row 0 is added even when the device returned nothing, with null data, so
					// every requested device still appears in the result.
					dataModel.AddData(0L, wa);
				}
			}
			#endregion

			return dataModels;
		}
	}
}
