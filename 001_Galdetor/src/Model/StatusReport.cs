namespace Galdetor.Model
{
	/// <summary>
	/// A connection state report of the gateway.
	/// </summary>
	public class StatusReport
	{
		public string StatusMessage { get; set; }
		public int StatusState { get; set; }
	}
}
