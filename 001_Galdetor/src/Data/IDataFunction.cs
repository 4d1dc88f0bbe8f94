using Galdetor.Configuration;

namespace Galdetor.Data {
	/// <summary>
	/// Turns the raw bytes of a data row into a value and back.
	/// </summary>
	public interface IDataFunction {
		double? GetValue(byte[] data, int dataIndex);

		string GetValueString(byte[] data, ConfigurationItem configurationItem);

		void SetValue(byte[] data, int dataIndex, double value);

		string ValueToString(double value);
	}
}
