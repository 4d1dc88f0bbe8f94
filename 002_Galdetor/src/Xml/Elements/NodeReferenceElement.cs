/*
 * Maps a node-ref element that names another node in the configurations file by type and id;
 * ConfigurationRootElement.OnAfterDeserialized matches the id against selection set ids.
 */
using System;
using Galdetor.Xml.Elements;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements {
    public class NodeReferenceElement {
        private String type;
        private String id;
        
        public NodeReferenceElement() {
        }

        public NodeReferenceElement(String type, String id) {
            this.type = type;
            this.id = id;
        }

        [XmlAttribute("type")]
        public String Type {
            get {
                return type;
            }
            set {
                type = value;
            }
        }

        [XmlAttribute("id")]
        public String Id {
            get {
                return id;
            }
            set {
                id = value;
            }
        }

        public NodeReferenceElement Clone() {
            NodeReferenceElement newElement = new NodeReferenceElement();
            // Clone calls Clone on both strings, so a null type or id throws
            // NullReferenceException.
            newElement.type = (String) this.type.Clone();
            newElement.id = (String) this.id.Clone();
            return newElement;
        }
    }
}
