using System.Collections.Generic;
using Galdetor.Data;
using Galdetor.Gui.Component;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// Starts the auto-detection of the sensors and devices of the boiler: shows what the boiler
    /// reported and sends the auto-detection model to the boiler, which takes the write as the
    /// command to start.
    /// </summary>
    public class AutoDetectView : RowControlsView
    {
        private IModelCache modelCache;

        public AutoDetectView(GuiControl guiControl, LanguageDictionary languageDictionary, IModelCache modelCache)
            : base(guiControl, languageDictionary, ModelIdentifier.AUTO_DETECT,
                languageDictionary.GetText(DICTIONARY_TAG.TEXT_AUTODETECT_MENU), "Start")
        {
            this.modelCache = modelCache;
            this.Header = languageDictionary.GetText(DICTIONARY_TAG.TEXT_AUTODETECT_MENU);
        }

        /// <summary>
        /// Shows the values of the auto-detection model now in the cache.
        /// </summary>
        public override void SetControls(IModelCache modelCache, DeviceIdentifier currentDevice)
        {
            IModelCache cache = modelCache ?? this.modelCache;
            List<DataComponentControl> rowControls = new List<DataComponentControl>();
            IDataCollectionModel dataCollectionModel = cache.GetDataCollectionModel(ModelIdentifier.AUTO_DETECT, currentDevice);
            if (dataCollectionModel != null)
            {
                for (int i = 0; i < dataCollectionModel.ItemCount; i++)
                {
                    DataCollectionItem item = dataCollectionModel.GetDataCollectionItem(i);
                    rowControls.Add(new DataComponentControl(cache, item, (int)item.RowId, false, false, languageDictionary));
                }
            }
            SetRowControls(rowControls);
            // The boiler starts the detection on the write of the model it gave, so the button
            // needs that model in the cache, whether or not the configuration shows values of it.
            ApplicationModel applicationModel = (ApplicationModel)cache.GetModel(ModelIdentifier.APPLICATION);
            sendButton.Enabled = cache.GetDataModel(ModelIdentifier.AUTO_DETECT, applicationModel.CurrentDevice) != null;
            base.SetControls(cache, currentDevice);
        }
    }
}
