/*
 * XmlSerializer mapping for one boilertype element, whose boilercode, manufacturer.nr and
 * configname attributes fill the three properties. BoilerCode is unsigned and ManufacturerNr
 * signed, so the serializer rejects attribute text outside those ranges, such as a negative
 * boilercode.
 */
using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	[Serializable]
	public class BoilerTypeElement
	{
		#region Fields
		private uint boilercode;
		private int manufacturerNr;
		private string configname;
		#endregion

		#region Public properties
		[XmlAttribute("boilercode")]
		public uint BoilerCode
		{
			get
			{
				return this.boilercode;
			}
			set
			{
				this.boilercode = value;
			}
		}

		[XmlAttribute("manufacturer.nr")]
		public int ManufacturerNr
		{
			get
			{
				return this.manufacturerNr;
			}
			set
			{
				this.manufacturerNr = value;
			}
		}

		[XmlAttribute("configname")]
		public string ConfigName
		{
			get
			{
				return this.configname;
			}
			set
			{
				this.configname = value;
			}
		}
		#endregion
	}
}
