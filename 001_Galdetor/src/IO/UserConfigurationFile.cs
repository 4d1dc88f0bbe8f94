/*
 * Holds user settings: a string property map and the current and default sample views.
 * DeviceConfigurationVersion reads and writes the map's "version" entry.
 */
using System.Collections.Generic;
using Galdetor.Configuration;

namespace Galdetor.IO
{
	public class UserConfigurationFile
	{
		public Dictionary<string, string> Properties { get; set; }
		public SampleViewConfigurationItems CurrentSampleView { get; set; }	
		public SampleViewConfigurationItems DefaultSampleView { get; set; }	
		
		public string DeviceConfigurationVersion {
			get {
				// Null when the map or the entry is missing.
				if (Properties != null && Properties.ContainsKey("version")) {
					return Properties["version"];
				}
				return null;
		    }
			set {
				// Setting creates the map on first use and then adds or replaces the entry.
				if (Properties == null) {
					Properties = new Dictionary<string, string>();
				}
				if (!Properties.ContainsKey("version")) {
					Properties.Add("version", value);
				} else {
					Properties["version"] = value;
				}
			}
		}
	}
}
