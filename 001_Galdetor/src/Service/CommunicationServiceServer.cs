/*
 * Runs one background thread that takes the next Open request from the service, marks it Handling
 * and executes it, and sleeps on an auto-reset event when none is left. Notify sets the event so a
 * newly registered request gets picked up; Stop clears the loop flag, interrupts the thread and
 * waits for it to end.
 */
using System.Threading;
using Galdetor.Framework;
using Galdetor.Service.Request;
using System;

namespace Galdetor.Service {

	public class CommunicationServiceServer {

		private ICommunicationService communicationService;
		private Thread myThread;
		private bool continu = true;
		/// <summary>
		/// Auto-reset means a Set made while the worker is busy stays pending until the next
		/// WaitOne, so a request added during handling is not missed; several Sets collapse into
		/// one wake-up.
		/// </summary>
		private EventWaitHandle notifyHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
		
		public CommunicationServiceServer(ICommunicationService communicationService) {
			this.communicationService = communicationService;
			this.myThread = new Thread(new ThreadStart(Run));
			myThread.Name = "CommunicationServiceServer";
			myThread.Start();
		}

		public void Stop() {
			continu = false;
			// Interrupt breaks the wait with ThreadInterruptedException, which Run catches and
			// logs, letting Join return.
			myThread.Interrupt();
			myThread.Join();
		}

		/// <summary>
		/// Notifies the service to wake up when a new request has been enqueued.
		/// </summary>
		public void Notify() {
			// will release one iteration when waiting in Run()
			notifyHandle.Set();
		}

		public void Run() {
			// Any exception ends the loop and the thread; it is logged, not rethrown.
			try {
				while(continu) {
					BoilerRequest request = communicationService.GetNextRequest(RequestState.Open);
					if(request != null) {
						request.RequestState = RequestState.Handling;
						request.MainInvokeImpl();
					} else {
						notifyHandle.WaitOne();
					}
				}
			} catch(ThreadInterruptedException ie) {
				ApplicationExpert.Instance.Logger.Error(string.Format("Thread interrupted: {0}", ie.ToString()));
            } catch (Exception e)
            {
                ApplicationExpert.Instance.Logger.Error(string.Format("Unexpected error in CommunicationService: {0}", e.ToString()));
            }
        }
	}
}
