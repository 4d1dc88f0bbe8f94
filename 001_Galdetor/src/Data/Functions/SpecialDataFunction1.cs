/*
 * Reads and writes only the units decimal digit of a byte and leaves the rest of the byte alone.
 * GetValueString applies DataLimits with inclusive bounds.
 */
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction1 : SpecialDataFunction
    {
        public SpecialDataFunction1(string valueFormat)
            : base(valueFormat)
        {
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            double? lValue = null;
            if (data != null)
            {
                // For a byte of 47 this gives 7; the tens part 40 is ignored.
                lValue = data[dataIndex] % 10;
            }
            return lValue;
        }

        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            double? lValue = GetValue(data, configurationItem.DataIndex);
            if (lValue.HasValue)
            {
                if (configurationItem.DataLimits != null)
                {
                    DataLimits lLimits = configurationItem.DataLimits;
                    // Unlike MathByteFunction, the comparison here includes the bound itself. When
                    // there is no limit text, the value is clamped and the limit value is
                    // formatted.
                    if (lValue >= lLimits.Maximum)
                    {
                        if (lLimits.MaximumText != null)
                        {
                            return lLimits.MaximumText;
                        }
                        else
                        {
                            return ValueToString(lLimits.Maximum);
                        }
                    }
                    else if (lValue <= lLimits.Minimum)
                    {
                        if (lLimits.MinimumText != null)
                        {
                            return lLimits.MinimumText;
                        }
                        else
                        {
                            return ValueToString(lLimits.Minimum);
                        }
                    }
                }
                return ValueToString(lValue.Value);
            }
            else
            {
                return string.Empty;
            }
        }

        public override void SetValue(byte[] data, int dataIndex, double value)
        {
            // The units digit is removed and the new digit added. For example, 47 with value 3
            // gives 40 + 3 = 43. A value of 10 or more carries into the tens part.
            byte lHighByte = (byte)(data[dataIndex] - data[dataIndex] % 10);
            data[dataIndex] = (byte)(lHighByte + (byte)value);
        }
    }
}
