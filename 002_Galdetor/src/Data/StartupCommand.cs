/*
 * Lists the commands that can be given at startup.
 */
namespace Galdetor.Data
{
	public enum StartupCommand
	{
		/// <summary>
		/// At -1, None lies outside the range Help (0) to Port (4).
		/// </summary>
		None = -1,
		Help,
		OpenFile,
		LogToFile,
		LogToBin,
		Port
	}
}
