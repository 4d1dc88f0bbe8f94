/*
 * Holds the shared list of boiler requests and feeds them to the worker thread it starts through
 * CommunicationServiceServer. Registering a request adds it and wakes the worker, which pulls the
 * first request in a given state. Both methods lock the same object, so the list is only touched
 * under that lock.
 */
using System;
using System.Collections.Generic;
using Galdetor.Framework;
using Galdetor.Service.Request;

namespace Galdetor.Service {
	public class CommunicationServiceClient : ICommunicationService {

		private CommunicationServiceServer communicationServiceServer;
		private List<BoilerRequest> requests = new List<BoilerRequest>();
		private Object myLock = new Object();
		
		public CommunicationServiceClient() {
			communicationServiceServer = new CommunicationServiceServer(this);
		}

		public void Stop() {
			communicationServiceServer.Stop();
		}

		public bool RegisterRequest(BoilerRequest request) {
			lock(myLock) {
				bool returnValue = false;
				// A request the list already holds is rejected with false and does not wake the
				// worker.
				if(!requests.Contains(request)) {
					requests.Add(request);
					communicationServiceServer.Notify();
					returnValue = true;
				}
				return returnValue;
			}
		}

		public BoilerRequest GetNextRequest(RequestState requestState) {
			lock(myLock) {
				RequestState myState = requestState;
				BoilerRequest request = null;
				foreach(BoilerRequest bRequest in requests) {
					if(bRequest.RequestState.Equals(myState)) {
						request = bRequest;
						break;
					}
				}
				// Closed requests are removed as they are fetched; when none is found,
				// Remove(null) just returns false.
				if(myState.Equals(RequestState.Closed)) {
					requests.Remove(request);
				}
				return request;
			}
		}
	}
	
}
