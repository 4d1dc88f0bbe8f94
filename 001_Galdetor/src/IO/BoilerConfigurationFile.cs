/*
 * Holds a configuration root element given at construction and exposes it read-only; the class
 * does no parsing or checking of its own.
 */
using Galdetor.Framework;
using Galdetor.Language;
using Galdetor.Xml.Elements;

namespace Galdetor.IO
{
	public class BoilerConfigurationFile
	{
		private ConfigurationRootElement configurationRootElement;
		   
		public ConfigurationRootElement ConfigurationRootElement
		{
			get { return configurationRootElement; }
		}
		
		public BoilerConfigurationFile(ConfigurationRootElement configurationRootElement)
		{
			this.configurationRootElement = configurationRootElement; 
		}
	}
}
