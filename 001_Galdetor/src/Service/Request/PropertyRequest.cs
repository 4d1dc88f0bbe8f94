/*
 * Carries one Property command to the boiler layer: discovery, connecting, closing, reading the
 * identifier, or setting the user level or connection string. MainInvoke switches on the property
 * and reads its arguments from the params array by position, so the caller must pass the types
 * each case casts to. PostInvoke either rethrows an exception stored during the invoke or passes
 * the property and Response to the listener.
 */
using Galdetor.Communication;
using Galdetor.Data;
using System;

namespace Galdetor.Service.Request
{
    /// <summary>
    /// Models a request to get/set some property value from/on the boiler. This is different from boiler data. This includes connecting to the boiler.
    /// </summary>
    public class PropertyRequest : BoilerRequest
    {
        private IPropertyListener propertyListener;
        private Property property;
        /// <summary>
        /// Positional arguments: a port or connection string at index 0 for both discovery cases
        /// and for setting the connection string, a UserLevel at 0 for the user level, and an
        /// IBoilerIdentifier at 0 with a connection string at 1 for connecting.
        /// </summary>
        private object[] parameters;

        public PropertyRequest(IPropertyListener propertyListener, CommunicationManager communicationManager, Property property, UserAction userAction, params object[] parameters) : base(communicationManager, userAction)
        {
            this.propertyListener = propertyListener;
            this.property = property;
            this.parameters = parameters;
        }

        public override void MainInvoke()
        {
            // A property without a case here does nothing, leaving Response null and the
            // ConnectionResult to the base class.
            switch (property)
            {
                case Property.FORCE_DISCOVER_BOILER:
                    // The two discovery cases differ only in the boolean passed to
                    // TestBoilerConnectionString; both record NOT_CONNECTED on the probed port, so
                    // the base class does not overwrite it.
                    this.response = communicationManager.TestBoilerConnectionString((string)parameters[0], true);
                    SetConnectionResult((string)parameters[0], ConnectionState.NOT_CONNECTED);
                    break;

                case Property.DISCOVER_BOILER:
                    this.response = communicationManager.TestBoilerConnectionString((string)parameters[0], false);
                    SetConnectionResult((string)parameters[0], ConnectionState.NOT_CONNECTED);
                    break;

                case Property.DO_CLOSE_BOILER_CONNECTION:
                    // NOT_CONNECTED is recorded explicitly before disposal instead of being left
                    // for the base class to read from the controller afterwards.
                    SetConnectionResult(this.BoilerControllerConnection.PortName, ConnectionState.NOT_CONNECTED);
                    communicationManager.DisposeBoilerController();
                    break;

                case Property.DO_GET_BOILER_IDENTIFIER:
                    this.response = GetBoilerIdentifier();
                    break;

                case Property.DO_CONNECT_TO_BOILER:
                    communicationManager.SetBoilerController((IBoilerIdentifier)parameters[0], (string)parameters[1]);
                    // State is read after SetBoilerController, so it reflects the connection of
                    // the controller just set.
                    SetConnectionResult((string)parameters[1], BoilerControllerConnection.State);
                    break;

                case Property.BOILER_USER_LEVEL:
                    SetBoilerUserLevel((UserLevel)parameters[0]);
                    break;

                case Property.BOILER_CONNECTION_STRING:
                    SetBoilerConnectionString((string)parameters[0]);
                    break;
            }
        }

        /// <summary>
        /// These helpers throw CommunicationException when no controller exists, and MainInvokeImpl
        /// stores that as the Response.
        /// </summary>
        private IBoilerIdentifier GetBoilerIdentifier()
        {
            AssertBoilerControllerIsAvailable();
            return communicationManager.BoilerController.GetBoilerIdentifier();
        }

        private void SetBoilerConnectionString(string boilerConnectionString)
        {
            AssertBoilerControllerIsAvailable();
            communicationManager.BoilerController.SetBoilerConnectionString(boilerConnectionString);
        }

        private void SetBoilerUserLevel(UserLevel userLevel)
        {
            AssertBoilerControllerIsAvailable();
            communicationManager.BoilerController.SetUserLevel(userLevel);
        }

        public override void PostInvoke()
        {
            // An exception stored by MainInvokeImpl resurfaces here, so the listener is notified
            // only when the invoke did not fail.
            if (response != null && response is Exception)
            {
                throw response as Exception;
            }

            if (propertyListener != null)
            {
                propertyListener.OnPropertyEvent(property, response);
            }
        }

        public IPropertyListener PropertyListener
        {
            get { return this.propertyListener; }
        }

        public Property Property
        {
            get { return this.property; }
        }
    }
}
