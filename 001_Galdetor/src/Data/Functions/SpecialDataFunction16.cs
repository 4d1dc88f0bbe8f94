/*
 * Reads a two-byte field at the item's DataIndex and returns its error text, which is empty when
 * the buffer is null. Numeric reading and formatting throw, as in the base class.
 */
using System;
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    /// <summary>
    /// Two-byte error code read in BitConverter byte order and turned into text by
    /// RENDALIXErrorCode.ToString. Writing is not supported.
    /// </summary>
    public class SpecialDataFunction16 : SpecialDataFunction
    {
        public SpecialDataFunction16() { }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            throw new NotImplementedException("SpecialDataFunction16.GetValue()");
        }

        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            string lValue = string.Empty;
            int lIndex = configurationItem.DataIndex;
            if (data != null)
            {
                // For example, bytes 0x05 0x01 give 0x0105 = 261 on a little-endian machine.
                lValue = RENDALIXErrorCode.ToString(BitConverter.ToUInt16(new byte[] { data[configurationItem.DataIndex + 0], data[configurationItem.DataIndex + 1] }, 0));
            }
            return lValue;

        }

        public override string ValueToString(double value)
        {
            throw new NotImplementedException(string.Format("{0}.ValueToString(value={1})", this, value));
        }

        public override void SetValue(byte[] data, int dataIndex, string valueText)
        {
            throw new NotImplementedException("SpecialDataFunction16.SetValue()");
        }
    }
}
