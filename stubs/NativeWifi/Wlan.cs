// Stand-in for the Wlan declarations of the Managed Wifi API (namespace NativeWifi), the .NET
// wrapper of the Windows Native Wifi API (wlanapi.dll): the types WlanClient's members return,
// with only the members the program reads.
namespace NativeWifi
{
    /// <summary>
    /// Types of the Native Wifi API.
    /// </summary>
    public static class Wlan
    {
        /// <summary>
        /// State of a wireless interface (WLAN_INTERFACE_STATE).
        /// </summary>
        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        /// <summary>
        /// A network name (DOT11_SSID): SSIDLength bytes of SSID are used.
        /// </summary>
        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        /// <summary>
        /// The network an interface is associated with (WLAN_ASSOCIATION_ATTRIBUTES).
        /// </summary>
        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
        }

        /// <summary>
        /// The current connection of an interface (WLAN_CONNECTION_ATTRIBUTES).
        /// </summary>
        public struct WlanConnectionAttributes
        {
            public WlanAssociationAttributes wlanAssociationAttributes;
        }
    }
}
