/*
 * Fetches one data model for one device from the boiler. First it makes sure a controller exists
 * and, when asked, that the connected boiler still matches the expected identifier. When no
 * controller is set, MainInvoke creates one from the saved application connection string, which
 * also forces the identification check. If the found boiler has the same type, its identifier is
 * adopted and data is read through the overridable GetBoilerData. Otherwise the Response is the
 * found identifier, possibly null, instead of data.
 */
using Galdetor.Communication;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;
using System;
using System.Collections.Generic;

namespace Galdetor.Service.Request
{
    /// <summary>
    /// Models a request to get boiler data for a specific model and device.
    /// </summary>
    public class ModelRequest : BoilerRequest
    {
        protected IBoilerIdentifier boilerIdentifier;
        protected DeviceIdentifier deviceIdentifier;
        protected ModelIdentifier modelIdentifier;
        protected bool checkBoilerIdentification;

        public IBoilerIdentifier BoilerIdentifier
        {
            get { return this.boilerIdentifier; }
        }

        public DeviceIdentifier DeviceIdentifier
        {
            get { return this.deviceIdentifier; }
        }

        public ModelIdentifier ModelIdentifier
        {
            get { return this.modelIdentifier; }
        }

        /// <summary>
        /// SampleRequest checks a boiler's protocol number against this list to decide whether a
        /// boiler without configuration still gets default PSU and SCU-C sample models; only
        /// membership matters.
        /// </summary>
        protected List<int> listOfPcuProtocols = new List<int>()
        {
            2,
            3,
            1,
        };

        public ModelRequest(CommunicationManager communicationManager, IBoilerIdentifier boilerIdentifier, DeviceIdentifier deviceIdentifier, ModelIdentifier modelIdentifier, bool checkBoilerIdentification, UserAction userAction)
            : base(communicationManager, userAction)
        {
            this.boilerIdentifier = boilerIdentifier;
            this.deviceIdentifier = deviceIdentifier;
            this.modelIdentifier = modelIdentifier;
            this.checkBoilerIdentification = checkBoilerIdentification;
        }

        public override void MainInvoke()
        {
            IBoilerIdentifier foundBoilerIdentifier = null;

            //If the boilercontroller is not set, we can still try to connect if we have our laptopserial port in the configuration settings
            if (communicationManager.BoilerController == null)
            {
                // The cast relies on the APPLICATION entry of the model cache being an
                // ApplicationModel.
                ApplicationModel applicationModel = (ApplicationModel)ApplicationExpert.Instance.ModelCache.GetModel(ModelIdentifier.APPLICATION);
                foundBoilerIdentifier = communicationManager.TestBoilerConnectionString(applicationModel.BoilerConnectionString, false);
                communicationManager.SetBoilerController(foundBoilerIdentifier, applicationModel.BoilerConnectionString);
                // A controller created just now has not been identified, so the check below runs
                // even if the caller passed false.
                checkBoilerIdentification = true;
            }

            AssertBoilerControllerIsAvailable();

            //If the boilercontroller is available but not yet checked for connectivity, this should be done first.
            if (checkBoilerIdentification)
            {
                // Up to three sources are tried in order: the identifier found when testing the
                // saved connection string, the controller's own answer, then a search from the
                // current port; each later step runs only when the earlier ones gave null.
                if (foundBoilerIdentifier == null) // no saved connection string
                {
                    foundBoilerIdentifier = communicationManager.BoilerController.GetBoilerIdentifier();
                }
                if (foundBoilerIdentifier == null) // no answer from boiler
                {
                    foundBoilerIdentifier = communicationManager.TestBoilerConnectionString(communicationManager.CurrentPortName, false); // search for boiler via serialports
                }
                // EqualsType is a looser match than Equals: a boiler of the same type with a
                // different identifier still passes, and the found identifier replaces the stored
                // one so the BoilerIdentifier property reflects it.
                if ((boilerIdentifier != null) && (boilerIdentifier.EqualsType(foundBoilerIdentifier)))
                {
                    if (!(boilerIdentifier.Equals(foundBoilerIdentifier)))
                    {
                        this.boilerIdentifier = foundBoilerIdentifier;
                    }
                    response = GetBoilerData();
                }
                else // no compatible boiler found
                {
                    // Callers can tell this case apart because Response holds an IBoilerIdentifier
                    // or null instead of boiler data; a null expected identifier always ends here.
                    response = foundBoilerIdentifier; 
                }
            }
            else
                response = GetBoilerData();
        }

        /// <summary>
        /// Virtual so SampleRequest can read one model per configured device instead of a single
        /// model.
        /// </summary>
        protected virtual object GetBoilerData()
        {
            return communicationManager.BoilerController.GetDataModel(modelIdentifier, deviceIdentifier);
        }

        public override void PostInvoke()
        {
            //empty
        }

        /// <summary>
        /// BoilerRequest does not override Equals, so base.Equals is reference equality; otherwise
        /// two requests with the same model, device and user action are equal even when their
        /// boiler identifiers differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                return true;
            }

            if (obj is ModelRequest)
            {
                ModelRequest typedObj = obj as ModelRequest;

                if (this.modelIdentifier.Equals(typedObj.modelIdentifier) && typedObj.deviceIdentifier.Equals(this.deviceIdentifier))
                {
                    return typedObj.UserAction.Equals(this.UserAction);                    
                }               
                
                return false;
            }
            
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
