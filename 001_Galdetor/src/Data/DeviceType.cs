namespace Galdetor.Data {
	/// <summary>
	/// The kind of a device in or at the boiler. The values are the device type codes of the
	/// Zalsarel identification data (0 = no device).
	/// </summary>
	public enum DeviceType {
		PSU = 1,
		PCU = 2,
		SCU = 3,
		PC = 4
	}
}
