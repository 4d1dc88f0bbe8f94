namespace Galdetor.Data {
	/// <summary>
	/// The protocol numbers of BoilerType.ProtocolNumber.
	/// </summary>
	public static class ProtocolNumber {
		public const int N1 = 1;
		public const int N2 = 2;
		public const int N3 = 3;
		public const int N4 = 4;
		public const int N5 = 5;
		public const int N6 = 6;
	}
}
