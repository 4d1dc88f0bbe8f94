/*
 * Holds the application-wide settings the user works with: sampling and chart-axis values,
 * language, user level, the boiler connection string, window size, update-check dates and content
 * version numbers. The constructor copies the values out of the ApplicationSettings object it is
 * given and loads version numbers from VersionInfo.xml files in the device-config and language
 * directories. The properties then read and change these in-memory copies, and Synchronize writes
 * them back into the same settings object. ChangeVersion saves version changes to disk at once.
 * Changing UserLevel or BoilerConnectionString raises a typed event that carries the old and new
 * values.
 */
using Galdetor.Data;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Galdetor.Framework;
using Galdetor.IO;

using Galdetor.Communication;
using Galdetor.Communication.CANopen;

namespace Galdetor.Model
{
	/// <summary>
	/// Event data carrying the value before and after a change; the sender argument is not stored,
	/// because the handler receives the sender separately.
	/// </summary>
	public class PropertyChangedEventArgs<T> : EventArgs
	{
		public T OldValue { get; private set; }
		public T NewValue { get; private set; }
		
		public PropertyChangedEventArgs(object sender, T oldValue, T newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}
	}

	public class ApplicationModel : Model
	{
		public event EventHandler<PropertyChangedEventArgs<UserLevel>> UserLevelChanged; 
		public event EventHandler RestartSamplingEvent;
		public event EventHandler<PropertyChangedEventArgs<string>> BoilerConnectionStringChanged;
		
		/// <summary>
		/// Takes the event's current delegate as an argument, so a null delegate (no subscribers)
		/// is skipped, and each subscriber is called with this model as sender.
		/// </summary>
		public void RaisePropertyChangedEvent<T>(EventHandler<PropertyChangedEventArgs<T>> handler, PropertyChangedEventArgs<T> args) {
			if (handler != null)
			handler(this, args);
		}

		#region Private fields
		private DeviceIdentifier currentDevice;
		private String currentDeviceName;

		/// <summary>
		/// Both tables are replaced in the constructor, so these initial empty instances exist only
		/// until it runs.
		/// </summary>
		private VersionInfo configurationsVersionInfo = new VersionInfo();
		private VersionInfo languagesVersionInfo = new VersionInfo();

		/// <summary>
		/// MinValue is overwritten in the constructor by the parsed stored date.
		/// </summary>
		private DateTime dateLastUpdateCheck = DateTime.MinValue;
		private DateTime dateLastUpdateCheckApplicationFiles = DateTime.MinValue;

		private int sampleTimeMilliSeconds;
		private int maxYAxisValue;
		private int minYAxisValue;
		private int timeAxisSeconds;
		private int sampleDataCapacity;
		/// <summary>
		/// Fixed upper limit exposed read-only through MaxSampleDataCapacity; the
		/// SampleDataCapacity setter does not check against it.
		/// </summary>
		private int maxSampleDataCapacity = 90000;
		private string boilerConnectionString;
		private string gateway06Ip;
		private bool measureLineFixed;
		private bool enableReadAll;

		private LanguageName languageName;
		private UserLevel userLevel;
		private Size formSize;
		private ApplicationSettings applicationSettings;
		
		#endregion
		
		#region General version information from application assembly
		/// <summary>
		/// Read from the assembly file's version resource when the model is created, before the
		/// constructor body runs.
		/// </summary>
		FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(typeof(ApplicationModel).Assembly.Location);

		public string ApplicationName
		{
			get { return fileVersionInfo.ProductName; }
		}

		public string ApplicationVersion
		{
			get { return String.Format("{0}.{1}.{2}", fileVersionInfo.ProductMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart); }
		}

		#endregion
		
		#region Section Language

		public LanguageName LanguageName
		{
			get { return languageName; }
			set { languageName = value; }
		}

		public string LanguageVersion
		{
			// "0" is the fallback value; the constructor already adds a Languages entry of "0"
			// when the file lacks one.
			get { return languagesVersionInfo.TryGetValue("Languages", "0");	}
		}

		public string ConfigurationsVersion
		{
			get { return configurationsVersionInfo.TryGetValue("DeviceConfigurations", "0"); }
		}

		/// <summary>
		/// Unlike the other two versions, the constructor does not seed this key, so "0" is
		/// returned until ChangeVersion first adds it.
		/// </summary>
		public string FieldTrialConfigurationsVersion
		{
			get { return configurationsVersionInfo.TryGetValue("FieldTrialConfigurations", "0"); }
		}
		
		#endregion


		#region User level

		public UserLevel UserLevel
		{
			get { return userLevel; }
			// Raises UserLevelChanged on every assignment, even when the new level equals the old
			// one.
			set { 
				UserLevel oldUserLevel = userLevel;
				userLevel = value;
				RaisePropertyChangedEvent(UserLevelChanged, new PropertyChangedEventArgs<UserLevel>(this, oldUserLevel, userLevel)); 
			}
		}

		#endregion

		#region Section Internet

		/// <summary>
		/// These URLs and passwords are read straight from the assembly's string resources, and
		/// they are virtual so a subclass can return other values.
		/// </summary>
		public virtual string InstallerUrl
		{
			get { return Galdetor.Properties.Resources.ApplicationInstallerUrl; }
		}

		public virtual string ApplicationUpdateUrl
		{
			get { return Galdetor.Properties.Resources.ApplicationUpdateUrl; }
		}

		public virtual string ConfigurationsUrl
		{
			get { return Galdetor.Properties.Resources.ConfigurationsUrl; }
		}

		public virtual string FieldTrialConfigurationsUrl
		{
			get { return Galdetor.Properties.Resources.FieldTrialConfigurationsUrl; }
		}

		public virtual string FTName
		{
			get { return Galdetor.Properties.Resources.FTName; }
		}

		public virtual string FTPassword
		{
			get { return Galdetor.Properties.Resources.FTPassword; }
		}

		public virtual string GuestPassword
		{
			get { return Galdetor.Properties.Resources.GuestPassword; }
		}

		public virtual string ServicePassword
		{
			get { return Galdetor.Properties.Resources.ServicePassword; }
		}

		public virtual string ExpertPassword
		{
			get { return Galdetor.Properties.Resources.ExpertPassword; }
		}

		public virtual string FactoryPassword
		{
			get { return Galdetor.Properties.Resources.FactoryPassword; }
		}

		public virtual string SupervisorPassword
		{
			get { return Galdetor.Properties.Resources.SupervisorPassword; }
		}

		public virtual string LanguagesUrl
		{
			get { return Galdetor.Properties.Resources.LanguagesUrl; }
		}

		public string Gateway06Ip
		{
			get { return gateway06Ip; }
			set { gateway06Ip = value; }
		}

		public DateTime DateLastUpdateCheck
		{
			get { return dateLastUpdateCheck; }
			set { dateLastUpdateCheck = value; }
		}

		public DateTime DateLastUpdateCheckApplicationFiles
		{
			get { return dateLastUpdateCheckApplicationFiles; }
			set { dateLastUpdateCheckApplicationFiles = value; }
		}

		#endregion
		
		#region Section Configuration

		public bool EnableReadAll
		{
			get { return enableReadAll; }
			set { enableReadAll = value; }
		}

		public int SampleTimeMilliSeconds
		{
			get { return sampleTimeMilliSeconds; }
			set { sampleTimeMilliSeconds = value; }
		}

		public bool MeasureLineFixed
		{
			get { return measureLineFixed; }
			set { measureLineFixed = value; }
		}

		/// <summary>
		/// Read live from the settings object rather than copied in the constructor, and never
		/// written back by Synchronize.
		/// </summary>
		public bool FirstTime
		{
			get { return applicationSettings.FirstTime; }
		}

		public int MaxYAxisValue
		{
			get { return maxYAxisValue; }
			set { maxYAxisValue = value; }
		}

		public int MinYAxisValue
		{
			get { return minYAxisValue; }
			set { minYAxisValue = value; }
		}

		public int TimeAxisSeconds
		{
			get { return timeAxisSeconds; }
			set { timeAxisSeconds = value; }
		}

		public int SampleDataCapacity
		{
			get { return sampleDataCapacity; }
			set { sampleDataCapacity = value; }
		}

		public int MaxSampleDataCapacity
		{
			get { return maxSampleDataCapacity; }
		}

		#endregion
		
		#region Application information
		public Size FormSize
		{
			get { return formSize; }
			set { formSize = value; }
		}

		#endregion

		/// <summary>
		/// Keeps a reference to the settings object; the fields below are copies, and changes reach
		/// the settings object again only through Synchronize.
		/// </summary>
		public ApplicationModel(ApplicationSettings applicationSettings) : base(ModelIdentifier.APPLICATION)
		{
			this.applicationSettings = applicationSettings;

			// 1. Get startup configuration
			sampleTimeMilliSeconds = applicationSettings.SampleTimeMillis;
			maxYAxisValue = applicationSettings.MaxYAxisValue;
			minYAxisValue = applicationSettings.MinYAxisValue;
			timeAxisSeconds = applicationSettings.TimeAxisSeconds;
			sampleDataCapacity = applicationSettings.SampleDataCapacity;
			enableReadAll = applicationSettings.EnableReadAll;
			
			LanguageName languageName = applicationSettings.LanguageName;
			this.languageName = languageName;
			
			// Stored dates are strings; ParseDateString here pairs with ConvertDate in
			// Synchronize, which turns them back into strings.
			dateLastUpdateCheck = DateTimeHelper.ParseDateString(applicationSettings.DateLastUpdateCheck);
			dateLastUpdateCheckApplicationFiles = DateTimeHelper.ParseDateString(applicationSettings.DateLastUpdateCheckApplicationFiles);
			boilerConnectionString = applicationSettings.SerialPort;
			// For a gateway-05 port string, everything from the first colon on is dropped and the
			// rest is trimmed, e.g. "NAME : extra" becomes "NAME"; a string without a colon is
			// kept whole.
			if (CommunicationUtils.IsPortGateway05(boilerConnectionString))
			{
				// Workaround for gateway 05, we don't support USB-RS485 antennas
				int indexOfFirstSpace = boilerConnectionString.IndexOf(':');
				if (-1 != indexOfFirstSpace)
				{
					boilerConnectionString = boilerConnectionString.Substring(0, indexOfFirstSpace).Trim();
				}
			}			
			measureLineFixed = applicationSettings.MeasureLineFixed;

			userLevel = applicationSettings.UserLevel;
			formSize = applicationSettings.FormSize;
			gateway06Ip = applicationSettings.Gateway06Ip;
			currentDevice = null;

			// ChangeVersion saves to these same two paths, so reads and writes use one file per
			// directory.
			string pathVersionStorage = Path.Combine(PathSettings.DeviceConfigsDirectory, "VersionInfo.xml");
			string pathVersionStorageLanguages = Path.Combine(PathSettings.LanguagesDirectory, "VersionInfo.xml");
			
			// A missing file gives an empty version table instead of an error.
			if (File.Exists(pathVersionStorageLanguages))
			{
				languagesVersionInfo = new VersionInfo(pathVersionStorageLanguages);
			}
			else
			{
				languagesVersionInfo = new VersionInfo();
			}

			if (File.Exists(pathVersionStorage))
			{
				configurationsVersionInfo = new VersionInfo(pathVersionStorage);
			}
			else
			{
				configurationsVersionInfo = new VersionInfo();
			}

			// Seeds both base keys with "0" so ChangeVersion finds them in the right table;
			// FieldTrialConfigurations is left to be added on its first change.
			if (!configurationsVersionInfo.ContainsKey("DeviceConfigurations"))
			{
				configurationsVersionInfo.Add("DeviceConfigurations", "0");
			}
			
			if (!languagesVersionInfo.ContainsKey("Languages"))
			{
				languagesVersionInfo.Add("Languages", "0");
			}
		}

		/// <summary>
		/// Restart sampling
		/// </summary>
		public void RestartSampling()
		{
			RestartSamplingEvent(this, new EventArgs());
		}
		
		/// <summary>
		/// Platform compatibility
		/// </summary>
		public string PortName
		{
			// Turns the stored connection string into a port name; the checks run in order and the
			// first match wins.
			get
			{
				// On Unix a Windows-style name is mapped to a serial device path, e.g. "COM3"
				// becomes "/dev/ttyS3".
				if (GetPlatformId() == PlatformID.Unix && boilerConnectionString.StartsWith("COM"))
				{
					return "/dev/ttyS" + boilerConnectionString.Substring(3, boilerConnectionString.Length - 3);
				}
				
				if (CANopenProtocol.IsCANopenPort(boilerConnectionString))
				{
					return "RENDALIX CAN";
				}
				
				// "06" is tested before the 05 variants, so a gateway string containing both
				// reports GTW-06.
				if (CommunicationUtils.IsPortGateway(boilerConnectionString) &&
					boilerConnectionString.Contains("06"))
				{
					return "GTW-06";
				}
				
				// "05V1" must be tested before plain "05", because any string containing "05V1"
				// also contains "05".
				if (CommunicationUtils.IsPortGateway(boilerConnectionString) &&
				    boilerConnectionString.Contains("05V1"))
				{
					return "GTW-05V1";
				}
				
				if (CommunicationUtils.IsPortGateway(boilerConnectionString) &&
				    boilerConnectionString.Contains("05"))
				{
					return "GTW-05";
				}
				
				// Anything not matched above, such as a COM name on Windows, is returned
				// unchanged.
				return boilerConnectionString;
			}
		}

		public string BoilerConnectionString
		{
			get { return boilerConnectionString; }
			// Raises BoilerConnectionStringChanged on every assignment with the old and new
			// values; the gateway-05 trimming done in the constructor is not applied here.
			set {
				string oldBoilerConnectionString = boilerConnectionString;
				boilerConnectionString = value;
				RaisePropertyChangedEvent(BoilerConnectionStringChanged, new PropertyChangedEventArgs<string>(this, oldBoilerConnectionString, boilerConnectionString));
			}
		}

		/// <summary>
		/// CurrentDevice
		/// </summary>
		public DeviceIdentifier CurrentDevice
		{
			get { return currentDevice; }
			set { currentDevice = value; }
		}
		public String CurrentDeviceName
		{
			get { return currentDeviceName; }
			set { currentDeviceName = value; }
		}

		/// <summary>
		/// Versioning
		/// </summary>

		public string GetVersion(string name)
		{
			// Only three names are known: DeviceConfigurations and FieldTrialConfigurations come
			// from the configurations table, Languages from the languages table, and a missing
			// entry reads as "0".
			if ("DeviceConfigurations" == name ||
			    "FieldTrialConfigurations" == name)
			{
				return configurationsVersionInfo.TryGetValue(name, "0"); 
			}
			else if ("Languages" == name)
			{
				return languagesVersionInfo.TryGetValue(name, "0");
			}
		    // Any other name, including null, throws instead of returning a default.
		    throw new System.ApplicationException(string.Format("Cannot get current version of item '{0}'; item not found.", name));
		}
		
		public void ChangeVersion(string name, string version)
		{
			// The configurations table is searched first, then the languages table; a name found
			// in neither is accepted only if it is FieldTrialConfigurations.
			if (configurationsVersionInfo.ContainsKey(name))
			{
				// The file is rewritten only when the version actually changes; setting "5" over
				// "5" does nothing.
				if (version != configurationsVersionInfo[name])
				{
					configurationsVersionInfo[name] = version;
					configurationsVersionInfo.Save(Path.Combine(PathSettings.DeviceConfigsDirectory, "VersionInfo.xml"));
				}
			}
			else if (languagesVersionInfo.ContainsKey(name))
			{
				if (version != languagesVersionInfo[name]) 
				{
					languagesVersionInfo[name] = version;
					languagesVersionInfo.Save(Path.Combine(PathSettings.LanguagesDirectory, "VersionInfo.xml"));
				}
			}
			else
			{
			    // Adds the field-trial version the first time it is set, since the constructor
			    // does not seed it, and saves it at once like an update.
			    if ("FieldTrialConfigurations" == name)
			    {
			        configurationsVersionInfo.Add(name, version);
			        configurationsVersionInfo.Save(Path.Combine(PathSettings.DeviceConfigsDirectory, "VersionInfo.xml"));
			    }
			    else
			    {
			        throw new System.ApplicationException(string.Format("Versioned item '{0}' not found.", name));			        
			    }			    
			}
		}
		

		/// <summary>
		/// Synchronize data with configuration storage
		/// </summary>
		public void Synchronize(DataType settingsType)
		{
				// SettingsStorage copies every persisted field back into the settings object,
				// Language copies only the language, and any other type changes nothing; the
				// current device and its name are never copied.
				if (settingsType.Equals(DataType.SettingsStorage))
				{
					applicationSettings.SampleTimeMillis = sampleTimeMilliSeconds;
					applicationSettings.MinYAxisValue = minYAxisValue;
					applicationSettings.MaxYAxisValue = maxYAxisValue;
					applicationSettings.TimeAxisSeconds = timeAxisSeconds;
					applicationSettings.SampleDataCapacity = sampleDataCapacity;
					applicationSettings.SerialPort = boilerConnectionString;
					applicationSettings.MeasureLineFixed = measureLineFixed;
					applicationSettings.EnableReadAll = enableReadAll;
					applicationSettings.LanguageName = languageName;
					applicationSettings.UserLevel = userLevel;
					applicationSettings.DateLastUpdateCheck = DateTimeHelper.ConvertDate(dateLastUpdateCheck);
					applicationSettings.DateLastUpdateCheckApplicationFiles = DateTimeHelper.ConvertDate(dateLastUpdateCheckApplicationFiles);
					applicationSettings.FormSize = formSize;
					applicationSettings.Gateway06Ip = gateway06Ip;
				}
				else if (settingsType.Equals(DataType.Language))
				{
					applicationSettings.LanguageName = languageName;
				}
		}

		/// <summary>
		/// Wraps the OS platform lookup that PortName uses to decide whether COM names need
		/// translating.
		/// </summary>
		private PlatformID GetPlatformId()
		{
			return Environment.OSVersion.Platform;
		}
	}
}
