using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// One error slot of a Siemens BSB boiler: the datapoint of its code and the datapoint of its
	/// time.
	/// </summary>
	[Serializable]
	public class SiemensBSBErrorElement
	{
		#region Fields
		private SiemensBSBDatapointElement code;
		private SiemensBSBDatapointElement time;
		#endregion

		#region Public properties
		[XmlElement("code")]
		public SiemensBSBDatapointElement Code
		{
			get
			{
				return code;
			}
			set
			{
				code = value;
			}
		}

		[XmlElement("time")]
		public SiemensBSBDatapointElement Time
		{
			get
			{
				return time;
			}
			set
			{
				time = value;
			}
		}
		#endregion
	}
}
