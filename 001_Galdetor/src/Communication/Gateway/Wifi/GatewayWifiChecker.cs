using NativeWifi;
using System;
using System.Collections.Generic;
using System.Text;

namespace Galdetor.Communication.Gateway.Wifi
{
	/*
	 * This class will monitor the wifiadapter of the computer.
	 * It throws a WifiException when the connected gateway network of an adapter changes or is lost.
	 */
	class GatewayWifiChecker
	{
		private WlanClient wlan;
		/// <summary>
		/// Remembers, per adapter name, the last connected SSID starting with "MK-".
		/// </summary>
		private Dictionary<String, String> lastDetectedGTW05PerAdapter = new Dictionary<string, string>();


		public GatewayWifiChecker()
		{
			/*
			 * For some reason, the program is not always able
			 * to create an instance of WlanClient.
			 * When this happens, the reference is null.
			 */
			try
			{
				wlan = new WlanClient();
			}
			catch (Exception)
			{
				wlan = null;
			}
		}

		public void CheckConnection()
		{
			/*
			 * Only when WlanClient is not null, it will be checked.
			 */
			if (wlan == null)
			{
				return;
			}

			foreach (WlanClient.WlanInterface iface in wlan.Interfaces)
			{
				String ifaceName;
				String currentSSID;
				bool currentSSIDisGTW05;
				/*
				 * Check the connection for exceptions.
				 * The CheckConnection could give an 'exception' because of failing prerequisites in the program.
				 * By letting it not check it, the program could keep running because it has nothing to check.
				 * So the 'exception' was handled by ignoring it.
				 */
				try
				{
					ifaceName = iface.InterfaceName;
					if (iface.InterfaceState != Wlan.WlanInterfaceState.Connected)
					{
						currentSSID = String.Empty;
					}
					else
					{
						Wlan.Dot11Ssid ssid = iface.CurrentConnection.wlanAssociationAttributes.dot11Ssid;
						currentSSID = new string(Encoding.ASCII.GetChars(ssid.SSID, 0, (int)ssid.SSIDLength));
					}
				}
				catch(Exception)
				{
					// Any failure while reading an adapter stops the whole check silently instead
					// of throwing.
					break;
				}

				currentSSIDisGTW05 = currentSSID.StartsWith("MK-");
				if (lastDetectedGTW05PerAdapter.ContainsKey(ifaceName))
				{
					String lastSSID = lastDetectedGTW05PerAdapter[ifaceName];
					// Leaving an "MK-" network or moving to another one updates the remembered
					// state first and then throws, so the same change is reported only once.
					if (!currentSSIDisGTW05 || lastSSID != currentSSID)
					{
						if (currentSSIDisGTW05) lastDetectedGTW05PerAdapter[ifaceName] = currentSSID;
						else lastDetectedGTW05PerAdapter.Remove(ifaceName);
						throw new WifiException(ifaceName, lastSSID, currentSSID);
					}
				}
				else if (currentSSIDisGTW05)
				{
					lastDetectedGTW05PerAdapter[ifaceName] = currentSSID;
				}
			}
		}
	}
}
