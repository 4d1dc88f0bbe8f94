/*
 * Converts a six-byte timestamp to and from the DateTime text of the current culture. Bytes 0 to 3
 * hold the milliseconds since midnight in 28 bits. Bytes 4 and 5 hold the days since the reference
 * date built from START_YEAR, START_MONTH and START_DAY. GetValueString decodes the field, and
 * SetValue encodes parsed text into the same layout.
 */
using Galdetor.Configuration;
using System;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction11 : SpecialDataFunction
    {
        private const int DATALENGTH = 6;
        private const int DAYS_HIGH_BYTE = 5;
        private const int DAYS_LOW_BYTE = 4;
        private const int UNSIGNED28 = 28;
        private const int POWER = 2;
        private const int START_YEAR = 1984;
        private const int START_MONTH = 1;
        private const int START_DAY = 1;

        public SpecialDataFunction11() { }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            throw new NotImplementedException("SpecialDataFunction11.GetValue()");
        }

        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            byte[] lData = new byte[DATALENGTH];
            DateTime lReferenceTime = new DateTime(START_YEAR, START_MONTH, START_DAY);
            uint lMilliseconds = 0;
            ushort lDays = 0;

            if (data != null && data.Length >= lData.Length)
            {
                int lIndex = configurationItem.DataIndex;
                Buffer.BlockCopy(data, lIndex, lData, 0, DATALENGTH);
                // Byte 3 contributes only its upper nibble, as bits 24 to 27. This gives 28 bits,
                // enough for the 86,399,999 milliseconds in a day.
                lMilliseconds = ((uint)(lData[3] & 0xF0) << 20) +
                                ((uint)(lData[2]) << 16) +
                                ((uint)(lData[1]) << 8) +
                                ((uint)lData[0]);
                // The day count is read in BitConverter order, low byte first on a little-endian
                // machine.
                lDays = BitConverter.ToUInt16(new byte[] { lData[4], lData[5] }, 0);
                lReferenceTime = lReferenceTime.AddDays(lDays);
                lReferenceTime = lReferenceTime.AddMilliseconds(lMilliseconds);
                // The time is formatted with the current culture's default date and time pattern.
                return lReferenceTime.ToString();
            }
            return string.Empty;
        }

        public override string ValueToString(double value)
        {
            throw new NotImplementedException(string.Format("{0}.ValueToString(value={1})", this, value));
        }

        public override void SetValue(byte[] data, int dataIndex, string valueText)
        {
            DateTime lStart = new DateTime(START_YEAR, START_MONTH, START_DAY);

            // Parsing follows the current culture and throws a FormatException on text it cannot
            // read.
            DateTime lValue = DateTime.Parse(valueText);
            uint lMilliseconds = (uint)lValue.TimeOfDay.TotalMilliseconds;
            // For example, 12:30 is 45,000,000 ms, which is 0x2AEA540. It is stored as 40 A5 AE,
            // and byte 3 gets 0x20 from (0x2AEA540 >> 20) & 0xF0, which the reader shifts back by
            // 20 to give 0x2000000.
            data[dataIndex + 0] = (byte)((lMilliseconds) & 0xFF);
            data[dataIndex + 1] = (byte)((lMilliseconds >> 8) & 0xFF);
            data[dataIndex + 2] = (byte)((lMilliseconds >> 16) & 0xFF);
            data[dataIndex + 3] = (byte)((lMilliseconds >> 20) & 0xF0);
            // TotalDays is truncated to whole days; the time of day is kept separately in the
            // milliseconds.
            uint lDays = (ushort)(lValue - lStart).TotalDays;
            data[dataIndex + 4] = (byte)((lDays) & 0xFF);
            data[dataIndex + 5] = (byte)((lDays >> 8) &0xFF);
        }
    }
}
