/*
 * Root of a configurations XML file: a boiler type attribute, properties, the list of selection
 * sets and the list of configuration groups. The checksum element starts as an empty instance
 * rather than null.
 */
using System;
using Galdetor.Xml.Elements;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	[XmlRoot("configuration")]
	public class ConfigurationRootElement
	{
		private String boilerType;
		private PropertiesElement properties;
		private List<SelectionsElement> selections;
		private List<ConfigurationsElement> configurations;

        private ChecksumElement checksumElement = new ChecksumElement();		

		[XmlAttribute("boiler.type")]
		public String BoilerType {
			get {
				return boilerType;
			}
			set {
				boilerType = value;
			}
		}
		
		[XmlElement("properties")]
		public PropertiesElement Properties {
			get {
				return properties;
			}
			set {
				properties = value;
			}
		}
		
		[XmlElement("selections")]
		public List<SelectionsElement> Selections {
			get {
				return selections;
			}
			set {
				this.selections = value;
			}
		}

		[XmlElement("configurations")]
		public List<ConfigurationsElement> Configurations {
			get {
				return configurations;
			}
			set {
				this.configurations = value;
			}
		}

		[XmlElement("checksum", typeof(ChecksumElement))]
		public ChecksumElement Checksum {
			get {
				return checksumElement;
			}
			set {
				checksumElement = value;
			}
		}
		
		/// <summary>
		/// Links each config entry that has a node reference to the first selection set whose Id
		/// equals the reference id, sharing that object rather than copying it. It needs
		/// configurations, each group's config list and selections to be non-null, and every
		/// selection id to be set, else it throws NullReferenceException. A reference with no
		/// matching id leaves Selections unchanged.
		/// </summary>
		public void OnAfterDeserialized() {
			foreach (ConfigurationsElement config in configurations) {
				foreach (ConfigurationElement element in config.Configurations) {
					if (element.NodeReference != null) {

						foreach (SelectionsElement sel in selections) {
							if (sel.Id.Equals(element.NodeReference.Id)) {
								element.Selections = sel;
								break;
							}
						}
					}
				}
			}
		}
		
	}
}
