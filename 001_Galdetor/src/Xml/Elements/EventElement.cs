/*
 * Serialized form of one event with name, time and state attributes, all kept as raw strings. Time
 * parses the stored text on every read with DateTime.Parse under the current culture, so null or
 * unparseable text throws there.
 */
using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	[Serializable]
	public class EventElement
	{
		#region Fields
		private string name;
		private string time;
		private string state;
		#endregion

		#region Public properties
		[XmlAttribute("name")]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		[XmlAttribute("time")]
		public string TimeString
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

		[XmlAttribute("state")]
		public string State
		{
			get
			{
				return state;
			}
			set
			{
				state = value;
			}
		}

		public DateTime Time
		{
			get
			{
				return DateTime.Parse(this.time);
			}
		}
		#endregion
	}
}
