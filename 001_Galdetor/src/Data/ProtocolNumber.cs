namespace Galdetor.Data {
	/// <summary>
	/// The protocol numbers of BoilerType.ProtocolNumber.
	/// </summary>
	public static class ProtocolNumber {
		public const int N4 = 4;
		public const int N6 = 6;
	}
}
