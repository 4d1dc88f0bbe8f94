/*
 * Runs one request against the boiler controller. A subclass supplies MainInvoke, and callers run
 * it through MainInvokeImpl. Any exception thrown by MainInvoke is kept as the Response instead of
 * propagating. If the subclass set no ConnectionResult, one is filled in from the manager's
 * current port and controller state, and the request is marked Closed. The CommunicationManager is
 * shared, so its BoilerController may be present or absent from one request to the next.
 * PostInvoke is where subclasses act on the Response afterwards.
 */
using Galdetor.Communication;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Language;
using System;

namespace Galdetor.Service.Request
{
    public abstract class BoilerRequest
    {
        protected CommunicationManager communicationManager;
        protected object response;
        /// <summary>
        /// Set to Open by the constructor and to Closed when MainInvokeImpl finishes, whether
        /// MainInvoke succeeded or threw; the public setter also lets other code change it.
        /// </summary>
        protected RequestState requestState;
        protected UserAction userAction;

        public abstract void MainInvoke();
        public abstract void PostInvoke();

        public BoilerRequest(CommunicationManager communicationManager, UserAction userAction)
        {
            this.communicationManager = communicationManager;
            this.userAction = userAction;
            this.requestState = RequestState.Open;
        }

        /// <summary>
        /// Invokes the main request, setting the response eventually.
        /// If it fails, the exception becomes the response. Afterwards it sets a ConnectionResult if it wasn't set.
        /// </summary>
        public void MainInvokeImpl()
        {
            try
            {
                MainInvoke();
            }
            catch (Exception exception)
            {
                // Because the exception becomes the Response, callers must check Response for an
                // Exception; PropertyRequest.PostInvoke rethrows it.
                response = exception;
            }
            finally
            {
                // A subclass that already called SetConnectionResult keeps its value; otherwise
                // the current controller state is recorded here.
                if (ConnectionResult == null)
                {
                    SetConnectionResult(BoilerControllerConnection.PortName, BoilerControllerConnection.State);
                }

                requestState = RequestState.Closed;
            }
        }

        protected Connection BoilerControllerConnection
        {
            get
            {
                // Without a controller or a connection object, the current port name is still
                // reported but the state is NOT_CONNECTED; a new Connection is built on every
                // read.
                if (communicationManager.BoilerController != null && communicationManager.BoilerController.Connection != null)
                {
                    return new Connection(communicationManager.CurrentPortName, communicationManager.BoilerController.Connection.State);
                }
                else
                {
                    return new Connection(communicationManager.CurrentPortName, ConnectionState.NOT_CONNECTED);
                }
            }
        }

        protected void SetConnectionResult(string portName, ConnectionState state)
        {
            this.ConnectionResult = new Connection(portName, state);
        }

        public Connection ConnectionResult { get; private set; }

        public UserAction UserAction
        {
            get
            {
                return this.userAction;
            }
        }

        public RequestState RequestState
        {
            get { return this.requestState; }
            set { this.requestState = value; }
        }

        public object Response
        {
            get { return this.response; }
        }

        /// <summary>
        /// Throws a CommunicationException with a localized message; MainInvokeImpl turns it into
        /// the Response like any other failure.
        /// </summary>
        protected void AssertBoilerControllerIsAvailable()
        {
            if (communicationManager.BoilerController == null)
            {
                throw new CommunicationException(ApplicationExpert.Instance.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_NO_BOILER_FOUND));
            }
        }
    }
}
