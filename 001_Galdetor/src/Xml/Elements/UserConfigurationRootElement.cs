using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The root of a user configuration file: free properties (among them the "version" of the
	/// boiler configuration the views were made for), the default view and the current view.
	/// </summary>
	[XmlRoot("userconfiguration")]
	public class UserConfigurationRootElement
	{
		#region Fields
		private PropertiesElement properties;
		private SampleViewConfigurationsElement defaultView;
		private SampleViewConfigurationsElement currentView;
		#endregion

		#region Public properties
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

		[XmlElement("defaultview")]
		public SampleViewConfigurationsElement DefaultView
		{
			get
			{
				return defaultView;
			}
			set
			{
				defaultView = value;
			}
		}

		[XmlElement("currentview")]
		public SampleViewConfigurationsElement CurrentView
		{
			get
			{
				return currentView;
			}
			set
			{
				currentView = value;
			}
		}
		#endregion
	}
}
