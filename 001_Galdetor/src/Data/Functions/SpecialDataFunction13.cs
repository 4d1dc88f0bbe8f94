/*
 * Shows a field of 1 to 17 bytes as decimal numbers, grouped four to a pair of braces. The bytes
 * in each pair are swapped first. Only reading is supported; writing falls back to the base, which
 * throws.
 */
using Galdetor.Configuration;
using System;
using System.Text;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction13 : SpecialDataFunction
    {
        private int byteCount;

        public SpecialDataFunction13(int byteCount)
        {
            if (1 > byteCount || 17 < byteCount)
            {
                throw new Exception("SpecialDataFunction13: LBlock argument out of bounds: " + byteCount + " Must be between 1 and 17");
            }
            this.byteCount = byteCount;
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            throw new NotImplementedException("SpecialDataFunction13.GetValue()");
        }

        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            string valueString = string.Empty;
            if (data != null)
            {
                int lDataIndex = configurationItem.DataIndex;
                // 18 bytes holds the largest byteCount of 17, with room for the odd-length case.
                byte[] lBytes = new byte[18];
                // Swaps each whole pair of bytes. With an odd byteCount, the last byte has no
                // partner, and the copy below places it unchanged.
                for (int i = 0; i < (byteCount - 1); i += 2)
                {
                    lBytes[i] = data[i + lDataIndex + 1];
                    lBytes[i + 1] = data[i + lDataIndex];
                }
                if (byteCount % 2 == 1)
                {
                    lBytes[byteCount - 1] = data[lDataIndex + byteCount - 1];
                }

                StringBuilder lStringEncoder = new StringBuilder();
                // Opens a brace every fourth byte and closes the one before it. For example, with
                // byteCount 5 and data 1 2 3 4 5, the swapped bytes are 2 1 4 3 5 and the text is
                // "{2 1 4 3}{5}".
                for (int i = 0; i < byteCount; i++)
                {
                    if (i % 4 == 0)
                    {
                        if (i > 0)
                        {
                            lStringEncoder.Append('}');
                        }
                        lStringEncoder.Append('{');
                    }
                    else
                    {
                        lStringEncoder.Append(' ');
                    }
                    lStringEncoder.Append(lBytes[i]);
                }
                lStringEncoder.Append('}');
                valueString = lStringEncoder.ToString();
            }
            return valueString;
        }

        public override string ValueToString(double value)
        {
            throw new NotImplementedException(string.Format("{0}.ValueToString(value={1})", this, value));
        }
    }
}
