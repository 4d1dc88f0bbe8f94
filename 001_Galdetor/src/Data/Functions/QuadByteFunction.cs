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
                // byteOffsets gives the index in lData of each data byte, on reading and on writing.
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
                // The value is scaled back to the raw value, rounded to the nearest whole one.
                lByteValues = BitConverter.GetBytes((Int32)Math.Round((value - addValue) / multiplyValue, 0));
            }
            else
            {
                lByteValues = BitConverter.GetBytes((UInt32)Math.Round((value - addValue) / multiplyValue, 0));
            }
            data[dataIndex + 0] = lByteValues[byteOffsets[0]];
            data[dataIndex + 1] = lByteValues[byteOffsets[1]];
            data[dataIndex + 2] = lByteValues[byteOffsets[2]];
            data[dataIndex + 3] = lByteValues[byteOffsets[3]];
        }
    }
}
