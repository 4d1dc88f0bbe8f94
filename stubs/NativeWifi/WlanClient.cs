// Stand-in for WlanClient of the Managed Wifi API (namespace NativeWifi), the .NET wrapper of the
// Windows Native Wifi API (wlanapi.dll). Only what the program calls is declared. This machine has
// no Wi-Fi interface the program could use, so the client lists none; nothing is made up.
using System;

namespace NativeWifi
{
    /// <summary>
    /// A client of the Wi-Fi service; lists the machine's wireless interfaces.
    /// </summary>
    public class WlanClient
    {
        /// <summary>
        /// The wireless interfaces of this machine: none.
        /// </summary>
        public WlanInterface[] Interfaces
        {
            get { return new WlanInterface[0]; }
        }

        /// <summary>
        /// A wireless interface. No instance is ever made, since the client lists no interfaces.
        /// </summary>
        public class WlanInterface
        {
            private WlanInterface()
            {
            }

            public string InterfaceName
            {
                get { throw new NotSupportedException("No Wi-Fi interface on this machine."); }
            }

            public Wlan.WlanInterfaceState InterfaceState
            {
                get { throw new NotSupportedException("No Wi-Fi interface on this machine."); }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get { throw new NotSupportedException("No Wi-Fi interface on this machine."); }
            }
        }
    }
}
