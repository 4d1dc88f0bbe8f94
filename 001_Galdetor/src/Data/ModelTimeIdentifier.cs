namespace Galdetor.Data {
	/// <summary>
	/// A model identifier that carries the instant (a FILETIME, as the sample row keys) it is asked for.
	/// </summary>
	public class ModelTimeIdentifier : ModelIdentifier {
		private long time;

		internal ModelTimeIdentifier(string name, DataType dataType)
			: base(name, dataType) {
		}

		public long Time {
			get { return time; }
			set { time = value; }
		}
	}
}
