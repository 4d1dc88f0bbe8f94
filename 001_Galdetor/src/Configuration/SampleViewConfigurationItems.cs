using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Galdetor.Data;

namespace Galdetor.Configuration
{
    /// <summary>
    /// Container class for a set of <code>SampleViewConfigurationItem</code> objects.
    /// </summary>
    [Serializable()]
    public class SampleViewConfigurationItems : List<SampleViewConfigurationItem>, ICloneable
    {
        /// <summary>
        /// Returns the maximum number of items that can be shown for the given <code>SampleType</code>.
        /// </summary>
        /// <param name="sampleType">the type for which to return the maximum number of visible items</param>
        /// <returns>the maximum number of visible items</returns>
        public static int GetMaxVisibleItems(SampleType sampleType)
        {
            // The largest number of items that can be visible at once for each sample type. Any
            // other type throws.
            switch (sampleType)
            {
                case SampleType.TEMPERATURE: return 11;
                case SampleType.PERCENTAGE: return 7;
                case SampleType.BOOLEAN: return 9;
                default: throw new ArgumentException("Value not supported: " + sampleType + ".");
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Creates a deep copy of this <code>SampleViewConfigurationItems</code>.
        /// </summary>
        /// <returns>a deep copy of this <code>SampleViewConfigurationItems</code></returns>
        public object Clone()
        {
            // A binary serialization round trip gives a deep copy. This requires every
            // SampleViewConfigurationItem to be serializable.
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
                stream.Position = 0;
                return formatter.Deserialize(stream);
            }
        }

        #endregion
    }
}
