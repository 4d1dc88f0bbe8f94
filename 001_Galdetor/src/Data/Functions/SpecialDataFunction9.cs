using Galdetor.Configuration;
using System;

namespace Galdetor.Data.Functions
{
    /// <summary>
    /// This function is destined to specialy convert register KTID19 into human readible date string.
    /// KTID19 conatains the last time of change for the legal time.
    /// </summary>
    public class SpecialDataFunction9 : SpecialDataFunction
    {
        private const int NUMBER_OF_DATE_BYTES = 4;

        /// <summary>
        /// Constructor
        /// </summary>
        public SpecialDataFunction9()
        {
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            throw new NotImplementedException("SpecialDataFunction8.GetValue()");
        }

        /// <summary>
        /// Converts the data from KTID19 into a string representation.
        /// </summary>
        /// <param name="data">Byte array containing the raw data</param>
        /// <param name="configurationItem">The kontroller parameter </param>
        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            // A simple check to see if there's ernough bytes to convert.
            byte[] testDate = new byte[4];
            if (data != null && (data.Length - configurationItem.DataIndex) >= NUMBER_OF_DATE_BYTES)
            {
                Buffer.BlockCopy(data, configurationItem.DataIndex, testDate, 0, NUMBER_OF_DATE_BYTES);
                // Convert the bytearray into a date and time
                Int64 lSeconds = BitConverter.ToUInt32(testDate, 0);
                DateTime lDate1980 = new DateTime(1980, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime lDateAndTime = lDate1980.AddSeconds(lSeconds).ToLocalTime();
                return lDateAndTime.ToString("G");
            }
            else
            {
                return "";
            }
        }
    }
}
