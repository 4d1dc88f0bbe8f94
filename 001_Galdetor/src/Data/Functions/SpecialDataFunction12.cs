/*
 * Converts a fixed field of at most 17 bytes to and from text, one byte per character. Reading
 * stops at a zero byte, and writing always ends with one. Printable ASCII and six Latin-1 letters
 * pass through on reading. Any other byte is shown as U+00FF.
 */
using Galdetor.Configuration;
using System;
using System.Text;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction12 : SpecialDataFunction
    {
        private int byteCount;

        public SpecialDataFunction12(int byteCount)
        {
            // A byteCount outside 1 to 17 is rejected when the object is built, so the reading and
            // writing methods can rely on it.
            if (1 > byteCount || 17 < byteCount)
            {
                throw new Exception("SpecialDataFunction12: LString argument out of bounds: " + byteCount + ", Must be between 1 and 17");
            }
            this.byteCount = byteCount;
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            throw new NotImplementedException("SpecialDataFunction12.GetValue()");
        }

        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            // include ÄäÖöÜü as valid characters
            String valueString = String.Empty;
            StringBuilder lStringEncoder = new StringBuilder();
            UnicodeEncoding lUnicodeEncoder = new UnicodeEncoding();
            if (data != null)
            {
                int lDataIndex = configurationItem.DataIndex;
                for (int i = lDataIndex; i < byteCount + lDataIndex; i++)
                {
                    char lUniChar;
                    // Convert.ToChar gives the character with the same code as the byte, so a byte
                    // of 196 is the Latin-1 letter with that code.
                    lUniChar = Convert.ToChar(data[i]);
                    if (lUniChar == 0)
                    {
                        break;
                    }
                    else if ((32 <= lUniChar && 126 >= lUniChar) ||
                        (196 == lUniChar) ||
                        (228 == lUniChar) ||
                        (214 == lUniChar) ||
                        (246 == lUniChar) ||
                        (220 == lUniChar) ||
                        (252 == lUniChar))
                    {
                        lStringEncoder.Append(lUniChar);
                    }
                    else
                    {
                        // Unsupported bytes are not dropped; each keeps its position as U+00FF.
                        lStringEncoder.Append('\u00FF');
                    }
                }
                valueString = lStringEncoder.ToString();
            }
            return valueString;
        }

        public override string ValueToString(double value)
        {
            throw new NotImplementedException(string.Format("{0}.ValueToString(value={1})", this, value));
        }

        public override void SetValue(byte[] data, int dataIndex, string valueText)
        {
            // At most byteCount - 1 characters are stored, and longer text is cut off. For
            // example, with byteCount 5, "Hi" becomes 'H' 'i' 0 0 0.
            for (int i = 0; i < byteCount - 1; i++)
            {
                if (i < valueText.Length)
                {
                    // Convert.ToByte throws an OverflowException for a character above 255.
                    data[dataIndex + i] = Convert.ToByte(valueText[i]);
                }
                else
                {
                    data[dataIndex + i] = 0;
                }
            }
            // The last byte is always zero, so the text stays terminated even when it fills the
            // field.
            data[dataIndex + byteCount - 1] = 0;
        }
    }
}
