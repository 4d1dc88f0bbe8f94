/*
 * Holds the writelevel attribute of an accesslevels element; Clone returns a new instance with the
 * same level, which ConfigurationElement.Clone uses.
 */
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
    public class AccesslevelsElement {
        private uint writelevel;
        
        [XmlAttribute("writelevel")]
        public uint Writelevel {
            get {
                return writelevel;
            }
            set {
                writelevel = value;
            }
        }

        public AccesslevelsElement Clone() {
        	return new AccesslevelsElement() { Writelevel = this.Writelevel };
        }
    }
}
