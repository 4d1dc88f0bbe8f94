/*
 * Carries the checksum value attribute that the configuration and language root elements read from
 * and write to XML.
 */
using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements {
    [Serializable]
    public class ChecksumElement {
        private UInt16 value;
        
        public ChecksumElement() {
        }
        
        [XmlAttribute("value")]
        public UInt16 Value {
            get {
                return value;
            }
            set {
                this.value = value;
            }
        }
    }
}
