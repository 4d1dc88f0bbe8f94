/*
 * Shows one byte as its two hexadecimal digits separated by a dot, such as "1.A" for 0x1A. Only
 * reading is supported.
 */
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction6 : SpecialDataFunction
    {
        public SpecialDataFunction6()
        {
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            throw new System.NotImplementedException("SpecialDataFunction6.GetValue()");
        }

        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            if (data != null)
            {
                // The byte overload does the formatting, so callers can format a raw byte without
                // a buffer or configuration item.
                return GetValueString(data[configurationItem.DataIndex]);
            }
            return string.Empty;
        }

        public string GetValueString(byte value)
        {
            byte lLowNibble = (byte)(value & 0x0F);
            // Masking with 0xF0 and dividing by 0x10 is the same as shifting right by 4, which
            // gives the high digit from 0 to F.
            byte lHighNibble = (byte)((value & 0xF0) / 0x10);

            return string.Format("{0:X}", lHighNibble) + "." + string.Format("{0:X}", lLowNibble);
        }

        public override string ValueToString(double value)
        {
            throw new System.NotImplementedException(string.Format("{0}.ValueToString(value={1})", this, value));
        }
    }
}
