using Galdetor;
using Galdetor.Communication;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Model;
using System;
using System.Collections.Generic;

namespace Galdetor.Service.Request
{
    /// <summary>
    /// In addition to the base ModelRequest's parameters, a SampleRequest also needs a ConfigurationCache for the configured sample models.
    /// </summary>
    class SampleRequest : ModelRequest
    {
        /// <summary>
        /// Kept for the life of the request; the constructor uses the parameter directly to decide
        /// which sample models exist.
        /// </summary>
        private ConfigurationCache configurationCache;
        /// <summary>
        /// Filled once in the constructor; the same DataModel instances are reused and returned as
        /// the response on every invoke.
        /// </summary>
        private List<DataModel> sampleModels = new List<DataModel>();

        public SampleRequest(CommunicationManager communicationManager, ConfigurationCache configurationCache, IBoilerIdentifier boilerIdentifier, DeviceIdentifier deviceIdentifier, bool checkBoilerIdentification, UserAction userAction)
            : base(communicationManager, boilerIdentifier, deviceIdentifier, ModelIdentifier.SAMPLE, checkBoilerIdentification, userAction)
        {
            this.configurationCache = configurationCache;

            // Without a configuration only PCU-protocol boilers get default models; any other
            // boiler ends up with an empty list and the response is an empty list.
            if (!(boilerIdentifier.HasConfiguration))
            {
                //If the boiler has no configured sample model we still want some PSU and SCU-C data for the sample model.
                if (listOfPcuProtocols.Contains(boilerIdentifier.BoilerType.ProtocolNumber))
                {
                    // The PSU entry uses the protocol-specific default device for the PSU address
                    // rather than DeviceIdentifier.PSU itself.
                    DeviceIdentifier pId = DeviceIdentifier.GetDefaultDevice(boilerIdentifier.BoilerType.ProtocolNumber, modelIdentifier, DeviceIdentifier.PSU.Address);
                    sampleModels.Add(new DataModel(modelIdentifier, pId));

                    if (boilerIdentifier.ConnectedDevices.Contains(DeviceIdentifier.SCU_C))
                    {
                        sampleModels.Add(new DataModel(modelIdentifier, DeviceIdentifier.SCU_C));
                    }
                }
            }
            else
            {
                //Only request configured sample models.
                foreach (DeviceIdentifier deviceID in boilerIdentifier.ConnectedDevices)
                {
                    // Connected devices with no sample model in the configuration are skipped, so
                    // the list may be empty.
                    if (configurationCache.CheckIfModelExistsForDevice(deviceID, modelIdentifier))
                    {
                        sampleModels.Add(new DataModel(modelIdentifier, deviceID));
                    }
                }
            }
        }

        public override void MainInvoke()
        {
            // The base may leave response null, or set it to a found boiler identifier when the
            // type does not match.
            base.MainInvoke();

            if (response == null)
            {
                // FileTime is in 100 ns ticks since 1601 (UTC), so all models of one poll share
                // the same stamp.
                long timeStamp = DateTime.Now.ToFileTime();

                //If we do not get any sample data, only set the timestamp then continue with the last data in the datamodel
                foreach (DataModel sampleModel in sampleModels)
                {
                    sampleModel.AddData(timeStamp, null);
                }

                // A null response from the base becomes the sample list, so PostInvoke callers
                // always get the models here.
                response = sampleModels;
            }
        }

        protected override object GetBoilerData()
        {
            // Taken once before the loop so every device row of this poll gets an identical
            // timestamp.
            long timeStamp = DateTime.Now.ToFileTime();
            foreach (DataModel sampleModel in sampleModels)
            {
                DataModel tempModel = communicationManager.BoilerController.GetDataModel(modelIdentifier, sampleModel.DeviceIdentifier);
                byte[] data = null;
                // A device with no data model yet still gets a row, with null data, keeping the
                // time axis aligned across devices.
                if (tempModel != null)
                {
                    // Only the first data entry of the controller model is copied into the sample
                    // history.
                    data = tempModel.GetData(0);
                }

                sampleModel.AddData(timeStamp, data);
            }

            return sampleModels;
        }
    }
}
