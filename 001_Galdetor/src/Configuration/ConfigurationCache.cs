/*
 * Builds and keeps, for one boiler, the configuration models, the property dictionaries and the
 * user sample-view model of each device. LoadConfigurations first clears all three stores. It then
 * takes each connected device, or the default device if none is connected, and picks a source for
 * it: raw configuration text first, then the named boiler file, then a device file. The factory
 * turns that source into one model per model identifier, and the file's properties are stored
 * under the device. The identification device's properties also fill in the boiler identifier's
 * name, version, user-level version and EEPROM size. The sample-view model is built last because
 * it reads the SAMPLE models already cached, and setRawConfiguration only affects loads made after
 * it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Galdetor.Data;
using Galdetor.Data.Functions;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.OBDTranslate;
using Galdetor.Xml.Elements;

namespace Galdetor.Configuration
{
    /// <summary>
    /// Cache class for configuration models.
    /// This class uses the configuration factory to create configurationmodels based in configuration files
    /// </summary>
    public class ConfigurationCache
    {
        /// <summary>
        /// Filled by LoadConfigurations with every non-null model the factory returns. The getters
        /// below search it in order and return the first match.
        /// </summary>
        private List<ConfigurationModel> configurationModels = new List<ConfigurationModel>();
        private List<UserConfigurationModel> userConfigurationModels = new List<UserConfigurationModel>();
        /// <summary>
        /// Properties of each configuration file, keyed by device. Entries are added with Add, so a
        /// device that appears twice in one load throws, and the catch in LoadConfigurations wraps
        /// that in ConfigurationException.
        /// </summary>
        private Dictionary<DeviceIdentifier, Dictionary<string, string>> configurationPropertyModels = new Dictionary<DeviceIdentifier, Dictionary<string, string>>();
        private IFileManager fileManager;
        private ConfigurationFactory configurationFactory;
        private LanguageDictionary languageDictionary;
        private RawConfigurations rawConfigurations;
        /// <summary>
        /// Protocol numbers for which no user configuration file is read or saved. ProtocolNumber
        /// is cast to byte before it is looked up here.
        /// </summary>
        private List<byte> noUserConfigList = new List<byte>() { 6, 4 }; 
       
        /// <summary>
        /// The factory gets the same language dictionary, and the raw configurations start as a new
        /// instance that setRawConfiguration can replace.
        /// </summary>
        public ConfigurationCache(IFileManager fileManager, LanguageDictionary languageDictionary)
        {
            this.fileManager = fileManager;
            this.languageDictionary = languageDictionary;
            this.configurationFactory = new ConfigurationFactory(languageDictionary);
            this.rawConfigurations = new RawConfigurations();
        }

        /// <summary>
        /// Returns true only if a model with both identifiers exists and holds at least one item. A
        /// cached model with Count 0 is treated as absent.
        /// </summary>
        public bool CheckIfModelExistsForDevice(DeviceIdentifier device, ModelIdentifier model)
        {
            foreach (ConfigurationModel configurationModel in configurationModels)
            {
                if (configurationModel.DeviceIdentifier.Equals(device)
                    && configurationModel.ModelIdentifier.Equals(model)
                    && 0 < configurationModel.Count)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the configuration models from the configuration files.
        /// </summary>
        /// <param name="_boilerIdentifier">The boiler identifier</param>
        public void LoadConfigurations(IBoilerIdentifier _boilerIdentifier)
        {
            BoilerIdentifier boilerIdentifier = _boilerIdentifier as BoilerIdentifier;
            // Models are created and cached in this order for each device, so
            // GetConfigurationModels returns them grouped by device in this order.
            ModelIdentifier[] identifiers = new ModelIdentifier[] { ModelIdentifier.COUNTER, ModelIdentifier.ERROR, ModelIdentifier.FAILURE, ModelIdentifier.PARAMETER, ModelIdentifier.SAMPLE, ModelIdentifier.BOILER_STATE, ModelIdentifier.AUTO_DETECT, ModelIdentifier.DF_DU, ModelIdentifier.BOILER_CONFIG_NR, ModelIdentifier.SERVICE_CODE, ModelIdentifier.IDENTIFICATION };

            try
            {
                // The caches are cleared before any file is read, so an exception part way through
                // leaves only what was added before it failed.
                this.configurationModels.Clear();
                this.userConfigurationModels.Clear();
                this.configurationPropertyModels.Clear();

                // This device's file supplies the boiler's identity, and only this device marks
                // the boiler as unknown when it has no file.
                DeviceIdentifier defaultDevice = boilerIdentifier.GetDefaultDevice(ModelIdentifier.IDENTIFICATION);
                if (boilerIdentifier.ConnectedDevices.Count == 0)
                {
                    /*No connected device, use the default device*/
                    BoilerConfigurationFile configurationFile = null;
                    // Raw configuration text is looked up by the device's string form, and
                    // non-empty text is used before any file on disk.
                    string rawConfig = this.rawConfigurations.GetConfiguration(defaultDevice.ToString());
                    if (rawConfig.Length != 0)
                    {
                        // The raw text is parsed together with the application version kept in the
                        // raw configurations.
                        configurationFile = this.fileManager.LoadBoilerConfigurationFileFromString(rawConfig, rawConfigurations.ApplicationVersion);
                    }
                    else if (!string.IsNullOrEmpty(boilerIdentifier.GetBoilerConfigurationFileName()))
                    {
                        // The boiler file name is stored without an extension, so ".xml" is
                        // appended here.
                        configurationFile = this.fileManager.LoadBoilerConfigurationFile(boilerIdentifier.GetBoilerConfigurationFileName() + ".xml");
                    }

                    //create models for every identifier if the config file is not null
                    if (configurationFile != null)
                    {
                        // Properties are stored before the models are built because the
                        // identification step below reads them from this dictionary.
                        this.configurationPropertyModels.Add(defaultDevice, this.CreateProperties(configurationFile));

                        foreach (ModelIdentifier modelIdentifier in identifiers)
                        {
                            if ((DeviceIdentifier)null != defaultDevice)
                            {
                                // The factory may return null for an identifier the file does not
                                // cover, and then nothing is cached for it.
                                ConfigurationModel model = this.configurationFactory.CreateConfigurationModel(configurationFile, modelIdentifier, defaultDevice);
                                if (null != model)
                                {
                                    this.configurationModels.Add(model);
                                }

                                //add the identification model for later use
                                if (ModelIdentifier.IDENTIFICATION == modelIdentifier && defaultDevice.Equals(defaultDevice))
                                {
                                    this.SetIdentificationInformation(boilerIdentifier, defaultDevice, this.configurationPropertyModels[defaultDevice]);
                                    // If the factory returned null for IDENTIFICATION, the
                                    // boiler's identification configuration is set to null.
                                    boilerIdentifier.IdentificationConfiguration = model;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Each connected device is resolved on its own. A device with no configuration
                    // source adds no models and no properties, and the loop goes on.
                    foreach (DeviceIdentifier device in boilerIdentifier.ConnectedDevices)
                    {
                        BoilerConfigurationFile configurationFile = null;
                        string rawConfig = this.rawConfigurations.GetConfiguration(device.ToString());

                        if (rawConfig.Length != 0)
                        {
                            configurationFile = this.fileManager.LoadBoilerConfigurationFileFromString(rawConfig, rawConfigurations.ApplicationVersion);
                        }
                        else
                        {
                            // The named boiler file is tried only for the default device. Other
                            // devices, and the default device when that file is missing, fall back
                            // to a device file found by its name prefix.
                            if (device.Equals(defaultDevice) && !string.IsNullOrEmpty(boilerIdentifier.GetBoilerConfigurationFileName()))
                            {
                                configurationFile = this.fileManager.LoadBoilerConfigurationFile(boilerIdentifier.GetBoilerConfigurationFileName() + ".xml");
                            }
                            if (configurationFile == null)
                            {
                                string filePrefix = boilerIdentifier.CreateConfigurationNamePrefix(device);
                                configurationFile = this.fileManager.LoadDeviceConfigurationFile(filePrefix);
                            }
                            if (device.Equals(defaultDevice) && configurationFile == null)
                            {
                                // Only the default device's missing file renames the boiler to the
                                // unknown-boiler text. Other devices are skipped without a trace.
                                boilerIdentifier.BoilerType.Name = languageDictionary.GetText(DICTIONARY_TAG.TEXT_UNKNOWN_BOILER);
                            }
                        }
                        if (configurationFile != null)
                        {

                            if (boilerIdentifier.BoilerType.ProtocolNumber == 6)
                            {
                                OBDTranslater obdTranslater = new OBDTranslater(Framework.ApplicationExpert.Instance.LanguageName);
                                // For protocol 6 the file is translated in place before properties
                                // and models are read, so both reflect the translated content.
                                obdTranslater.TranslateConfigurationFile(configurationFile);        //Overwrites Configuration from the file
                            }

                            this.configurationPropertyModels.Add(device, this.CreateProperties(configurationFile));

                            foreach (ModelIdentifier modelIdentifier in identifiers)
                            {
                                ConfigurationModel model = this.configurationFactory.CreateConfigurationModel(configurationFile, modelIdentifier, device);
                                if (null != model)
                                {
                                    this.configurationModels.Add(model);
                                }

                                //add the identification model for later use
                                if (ModelIdentifier.IDENTIFICATION == modelIdentifier && device.Equals(defaultDevice))
                                {
                                    // The identification hook runs only for the default device, so
                                    // properties of other devices never change the boiler
                                    // identifier.
                                    this.SetIdentificationInformation(boilerIdentifier, device, this.configurationPropertyModels[device]);
                                    boilerIdentifier.IdentificationConfiguration = model;
                                }
                            }
                        }
                    }
                }
                //Protocols 6 and 4 do not handle the settings in the UserLevel file, as the conf is unknown only SAMPLES is used
                if (noUserConfigList.Contains((byte)boilerIdentifier.BoilerType.ProtocolNumber))
                {
                    // These protocols get a user model built from an empty user file, so all three
                    // views come from the cached SAMPLE models.
                    this.userConfigurationModels.Add(this.CreateUserConfigurationModel(ModelIdentifier.SAMPLEVIEW, new UserConfigurationFile()));
                }
                else
                {
                    // The file name gets the same SCU_C suffix that
                    // SetUserConfigurationModel adds when saving.
                    string userConfigFileName = boilerIdentifier.GetBoilerConfigurationFileName();
                    // Same naming as SetUserConfigurationModel: a boiler file name "Boiler" with
                    // an SCU_C prefix "Pfx" becomes "Boiler_Pfx.xml".
                    if (boilerIdentifier.ConnectedDevices.Contains(DeviceIdentifier.SCU_C))
                        userConfigFileName = string.Format("{0}_{1}", userConfigFileName, boilerIdentifier.CreateConfigurationNamePrefix(DeviceIdentifier.SCU_C));
                    UserConfigurationFile userConfigFile = this.fileManager.LoadUserConfigurationFile(userConfigFileName + ".xml", boilerIdentifier);
                    // This runs after every device has been loaded, because
                    // CreateUserConfigurationModel reads the cached SAMPLE models.
                    this.userConfigurationModels.Add(this.CreateUserConfigurationModel(ModelIdentifier.SAMPLEVIEW, userConfigFile));
                }
            }
            catch (Exception ex)
            {
                // Any failure during loading, whether from files, the factory or the translator,
                // reaches the caller as ConfigurationException.
                throw new ConfigurationException(ex);
            }
        }

        /// <summary>
        /// Replaces the configuration of this boiler to the default configuration file for the boiler type.
        /// </summary>
        /// <param name="_boilerIdentifier">The boiler identifier.</param>
        public void UpdateBoilerIdentification(IBoilerIdentifier _boilerIdentifier)
        {
            BoilerIdentifier boilerIdentifier = _boilerIdentifier as BoilerIdentifier;
            // Acts only when the boiler has no configuration. It changes only the boiler
            // identifier, not the cached models or properties.
            if (null != boilerIdentifier && !boilerIdentifier.HasConfiguration) //replaces the current configuration with a default PCU configuration
            {
                DeviceIdentifier defaultDevice = boilerIdentifier.GetDefaultDevice(ModelIdentifier.IDENTIFICATION);
                BoilerConfigurationFile configurationFile = null;

                string fileName = boilerIdentifier.GetBoilerConfigurationFileName();
                // Without a boiler file name, the default device's name prefix is used as the file
                // name.
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = boilerIdentifier.CreateConfigurationNamePrefix(defaultDevice);
                }

                configurationFile = this.fileManager.LoadBoilerConfigurationFile(fileName + ".xml");
                if (null != configurationFile)
                {
                    // These properties are used once and not stored, so GetConfigurationProperty
                    // cannot see them afterwards.
                    this.SetIdentificationInformation(boilerIdentifier, defaultDevice, this.CreateProperties(configurationFile));
                    ConfigurationModel identificationConfigurationModel = this.configurationFactory.CreateConfigurationModel(configurationFile, ModelIdentifier.IDENTIFICATION, defaultDevice);
                    boilerIdentifier.IdentificationConfiguration = identificationConfigurationModel;
                }
                else
                {
                    boilerIdentifier.BoilerType.Name = languageDictionary.GetText(DICTIONARY_TAG.TEXT_UNKNOWN_BOILER);
                }
            }
        }

        /// <summary>
        /// Gets the configurationModel for the given model identifier and device identifier
        /// </summary>
        /// <param name="modelIdentifier">the identifier or modeltype</param>
        /// <param name="deviceIdentifier">the identifier of the device</param>
        /// <returns>the configurationModel</returns>
        public ConfigurationModel GetConfigurationModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
        {
            // Linear search that returns the first model matching both identifiers, or null when
            // nothing has been loaded for them.
            foreach (ConfigurationModel model in this.configurationModels)
            {
                if (model.ModelIdentifier.Equals(modelIdentifier) && model.DeviceIdentifier.Equals(deviceIdentifier))
                {
                    return model;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all configurationModels for the given model identifier and all device identifiers
        /// </summary>
        /// <param name="modelIdentifier">the identifier or modeltype</param>
        /// <returns>a list with all configurationmodels</returns>
        public ConfigurationModel[] GetConfigurationModels(ModelIdentifier modelIdentifier)
        {
            List<ConfigurationModel> models = new List<ConfigurationModel>();

            foreach (ConfigurationModel model in this.configurationModels)
            {
                if (model.ModelIdentifier.Equals(modelIdentifier))
                {
                    models.Add(model);
                }
            }
            // An empty array, not null, is returned when no model matches.
            return models.ToArray();
        }

        /// <summary>
        /// LoadConfigurations only ever adds a SAMPLEVIEW model, so any other identifier gets null.
        /// </summary>
        public UserConfigurationModel GetUserConfigurationModel(ModelIdentifier modelIdentifier)
        {
            foreach (UserConfigurationModel model in this.userConfigurationModels)
            {
                if (model.ModelIdentifier.Equals(modelIdentifier))
                {
                    return model;
                }
            }
            return null;
        }

        public string GetConfigurationProperty(DeviceIdentifier deviceIdentifier, string propertyName)
        {
            //Use PSUIndentification for PCU Identification
            if (DeviceIdentifier.PCU == deviceIdentifier)
                deviceIdentifier = DeviceIdentifier.PSU;

            // Returns null, without an exception, when the device has no properties or the name is
            // not present. Names are compared case-sensitively because the dictionaries use the
            // default string comparer.
            if (this.configurationPropertyModels.ContainsKey(deviceIdentifier) && this.configurationPropertyModels[deviceIdentifier].ContainsKey(propertyName))
                return this.configurationPropertyModels[deviceIdentifier][propertyName];

            return null;
        }
        /// <summary>
        /// returns all configProperties for the devices.
        /// use the deviceidentifier as key GetConfigurationPRoperty(deviceID,'protocolnr"
        /// </summary>
        /// <returns></returns>
        public List<Dictionary<string, string>> GetCongurationProperties()
        {
            // The cached dictionaries are added by reference, so a caller who edits them changes
            // the cache. The device keys are not part of the result.
            List<Dictionary<string, string>> rr = new List<Dictionary<string, string>>();
            foreach(DeviceIdentifier dd in configurationPropertyModels.Keys)
            {
                rr.Add(configurationPropertyModels[dd]);
            }
            return rr;
        }

        public void SetUserConfigurationModel(UserConfigurationModel newUserConfigurationModel, IBoilerIdentifier boilerIdentifier)
        {
            //Protocols 6 and 4 do not handle the settings in the UserLevel file
            if (noUserConfigList.Contains((byte)boilerIdentifier.BoilerType.ProtocolNumber))
                return;
            
            // The file name is built as in LoadConfigurations, so the file saved here is the one
            // read on the next load.
            string userConfigFileName = boilerIdentifier.GetBoilerConfigurationFileName();
            if (boilerIdentifier.ConnectedDevices.Contains(DeviceIdentifier.SCU_C))
            {
               string filePrefix = boilerIdentifier.CreateConfigurationNamePrefix(DeviceIdentifier.SCU_C);
               userConfigFileName = string.Format("{0}_{1}", userConfigFileName, filePrefix);
            }
            userConfigFileName += ".xml";
            // The stored user file is loaded, and only its version and its current and default
            // views are replaced before it is saved under the same name.
            UserConfigurationFile userConfigurationFile = this.fileManager.LoadUserConfigurationFile(userConfigFileName, boilerIdentifier);
            userConfigurationFile.DeviceConfigurationVersion = boilerIdentifier.ConfigurationVersion;
            // The SAMPLEVIEW list itself is not saved, because it is rebuilt from the SAMPLE
            // models on every load.
            userConfigurationFile.CurrentSampleView = newUserConfigurationModel.GetSampleViewConfigurationItems(SampleViewType.CURRENT_SAMPLEVIEW);
            userConfigurationFile.DefaultSampleView = newUserConfigurationModel.GetSampleViewConfigurationItems(SampleViewType.DEFAULT_SAMPLEVIEW);

            this.fileManager.SaveUserConfigurationFile(userConfigurationFile, userConfigFileName);
        }
        public void setRawConfiguration(RawConfigurations rawConfigurations)
        {
            // Only the reference is replaced and nothing is reloaded. LoadConfigurations must be
            // called again for the new raw texts to take effect.
            this.rawConfigurations = rawConfigurations;
        }

        //  Private methods
        private UserConfigurationModel CreateUserConfigurationModel(ModelIdentifier modelIdentifier, UserConfigurationFile userConfigurationFile)
        {
            // For any identifier other than SAMPLEVIEW the model is returned empty.
            UserConfigurationModel model = new UserConfigurationModel(modelIdentifier);

            if (modelIdentifier.Equals(ModelIdentifier.SAMPLEVIEW))
            {
                //Create the sampleview configuration in the order of the sampleitems
                List<ConfigurationItem> visibleItems = new List<ConfigurationItem>();
                // SAMPLE items of all devices are joined in cache order, so the sample view lists
                // them in the same order.
                foreach (ConfigurationModel sampleModel in this.GetConfigurationModels(ModelIdentifier.SAMPLE))
                {
                    visibleItems.AddRange(sampleModel.ConfigurationItems);
                }
                SampleViewConfigurationItems sampleViewConfig = this.configurationFactory.CreateSampleViewConfigurationItems(visibleItems);
                // Cloned so later edits to the SAMPLEVIEW list do not change the list the factory
                // returned.
                sampleViewConfig = (SampleViewConfigurationItems)sampleViewConfig.Clone();
                model.SetSampleViewConfiguration(SampleViewType.SAMPLEVIEW, sampleViewConfig);

                //Create the default sampleview configuration
                sampleViewConfig = userConfigurationFile.DefaultSampleView;
                // A saved default view is used as it is. Otherwise the default is derived from the
                // settings list.
                if (null == sampleViewConfig)
                {
                    // With no saved default view, the default is built from a clone of the
                    // settings list, so changing visibility does not affect SAMPLEVIEW.
                    sampleViewConfig = (SampleViewConfigurationItems)model.GetSampleViewConfigurationItems(SampleViewType.SAMPLEVIEW).Clone();
                    // For each sample type, the first N items of that type are made visible, where
                    // N comes from GetMaxVisibleItems. For example, with 15 TEMPERATURE items and
                    // a limit of 11, the first 11 become visible and the last 4 keep the Visible
                    // value they were cloned with.
                    foreach (SampleType sampleType in Enum.GetValues(typeof(SampleType)))
                    {
                        int maxPosition = SampleViewConfigurationItems.GetMaxVisibleItems(sampleType);
                        int visibleCount = 0;
                        foreach (SampleViewConfigurationItem item in sampleViewConfig)
                        {
                            // Checked before the item's type so the scan stops as soon as the
                            // limit is reached. Items are only ever set visible here, never
                            // hidden.
                            if (visibleCount >= maxPosition) break;
                            if (item.SampleType == sampleType)
                            {
                                item.Visible = true;
                                visibleCount++;
                            }
                        }
                    }
                }
                model.SetSampleViewConfiguration(SampleViewType.DEFAULT_SAMPLEVIEW, sampleViewConfig);

                //Create the sampleview configuration
                sampleViewConfig = userConfigurationFile.CurrentSampleView;
                // Without a saved current view, a clone of the default is used, so edits to the
                // current view do not change the default.
                if (null == sampleViewConfig)
                {
                    sampleViewConfig = (SampleViewConfigurationItems)model.GetSampleViewConfigurationItems(SampleViewType.DEFAULT_SAMPLEVIEW).Clone();
                }
                model.SetSampleViewConfiguration(SampleViewType.CURRENT_SAMPLEVIEW, sampleViewConfig);
            }

            return model;
        }

        private Dictionary<string, string> CreateProperties(BoilerConfigurationFile configurationFile)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();

            // Property names go in with Add, so a name that occurs twice in one file throws here.
            foreach (PropertyElement property in this.configurationFactory.GetProperties(configurationFile))
            {
                properties.Add(property.Name, property.Value);
            }

            return properties;
        }

        /// <summary>
        /// Sets the values from the properties for the identification. The name, configversion and userlevel version
        /// </summary>
        /// <param name="boilerIdentifier"></param>
        /// <param name="deviceIdentifier"></param>
        /// <param name="configurationProperties"></param>
        private void SetIdentificationInformation(BoilerIdentifier boilerIdentifier, DeviceIdentifier deviceIdentifier, Dictionary<string, string> configurationProperties)
        {
            // These keys must match the file's property names exactly, including case. A missing
            // key leaves the matching field unchanged.
            string nameProperty = "boilername";
            string versionProperty = "version";
            string userLevelVersionProperty = "userlevelversion";
            string eepromSize = "EEPROMSize";

            if (configurationProperties.ContainsKey(nameProperty))
            {
                boilerIdentifier.BoilerType.Name = configurationProperties[nameProperty];
            }
            if (configurationProperties.ContainsKey(versionProperty))
            {
                boilerIdentifier.ConfigurationVersion = configurationProperties[versionProperty];
            }
            if (configurationProperties.ContainsKey(userLevelVersionProperty))
            {
                // The user-level version is set on the device identifier, not on the boiler
                // identifier.
                deviceIdentifier.UserLevelVersion = UserLevelVersion.getByValue(configurationProperties[userLevelVersionProperty]);
            }
            if (configurationProperties.ContainsKey(eepromSize))
            {
                int eepromSizeValue = 0;
                // A size that does not parse as an int, for example "abc", leaves EepromSize as it
                // was, and "512" sets it to 512.
                if (int.TryParse(configurationProperties[eepromSize], out eepromSizeValue))
                {
                    boilerIdentifier.EepromSize = eepromSizeValue;
                }
            }
        }
    }
}
