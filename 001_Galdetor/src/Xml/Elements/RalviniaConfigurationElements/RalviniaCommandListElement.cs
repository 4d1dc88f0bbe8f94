using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements.RalviniaConfigurationElements
{
	/// <summary>
	/// The commands of one model, one per command element, sent in this order.
	/// </summary>
	[Serializable]
	public class RalviniaCommandListElement
	{
		#region Fields
		private List<RalviniaCommandElement> ralviniaCommandElements = new List<RalviniaCommandElement>();
		#endregion

		[XmlElement("command")]
		public List<RalviniaCommandElement> RalviniaCommandElements
		{
			get
			{
				return ralviniaCommandElements;
			}
			set
			{
				ralviniaCommandElements = value;
			}
		}
	}
}
