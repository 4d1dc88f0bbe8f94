namespace Galdetor.Model
{
	/// <summary>
	/// A message of the gateway with its level.
	/// </summary>
	public class MessageReport
	{
		public string Message { get; set; }
		public int MessageLevel { get; set; }
	}
}
