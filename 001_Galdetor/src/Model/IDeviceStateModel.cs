using Galdetor.Data;

namespace Galdetor.Model
{
	/// <summary>
	/// The state of one device as the status bar shows it.
	/// </summary>
	public interface IDeviceStateModel
	{
		DeviceIdentifier DeviceIdentifier { get; }
		string Name { get; }
		string Status { get; }
		string SubStatus { get; }
		string ErrorStatus { get; }
	}
}
