/*
 * Root of a configuration file whose recomconfiguration element holds a boilerconfigurations list
 * and a checksum element, each mapped to its own property. Either child may be missing from the
 * file, leaving the matching property null after deserialization.
 */
using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	[XmlRoot("recomconfiguration")]
	[Serializable]
	public class GaldetorConfigurationRootElement
	{
		#region Fields
		private BoilerConfigurationsElement boilerConfigurationsElement;
		private ChecksumElement checksumElement;
		#endregion

		#region Public properties
		[XmlElement("boilerconfigurations")]
		public BoilerConfigurationsElement BoilerConfigurationsElement
		{
			get
			{
				return boilerConfigurationsElement;
			}
			set
			{
				boilerConfigurationsElement = value;
			}
		}

		[XmlElement("checksum", typeof(ChecksumElement))]
		public ChecksumElement Checksum
		{
			get
			{
				return checksumElement;
			}
			set
			{
				checksumElement = value;
			}
		}
		#endregion
	}
}
