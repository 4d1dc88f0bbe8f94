/*
 * Shows a fixed number of bytes as text, one character per byte. There is no terminator handling,
 * and only reading is supported.
 */
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction4 : SpecialDataFunction
    {
        private int byteCount;

        public SpecialDataFunction4(int byteCount)
        {
            this.byteCount = byteCount;
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            throw new System.NotImplementedException("SpecialDataFunction4.GetValue()");
        }

        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            string valueString = string.Empty;
            if (data != null)
            {
                int lDataIndex = configurationItem.DataIndex;
                // The loop reads exactly byteCount bytes, whatever they are, so zero bytes inside
                // the field also become spaces.
                for (int i = 0; i < byteCount; i++)
                {
                    valueString += GetValidCharacter((char)data[lDataIndex + i]);
                }
            }
            return valueString;
        }

        private char GetValidCharacter(char bite)
        {
            // Each byte maps to the character with the same code. Control codes below a space
            // become a space, so bytes 'A' 0 'B' show as "A B".
            if (bite >= ' ')
            {
                return bite;
            }
            return ' ';
        }

        public override string ValueToString(double value)
        {
            throw new System.NotImplementedException(string.Format("{0}.ValueToString(value={1})", this, value));
        }
    }
}
