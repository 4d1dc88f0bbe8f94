using Galdetor.Service.Request;

namespace Galdetor.Service {
	/// <summary>
	/// The queue of boiler requests between the program and the communication worker.
	/// </summary>
	public interface ICommunicationService {
		bool RegisterRequest(BoilerRequest request);

		BoilerRequest GetNextRequest(RequestState requestState);
	}
}
