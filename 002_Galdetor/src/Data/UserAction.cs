namespace Galdetor.Data
{
	/// <summary>
	///  Defines the overall state of the application.
	/// </summary>
	public enum UserAction
	{
		/// <summary>
		/// Application is busy collecting sample data
		/// </summary>
		SAMPLE,

		/// <summary>
		/// Applciation is busy getting, setting or printing data.
		/// </summary>
		SHOW_DATA,

		///<summary>
		/// Automatic communication with the boiler.
		/// </summary>
		GET_DATA_AUTOMATIC,

		/// <summary>
		/// Setting data.
		/// </summary>
		SET_DATA,

		/// <summary>
		/// Saving data.
		/// </summary>
		SAVE_DATA,

		/// <summary>
		/// Sending data to the printer.
		/// </summary>
		PRINT_DATA,

		/// <summary>
		/// Connecting to a found boiler.
		/// </summary>
		CONNECT,

		/// <summary>
		/// Without telling the user.
		/// </summary>
		SILENT,

		/// <summary>
		/// Waited for; the answer is shown to the user.
		/// </summary>
		SYNCHRON_POPUP,

		/// <summary>
		/// Waited for; the answer is not shown.
		/// </summary>
		SYNCHRON_SILENT,

		/// <summary>
		/// Asked by the user.
		/// </summary>
		USER,

		/// <summary>
		/// Asked by the user, who confirms the result.
		/// </summary>
		USER_WITH_CONFIRM
	}
}
