/*
 * Wraps the repeated parameter elements of the configuration, reading each one as a
 * SiemensBSBDatapointElement into the Parameters list.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Galdetor.Xml.Elements
{
	[Serializable]
	public class SiemensBSBConfigurationParametersElement
	{
		#region Fields
		private List<SiemensBSBDatapointElement> parameters;
		#endregion

		[XmlElement("parameter")]
		public List<SiemensBSBDatapointElement> Parameters
		{
			get
			{
				return parameters;
			}
			set
			{
				parameters = value;
			}
		}
	}
}
