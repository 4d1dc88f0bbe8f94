using System;
using System.Collections.Generic;

namespace Galdetor.Data {
	/// <summary>
	/// A device at an address of the boiler bus. Two identifiers are equal when address and device
	/// type are; the factories hand out one instance per device. Serializable, as the sample view
	/// settings that name devices are cloned by serialization.
	/// </summary>
	[Serializable]
	public class DeviceIdentifier {
		private static readonly Dictionary<string, DeviceIdentifier> devices = new Dictionary<string, DeviceIdentifier>();

		public static readonly DeviceIdentifier PSU = Get(0, DeviceType.PSU);
		public static readonly DeviceIdentifier PCU = Get(1, DeviceType.PCU);
		public static readonly DeviceIdentifier SCU_C = Get(2, DeviceType.SCU);
		public static readonly DeviceIdentifier PC = Get(15, DeviceType.PC);

		private readonly byte address;
		private readonly DeviceType deviceType;
		private UserLevelVersion.VERSION userLevelVersion;

		private DeviceIdentifier(byte address, DeviceType deviceType) {
			this.address = address;
			this.deviceType = deviceType;
		}

		public byte Address {
			get { return address; }
		}

		public DeviceType DeviceType {
			get { return deviceType; }
		}

		public UserLevelVersion.VERSION UserLevelVersion {
			get { return userLevelVersion; }
			set { userLevelVersion = value; }
		}

		private static DeviceIdentifier Get(byte address, DeviceType deviceType) {
			string key = deviceType + ":" + address;
			lock (devices) {
				DeviceIdentifier device;
				if (!devices.TryGetValue(key, out device)) {
					device = new DeviceIdentifier(address, deviceType);
					devices.Add(key, device);
				}
				return device;
			}
		}

		/// <summary>
		/// The device a model is read from: the PSU, or for CANopen (protocol 6) the node at the address.
		/// </summary>
		public static DeviceIdentifier GetDefaultDevice(int protocolNr, ModelIdentifier modelIdentifier, byte address) {
			if (protocolNr == BoilerType.CANOPEN_PROTOCOL_NR) {
				return Get(address, DeviceType.PSU);
			}
			return PSU;
		}

		/// <summary>
		/// The device at an address: a CANopen node, or the known device of that address.
		/// </summary>
		public static DeviceIdentifier GetDevice(byte address, int protocolNr) {
			if (protocolNr != BoilerType.CANOPEN_PROTOCOL_NR) {
				foreach (DeviceIdentifier known in new DeviceIdentifier[] { PSU, PCU, SCU_C }) {
					if (known.address == address) {
						return known;
					}
				}
			}
			return Get(address, DeviceType.PSU);
		}

		/// <summary>
		/// The device at an address with the device type code of the identification data; null for an
		/// empty slot (code 0) or an unknown code.
		/// </summary>
		public static DeviceIdentifier GetDevice(byte address, byte deviceTypeCode, int protocolNr) {
			if (!Enum.IsDefined(typeof(DeviceType), (int)deviceTypeCode)) {
				return null;
			}
			return Get(address, (DeviceType)deviceTypeCode);
		}

		/// <summary>
		/// The device version (boiler code) in the identification data of a protocol.
		/// </summary>
		public static uint GetDeviceVersion(DeviceType deviceType, int protocolNr, byte[] identData) {
			switch (protocolNr) {
				case BoilerType.MCBA_PROTOCOL_NR:
					return identData[2];
				case BoilerType.RALVINIA_PROTOCOL_NR:
				case BoilerType.CANOPEN_PROTOCOL_NR:
					return BitConverter.ToUInt16(identData, 0);
				default:
					return identData[0];
			}
		}

		/// <summary>
		/// The parameter type in the identification data of a protocol.
		/// </summary>
		public static ushort GetParameterType(DeviceType deviceType, int protocolNr, byte[] identData) {
			switch (protocolNr) {
				case BoilerType.ZALSAREL_PROTOCOL_NR:
					return identData[7];
				case BoilerType.AVANTA_PROTOCOL_NR:
					return identData[5];
				case BoilerType.MCBA_PROTOCOL_NR:
					return identData[3];
				case BoilerType.RALVINIA_PROTOCOL_NR:
				case BoilerType.CANOPEN_PROTOCOL_NR:
					return BitConverter.ToUInt16(identData, 2);
				default:
					return identData[1];
			}
		}

		/// <summary>
		/// Reads the form written by ToString, e.g. "PSU:0".
		/// </summary>
		public static DeviceIdentifier FromString(string text) {
			string[] parts = text.Split(':');
			return Get(Byte.Parse(parts[1]), (DeviceType)Enum.Parse(typeof(DeviceType), parts[0]));
		}

		/// <summary>
		/// The name shown for this device, from the localized name of its type.
		/// </summary>
		public string CreateName(string localizedTypeName) {
			return String.Format("{0} {1}", localizedTypeName, address);
		}

		/// <summary>
		/// The group number of this device's identification items.
		/// </summary>
		public int GetGroupNbr() {
			return address;
		}

		public override bool Equals(object obj) {
			DeviceIdentifier other = obj as DeviceIdentifier;
			return !ReferenceEquals(null, other) && other.address == address && other.deviceType == deviceType;
		}

		public override int GetHashCode() {
			return ((int)deviceType << 8) | address;
		}

		public static bool operator ==(DeviceIdentifier left, DeviceIdentifier right) {
			if (ReferenceEquals(left, null)) {
				return ReferenceEquals(right, null);
			}
			return left.Equals(right);
		}

		public static bool operator !=(DeviceIdentifier left, DeviceIdentifier right) {
			return !(left == right);
		}

		public override string ToString() {
			return deviceType + ":" + address;
		}
	}
}
