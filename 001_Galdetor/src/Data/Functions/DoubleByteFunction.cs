/*
 * Converts between a physical value and a two-byte raw field in a byte buffer. The two bytes may
 * sit at any offsets from the field start, and they use the scale, offset, sign and format held by
 * MathByteFunction. GetValue reads the bytes and returns raw * multiplyValue + addValue. SetValue
 * reverses that calculation and writes to the same offsets, so a value written by SetValue reads
 * back within one raw step.
 */
using System;
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    public class DoubleByteFunction : MathByteFunction
    {
        private byte[] byteOffsets;

        public DoubleByteFunction(byte[] byteOffsets, bool signed, double multiplyValue, double addValue, string format)
            : base(signed, multiplyValue, addValue, format)
        {
            this.byteOffsets = byteOffsets;
        }

        public override double? GetValue(byte[] data, int dataIndex)
        {
            double? lValue = null;
            if (data != null)
            {
                if (signed)
                {
                    // The pair goes to BitConverter in byteOffsets order, so on a little-endian
                    // machine byteOffsets[0] is the low byte. For example, with offsets {1,0} and
                    // bytes 0x12 0x34, the raw value is 0x1234 = 4660.
                    lValue = BitConverter.ToInt16(new byte[] { data[dataIndex + byteOffsets[0]], data[dataIndex + byteOffsets[1]] }, 0) * multiplyValue + addValue;
                }
                else
                {
                    lValue = BitConverter.ToUInt16(new byte[] { data[dataIndex + byteOffsets[0]], data[dataIndex + byteOffsets[1]] }, 0) * multiplyValue + addValue;
                }
            }
            return lValue;
        }

        public override void SetValue(byte[] data, int dataIndex, double value)
        {
            // The low two bytes of the Int32 hold the raw value, signed or unsigned, rounded to
            // the nearest whole raw value.
            byte[] lBytes = BitConverter.GetBytes((Int32)Math.Round(((value - addValue) / multiplyValue), 0));
            // Math.Round rounds a midpoint to the even neighbour (2.5 gives 2). A value of -1 with
            // multiplyValue 1 is written as FF FF, and ToInt16 reads that back as -1.
            data[dataIndex + byteOffsets[0]] = lBytes[0];
            data[dataIndex + byteOffsets[1]] = lBytes[1];
        }
    }
}
