namespace Galdetor.Data {
	/// <summary>
	/// The boiler protocols as the gateway names them; the values are the protocol numbers.
	/// </summary>
	public enum ProtocolVersion {
		PSUCAN = 1,
		PSU = 2,
		RENDALIX = 3,
		BDRPSU = 4,
		MODBUS = 5,
		BDRCAN = 6
	}
}
