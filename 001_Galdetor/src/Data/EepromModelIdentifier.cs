namespace Galdetor.Data {
	/// <summary>
	/// The EEPROM model: which part of the memory (start and length) of which device is read.
	/// </summary>
	public class EepromModelIdentifier : ModelIdentifier {
		private int startIndex;
		private int length;
		private DeviceIdentifier device;

		internal EepromModelIdentifier(string name, DataType dataType)
			: base(name, dataType) {
		}

		public int StartIndex {
			get { return startIndex; }
			set { startIndex = value; }
		}

		public int Length {
			get { return length; }
			set { length = value; }
		}

		public DeviceIdentifier Device {
			get { return device; }
			set { device = value; }
		}
	}
}
