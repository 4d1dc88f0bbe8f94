using System;
using System.Linq;
using System.Text;
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    /// <summary>
    /// Special datafunction to calculate a date and/or a time.
    /// </summary>
    public class SpecialDataFunction7 : SpecialDataFunction
    {
        public SpecialDataFunction7()
        {
        }

        /// <summary>
        /// Parses the array of bytes to determine if there are date and/or time values included.
        /// </summary>
        /// <param name="data">The array of bytes with the data.</param>
        /// <param name="configurationItem">The boiler's configuration item holding the manipulation function.</param>
        /// <returns>A string with the calculated result.</returns>
        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            //check for the date, time and configuration bytes
            if (data != null && (data.Length - configurationItem.DataIndex) >= 8)
            {
                StringBuilder result = new StringBuilder();

                // The eighth byte of the block is a validity mask: bits 3 and 4 flag the date as
                // invalid, bit 1 flags the time as invalid.
                int configurationByte = data[configurationItem.DataIndex + 7];

                // The date is shown only when both date-invalid bits are clear; either one set
                // suppresses it.
                if ((configurationByte & 0x10) == 0x00 && (configurationByte & 0x08) == 0x00) //bits 3 and 4 not set
                {
                    //determine the date
                    result.Append(this.GetDate(data, configurationItem.DataIndex));
                }
                if ((configurationByte & 0x02) == 0x00) //bit 1 not set
                {
                    //determine the time 
                    if (result.Length != 0)
                    {
                        // The separator is added only when a date was written first, so a
                        // time-only value has no leading space.
                        result.Append(" ");
                    }
                    // The time starts four bytes into the block: bytes 0 to 2 hold year, month and
                    // day, and bytes 4 to 6 hold hour, minute and second.
                    result.Append(this.GetTime(data, configurationItem.DataIndex + 4));
                }
                return result.ToString();
            }

            // Null data or fewer than eight bytes from DataIndex gives an empty string rather than
            // a partial value.
            return string.Empty;
        }

        /// <summary>
        /// Sets the date and time values in the raw data.
        /// </summary>
        /// <param name="data">The raw data to be updated.</param>
        /// <param name="dataIndex">The boiler's configuration index in the raw data.</param>
        /// <param name="valueText">The string representation of the values to be set.</param>
        public override void SetValue(byte[] data, int dataIndex, string valueText)
        {
            string dateText = string.Empty;
            string timeText = string.Empty;
            // Accepts "dd-MM-yyyy HH:mm:ss", a date alone (recognised by its dash) or a time
            // alone.
            string[] parts = valueText.Split(' ');

            if (parts.Length == 2)
            {
                dateText = parts[0];
                timeText = parts[1];
            }
            else if (parts[0].Contains("-"))
            {
                dateText = parts[0];
            }
            else
            {
                timeText = parts[0];
            }

            // Starts with every invalid bit set, so a block that is not parsed stays marked
            // invalid after the write.
            byte configurationByte = 0x1E; //30; default configuration byte --> all blocks are invalid
            this.SetDate(dateText, data, dataIndex, ref configurationByte);
            this.SetTime(timeText, data, dataIndex + 4, ref configurationByte);

            // The mask is written last, after SetDate and SetTime have cleared the bits for the
            // parts they stored.
            data[dataIndex + 7] = configurationByte;
        }

        private void SetDate(string valueText, byte[] data, int dataIndex, ref byte configuration)
        {
            // Anything other than three dash-separated parts leaves the date bytes untouched and
            // the date flagged invalid.
            string[] parts = valueText.Split('-');
            if (parts.Length != 3)
            {
                return;
            }

            // The year is stored as an offset from 1900, for example 2024 becomes 124. Years
            // outside 1900 to 2155 do not fit in a byte and make Convert.ToByte throw.
            data[dataIndex] = Convert.ToByte(Convert.ToUInt16(parts[2]) - 1900); //year
            data[dataIndex + 1] = Convert.ToByte(Convert.ToUInt16(parts[1])); //month
            data[dataIndex + 2] = Convert.ToByte(Convert.ToUInt16(parts[0])); //day

            // Clears bits 3 and 4 together (0x18), because GetValueString needs both clear before
            // it shows the date.
            configuration = (byte)(configuration & (~0x18)); //set invalid bits 3 and 4 to O
        }

        private void SetTime(string valueText, byte[] data, int dataIndex, ref byte configuration)
        {
            string[] parts = valueText.Split(':');
            // Anything other than three colon-separated parts leaves the time flagged invalid.
            if (parts.Length != 3)
            {
                return;
            }

            data[dataIndex] = Convert.ToByte(Convert.ToUInt16(parts[0])); //hour
            data[dataIndex + 1] = Convert.ToByte(Convert.ToUInt16(parts[1])); //minute
            data[dataIndex + 2] = Convert.ToByte(Convert.ToUInt16(parts[2])); //second

            configuration = (byte)(configuration & (~0x02)); //set invalid bits 1 to O
        }

        /// <summary>
        /// Converts the date values in the data array to a string.
        /// </summary>
        /// <param name="data">The array of bytes with the data</param>
        /// <param name="index">The index of the data</param>
        /// <returns>A string with formatted date</returns>
        private string GetDate(byte[] data, int index)
        {
            string year = (data[index] + 1900).ToString();
            string month = data[index + 1].ToString().PadLeft(2, '0');
            string day = data[index + 2].ToString().PadLeft(2, '0');

            // Day-first order matches what SetValue parses back: year 124, month 3, day 5 gives
            // "05-03-2024".
            return day + "-" + month + "-" + year;
        }

        /// <summary>
        /// Converts the time values in the data array to a string.
        /// </summary>
        /// <param name="data">The array of bytes with the data</param>
        /// <param name="index">The index of the data</param>
        /// <returns>A string with formatted time</returns>
        private string GetTime(byte[] data, int index)
        {
            string hours = data[index].ToString().PadLeft(2, '0');
            string minutes = data[index + 1].ToString().PadLeft(2, '0');
            string seconds = data[index + 2].ToString().PadLeft(2, '0');

            return hours + ':' + minutes + ':' + seconds;
        }
    }
}
