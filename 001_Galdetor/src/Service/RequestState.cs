namespace Galdetor.Service {
	/// <summary>
	/// The life of a boiler request: queued, being handled by the worker, answered.
	/// </summary>
	public enum RequestState {
		Open,
		Handling,
		Closed
	}
}
