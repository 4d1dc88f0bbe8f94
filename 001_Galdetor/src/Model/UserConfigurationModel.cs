/*
 * Keeps three collections of sample view configuration items, one each for the saved, current and
 * default views, and each collection holds items for every sample type. Callers read a view's
 * items by sample type. The three-argument setter replaces one sample type's items in a view: it
 * rebuilds that view's whole collection through the per-type getter and hands the result to the
 * two-argument setter.
 */
using System;
using System.Collections.Generic;
using Galdetor.Data;
using Galdetor.Configuration;

namespace Galdetor.Model
{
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
        /// Walks every SampleType value in enum order, taking the new items for the chosen type and
        /// the view's existing items for each other type, so the rebuilt collection is grouped by
        /// sample type. Existing items whose SampleType is not a defined enum value are not carried
        /// over.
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

            // Replaces the stored collection object, so a collection obtained earlier from the
            // two-argument getter no longer reflects the view.
            SetSampleViewConfiguration(sampleViewType, tempItems);
        }

        /// <summary>
        /// SAMPLEVIEW goes to sampleViewConfigurationItems and DEFAULT_SAMPLEVIEW goes to
        /// defaultSampleViewConfigurationItems. The getter below uses the same mapping. Any other
        /// view type is ignored.
        /// </summary>
        public void SetSampleViewConfiguration(SampleViewType sampleViewType,
            SampleViewConfigurationItems newSampleViewConfigurationItems)
        {
            if (sampleViewType == SampleViewType.SAMPLEVIEW)
            {
                this.sampleViewConfigurationItems = newSampleViewConfigurationItems;
            }
            else if (sampleViewType == SampleViewType.CURRENT_SAMPLEVIEW)
            {
                // CURRENT_SAMPLEVIEW is also stored in its own field, the same one the getter
                // returns for that view.
                currentSampleViewConfigurationItems = newSampleViewConfigurationItems;
            }
            else if (sampleViewType == SampleViewType.DEFAULT_SAMPLEVIEW)
            {
                defaultSampleViewConfigurationItems = newSampleViewConfigurationItems;
            }
        }

        /// <summary>
        /// Returns a new collection holding the matching items, so adding or removing entries in it
        /// leaves the model unchanged. The null check covers a view that was set to null, which
        /// then yields an empty result.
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
        /// DEFAULT_SAMPLEVIEW and CURRENT_SAMPLEVIEW have their own cases. SAMPLEVIEW and any other value fall through to
        /// sampleViewConfigurationItems.
        /// </summary>
        public SampleViewConfigurationItems GetSampleViewConfigurationItems(SampleViewType sampleViewType)
        {
            // Returns the stored collection object itself, not a copy, so changes made through it
            // alter the model directly.
            switch (sampleViewType)
            {
                case SampleViewType.DEFAULT_SAMPLEVIEW:
                    return defaultSampleViewConfigurationItems;
                case SampleViewType.CURRENT_SAMPLEVIEW:
                    return currentSampleViewConfigurationItems;
            }

            return sampleViewConfigurationItems;
        }
    }
}
