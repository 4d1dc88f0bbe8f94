/*
 * XmlSerializer mapping for the boilerconfigurations element, where each repeated protocol child
 * is read into one ProtocolElement of the Protocols array.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace Galdetor.Xml.Elements
{
	[Serializable]
	public class BoilerConfigurationsElement
	{
		#region Fields
		private ProtocolElement[] protocolElements;
		#endregion

		#region Public properties

		[XmlElement("protocol", typeof(ProtocolElement))]
		public ProtocolElement[] Protocols
		{
			get
			{
				return this.protocolElements;
			}
			set
			{
				this.protocolElements = value;
			}
		}
		#endregion
	}
}
