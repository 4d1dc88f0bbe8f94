namespace Galdetor.Data {
	/// <summary>
	/// Where data comes from or goes to.
	/// </summary>
	public enum DataSource {
		BOILER,
		BOILER_DATA,
		MODEL_CACHE,
		MENU_SELECTION,
		MEMORY,
		FILE,
		PRINT,
		ONLINE,
		OFFLINE,
		OCI700_EVENT,
		Diagnostic
	}
}
