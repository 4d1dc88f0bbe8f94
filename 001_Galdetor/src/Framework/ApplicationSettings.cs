/*
 * Holds the program's per-user persisted settings on top of ApplicationSettingsBase. Each property
 * reads and writes a named entry through the base indexer, and the attribute default is converted
 * to the property type when no stored value exists. Changes stay in memory until the base class's
 * Save is called. The user level is not stored itself but derived from ApplicationId through a
 * fixed id table.
 */
using System;
using System.Drawing;
using System.Configuration;
using System.Collections.Generic;

using Galdetor.Data;

namespace Galdetor.Framework
{
    public sealed class ApplicationSettings : ApplicationSettingsBase
    {
		/// <summary>
		/// Maps ApplicationId strings to levels. Two different ids both map to GUEST, so the table
		/// is not one-to-one and the UserLevel setter cannot reproduce every id.
		/// </summary>
		private static Dictionary<string, UserLevel> userLevelDictionary =
			new Dictionary<string, UserLevel>
		{
			{ "{EC637B5F-874B-4b28-9F71-4ED659EAAB52}", UserLevel.GUEST },
			{ "{C8CF577E-AAAA-47a6-95B8-0C9FB3181A5E}", UserLevel.SUPERVISOR },
			{ "{56B90A80-E0E8-B420-C989-1547E98B120B}", UserLevel.SERVICE },
			{ "{D064279C-FCD4-40d6-B283-F1B73B01636E}", UserLevel.EXPERT },
		    { "{E9797B36-284E-4436-9DFB-763F7C01D5B4}", UserLevel.GUEST }
		};

		[UserScopedSetting()]
		[DefaultSettingValue("0, 0")]
		public Point FormLocation
		{
			// The indexer key must match the property name exactly; an unknown key makes the base
			// class throw SettingsPropertyNotFoundException.
			get { return ((Point)(this["FormLocation"])); }
			set { this["FormLocation"] = value; }
		}

		[UserScopedSetting()]
        [DefaultSettingValue("800, 600")]
		public Size FormSize
		{
			get { return ((Size)(this["FormSize"])); }
			set { this["FormSize"] = value; }
		}

		[UserScopedSetting()]
        [DefaultSettingValue("1000")]
		public int SampleTimeMillis
		{
			// The unboxing cast needs the stored value to be an int; the default string "1000" is
			// converted to int by the settings infrastructure before it gets here.
			get { return ((int)(this["SampleTimeMillis"])); }
			set { this["SampleTimeMillis"] = value; }
		}

		[UserScopedSetting()]
        [DefaultSettingValue("300")]
		public int TimeAxisSeconds
		{
			get { return ((int)(this["TimeAxisSeconds"])); }
			set { this["TimeAxisSeconds"] = value; }
		}
		
		[UserScopedSetting()]
        [DefaultSettingValue("False")]
		public bool MeasureLineFixed
		{
			get { return ((bool)(this["MeasureLineFixed"])); }
			set { this["MeasureLineFixed"] = value; }
		}
		
		[UserScopedSetting()]
        [DefaultSettingValue("100")]
		public int MaxYAxisValue
		{
			get { return ((int)(this["MaxYAxisValue"])); }
			set { this["MaxYAxisValue"] = value; }
		}
		
		[UserScopedSetting()]
        [DefaultSettingValue("0")]
		public int MinYAxisValue
		{
			get { return ((int)(this["MinYAxisValue"])); }
			set { this["MinYAxisValue"] = value; }
		}

		[UserScopedSetting()]
        [DefaultSettingValue("True")]
		public bool EnableReadAll
		{
			get { return ((bool)(this["EnableReadAll"])); }
			set { this["EnableReadAll"] = value; }
		}

		[UserScopedSetting()]
		public string DateLastUpdateCheck
		{
			// This setting has no DefaultSettingValue, so it reads as null until first assigned,
			// and the as cast gives null instead of throwing if the value is not a string.
			get { return this["DateLastUpdateCheck"] as string; }
			set { this["DateLastUpdateCheck"] = value; }
		}
		
		[UserScopedSetting()]
		public string DateLastUpdateCheckApplicationFiles
		{
			get { return this["DateLastUpdateCheckApplicationFiles"] as string; }
			set { this["DateLastUpdateCheckApplicationFiles"] = value; }
		}
		
		/// <summary>
		/// An empty or unknown ApplicationId reads back as GUEST, so the default id of "" yields
		/// GUEST.
		/// </summary>
		public UserLevel UserLevel
		{
			get 
			{
				var userLevel = UserLevel.GUEST;
				
				// The ContainsKey check guards the indexer, which would throw KeyNotFoundException
				// for an id that is not in the table.
				if(userLevelDictionary.ContainsKey(ApplicationId))
				{
					userLevel = userLevelDictionary[ApplicationId];
				}
				
				return userLevel;
			}
			set
			{
				// Reverse lookup: stores the key of the first entry whose level equals value. For
				// GUEST, which has two keys, the key chosen is whichever the dictionary enumerates
				// first. A level with no entry leaves ApplicationId unchanged.
				foreach(KeyValuePair<string, UserLevel> keyValue in userLevelDictionary)
				{
					if(value.Equals(keyValue.Value))
					{
						
						ApplicationId = keyValue.Key;
						break;
					}
				}
		   }
		}
		
		/// <summary>
		/// Defaults to an empty string, which matches no key and so gives the GUEST level.
		/// </summary>
		[UserScopedSetting()]
        [DefaultSettingValue("")]
		public string ApplicationId
		{
			get { return ((string)(this["ApplicationId"])); }
			set { this["ApplicationId"] = value; }
		}
		
		[UserScopedSetting()]
        [DefaultSettingValue("COM1")]
		public string SerialPort
		{
			get { return ((string)(this["SerialPort"])); }
			set { this["SerialPort"] = value; }
		}
		
		[UserScopedSetting()]
		[DefaultSettingValue("192.168.1.2")]
		public string Gateway06Ip
		{
			get { return ((string)(this["Gateway06Ip"])); }
			set { this["Gateway06Ip"] = value; }
		}
		
		[UserScopedSetting()]
		[DefaultSettingValue("80")]
		public int Gateway06Port
		{
			get { return ((int)(this["Gateway06Port"])); }
			set { this["Gateway06Port"] = value; }
		}
		
		[UserScopedSetting()]
        [DefaultSettingValue("True")]
		public bool FirstTime
		{
			get { return ((bool)(this["FirstTime"])); }
			set { this["FirstTime"] = value; }
		}
		
		[UserScopedSetting()]
        [DefaultSettingValue("EN")]
		public LanguageName LanguageName
		{
			// The default "EN" is turned into the LanguageName enum member by its type converter.
			get { return ((LanguageName)(this["LanguageName"])); }
			set { this["LanguageName"] = value; }
		}
		
		[UserScopedSetting()]
        [DefaultSettingValue("3600")]
		public int SampleDataCapacity
		{
			get { return ((int)(this["SampleDataCapacity"])); }
			set { this["SampleDataCapacity"] = value; }
		}
    }
}
