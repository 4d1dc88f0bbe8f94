namespace Galdetor.Data {
	/// <summary>
	/// The kind of data a model, view, file or request is about. Each model kind has its own member
	/// (ModelIdentifier.X.DataType), so a data type gives back one model identifier.
	/// </summary>
	public enum DataType {
		// models
		PARAMETER,
		COUNTER,
		ERROR,
		FAILURE,
		IDENTIFICATION,
		SAMPLE,
		EEPROM,
		DF_DU,
		BOILER_CONFIG_NR,
		SERVICE_CODE,
		AUTO_DETECT,
		RESET_DEVICE,
		APPLICATION_SETTINGS,
		DISCOVER_BOILER,
		STATUS,
		EVENTS,
		MESSAGE,
		SAMPLEVIEW,
		STATUSREPORT,
		// views and the busy cursor
		SAMPLING,
		ABOUT,
		ADDITIONAL_INFO,
		COM,
		GRAPH_AND_DIR,
		LOGIN,
		READ_ALL_PROGRESS,
		SYSTEM_SETTINGS,
		// parameter groups
		MAXIMUM_SETTINGS,
		INSTALLER,
		IO_SETTINGS,
		CASCADE,
		BOILERSTACK,
		CURVE,
		COM_SETTINGS,
		// kinds a protocol does not support
		SETTING,
		CONTROLLER,
		SET_OF_PARAMETER,
		// the error code marker of RLM files
		ERRORCODE,
		// files and settings
		Configuration,
		Language,
		UserConfiguration,
		SettingsStorage,
		ApplicationFile,
		// gateway writes and commands
		DateTime,
		Command,
		ControlTemperature,
		ResetCounters,
		BurnerTest,
		BoilerSettings,
		BoilerConfiguration
	}
}
