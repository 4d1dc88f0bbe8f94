/*
 * Holds the ordered configuration items of one device model, with lookup by position or by
 * identifier and an access check based on the group number. A device identifier is required at
 * construction.
 */
using Galdetor.Configuration;
using Galdetor.Data;
using System;
using System.Collections.Generic;

namespace Galdetor.Model
{	
	public class ConfigurationModel : Model
	{
		private List<ConfigurationItem> configurationItems = new List<ConfigurationItem>();
		public int Count
		{
			get { return configurationItems.Count; }
		}
		public int Group { get; private set; }
		
		public List<ConfigurationItem> ConfigurationItems
		{
			get { return configurationItems; }
		}
		
		private DeviceIdentifier deviceIdentifier;
		public DeviceIdentifier DeviceIdentifier
		{
			get { return deviceIdentifier; }
		}
					
		public ConfigurationModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier, int group)
			: base(modelIdentifier)
		{
			if (null == deviceIdentifier)
			{
				throw new ArgumentNullException("deviceIdentifier");
			}
			this.deviceIdentifier = deviceIdentifier;
			Group = group;
		}
		
		public void AddConfigurationItem(ConfigurationItem configurationItem)
		{
			configurationItems.Add(configurationItem);
		}
		
		public ConfigurationItem GetConfigurationItem(int index)
		{
			return configurationItems[index];
		}
		
		/// <summary>
		/// Linear search that returns the first item whose identifier matches, or null when none
		/// does.
		/// </summary>
		public ConfigurationItem GetConfigurationItem(string configurationIdentifier)
		{			
			foreach (ConfigurationItem configurationItem in configurationItems)
			{
				if (configurationItem.Identifier == configurationIdentifier)
				{
					return configurationItem;
				}
			}
			return null; // configurationItem not found
		}
		
		/// <summary>
		/// Unlike the lookup above, a missing identifier throws a ConfigurationException naming
		/// this model.
		/// </summary>
		public int GetColumnIndex(string configurationIdentifier)
		{
			ConfigurationItem configurationItem = GetConfigurationItem(configurationIdentifier);
			if (configurationItem != null)
			{
				return configurationItem.DataIndex;
			}
			throw new ConfigurationException("Could not configuration for " + this.ModelIdentifier.Name
			                                 + " because the label \"" + configurationIdentifier + "\" was not found in the configuration.");
		}

		/// <summary>
		/// A group number that is a defined UserLevel value becomes the required level, and access
		/// is granted to that level and above in enum order. Any other group number falls back to
		/// the default minimum level for this model's data type.
		/// </summary>
		public bool HasAccess(UserLevel userLevel)
		{
			if (!Enum.IsDefined(typeof(UserLevel), Group))
			{
				return DataTypeHelper.GetDefaultMinimalUserLevel(ModelIdentifier.DataType) <= userLevel;
			}
			foreach (UserLevel level in Enum.GetValues(typeof(UserLevel)))
			{
				if (Group == (int) level)
				{
					return level <= userLevel;
				}
			}
			return false;
		}
	}
}
