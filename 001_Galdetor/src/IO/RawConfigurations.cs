/*
 * Keeps one configuration string per device ID, plus an application version that starts as an
 * empty string.
 */
using System;
using System.Collections.Generic;

namespace Galdetor.IO
{
	public class RawConfigurations
	{
		private Dictionary<string, string> rawConfigurations;
		private string applicationVersion;
		
		public bool Empty {
			get {
				return rawConfigurations.Count == 0;
			}
		}
		
		/// <summary>
		/// Returns a new list built from the keys, so changing it does not change the stored
		/// entries.
		/// </summary>
		public List<string> DeviceIDs {
			get {
				return new List<string>(rawConfigurations.Keys);
			}
		}
		
		public string ApplicationVersion {
			get {
				return applicationVersion;
			}
			set {
				applicationVersion = value;
			}
		}
		
		public RawConfigurations() 
		{
			rawConfigurations = new Dictionary<string, string>();
			applicationVersion = "";
		}
		
		/// <summary>
		/// An unknown device ID gives an empty string rather than null or an exception.
		/// </summary>
		public string GetConfiguration(string deviceID)
		{
			String result = "";
			if (rawConfigurations.ContainsKey(deviceID)) {
				result = rawConfigurations[deviceID];
			}
			return result;
		}
		
		/// <summary>
		/// Adding an existing device ID overwrites its previous configuration instead of throwing.
		/// </summary>
		public void AddConfiguration(string deviceID, string configuration)
		{
			rawConfigurations[deviceID] = configuration;
		}
	}
}
