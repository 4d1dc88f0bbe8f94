using Galdetor;
using Galdetor.Communication;
using Galdetor.Data;
using Galdetor.Model;
using System;

namespace Galdetor.Service.Request
{
    /// <summary>
    /// Writes a data model, then reads the same model back so the response reflects what the boiler
    /// holds.
    /// </summary>
    public class SetModelRequest : ModelRequest
    {
        private DataModel dataModel;

        /// <summary>
        /// Identification is always checked inside MainInvoke itself, so false goes to the base.
        /// </summary>
        public SetModelRequest(CommunicationManager communicationManager, IBoilerIdentifier boilerIdentifier, DataModel dataModel) :
            base(communicationManager, boilerIdentifier, dataModel.DeviceIdentifier, dataModel.ModelIdentifier, false, UserAction.SET_DATA)
        {
            this.dataModel = dataModel;
        }

        public override void MainInvoke()
        {
            AssertBoilerControllerIsAvailable();

            // The identifier is queried on every write; a null result fails the type check and
            // becomes the response.
            IBoilerIdentifier foundBoilerIdentifier = communicationManager.BoilerController.GetBoilerIdentifier();
            if ((boilerIdentifier != null) && (boilerIdentifier.EqualsType(foundBoilerIdentifier)))
            {
                //This is ok because, we know DataModel can be casted safely (see check boilerType). 
                communicationManager.BoilerController.SetDataModel(dataModel);

                //In the context of Ralvinia N-Line devices (Protocol 8) the IBoilerIdentifier.Equals Method takes the languageVersion 
                //into account. So a different languageVersion is considered a different boilerIdentifier, thus when the language is
                //updated the identifier should be updated aswell otherwise the requests triggered afterwards will unnecessarily request the 
                //BoilerIdentifier (again) thereby possibly overruling the previously updated language entry in the config.
                if (!(boilerIdentifier.Equals(foundBoilerIdentifier)))
                {
                    boilerIdentifier = foundBoilerIdentifier;
                }
                // The read-back after the write returns the value the boiler actually holds, not
                // the value that was sent.
                response = communicationManager.BoilerController.GetDataModel(dataModel.ModelIdentifier, dataModel.DeviceIdentifier);
            }
            else
            {
                // On a type mismatch nothing is written, and the found identifier is returned in
                // place of data.
                response = foundBoilerIdentifier;
            }
        }

        public override void PostInvoke()
        {
            //empty
        }
    }
}
