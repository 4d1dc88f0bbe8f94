namespace Galdetor.Service {
	/// <summary>
	/// The properties the PropertyService tells its listeners about.
	/// </summary>
	public enum Property {
		// timers
		STARTUP_TIMER_EVENT,
		REPEAT_TIMER_EVENT,
		REQUEST_TIMER_EVENT,
		// connection and requests
		CONNECTION_STATE,
		DISCOVER_BOILER,
		FORCE_DISCOVER_BOILER,
		DO_CONNECT_TO_BOILER,
		DO_CLOSE_BOILER_CONNECTION,
		DO_GET_BOILER_IDENTIFIER,
		BOILER_CONNECTION_STRING,
		BOILER_USER_LEVEL,
		// state of the program
		BOILER_STATE,
		CURRENT_DEVICE_CHANGED,
		FILE_INFO,
		FILE_WRITTEN_TO_TEMP,
		KEYDOWN_EVENT,
		SAMPLE_CALCULATION,
		SAMPLING_SOURCE_EVENT
	}
}
