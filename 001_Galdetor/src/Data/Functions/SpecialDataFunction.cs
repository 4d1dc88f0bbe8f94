/*
 * Base for the special converters, whose encodings are not a simple linear scale. Every member
 * throws NotImplementedException until a subclass overrides it, so each subclass overrides only
 * the directions it supports. Calling an unsupported direction fails loudly instead of returning a
 * wrong value. ValueToString formats with the stored valueFormat in the current culture.
 */
using System;
using System.Globalization;
using Galdetor.Configuration;

namespace Galdetor.Data.Functions
{
    public abstract class SpecialDataFunction : IDataFunction
    {
        #region Members
        private string valueFormat;
        #endregion
        #region Constructors
        /// <summary>
        /// With no valueFormat, ValueToString falls back to the general numeric format.
        /// </summary>
        protected SpecialDataFunction()
        {
            this.valueFormat = null;
        }

        protected SpecialDataFunction(string valueFormat)
        {
            this.valueFormat = valueFormat;
        }
        #endregion

        #region IDataFunction Members

        public virtual double? GetValue(byte[] data, int dataIndex)
        {
            throw new NotImplementedException(string.Format("{0}.GetValue(data=..., dataIndex={1})", this, dataIndex));
        }

        public virtual string GetValueString(byte[] data, ConfigurationItem configurationItem)
        {
            throw new NotImplementedException(string.Format("{0}.GetValueString(data=..., configurationItem={1})", this, configurationItem.Name));
        }

        public virtual void SetValue(byte[] data, int dataIndex, double value)
        {
            throw new NotImplementedException(string.Format("{0}.SetValue(data=..., dataIndex={1}, value={2})", this, dataIndex, value));
        }

        /// <summary>
        /// The text overload is for fields whose value is not a single number, such as strings,
        /// dates or groups. The exception message reports the text that could not be stored.
        /// </summary>
        public virtual void SetValue(byte[] data, int dataIndex, string valueText)
        {
            throw new NotImplementedException(string.Format("{0}.SetValue(data=..., dataIndex={1}, valueText={2})", this, dataIndex, valueText));
        }
        #endregion

        public virtual string ValueToString(double value)
        {
            return value.ToString(valueFormat, CultureInfo.CurrentCulture);
        }
    }
}
