/*
 * Packs two small counts into one byte and converts them to and from text of the form "a,b". The
 * high nibble holds the first count. The low nibble holds the second count minus one, so the
 * second count can range from 1 to 16.
 */
using System;
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction15 : SpecialDataFunction
    {
        public SpecialDataFunction15() { }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            throw new NotImplementedException("SpecialDataFunction15.GetValue()");
        }

        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            string lValue = string.Empty;
            int lIndex = configurationItem.DataIndex;
            if (data != null)
            {
                byte lLowByte = (byte)(data[lIndex]);
                int lDuration = (lLowByte & 15) + 1;
                // For example, byte 0x35 reads as "3,6": the high nibble is 3, and the low nibble
                // 5 gives 5 + 1.
                lValue = ((lLowByte >> 4) & 15) + "," + lDuration;
            }
            return lValue;
        }

        public override string ValueToString(double value)
        {
            throw new NotImplementedException(string.Format("{0}.ValueToString(value={1})", this, value));
        }

        public override void SetValue(byte[] data, int dataIndex, string valueText)
        {
            //Value expected to be [0..15],[1..16] (the amount of contactors and meter pulses).

            string[] values = valueText.Split(',');

            if (2 != values.Length)
            {
                throw new Exception("SpecialDataFunction15: Malformed VALMA8 string: " + valueText);
            }

            // Convert.ToInt32 throws a FormatException on text that is not a number, before the
            // range check runs.
            int contactors = Convert.ToInt32(values[0]);
            int pulses = Convert.ToInt32(values[1]);

            if (15 < contactors ||
                0 > contactors ||
                16 < pulses ||
                1 > pulses)
            {
                throw new Exception("SpecialDataFunction15: Incorrect values: [" + valueText + "]");
            }

            // Writing "3,6" gives (3 << 4) + 5 = 53, which is 0x35, so the value reads back the
            // same.
            data[dataIndex] = Convert.ToByte((contactors << 4) + (pulses - 1));
        }
    }
}
