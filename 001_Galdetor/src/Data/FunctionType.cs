namespace Galdetor.Data {
	/// <summary>
	/// The kind of data function a configuration item's expression gives.
	/// </summary>
	public enum FunctionType {
		UNDEFINED,
		SPECIAL,
		SINGLE_BYTE,
		DOUBLE_BYTE,
		QUAD_BYTE
	}
}
