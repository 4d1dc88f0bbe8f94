using System.Globalization;
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    /// <summary>
    /// Class for checking whether a bit is set or not
    /// </summary>
    public class SelectionBitDataFunction : IDataFunction
    {
        protected int bitMask;
        protected bool invert;

        public SelectionBitDataFunction(int bitNbr, bool invert)
        {
            // bitNbr counts from 0; for example bitNbr 3 gives the mask 0x08.
            this.bitMask = 1 << bitNbr;
            this.invert = invert;
        }

        /// <summary>
        /// Calculates the value based on the given raw data
        /// </summary>
        /// <param name="data">data as array of bytes</param>
        /// <param name="dataIndex">index of first value byte in data</param>
        /// <returns>value as <code>double</code></returns>
        public double? GetValue(byte[] data, int dataIndex)
        {
            int? value = null;
            if (data != null)
            {
                value = data[dataIndex];
                // Dividing by the mask turns the masked byte into 0 or 1: 0x08 & 0x08 is 8, and 8
                // / 8 is 1.
                value = (value & bitMask) / bitMask;
                value = UpdateValue((byte)value);
            }

            return value == null ? (double?)null : value.Value;
        }
        /// <summary>
        /// Updates the given byte according to the invert variable
        /// </summary>
        /// <param name="value">unmodified byte value</param>
        /// <returns>modified value</returns>
        private byte UpdateValue(byte value)
        {
            if (invert)
            {
                // With invert set, 1 becomes 0 and every other value becomes 1.
                if (value == 1)
                {
                    value = 0;
                }
                else
                {
                    value = 1;
                }
            }
            return value;
        }

        /// <summary>
        /// Sets the given value in the data array
        /// </summary>
        /// <param name="data">array with bytes</param>
        /// <param name="dataIndex">index of first value byte in data</param>
        /// <param name="value">value to be set in the data array</param>
        public void SetValue(byte[] data, int dataIndex, double value)
        {
            // The same inversion is applied before writing, so SetValue followed by GetValue
            // returns the original value. The cast to byte happens before the test, so fractional
            // values are truncated.
            value = UpdateValue((byte)value);
            if (value == 1)
            {
                data[dataIndex] |= (byte)(bitMask);
            }
            else
            {
                // Only the selected bit changes; every other bit in the byte is kept.
                data[dataIndex] &= (byte)(~bitMask);
            }
        }

        /// <summary>
        /// Gets the string value of the given data.
        /// This value is calculated using the math expression
        /// </summary>
        /// <param name="data">data as array of bytes</param>
        /// <param name="configurationItem">configurationitem of which the valuestring must be created</param>
        /// <returns>the value as <code>string</code></returns>
        public string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            double? value = GetValue(data, configurationItem.DataIndex);
            return (value == null) ? null : ValueToString(value.Value);
        }

        /// <summary>
        /// Converts a <code>double</code> value to the correct <code>string</code> representation
        /// </summary>
        /// <param name="value">value to be converted</param>
        /// <returns>a <code>string</code> representation of the given value</returns>
        public string ValueToString(double value)
        {
            // The "0" format rounds to a whole number, which always shows as 0 or 1 here.
            return value.ToString("0", CultureInfo.CurrentCulture);
        }
    }
}
