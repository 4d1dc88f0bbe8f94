/*
 * One protocol entry of the configuration file, with name and protocol.nr attributes plus any
 * number of boilertype children in BoilerTypes. ProtocolNr is a byte, so the protocol.nr attribute
 * must be an integer from 0 to 255 or deserialization fails.
 */
using System;
using System.Xml.Serialization;
using Galdetor.Communication.SiemensBSB;
using Galdetor.Data;

namespace Galdetor.Xml.Elements
{
	[Serializable]
	public class ProtocolElement
	{
		#region Fields
		private string name;
		private byte protocolNr;
		private BoilerTypeElement[] boilerTypeElements;
		#endregion

		#region Public properties
		[XmlAttribute("name")]
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		[XmlAttribute("protocol.nr")]
		public byte ProtocolNr
		{
			get
			{
				return this.protocolNr;
			}
			set
			{
				this.protocolNr = value;
			}
		}

		[XmlElement("boilertype", typeof(BoilerTypeElement))]
		public BoilerTypeElement[] BoilerTypes
		{
			get
			{
				return boilerTypeElements;
			}
			set
			{
				boilerTypeElements = value;
			}
		}
		#endregion		
	}
}
