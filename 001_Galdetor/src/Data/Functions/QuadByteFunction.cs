using System;
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    /// <summary>
    /// Four-byte scaled value. byteOffsets maps each source byte to its place in the little-endian
    /// buffer.
    /// </summary>
    public class QuadByteFunction : MathByteFunction
    {
        private byte[] byteOffsets;

        public QuadByteFunction(byte[] byteOffsets, bool signed, double multiplyValue, double addValue, string format)
            : base(signed, multiplyValue, addValue, format)
        {
            this.byteOffsets = byteOffsets;
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            double? lValue = null;
            if (data != null)
            {
                // Make the copy of the data in the correct Endian order.
                byte[] lData = new byte[4];
                // On reading, byteOffsets gives the destination index in lData. On writing, it
                // gives the destination offset in data. The two match only when the mapping is its
                // own inverse.
                lData[byteOffsets[0]] = data[dataIndex + 0];
                lData[byteOffsets[1]] = data[dataIndex + 1];
                lData[byteOffsets[2]] = data[dataIndex + 2];
                lData[byteOffsets[3]] = data[dataIndex + 3];
                if (signed)
                {
                    lValue = BitConverter.ToInt32(lData, 0) * multiplyValue + addValue;
                }
                else
                {
                    lValue = BitConverter.ToUInt32(lData, 0) * multiplyValue + addValue;
                }
            }
            return lValue;
        }

        public override void SetValue(byte[] data, int dataIndex, double value)
        {
            byte[] lByteValues = null;
            if (signed)
            {
                // No scaling is applied on write: multiplyValue and addValue are ignored, and the
                // fraction is cut off.
                lByteValues = BitConverter.GetBytes((Int32)value);
            }
            else
            {
                lByteValues = BitConverter.GetBytes((UInt32)value);
            }
            data[dataIndex + byteOffsets[0]] = lByteValues[0];
            data[dataIndex + byteOffsets[1]] = lByteValues[1];
            data[dataIndex + byteOffsets[2]] = lByteValues[2];
            data[dataIndex + byteOffsets[3]] = lByteValues[3];
        }
    }
}
