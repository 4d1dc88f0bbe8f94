/*
 * Root of an events file, read from an analysis.report element. The type attribute goes to
 * FileType, and the properties and event.model children go to Properties and EventModel; either
 * child may be absent, leaving its property null.
 */
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	[XmlRoot("analysis.report")]
	public class EventsFileRootElement
	{
		#region Fields
		private string fileType;
		private PropertiesElement properties;
		private EventModelElement eventModel;
		#endregion

		#region Public properties
		[XmlAttribute("type")]
		public string FileType
		{
			get
			{
				return this.fileType;
			}
			set
			{
				this.fileType = value;
			}
		}

		[XmlElement("properties")]
		public PropertiesElement Properties
		{
			get
			{
				return properties;
			}
			set
			{
				properties = value;
			}
		}

		[XmlElement("event.model")]
		public EventModelElement EventModel
		{
			get
			{
				return eventModel;
			}
			set
			{
				eventModel = value;
			}
		}
		#endregion
	}
}
