/*
 * Converts a fixed-length byte field to and from text in one of three encodings, chosen by the
 * typeOfString name without regard to case. The encodings are hexadecimal octets, printable ASCII,
 * or two-byte characters. Reading stops quietly at the end of the buffer. Writing overwrites the
 * field from its start and zero-fills whatever the new text does not cover. Unknown type names
 * give an empty string on read, and on write they fill the field with zeros.
 */
using Galdetor.Configuration;
using System;
using System.Text;

namespace Galdetor.Data.Functions
{
    public class SpecialDataFunction10 : SpecialDataFunction
    {
        private int byteCount;
        private string typeOfString;

        public SpecialDataFunction10(int byteCount, string typeOfString)
        {
            this.byteCount = byteCount;
            this.typeOfString = typeOfString;
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            throw new NotImplementedException("SpecialDataFunction10.GetValue()");
        }

        public override string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            string valueString = string.Empty;
            StringBuilder lStringBuilder = new StringBuilder();
            UnicodeEncoding lUnicodeEncoder = new UnicodeEncoding();
            if (data != null)
            {
                int lDataIndex = configurationItem.DataIndex;
                for (int i = lDataIndex; i < byteCount + lDataIndex; i++)
                {
                    // The type name is tested again for each byte, so every byte of a field uses
                    // the same encoding.
                    switch (typeOfString.ToUpper())
                    {
                        case "OCTETSTRING":
                            // 8-bit values 0x00 - 0xFF, took in byte as is
                            if (i < data.Length)
                            {
                                if (i != lDataIndex)
                                {
                                    lStringBuilder.Append(' ');
                                }
                                // Bytes become upper-case hex pairs separated by single spaces.
                                // For example, 0x01 and 0xAB give "01 AB", the same form that
                                // SetValue splits on ' '.
                                lStringBuilder.AppendFormat("{0:X2}", data[i]);
                            }
                            break;
                        case "VISIBLESTRING":
                            // 7-bit values 32-126.
                            if (i < data.Length)
                            {
                                // Bytes outside 32..126 are dropped rather than replaced, so the
                                // text can be shorter than byteCount.
                                char lChar = (char)data[i];
                                if (lChar >= 32 && lChar <= 126)
                                {
                                    lStringBuilder.Append(lChar);
                                }
                            }
                            break;
                        case "UNICODESTRING":
                            // 16-bit (ucs encoding) values (2 bytes)
                            if (i + 1 < data.Length)
                            {
                                // The two bytes are combined in BitConverter order, and the loop's
                                // own i++ plus this i++ advance by two bytes per character.
                                char lChar = (char)ToShort(data[i], data[i + 1]);
                                lStringBuilder.Append(lChar);
                                i++; // Skip the next byte used to store the short/char.
                            }
                            break;
                        default:
                            break;
                    }
                }
                valueString = lStringBuilder.ToString();
            }
            return valueString;
        }

        private ushort ToShort(byte byte1, byte byte2)
        {
            return BitConverter.ToUInt16(new byte[] { byte1, byte2 }, 0);
        }

        public override string ValueToString(double value)
        {
            throw new NotImplementedException("SpecialDataFunction10.ValueToString()");
        }

        public override void SetValue(byte[] data, int dataIndex, string valueText)
        {
            // 2) Store the value in the buffer.
            //    - Store the values from the beginning and write over old data.
            int lIndex = 0;
            // The writable length is limited both to byteCount and to the bytes left in the buffer
            // after dataIndex.
            int lMaxBufferLength = Math.Min(data.Length - dataIndex, byteCount);

            switch (typeOfString.ToUpper())
            {
                case "OCTETSTRING":
                    string[] lHexVals = valueText.Split(' ');
                    foreach (string h in lHexVals)
                    {
                        if (lIndex < lMaxBufferLength)
                        {
                            // Each space-separated token is parsed as hex only while there is
                            // room, so tokens beyond the field are ignored without being parsed. A
                            // token that is not hex throws a FormatException.
                            data[dataIndex + lIndex] = Convert.ToByte(h, 16);
                            lIndex++;
                        }
                    }
                    break;
                case "VISIBLESTRING":
                    foreach (char c in valueText)
                    {
                        // Characters outside 32..126 are skipped, as they are on reading. lIndex
                        // still counts kept characters past the limit, so the zero fill below does
                        // not run when the text overflows.
                        if (c >= 32 && c <= 126)
                        {
                            if (lIndex < lMaxBufferLength)
                            {
                                data[dataIndex + lIndex] = (byte)c;
                            }
                            lIndex++;
                        }
                    }
                    break;
                case "UNICODESTRING":
                    foreach (char c in valueText)
                    {
                        // A character is written only if both of its bytes fit.
                        if (lIndex + 1 < lMaxBufferLength)
                        {
                            byte[] lBytes = BitConverter.GetBytes((ushort)c);
                            data[dataIndex + lIndex] = lBytes[0];
                            data[dataIndex + lIndex + 1] = lBytes[1];
                        }
                        lIndex += 2;
                    }
                    break;
                default:
                    break;
            }
            // Clears what is left of the old contents. For example, with byteCount 6 and the
            // visible text "AB", the field becomes 41 42 00 00 00 00.
            while (lIndex < lMaxBufferLength)
            {
                data[dataIndex + lIndex] = 0x0;
                lIndex++;
            }
        }
    }
}
