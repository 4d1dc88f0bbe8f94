/*
 * Shows five bytes as text. Bytes 0, 1, 3 and 4 appear as two upper-case hex digits each, and byte
 * 2 appears as a character in the middle. Only reading is supported.
 */
using System;
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction5 : SpecialDataFunction
    {
        public SpecialDataFunction5()
        {
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            throw new System.NotImplementedException("SpecialDataFunction5.GetValue()");
        }

        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            string valueString = string.Empty;
            if (data != null)
            {
                // Hex values and one hex characater.
                for (int i = 0; i < 5; i++)
                {
                    byte actualData = data[configurationItem.DataIndex + i];
                    // The middle byte is shown as its character, and a control code below 32
                    // becomes a space. For example, 12 34 41 56 78 in hex gives "1234A5678".
                    if (i == 2)
                    {
                        if (actualData < 32)
                        {
                            valueString += " ";
                        }
                        else
                        {
                            valueString += ((char)actualData).ToString();
                        }
                    }
                    else
                    {
                        // Each hex byte always gives two digits, so the result always has nine
                        // characters.
                        valueString += string.Format("{0:X2}", Convert.ToInt32(actualData));
                    }
                }
            }
            return valueString;
        }

        public override string ValueToString(double value)
        {
            throw new System.NotImplementedException(string.Format("{0}.ValueToString(value={1})", this, value));
        }
    }
}
