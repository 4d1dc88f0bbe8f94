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
		PRINT_DATA
	}
}
