/*
 * Abstract base holding what every configuration item shares: device, data index, group number,
 * the data function that decodes its value, display texts, limits, access levels and the user
 * level needed to see it. ConfigurationFactory sets the text, limit, access and level properties
 * after construction. GetValueText hands decoding to the data function and passes the item itself
 * along with the data.
 */
using System;
using Galdetor.Configuration.Items;
using Galdetor.Data;
using Galdetor.Data.Functions;
using Galdetor.Language;

namespace Galdetor.Configuration
{
	/// <summary>
	/// Base class for all configuration items that represent a UI element that can be configured by the user via a UI.
	/// </summary>
	public abstract class ConfigurationItem
	{
		public DeviceIdentifier DeviceIdentifier
		{
			get
			{
				return this.deviceIdentifier;
			}
		}
		#region Fields
		/// <summary>
		/// Position in the data array; the factory fills it with the element's byte index.
		/// </summary>
		protected int dataIndex;
		protected DataLimits dataLimits;
		protected IDataFunction dataFunction;
		protected DataAccesslevels dataAccesslevels;
		/// <summary>
		/// The factory fills this with the element's group number; it is compared with SampleType
		/// values.
		/// </summary>
		private int groupNbr;
		private string code;
		private string name;
		private string description;
		private string unit;
		private string identifier;
		/// <summary>
		/// Items default to GUEST level until the factory sets the level from the file.
		/// </summary>
		private UserLevel userLevel = UserLevel.GUEST;
		private DeviceIdentifier deviceIdentifier;
		#endregion	
		
		public ConfigurationItem(DeviceIdentifier deviceIdentifier, int dataIndex, int groupNbr, IDataFunction dataFunction, string identifier)
		{
			// Only deviceIdentifier is checked; a null dataFunction is accepted, but GetValueText
			// then throws NullReferenceException.
			if (null == deviceIdentifier)
				throw new ArgumentNullException("deviceIdentifier");
			
			this.deviceIdentifier = deviceIdentifier;
			this.identifier = identifier;
			this.dataIndex = dataIndex;
			this.groupNbr = groupNbr;
			this.dataFunction = dataFunction;
		}
		
		public virtual String GetValueText(Byte[] data)
		{
			return dataFunction.GetValueString(data, this);
		}
		
		#region Properties
		public string Code
		{
			get
			{
				return this.code;
			}
			set
			{
				this.code = value;
			}
		}
		
		/// <summary>
		/// Index and group are fixed at construction and have no setter.
		/// </summary>
		public int DataIndex
		{
			get
			{
				return this.dataIndex;
			}
		}
		
		public DataLimits DataLimits
		{
			get
			{
				return this.dataLimits;
			}
			set
			{
				this.dataLimits = value;
			}
		}
		
		public IDataFunction DataFunction
		{
			get
			{
				return this.dataFunction;
			}
		}
		
		public DataAccesslevels DataAccesslevels
		{
			get
			{
				return this.dataAccesslevels;
			}
			set
			{
				this.dataAccesslevels = value;
			}
		}
		
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		
		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
			}
		}
		
		public int GroupNbr
		{
			get
			{
				return this.groupNbr;
			}
		}
		
		public string Identifier
		{
			get
			{
				return this.identifier;
			}
			set
			{
				this.identifier = value;
			}
		}
		
		public string Unit
		{
			get
			{
				return this.unit;
			}
			set
			{
				this.unit = value;
			}
		}
		
		public UserLevel UserLevel
		{
			get
			{
				return this.userLevel;
			}
			set
			{
				this.userLevel = value;
			}
		}
		#endregion
	}
}
