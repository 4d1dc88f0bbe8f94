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
		WIFI_CONNECTION_LOST
	}
}
