using Galdetor.Data;

namespace Galdetor.IO
{
	/// <summary>
	/// The configuration file access that ConfigurationCache needs; FileManager implements it.
	/// </summary>
	public interface IFileManager
	{
		/// <summary>
		/// Null when the file does not exist.
		/// </summary>
		BoilerConfigurationFile LoadBoilerConfigurationFile(string fileName);

		BoilerConfigurationFile LoadBoilerConfigurationFileFromString(string rawConfiguration, string applicationVersion);

		/// <summary>
		/// The first configuration file whose name starts with the prefix; null when none does.
		/// </summary>
		BoilerConfigurationFile LoadDeviceConfigurationFile(string fileNamePrefix);

		UserConfigurationFile LoadUserConfigurationFile(string fileName, IBoilerIdentifier boilerIdentifier);

		void SaveUserConfigurationFile(UserConfigurationFile userConfigurationFile, string fileName);
	}
}
