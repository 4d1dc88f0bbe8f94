/*
 * Joins three bytes, each a base-100 digit, into one number: bytes 12, 34 and 56 give 123456.
 * Limits and the value format are not used.
 */
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction3 : SpecialDataFunction
    {
        public SpecialDataFunction3()
            : base(null)
        {
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            double? lValue = null;
            if (data != null)
            {
                lValue = data[dataIndex] * 10000 + data[dataIndex + 1] * 100 + data[dataIndex + 2];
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

        public override string ValueToString(double value)
        {
            // Uses the current culture's default number formatting; no stored format is applied.
            return value.ToString();
        }
    }
}
