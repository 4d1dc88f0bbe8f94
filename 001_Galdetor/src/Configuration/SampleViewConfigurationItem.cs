/*
 * Describes one entry of the sample view: a sample type, the item's position among the sample
 * items of that type, its name and user level, and a visibility flag. One constructor copies these
 * from a ConfigurationItem; the other finds name and user level again by scanning the SAMPLE
 * models in the application's model cache, which must already be loaded. Equality compares only
 * index and sample type, and Clone makes a shallow copy.
 */
using System;
using System.Collections.Generic;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;

namespace Galdetor.Configuration
{
	[Serializable]
	public class SampleViewConfigurationItem : ICloneable, IEquatable<SampleViewConfigurationItem>
	{
		#region Properties
		public DeviceIdentifier DeviceIdentifier
		{
			get
			{
				return this.deviceIdentifier;
			}
		}

		public SampleType SampleType
		{
			get
			{
				return this.sampleType;
			}
		}

		public UserLevel UserLevel
		{
			get
			{
				return this.userLevel;
			}
		}

		public int Index
		{
			get
			{
				return this.configurationGroupIndex;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public bool Visible
		{
			get
			{
				return this.visible;
			}
			set
			{
				this.visible = value;
			}
		}
		#endregion

		#region Fields
		private DeviceIdentifier deviceIdentifier;
		private SampleType sampleType;
		private UserLevel userLevel;
		private int configurationGroupIndex;
		private string name;
		private bool visible;
		#endregion

		#region Construction
		public SampleViewConfigurationItem(ConfigurationItem configurationItem, int configurationGroupIndex)
		{
			this.deviceIdentifier = configurationItem.DeviceIdentifier;
			// The group number is cast straight to SampleType.
			this.sampleType = (SampleType) configurationItem.GroupNbr;
			this.userLevel = configurationItem.UserLevel;
			this.name = configurationItem.Name;
			// Visible keeps its default false in this constructor.
			this.configurationGroupIndex = configurationGroupIndex;
		}
		/// <summary>
		/// Creates a SampleViewConfigurationItem based on a provided SampleType and its index within that sample type's group.
		/// </summary>
		public SampleViewConfigurationItem(DeviceIdentifier deviceIdentifier, SampleType sampleType, int configurationGroupIndex, bool visible)
		{
			this.deviceIdentifier = deviceIdentifier;
			this.sampleType = sampleType;
			this.configurationGroupIndex = configurationGroupIndex;
			// sampleType and configurationGroupIndex must be set before this call, because the
			// lookup uses both.
			InitializeConfigurationItem();
			this.visible = visible;
		}
		private void InitializeConfigurationItem()
		{
			// Items are collected in model and item order, which has to match the numbering in
			// ConfigurationFactory.CreateSampleViewConfigurationItems. A cache that is not a
			// ModelCache leaves this null and the loop throws NullReferenceException, and an index
			// past the items found throws ArgumentOutOfRangeException.
			ModelCache modelCache = ApplicationExpert.Instance.ModelCache as ModelCache;
			List<ConfigurationItem> configurationItems = new List<ConfigurationItem>();
			foreach (ConfigurationModel configurationModel in modelCache.GetConfigurationModels(ModelIdentifier.SAMPLE))
			{
				foreach (ConfigurationItem configurationItem in configurationModel.ConfigurationItems)
				{
					if (configurationItem.GroupNbr == (int)sampleType)
					{
						configurationItems.Add(configurationItem);
					}
				}
			}
			name = configurationItems[configurationGroupIndex].Name;
			userLevel = configurationItems[configurationGroupIndex].UserLevel;
		}
		#endregion

		#region ICloneable Members
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
		#endregion

		#region IEquatable<SampleViewConfigurationItem> Members
		public bool Equals(SampleViewConfigurationItem other)
		{
			// Device and name are ignored, so entries of different devices with the same type and
			// index are equal; a null other throws NullReferenceException.
			return other.Index == this.Index && other.SampleType == this.SampleType;
		}
		#endregion

		#region Overriden Members
		/// <summary>
		/// Converts the current instance to its equivalent <see cref="System.String"/> representation.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current instance.</returns>
		public override string ToString()
		{
			// Can be null when the item had no name text.
			return name;
		}
		#endregion
	}
}
