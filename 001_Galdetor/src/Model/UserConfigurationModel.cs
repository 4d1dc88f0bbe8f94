using System;
using System.Collections.Generic;
using Galdetor.Data;
using Galdetor.Configuration;

namespace Galdetor.Model
{
    /// <summary>
    /// Holds three sets of sample view settings for a user, one for each SampleViewType.
    /// </summary>
    public class UserConfigurationModel : Model
    {
        private SampleViewConfigurationItems currentSampleViewConfigurationItems = new SampleViewConfigurationItems();
        private SampleViewConfigurationItems defaultSampleViewConfigurationItems = new SampleViewConfigurationItems();
        private SampleViewConfigurationItems sampleViewConfigurationItems = new SampleViewConfigurationItems();

        public UserConfigurationModel(ModelIdentifier modelIdentifier)
            : base(modelIdentifier)
        {
        }

        /// <summary>
        /// Replaces the items of one SampleType only. The combined list is rebuilt in SampleType
        /// enum order, and the other types keep their current items.
        /// </summary>
        public void SetSampleViewConfiguration(SampleViewType sampleViewType, SampleType sampleType,
            SampleViewConfigurationItems newSampleViewConfigurationItems)
        {
            SampleViewConfigurationItems tempItems = new SampleViewConfigurationItems();
            foreach (SampleType tempSampleType in Enum.GetValues(typeof(SampleType)))
            {
                if (tempSampleType == sampleType)
                {
                    tempItems.AddRange(newSampleViewConfigurationItems);
                }
                else
                {
                    tempItems.AddRange(GetSampleViewConfigurationItems(sampleViewType, tempSampleType));
                }
            }

            SetSampleViewConfiguration(sampleViewType, tempItems);
        }

        /// <summary>
        /// DEFAULT goes to sampleViewConfigurationItems and SAVED goes to
        /// defaultSampleViewConfigurationItems. The getter below uses the same mapping. Any other
        /// view type is ignored.
        /// </summary>
        public void SetSampleViewConfiguration(SampleViewType sampleViewType,
            SampleViewConfigurationItems newSampleViewConfigurationItems)
        {
            if (sampleViewType == SampleViewType.DEFAULT)
            {
                this.sampleViewConfigurationItems = newSampleViewConfigurationItems;
            }
            else if (sampleViewType == SampleViewType.CURRENT)
            {
                currentSampleViewConfigurationItems = newSampleViewConfigurationItems;
            }
            else if (sampleViewType == SampleViewType.SAVED)
            {
                defaultSampleViewConfigurationItems = newSampleViewConfigurationItems;
            }
        }

        /// <summary>
        /// Returns a new filtered list, never null. Changing that list does not change the stored
        /// settings.
        /// </summary>
        public SampleViewConfigurationItems GetSampleViewConfigurationItems(SampleViewType sampleViewType, SampleType sampleType)
        {
            SampleViewConfigurationItems sampleViewConfigurationItemToReturn = new SampleViewConfigurationItems();
            SampleViewConfigurationItems sampleViewConfigurationItems =
                GetSampleViewConfigurationItems(sampleViewType);

            if (sampleViewConfigurationItems != null)
            {
                foreach (SampleViewConfigurationItem sampleViewConfigurationItem in sampleViewConfigurationItems)
                {
                    if (sampleViewConfigurationItem.SampleType == sampleType)
                    {
                        sampleViewConfigurationItemToReturn.Add(sampleViewConfigurationItem);
                    }
                }
            }

            return sampleViewConfigurationItemToReturn;
        }

        /// <summary>
        /// SAVED and CURRENT have their own cases. DEFAULT and any other value fall through to
        /// sampleViewConfigurationItems.
        /// </summary>
        public SampleViewConfigurationItems GetSampleViewConfigurationItems(SampleViewType sampleViewType)
        {
            switch (sampleViewType)
            {
                case SampleViewType.SAVED:
                    return defaultSampleViewConfigurationItems;
                case SampleViewType.CURRENT:
                    return currentSampleViewConfigurationItems;
            }

            return sampleViewConfigurationItems;
        }
    }
}
