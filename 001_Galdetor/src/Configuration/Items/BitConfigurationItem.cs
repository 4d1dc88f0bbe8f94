/*
 * Selection item whose value is a single bit, read by a SelectionBitDataFunction built from the
 * bit number and invert flag, with texts looked up for that value.
 */
using Galdetor.Data;
using Galdetor.Data.Functions;

namespace Galdetor.Configuration.Items
{
	public class BitConfigurationItem : SelectionConfigurationItem
	{
		public BitConfigurationItem(DeviceIdentifier deviceIdentifier, int dataIndex, int bitNbr, int groupNbr, bool invert, string identifier)
			:base(deviceIdentifier, dataIndex, groupNbr, new SelectionBitDataFunction(bitNbr, invert), identifier)
		{
		}
	}
}
