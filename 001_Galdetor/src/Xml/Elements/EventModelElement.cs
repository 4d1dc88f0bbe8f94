/*
 * Holds the repeated event child elements directly in the Events list, with no wrapping list
 * element around them in the XML.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Galdetor.Xml.Elements
{
	[Serializable]
	public class EventModelElement
	{
		#region Fields
		private List<EventElement> eventElements;
		#endregion

		#region Public properties
		[XmlElement("event")]
		public List<EventElement> Events
		{
			get
			{
				return eventElements;

			}
			set
			{
				eventElements = value;
			}
		}
		#endregion
	}
}
