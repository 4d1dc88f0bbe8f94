/*
 * Derives a number from a two-byte divisor stored high byte first: the result is 7500000 divided
 * by the divisor. A first byte of 255, or a divisor of zero, gives 0.0. There is no SetValue
 * override, so writing throws.
 */
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction2 : SpecialDataFunction
    {
        public SpecialDataFunction2(string valueFormat) : base(valueFormat)
        {
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            double? lValue = null;
            if (data != null)
            {
                // The zero checks come before the division, which is integer division and would
                // otherwise throw a DivideByZeroException.
                if (data[dataIndex] == 255)
                {
                    lValue = 0.0;
                }
                else if (data[dataIndex] == 0 && data[dataIndex + 1] == 0)
                {
                    lValue = 0.0;
                }
                else
                {
                    // Both operands are integers, so the fraction is dropped before conversion to
                    // double. For example, bytes 0x01 0x00 give 7500000 / 256 = 29296.
                    lValue = 7500000 / (data[dataIndex] * 256 + data[dataIndex + 1]);
                }
            }
            return lValue;
        }

        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            double? lValue = GetValue(data, configurationItem.DataIndex);
            if (lValue.HasValue)
            {
                return ValueToString(lValue.Value);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
