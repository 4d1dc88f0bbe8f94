namespace Galdetor.Data
{
	public enum UserMessage
	{
		/// <summary>
		/// Value 0 and default; inserting members above shifts later numbers.
		/// </summary>
		COMMUNICATION_FAILED,
		BOILER_IN_LOCKOUT,
		BOILER_RESPONSE_NAK,
		CONFIGURATION_FAILURE,
		NO_BOILER_FOUND,
		BOILER_FOUND,
		PORT_BUSY,
		CHECK_UPDATES_FAILED,
		CHECK_UPDATES_RESULT,
		INVALID_FILE,
		INFORMATION,
		FAILURE,
		SAVE_FAILED,
		WIFI_CONNECTION_LOST,
		/// <summary>
		/// The members below have meanings of their own that the ones above lack; each is a case
		/// of ViewManager.ShowMessage, so each needs its own value.
		/// </summary>
		PARAMETER_NO_DATA = 14,
		IDENTIFICATION_NO_DATA,
		INFO_INVALID_BOILER_DATA,
		/// <summary>
		/// Saving failed, told with the caller's text alone (SAVE_FAILED adds the standard text).
		/// </summary>
		ERROR_SAVING,
		IMPORT_EXISTS
	}
}
