/*
 * Groups what a printout needs as settable properties: the application model, boiler identifier,
 * identification and data collection models, and a message model. IsValid checks that the three
 * required parts are set. Equals treats two prints as the same when they describe the same boiler
 * and the same kind of data.
 */
using System;
using Galdetor.Data;

namespace Galdetor.Model
{
    public class DataPrint
    {
        private IBoilerIdentifier boilerIdentifier;
        private ApplicationModel applicationModel;
        private IDataCollectionModel dataCollectionModel;
        private IDataCollectionModel identificationCollectionModel;
        private MessageModel messageModel;

        public ApplicationModel ApplicationModel
        {
            get { return applicationModel; }
            set { applicationModel = value; }
        }
        public IBoilerIdentifier BoilerIdentifier
        {
            get { return boilerIdentifier; }
            set { boilerIdentifier = value; }
        }
        public IDataCollectionModel IdentificationCollectionModel
        {
            get { return identificationCollectionModel; }
            set { identificationCollectionModel = value; }
        }
        public IDataCollectionModel DataCollectionModel
        {
            get { return dataCollectionModel; }
            set { dataCollectionModel = value; }
        }
        public MessageModel MessageModel
        {
            get { return messageModel; }
            set { messageModel = value; }
        }
        public DataPrint()
        {
        }

        /// <summary>
        /// Requires the exact same runtime type, then accepts the same instance, then compares only
        /// the boiler identifier and the data collection model's ModelIdentifier. The
        /// identification, message and application models play no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
               return false;
            }
            
            if (base.Equals(obj))
            {
               return true;
            }

            DataPrint dataPrint = obj as DataPrint;

            // Prints whose boiler identifier or data collection models are not set are not equal.
            if (dataPrint != null && boilerIdentifier != null && boilerIdentifier.Equals(dataPrint.boilerIdentifier) &&
                  this.DataCollectionModel != null && dataPrint.DataCollectionModel != null &&
                  this.DataCollectionModel.ModelIdentifier.Equals(dataPrint.DataCollectionModel.ModelIdentifier))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A print is valid even when the identification collection and message models are null.
        /// </summary>
        public bool IsValid()
        {
            return this.applicationModel != null && this.boilerIdentifier != null &&
                   this.dataCollectionModel != null;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
