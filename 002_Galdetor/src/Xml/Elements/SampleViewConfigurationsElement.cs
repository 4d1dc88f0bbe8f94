/*
 * Holds the line children of a sample view configuration as a list, with no wrapper element around
 * them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Galdetor.Xml.Elements
{
    [Serializable]
    public class SampleViewConfigurationsElement
    {
        private List<SampleViewConfigurationElement> samplelines;

        [XmlElement("line")]
        public List<SampleViewConfigurationElement> Samplelines
        {
            get {
                return samplelines;
            }
            set {
                samplelines = value;
            }
        }
    }
}
