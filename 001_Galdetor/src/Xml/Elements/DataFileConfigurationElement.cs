/*
 * XmlSerializer type for one configuration entry: the id attribute holds the identifier it is
 * stored under, and the element's text holds the configuration XML as an escaped string.
 * XmlSerializer uses the parameterless constructor, while the other fills both fields for writing.
 */
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	[XmlType(TypeName = "configuration")]
	public class DataFileConfigurationElement
	{
		#region Fields
		private string id;
		private string xmlConfiguration;
		#endregion

		#region Public properties
		[XmlAttribute("id")]
		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		[XmlText()]
		public string XMLConfiguration
		{
			get
			{
				return xmlConfiguration;
			}
			set
			{
				xmlConfiguration = value;
			}
		}
		#endregion

		#region Constructors
		public DataFileConfigurationElement() { }

		public DataFileConfigurationElement(string id, string configuration)
		{
			this.id = id;
			this.xmlConfiguration = configuration;
		}
		#endregion
	}
}
