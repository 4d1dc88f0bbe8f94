/*
 * Converts 1 to 4 groups of four bytes to and from text such as "{1 2 3 4},{}". A group whose
 * first byte is 128 or more is shown as empty braces. SetValue parses the same form, with groups
 * separated by commas and no spaces around them. It writes an empty group as a fixed four-byte
 * pattern whose first byte is at least 128, so that group reads back as "{}".
 */
using System;
using System.Text;
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction14 : SpecialDataFunction
    {
        private const int PHASE_BYTE_SIZE = 4;
        private int byteCount;

        public SpecialDataFunction14(int phases)
        {
            if (1 > phases || 4 < phases)
            {
                throw new Exception("SpecialDataFunction14: failed to create, phases should be between 1 and 4. Actual " + phases);
            }
            // byteCount is the number of phases times four, so the number of groups SetValue
            // accepts follows from the constructor argument.
            byteCount = phases * PHASE_BYTE_SIZE;
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            throw new NotImplementedException("SpecialDataFunction14.GetValue()");
        }

        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            string valueString = string.Empty;
            int lDataIndex = configurationItem.DataIndex;
            if (data != null)
            {
                StringBuilder lString = new StringBuilder();
                for (int i = lDataIndex; i < lDataIndex + byteCount; i += PHASE_BYTE_SIZE)
                {
                    if (i != lDataIndex)
                    {
                        lString.Append(",");
                    }
                    // The first byte of a group decides whether the group is shown: below 128
                    // gives its four bytes in decimal, otherwise "{}".
                    if (128 > data[i])
                    {
                        lString.AppendFormat("{{{0} {1} {2} {3}}}", data[i], data[i + 1], data[i + 2], data[i + 3]);
                    }
                    else
                    {
                        lString.AppendFormat("{{}}");
                    }
                }
                valueString = lString.ToString();
            }
            return valueString;
        }

        public override string ValueToString(double value)
        {
            throw new NotImplementedException(string.Format("{0}.ValueToString(value={1})", this, value));
        }

        public override void SetValue(byte[] data, int dataIndex, string valueText)
        {
            // Groups are separated on ',' only. A space after a comma is left on the group and
            // makes the split below return more than four parts, so that input throws.
            string[] lPhaseGroups = valueText.Split(',');
            if (lPhaseGroups.Length == 0)
            {
                throw new Exception("Malformed LTSPRG string");
            }

            int lIndex = dataIndex;
            // The number of groups may not exceed the configured phases.
            if (lPhaseGroups.Length * PHASE_BYTE_SIZE > byteCount)
            {
                throw new Exception("Malformed LTSPRG string");
            }
            foreach (string lPhaseGroup in lPhaseGroups)
            {
                string lPhaseData = lPhaseGroup.Trim('{', '}');
                if (lPhaseData == string.Empty)
                {
                    // The empty-group pattern is written as it is. Its first byte, 152, is 128 or
                    // more, so GetValueString shows the group as "{}" again.
                    data[lIndex++] = 152;
                    data[lIndex++] = 0;
                    data[lIndex++] = 24;
                    data[lIndex++] = 0;
                    continue;
                }

                // A group needs exactly four numbers separated by single spaces. Each number must
                // fit a byte, or Convert.ToByte throws.
                string[] lPhases = lPhaseData.Split(' ');
                if (lPhases.Length != 4)
                {
                    throw new Exception("Malformed LTSPRG string");
                }
                // Groups after the last one given are left untouched in the buffer.
                data[lIndex++] = Convert.ToByte(lPhases[0]);
                data[lIndex++] = Convert.ToByte(lPhases[1]);
                data[lIndex++] = Convert.ToByte(lPhases[2]);
                data[lIndex++] = Convert.ToByte(lPhases[3]);
            }
        }
    }
}
