/*
 * Holds the property children of a properties element as a list.
 */
using System;
using Galdetor.Xml.Elements;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements {
    public class PropertiesElement {
        protected List<PropertyElement> properties;

        [XmlElement("property")]
        public List<PropertyElement> Properties {
            get {
                return properties;
            }
            set {
                properties = value;
            }
        }

        /// <summary>
        /// A linear search returns the value of the first property whose name matches exactly,
        /// case-sensitive and ordinal, and null when none matches. A null list or a property with a
        /// null name throws.
        /// </summary>
        public string GetPropertyValue(string name) {
            foreach (PropertyElement element in Properties) {
                if (element.Name.Equals(name)) {
                    return element.Value;
                }
            }
            return null;
        }
    }
}
