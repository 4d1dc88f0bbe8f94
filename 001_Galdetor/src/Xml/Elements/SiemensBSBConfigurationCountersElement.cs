/*
 * Wraps the repeated counter elements of the configuration; each one is read as a
 * SiemensBSBDatapointElement into the Counters list.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Galdetor.Xml.Elements
{
	[Serializable]
	public class SiemensBSBConfigurationCountersElement
	{
		#region Fields
		private List<SiemensBSBDatapointElement> counters;
		#endregion

		[XmlElement("counter")]
		public List<SiemensBSBDatapointElement> Counters
		{
			get
			{
				return counters;
			}
			set
			{
				counters = value;
			}
		}
	}
}
