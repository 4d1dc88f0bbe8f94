using Galdetor.Configuration;
using System;

namespace Galdetor.Data.Functions
{
    /// <summary>
    /// This function is used to convert values in the KTID3 register into a
    /// value that is understood by humans. The KTID3 register can contain multiple
    /// values, where these values does not represent the same time in the device
    /// some data represents total device time while others shoes totel fuse time.
    /// </summary>
    public class SpecialDataFunction8 : SpecialDataFunction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SpecialDataFunction8()
        {
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            throw new NotImplementedException("SpecialDataFunction8.GetValue()");
        }

        /// <summary>
        /// Returns the string representation of the register based on the configuration item
        /// </summary>
        /// <param name="data">Byte array data </param>
        /// <param name="configurationItem">The configuration item responcible for the byte array </param>
        /// <returns>A readible string of the current register </returns>
        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            // Since this functions needs to know six bytes ahead to work properly there
            // needs to be a check to see that these byte are available.
            if (data != null && (data.Length - configurationItem.DataIndex) >= 6)
            {
                // The time is built only from the high bytes of the three words; see GetTimeData.
                int lTime = BitConverter.ToInt32(GetTimeData(data, configurationItem.DataIndex), 0);
                return GetTimeFromInt32(lTime);
            }
            else
            {
                return "";
            }
        }

        private byte[] GetTimeData(byte[] data, int dataIndex)
        {
            // The first four bytes in KTIDX3 contains the valid time. The following bytes
            // can be broken into 16 bit words that represens different time.
            // At dataIndex + 0 - 1 is the total times the fuse are destroyed.
            // At dataIndex + 2 - 3 is the total time the fuses are working
            // At dataIndex + 4 - 5 is the total time the device has been SET

            byte[] time = new byte[] { 0, 0, 0, 0 };

            // Only the second byte of each 16-bit word is used. The three of them form a
            // little-endian 24-bit value, and the top byte stays zero.
            time[2] = data[dataIndex + 1];
            time[1] = data[dataIndex + 3];
            time[0] = data[dataIndex + 5];

            return time;
        }

        private string GetTimeFromInt32(Int32 value)
        {
            // If the time is under 429 000 000 it needs to be multiplied with 10 in order for
            // the calculating engine to calc the correct time.
            if (value < 429000000)
            {
                value *= 10;
            }
            // Example: a value of 144 becomes 1440 minutes, shown as "dd: 1 hh: 0 min: 0".
            TimeSpan time = TimeSpan.FromMinutes(value);
            return "dd: " + time.Days.ToString() + " hh: " + time.Hours.ToString() + " min: " + time.Minutes.ToString();
        }
    }
}
