/*
 * Signals that a network interface is now on a different Wi-Fi network. The message is built from
 * language-dictionary texts and the interface, previous and current network names, which are also
 * kept as properties.
 */
using System;
using Galdetor.Framework;
using Galdetor.Language;

namespace Galdetor.Communication
{
	public class WifiException : Exception
	{
		/// <summary>
		/// The message is built before the constructor body runs, so ApplicationExpert.Instance and
		/// its dictionary must exist when this is thrown; the layout is a heading line followed by
		/// one "label: value" line per name.
		/// </summary>
		public WifiException(string interfaceName, string oldConnectionName, string newConnectionName)
			: base(ApplicationExpert.Instance.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_WIFI_NETWORK_CHANGED)+"\n"
			+ ApplicationExpert.Instance.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_NETWORK_INTERFACE)+": "
			+ interfaceName + "\n"
			+ ApplicationExpert.Instance.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_PREVIOUS_NETWORK) + ": "
			+ oldConnectionName + "\n"
			+ ApplicationExpert.Instance.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_CURRENT_NETWORK) + ": "
			+ newConnectionName)
		{
			InterfaceName = interfaceName;
			OldConnectionName = oldConnectionName;
			NewConnectionName = newConnectionName;
		}
		
		#region Properties
		public string InterfaceName { get; set;	}
		
		public string OldConnectionName { get; set; }
		
		public string NewConnectionName { get; set; }
		#endregion
	}
}
