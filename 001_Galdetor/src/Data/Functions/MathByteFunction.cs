/*
 * Holds the linear scaling shared by the integer field converters: value = raw * multiplyValue +
 * addValue. Subclasses supply GetValue and SetValue for their field width. GetValueString calls
 * GetValue and then checks the item's DataLimits, replacing an out-of-range value with the limit
 * text. ValueToString applies the format string with the current culture.
 */
using System.Globalization;
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    public abstract class MathByteFunction : IDataFunction
    {
        protected bool signed;
        protected double multiplyValue = 1.0;
        protected double addValue;
        protected string format;

        protected MathByteFunction(bool signed, double multiplyValue, double addValue, string format)
        {
            this.signed = signed;
            this.multiplyValue = multiplyValue;
            this.addValue = addValue;
            this.format = format;
        }
        #region IDataFunction Members

        public abstract double? GetValue(byte[] data, int dataIndex);

        /// <summary>
        /// Returns an empty string when GetValue returns null, which happens for a null buffer.
        /// </summary>
        public virtual string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            double? lValue = GetValue(data, configurationItem.DataIndex);
            if (lValue.HasValue)
            {
                if (configurationItem.DataLimits != null)
                {
                    DataLimits lLimits = configurationItem.DataLimits;
                    // The limits are strict, so a value equal to Maximum or Minimum is still shown
                    // as a number. A value out of range whose limit text is null is not clamped;
                    // it falls through and is formatted as it is.
                    if (lValue > lLimits.Maximum)
                    {
                        if (lLimits.MaximumText != null)
                        {
                            return lLimits.MaximumText;
                        }
                    }
                    else if (lValue < lLimits.Minimum)
                    {
                        if (lLimits.MinimumText != null)
                        {
                            return lLimits.MinimumText;
                        }
                    }
                }
                return ValueToString(lValue.Value);
            }
            else
            {
                return string.Empty;
            }
        }

        public abstract void SetValue(byte[] data, int dataIndex, double value);
        #endregion

        public virtual string ValueToString(double value)
        {
            // If format is null, double.ToString uses the general format.
            return value.ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
