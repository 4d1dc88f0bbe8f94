/*
 * One named group of config entries in the configurations file, with name and group attributes and
 * the config children as a list. EqualsDataType passes this group's name to
 * ModelIdentifier.EqualsName and returns its answer, so matching a model to a group goes by name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Galdetor.Data;

namespace Galdetor.Xml.Elements
{
    public class ConfigurationsElement {
        private String name;
        private string group;
        private List<ConfigurationElement> configurations;
		
        public ConfigurationsElement() {
        }

        [XmlAttribute("name")]
        public String Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }
		
        [XmlAttribute("group")]
        public string Group {
            get {
                return group;
            }
            set {
                group = value;
            }
        }
		
        /// <summary>
        /// The config children appear directly under this element with no wrapper, as XmlElement on
        /// a list produces.
        /// </summary>
        [XmlElement("config")]
        public List<ConfigurationElement> Configurations {
            get {
                return configurations;
            }
            set {
                configurations = value;
            }
        }
        
        public bool EqualsDataType(ModelIdentifier modelIdentifier)
        {
        	return modelIdentifier.EqualsName(name);
        }
        
    }
}
