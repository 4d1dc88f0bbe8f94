/*
 * Reads repeated sample elements straight into a list of datapoint elements, with no wrapper.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Galdetor.Xml.Elements
{
	[Serializable]
	public class SiemensBSBConfigurationSamplesElement
	{
		[XmlElement("sample")]
		public List<SiemensBSBDatapointElement> Samples { get; set; }
	}
}
