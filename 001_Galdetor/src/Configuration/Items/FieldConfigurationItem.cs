using Galdetor.Data;

namespace Galdetor.Configuration.Items
{
	/// <summary>
	/// Configuration item that maps to a field value, which resides in a byte array.
	/// </summary>
	public class FieldConfigurationItem : ConfigurationItem
	{
		/// <summary>
		/// Maps a numeric field at the given byte index; the data function decides how its value is
		/// read and formatted.
		/// </summary>
		public FieldConfigurationItem(DeviceIdentifier deviceIdentifier, int index, int groupNbr, IDataFunction dataFunction, string identifier)
			:base(deviceIdentifier, index, groupNbr, dataFunction, identifier)
		{
		}
	}
}
