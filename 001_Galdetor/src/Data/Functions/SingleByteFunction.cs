using System;
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    /// <summary>
    /// One-byte scaled value. When signed is set, bytes of 128 and above read as negative two's
    /// complement.
    /// </summary>
    public class SingleByteFunction : MathByteFunction
    {
        #region Public methods
        public SingleByteFunction(bool signed, double multiplyValue, double addValue, string format) : base(signed,multiplyValue,addValue, format)
        { }
        #endregion

        #region IDataFunction Members

        public override double? GetValue(byte[] data, int dataIndex)
        {
            double? lValue = null;
            if (data != null)
            {
                // Convert the data back to the actual value. 
                // This also makes sure that any extra value (flags) in the 
                // data is retained.
                int lTempValue = data[dataIndex];

                if (signed && lTempValue >= 128)
                    lTempValue -= 256;

                lValue = lTempValue * multiplyValue + addValue;
            }
            return lValue;
        }

        public override void SetValue(byte[] data, int dataIndex, double value)
        {
            // 1) If the value is signed, make sure to not loose the sign.
            if (signed)
            {
                // The scaled value is rounded and stored as a two's complement signed byte.
                double tmp2 = (value - addValue) / multiplyValue;
                data[dataIndex] = unchecked((byte)(sbyte)Math.Round(tmp2, 0));
            }
            else
            {
                double tmp2 = (value - addValue) / multiplyValue;
                // The result is rounded and then cast to byte. Results outside 0..255 are not
                // clamped.
                data[dataIndex] = (byte)Math.Round(tmp2, 0);
            }
        }
        #endregion
    }
}
