using System;
using System.Collections.Generic;
using Galdetor.Configuration;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Data {
	/// <summary>
	/// Defines the boiler identifier and specific logic to support the boilers protocols variants.
	/// </summary>
	public abstract class BoilerIdentifier : IBoilerIdentifier {
		protected BoilerType boilerType;
		protected DataModel identifierDataModel;
		private String configurationVersion;
		private ConfigurationModel identificationConfigurationModel;
		protected List<DeviceIdentifier> connectedDevices = new List<DeviceIdentifier>();
		private Int32 eepromSize;
		private Int32 blockSize;
		/// <summary>
		/// The default device address is passed to DeviceIdentifier.GetDefaultDevice; subclasses
		/// may change it in Initialize.
		/// </summary>
		protected Byte defaultDeviceAddress = 1;

		#region Constructor

		/// <summary>
		/// Only IDENTIFICATION or DISCOVER models are accepted. A null model throws a
		/// NullReferenceException, not an ArgumentException.
		/// </summary>
		public BoilerIdentifier(DataModel identifierDataModel, BoilerType boilerType, Int32 blockSize) {

			// verify model compatibility
			if (!ModelIdentifier.IDENTIFICATION.Equals(identifierDataModel.ModelIdentifier) && !ModelIdentifier.DISCOVER.Equals(identifierDataModel.ModelIdentifier)) {
				throw new ArgumentException(String.Format("Invalid DataModel: {0}.",
					identifierDataModel.ModelIdentifier.Name));
			}

			// verify null arguments, and initialize devices
			if (null == boilerType) {
				throw new ArgumentNullException("boilerType");
			}

			this.identifierDataModel = identifierDataModel;
			this.boilerType = boilerType;
			this.blockSize = blockSize;
			// This is a virtual call from the constructor: subclass field initializers have run,
			// but subclass constructor bodies have not.
			Initialize();
		}

		/// <summary>
		/// This method is called from the Constructor, and will initializes the boiler identifier, specific
		/// extensions will add required type of boiler devices.
		/// </summary>
		protected abstract void Initialize();

		#endregion

		#region Protocol Specific Device Handling

		/// <summary>
		/// Gets the default device of a specified type, the address depends on the protocol variant.
		/// </summary>
		/// <param name="modelIdentifier">Model identifier to get device address.</param>
		/// <returns>Device identifier of the default device for the specified modl identifierboiler.</returns>
		public DeviceIdentifier GetDefaultDevice(ModelIdentifier modelIdentifier) {
			return DeviceIdentifier.GetDefaultDevice(BoilerType.ProtocolNumber, modelIdentifier, defaultDeviceAddress);
		}

		#endregion

		#region Equals Method

		/// <summary>
		/// This method compares two boiler identifiers and indicate if they a
		/// reference to the same boiler instance. Both have to reference the 
		/// same boiler type and connected devices.
		/// </summary>
		/// <param name="obj">Boiler identifier to compare.</param>
		/// <returns>True if the boiler identifier are referencing the same boiler instance. False otherwise</returns>
		public override Boolean Equals(Object obj) {

			// if null reference, no instance to compare to
			if (null == obj || this.GetType() != obj.GetType())
				return false;

			// if references to the the same instance
			if (base.Equals(obj))
				return true;

			// two boiler identifiers are considered to be the same if they do have the same boiler type
			// and they are conneccted to the same devices.
			BoilerIdentifier boilerIdentifier = obj as BoilerIdentifier;
			// Device comparison ignores order but treats lists as multisets only partly;
			// duplicates make the count check and the Contains check disagree.
			if (null != boilerIdentifier && boilerType.Equals(boilerIdentifier.boilerType) && this.EqualsDevices(boilerIdentifier.connectedDevices))
				return true;

			// else they mean different boilers
			return false;
		}

		/// <summary>
		/// Compares two boiler identifiers of the same type, which are functionally the same.
		/// </summary>
		/// <param name="obj">Boiler identifiers to compare</param>
		/// <returns>True when the boiler identifiers functionally are the same. False otherwise.</returns>
		public virtual Boolean EqualsType(Object obj) {

			// if reference to same instance
			if (Equals(obj))
				return true;

			// check if is for the same boiler type
			BoilerIdentifier boilerIdentifier = obj as BoilerIdentifier;
			if (null != boilerIdentifier && boilerType.Equals(boilerIdentifier.boilerType)) {
				return true;
			}

			// else they mean different boilers
			return false;
		}

		/// <summary>
		/// Compares the connected devices with the specified devices.
		/// </summary>
		/// <param name="devices">Devices to compare.</param>
		/// <returns>True when both contain the same devices. False otherwise.</returns>
		private Boolean EqualsDevices(List<DeviceIdentifier> devices) {
			// Lists of equal count match when every device of this list appears in the other.
			if (connectedDevices.Count == devices.Count) {
				foreach (DeviceIdentifier device in connectedDevices) {
					if (!devices.Contains(device))
						return false;
				}
				return true;
			}
			return false;
		}

		#endregion

		#region Return Information Methods

		/// <summary>
		/// Returns the software version of the RENDALIX loaded from the boiler identification configuration.
		/// </summary>
		/// <returns>String with the RENDALIX software version.</returns>
		public String GetSoftwareVersionText() {
			return GetConfigurationItemText("SW_VERSION");
		}

		/// <summary>
		/// Returns the parameter version loaded from the boiler identification configuration.
		/// </summary>
		/// <returns>String with the parameter version.</returns>
		public String GetParameterVersionText() {
			return GetConfigurationItemText("PARAM_VERSION");
		}

		/// <summary>
		/// Returns the parameter type loaded from the boiler identification configuration.
		/// </summary>
		/// <returns>String with the parameter type id.</returns>
		public String GetParameterTypeText() {
			return GetConfigurationItemText("PARAM_TYPE");
		}

		/// <summary>
		/// Returns the boiler configuration version 1 loaded from the boiler identification Modulating Factor.
		/// </summary>
		/// <returns>The Modulation Factor of the connected boiler.</returns>
		public virtual String GetBoilerConfigVersion1Text() {
			return GetConfigurationItemText("DF");
		}

		/// <summary>
		/// Returns the boiler configuration version 2 loaded from the boiler identification Heat Demand.
		/// </summary>
		/// <returns>The Heat Demand of the connected boiler.</returns>
		public virtual String GetBoilerConfigVersion2Text() {
			return GetConfigurationItemText("DU");
		}

		/// <summary>
		/// Returns the data file name of the boiler type.
		/// </summary>
		/// <returns>File name of the boiler type.</returns>
		public virtual String GetBoilerDataFileName() {
			return boilerType.FileName;
		}

		/// <summary>
		/// Returns the configuration file name of the boiler type.
		/// </summary>
		/// <returns>File name of the boiler type.</returns>
		public String GetBoilerConfigurationFileName() {
			return boilerType.FileName;
		}
		#endregion

		#region Data Update and Configuration Settings

		/// <summary>
		/// This method updates the boiler identifier with the complete identification data model.
		/// </summary>
		/// <param name="dataModel">Identification data model to update the boiler identifier.</param>
		public void UpdateData(DataModel dataModel) {
			if (null != dataModel && dataModel.ModelIdentifier.Equals(ModelIdentifier.IDENTIFICATION)) {
				identifierDataModel = dataModel;
			}
		}

		/// <summary>
		/// Creates the configuration name prefix for the device identifier.
		/// </summary>
		/// <param name="deviceIdentifier">Device to get the device type, device version and parameter type.</param>
		/// <returns>Configuration name prefix</returns>
		public String CreateConfigurationNamePrefix(DeviceIdentifier deviceIdentifier) {
			// Throws when the identification data holds no row at the device address.
			if (!identifierDataModel.TableRows.ContainsKey(deviceIdentifier.Address))
				throw new ArgumentException(String.Format("The requested device was not found in the boiler identification: '{0}'.", deviceIdentifier.ToString()));

			Byte[] psuIdentificationData = identifierDataModel.GetData((long)deviceIdentifier.Address);

			UInt32 deviceVersionValue = DeviceIdentifier.GetDeviceVersion(deviceIdentifier.DeviceType, boilerType.ProtocolNumber, psuIdentificationData);
			UInt16 parameterTypeValue = DeviceIdentifier.GetParameterType(deviceIdentifier.DeviceType, boilerType.ProtocolNumber, psuIdentificationData);

			// The prefix is protocol-manufacturer-deviceType-version-parameterType, for example
			// "4-11-PSU-1203-2".
			return String.Format("{0}-{1}-{2}-{3}-{4}",
				boilerType.ProtocolNumber,
				boilerType.ManufacturerNr,
				deviceIdentifier.DeviceType,
				deviceVersionValue,
				parameterTypeValue);
		}
		#endregion

		#region HashCode Method

		public override int GetHashCode() {
			// The hash uses the type and the boiler type, which Equals compares, so equal
			// identifiers hash alike.
			return GetType().GetHashCode() ^ boilerType.GetHashCode();
		}
		#endregion

		#region Getters and Setters

		/// <summary>
		/// Gets the ConfigurationItemText of the specified ConfigurationIdentifier.
		/// </summary>
		/// <param name="configurationIdentifier"></param>
		/// <returns></returns>
		protected String GetConfigurationItemText(String configurationIdentifier) {
			String configurationValueText = null;
			// Returns null when no identification configuration is loaded or the item does not
			// exist.
			if (null != identificationConfigurationModel) {
				ConfigurationItem configurationItem = identificationConfigurationModel.GetConfigurationItem(configurationIdentifier);
				if (null != configurationItem) {
					configurationValueText = configurationItem.GetValueText(PsuIdentificationData);
				}
			}
			return configurationValueText;
		}

		/// <summary>
		/// Returns the type of the boiler identifier.
		/// </summary>
		public BoilerType BoilerType {
			get { return boilerType; }
		}

		/// <summary>
		/// Gets the configuration version of the configuration file.
		/// </summary>
		public String ConfigurationVersion {
			get { return this.configurationVersion; }
			set { this.configurationVersion = value; }
		}

		/// <summary>
		/// Gets or sets the identification configuration model for this boiler identifier.
		/// </summary>
		public ConfigurationModel IdentificationConfiguration {
			get { return identificationConfigurationModel; }
			set { identificationConfigurationModel = value; }
		}


		/// <summary>
		/// Gets all connected devices of the boiler identifier.
		/// </summary>
		public List<DeviceIdentifier> ConnectedDevices {
			// Returns a copy, so callers cannot change the connected devices.
			get { return new List<DeviceIdentifier>(connectedDevices); }
		}

		/// <summary>
		/// Returns true when the device identifier has a parameter configuration of the 
		/// boiler configuration.
		/// </summary>
		public Boolean HasConfiguration {
			get { return null != identificationConfigurationModel; }
		}

		/// <summary>
		/// Gets the name of the boiler.
		/// </summary>
		public String BoilerName {
			get {
				return boilerType.Name;
			}
		}

		/// <summary>
		/// Gets the size of the EEPROM of the controller
		/// </summary>
		public Int32 EepromSize {
			get { return eepromSize; }
			set { eepromSize = value; }
		}

		/// <summary>
		/// Gets the size of a single data block for reading data from the physical equipment.
		/// </summary>
		public Int32 BlockSize {
			get { return blockSize; }
		}

		/// <summary>
		/// Returns the identifier data model of the boiler, which from it are the connected devices
		///	are derived.
		/// </summary>
		public DataModel IdentificationDataModel {
			get { return identifierDataModel; }
		}

		/// <summary>
		/// Returns the PSU part of the identifier data model.
		/// </summary>
		public Byte[] PsuIdentificationData {
			get {
				// PSU identification data is stored at the PSU device address
				return identifierDataModel.GetData((long)DeviceIdentifier.PSU.Address);
			}
		}
		#endregion
	}
}
