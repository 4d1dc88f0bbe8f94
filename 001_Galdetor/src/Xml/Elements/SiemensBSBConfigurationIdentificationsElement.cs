/*
 * Reads repeated identification elements straight into a list of datapoint elements, with no
 * wrapper.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Galdetor.Xml.Elements
{
	[Serializable]
	public class SiemensBSBConfigurationIdentificationsElement
	{
		[XmlElement("identification")]
		public List<SiemensBSBDatapointElement> Identifications { get; set; }
	}
}
