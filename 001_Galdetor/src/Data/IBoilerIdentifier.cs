/*
 * Declares what callers can ask of a found boiler: its type, name and connected devices, EEPROM
 * and block sizes, identification data and model, and the texts and file names taken from them.
 */
using System;
using System.Collections.Generic;
using Galdetor.Model;

namespace Galdetor.Data {
	/// <summary>
	/// Identifies a found boiler: its type, its devices and its identification data.
	/// </summary>
	public interface IBoilerIdentifier {
		BoilerType BoilerType { get; }

		String BoilerName { get; }

		/// <summary>
		/// With EepromSize, the only properties here that have a setter; every other property is
		/// read-only to callers.
		/// </summary>
		String ConfigurationVersion { get; set; }

		List<DeviceIdentifier> ConnectedDevices { get; }

		Boolean HasConfiguration { get; }

		Int32 EepromSize { get; set; }

		Int32 BlockSize { get; }

		DataModel IdentificationDataModel { get; }

		Byte[] PsuIdentificationData { get; }

		Boolean EqualsType(Object obj);

		DeviceIdentifier GetDefaultDevice(ModelIdentifier modelIdentifier);

		String CreateConfigurationNamePrefix(DeviceIdentifier deviceIdentifier);

		String GetBoilerConfigurationFileName();

		String GetBoilerDataFileName();

		String GetSoftwareVersionText();

		String GetParameterVersionText();

		String GetParameterTypeText();

		String GetBoilerConfigVersion1Text();

		String GetBoilerConfigVersion2Text();

		void UpdateData(DataModel dataModel);
	}
}
