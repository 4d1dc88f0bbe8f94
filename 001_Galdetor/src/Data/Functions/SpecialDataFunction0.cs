/*
 * Stores a number from 0 to 9999 as two bytes, each holding a base-100 digit: value = first * 100
 * + second. For example, bytes 12 and 34 give 1234. GetValueString formats the result without
 * checking DataLimits.
 */
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction0 : SpecialDataFunction
    {
        private float multiplyFactor;

        public SpecialDataFunction0(string valueFormat)
            : base(valueFormat)
        {
            multiplyFactor = 100.0f;
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            double? lValue = null;
            if (data != null)
            {
                lValue = data[dataIndex] * multiplyFactor + data[dataIndex + 1];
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

        public override void SetValue(byte[] data, int dataIndex, double value)
        {
            // With 1234, 1234 % 100 gives 34 for the second byte, and the cast of 12.34 drops the
            // fraction to give 12 for the first. Values of 25600 or more do not fit a byte.
            data[dataIndex + 1] = (byte)(value % 100);
            data[dataIndex + 0] = (byte)(value / 100);
        }
    }
}
