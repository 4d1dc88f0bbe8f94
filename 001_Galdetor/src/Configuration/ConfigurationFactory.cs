/*
 * Turns the XML configuration of a boiler file into ConfigurationModel objects holding typed
 * ConfigurationItems. CreateConfigurationModel picks the configurations element whose data type
 * matches the model, reads its group number and converts each element. CreateConfigurationItem
 * picks the item class from the element's type string, then applies limits, presentation texts,
 * user level and access levels. Texts come either literally from the file or from the language
 * dictionary by number. CreateSampleViewConfigurationItems numbers items within each sample type
 * for the sample view.
 */
using System.Collections.Generic;
using System.Linq;
using Galdetor.Configuration.Items;
using Galdetor.Data;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Xml.Elements;

namespace Galdetor.Configuration
{
	public class ConfigurationFactory
	{
		/// <summary>
		/// Resolves numeric text ids from the file into strings of the current language.
		/// </summary>
		private LanguageDictionary languageDictionary;
		/// <summary>
		/// Converts data-function elements into IDataFunction objects for field and selection
		/// items.
		/// </summary>
		private MathFunctionParser mathFunctionParser;
		
		public ConfigurationFactory(LanguageDictionary languageDictionary)
		{
			this.languageDictionary = languageDictionary;
			mathFunctionParser = new MathFunctionParser();
		}
		
		/// <summary>
		/// Returns null when the file has no configurations element for the requested model.
		/// </summary>
		public ConfigurationModel CreateConfigurationModel(BoilerConfigurationFile boilerConfigurationFile, ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			ConfigurationsElement configurationElements = null;
			List<string> labelFilter = null;
			
			// BoilerState ConfigurationItems are already created in Sample ConfigurationModel
			if (modelIdentifier.Equals(ModelIdentifier.BOILER_STATE))
			{
				configurationElements = GetConfigurationsElement(boilerConfigurationFile, ModelIdentifier.SAMPLE);
				// BOILER_STATE reuses the SAMPLE element, but only elements with these four labels
				// become items.
				labelFilter = new List<string>(new[] { "STATUS", "BLOCKING", "LOCKING", "SUBSTATUS" });
			}
			else // others
			{
				configurationElements = GetConfigurationsElement(boilerConfigurationFile, modelIdentifier);
			}
			
			if (configurationElements == null)
			{
				return null;
			}
			
			int group = 0;
			// TryParse leaves 0 on failure, so a missing or non-numeric Group gives group 0.
			int.TryParse(configurationElements.Group, out group);
			ConfigurationModel configurationModel = new ConfigurationModel(modelIdentifier, deviceIdentifier, group);
			AddItemsToConfigurationModel(configurationModel, configurationElements, labelFilter);
			return configurationModel;
		}
		
		public List<PropertyElement> GetProperties(BoilerConfigurationFile boilerConfigurationFile)
		{
			return boilerConfigurationFile.ConfigurationRootElement.Properties.Properties;
		}
		
		private void AddItemsToConfigurationModel(ConfigurationModel configurationModel, ConfigurationsElement configurationsElement, List<string> labelFilter)
		{
			foreach (ConfigurationElement item in configurationsElement.Configurations)
			{
				// A null filter lets every element through.
				if (labelFilter == null || labelFilter.Contains(item.Label))
				{
					ConfigurationItem configurationItem = CreateConfigurationItem(configurationModel.DeviceIdentifier, configurationModel.ModelIdentifier, item);
					// A null item, a select element without selections, is skipped; other failures
					// throw ArgumentException and abort the whole model.
					if (configurationItem != null)
						configurationModel.AddConfigurationItem(configurationItem);
				}
			}
		}
		
		private ConfigurationsElement GetConfigurationsElement(BoilerConfigurationFile boilerConfigurationFile, ModelIdentifier modelIdentifier)
		{
			// The first matching element in file order wins; later elements of the same data type
			// are ignored.
			foreach (ConfigurationsElement configurationsElement in boilerConfigurationFile.ConfigurationRootElement.Configurations)
			{
				if (configurationsElement.EqualsDataType(modelIdentifier))
				{
					return configurationsElement;
				}
			}
			return null;
		}
		
		public ConfigurationItem CreateConfigurationItem(DeviceIdentifier deviceIdentifier, ModelIdentifier modelIdentifier, ConfigurationElement configurationElement)
		{
			ConfigurationItem configurationItem = null;
			
			if (UserLevelVersion.VERSION.Normal == deviceIdentifier.UserLevelVersion)
			{
				// RENDALIX Normal Parameters and Counters have different function index that needs to be taken into account.
				if (ModelIdentifier.PARAMETER == modelIdentifier ||
				    ModelIdentifier.COUNTER == modelIdentifier)
				{
					// This overwrites GroupNumber on the element itself, so the change stays in
					// the loaded file object for later calls.
					configurationElement.GroupNumber = configurationElement.GroupNumberRENDALIX;
				}
			}
			
			string type = configurationElement.Type;
			// "timestamp" elements are built the same way as "field" elements.
			if (type.Equals("field") || type.Equals("timestamp"))
			{
				configurationItem = CreateFieldConfigurationItem(deviceIdentifier, configurationElement);
			}
			else if (type.Equals("select"))
			{
				if (configurationElement.Selections != null)
				{
					configurationItem = CreateSelectionConfigurationItem(deviceIdentifier, configurationElement);
				}
				else // A NULL-value in selections element will trigger CreateSelectionConfigurationItem() to crash in UpdatePresentationConfigurationItem(). This is a workaround to avoid a crash.
				{
					// Returns null instead of throwing, which AddItemsToConfigurationModel treats
					// as "skip this element".
					return configurationItem;
				}
			}
			else if (type.Equals("bit"))
			{
				configurationItem = CreateBitConfigurationItem(deviceIdentifier, configurationElement);
			}
			
			if (configurationItem != null)
			{
				UpdateLimitsConfigurationItem(configurationItem, configurationElement.Limits);
				UpdatePresentationConfigurationItem(configurationItem, configurationElement.Presentation);
				UpdateUserLevelConfigurationItem(configurationItem, configurationElement.UserLevel);
				UpdateAccessRightsConfigurationItem(configurationItem, configurationElement.Accesslevels);
			}
			else
			{
				// Reached for an unknown type string or for a select element whose data function
				// is missing.
				throw new System.ArgumentException("CreateConfigurationItem()", "ConfigurationElement");
			}
			
			return configurationItem;
		}
		/// <summary>
		/// Walks the SampleType values in enum order and gives each item its position among the
		/// items whose GroupNbr equals that value, in list order. Example: items of group 2 at list
		/// positions 0, 3 and 5 get indices 0, 1 and 2. Items whose group matches no SampleType are
		/// left out. SampleViewConfigurationItem looks items up again by this same position.
		/// </summary>
		public SampleViewConfigurationItems CreateSampleViewConfigurationItems(List<ConfigurationItem> allConfigurationItems)
		{
			SampleViewConfigurationItems sampleViewConfigurationItems = new SampleViewConfigurationItems();
			foreach (SampleType sampleType in System.Enum.GetValues(typeof(SampleType)))
			{
				List<ConfigurationItem> sampleTypeConfigurationItems = new List<ConfigurationItem>();
				//Get all ConfigurationItems belonging to this sampleType
				foreach (ConfigurationItem configurationItem in allConfigurationItems)
				{
					if (configurationItem.GroupNbr == (int) sampleType)
					{
						sampleTypeConfigurationItems.Add(configurationItem);
					}
				}
				for (int i = 0; i < sampleTypeConfigurationItems.Count; i++)
				{
					sampleViewConfigurationItems.Add(new SampleViewConfigurationItem(sampleTypeConfigurationItems[i], i));
				}
			}
			return sampleViewConfigurationItems;
		}

		private SelectionConfigurationItem CreateSelectionConfigurationItem(DeviceIdentifier deviceIdentifier, ConfigurationElement configurationElement)
		{
			SelectionConfigurationItem selectionConfigurationItem = null;
			// Despite its name this local holds the group number and goes in as groupNbr; the byte
			// index becomes the item's dataIndex.
			int DataIndex = configurationElement.GroupNumber;
			string identifier = configurationElement.Label;
			IDataFunction dataFunction = null;
			
			if (configurationElement.DataFunction != null && configurationElement.Selections != null)
			{
				dataFunction = mathFunctionParser.GetDataFunction(configurationElement.DataFunction);
				selectionConfigurationItem = new SelectionConfigurationItem(deviceIdentifier, configurationElement.DataFunction.ByteIndex, DataIndex, dataFunction, identifier);
				
				List<SelectionElement> selections = configurationElement.Selections.Selections;
				for (int i = 0; i < selections.Count; i++)
				{
					SelectionElement selection = selections[i];
					if (selection.ResultText == null)
					{
						// Without literal text the label is looked up by ResultNumber; a repeated
						// Value makes Dictionary.Add throw ArgumentException.
						selectionConfigurationItem.AddSelectable(selection.Value, languageDictionary.GetText(selection.ResultNumber));
					}
					else
					{
						selectionConfigurationItem.AddSelectable(selection.Value, selection.ResultText);
					}
				}
			}
			
			return selectionConfigurationItem;
		}
		
		private BitConfigurationItem CreateBitConfigurationItem(DeviceIdentifier deviceIdentifier, ConfigurationElement configurationElement)
		{
			// Bit items use the byte index, bit index and invert flag from the data function
			// instead of a parsed function, and they require a Selections element.
			BitConfigurationItem bitConfigurationItem = new BitConfigurationItem(deviceIdentifier, configurationElement.DataFunction.ByteIndex, configurationElement.DataFunction.BitIndex, configurationElement.GroupNumber, configurationElement.DataFunction.Invert, configurationElement.Label);
			
			List<SelectionElement> selections = configurationElement.Selections.Selections;
			for (int i = 0; i < selections.Count; i++)
			{
				SelectionElement selection = selections[i];
				if (selection.ResultText == null)
				{
					bitConfigurationItem.AddSelectable(selection.Value, languageDictionary.GetText(selection.ResultNumber));
				}
				else
				{
					bitConfigurationItem.AddSelectable(selection.Value, selection.ResultText);
				}
			}
			
			return bitConfigurationItem;
		}
		
		private FieldConfigurationItem CreateFieldConfigurationItem(DeviceIdentifier deviceIdentifier, ConfigurationElement configurationElement)
		{
			FieldConfigurationItem fieldConfigurationItem = null;
			int index = configurationElement.DataFunction.ByteIndex;
			// Same mapping as for selections: group number as groupNbr, byte index as dataIndex.
			int dataIndex = configurationElement.GroupNumber;
			string identifier = configurationElement.Label;
			IDataFunction dataFunction = null;
			if (configurationElement.DataFunction != null)
			{
				dataFunction = mathFunctionParser.GetDataFunction(configurationElement.DataFunction);
				fieldConfigurationItem = new FieldConfigurationItem(deviceIdentifier, configurationElement.DataFunction.ByteIndex, dataIndex, dataFunction, identifier);
			}
			return fieldConfigurationItem;
		}

		private void UpdateUserLevelConfigurationItem(ConfigurationItem configurationItem, int userLevel)
		{
			// The file number is cast to UserLevel without a range check.
			configurationItem.UserLevel = (UserLevel) userLevel;
		}

		private void UpdatePresentationConfigurationItem(ConfigurationItem configurationItem, PresentationElement presentationElement)
		{
			// presentationElement must not be null; each text is resolved by GetAttributeString.
			configurationItem.Code = GetAttributeString(presentationElement.GetCodeType(), presentationElement.CodeNumber, presentationElement.CodeText);
			configurationItem.Name = GetAttributeString(presentationElement.GetNameType(), presentationElement.NameNumber, presentationElement.NameText);
			configurationItem.Description = GetAttributeString(presentationElement.GetDescriptionType(), presentationElement.DescriptionNumber, presentationElement.DescriptionText);
			configurationItem.Unit = GetAttributeString(presentationElement.GetUnitType(), presentationElement.UnitNumber, presentationElement.UnitText);
		}

		private void UpdateLimitsConfigurationItem(ConfigurationItem configurationItem, LimitsElement limitsElement)
		{
			// Without a limits element DataLimits stays null. For each bound, literal text wins,
			// otherwise the dictionary text for its number, unless the number is -1, which leaves
			// no text.
			if (limitsElement != null)
			{
				configurationItem.DataLimits = new DataLimits(limitsElement.MinimumValue, limitsElement.MaximumValue);
				if (limitsElement.MaximumText != null)
				{
					configurationItem.DataLimits.MaximumText = limitsElement.MaximumText;
				}
				else
				{
					if (limitsElement.MaximumNumber != -1)
					{
						configurationItem.DataLimits.MaximumText = languageDictionary.GetText(limitsElement.MaximumNumber);
					}
				}
				if (limitsElement.MinimumText != null)
				{
					configurationItem.DataLimits.MinimumText = limitsElement.MinimumText;
				}
				else
				{
					if (limitsElement.MinimumNumber != -1)
					{
						configurationItem.DataLimits.MinimumText = languageDictionary.GetText(limitsElement.MinimumNumber);
					}
				}
			}
		}
		
		private void UpdateAccessRightsConfigurationItem(ConfigurationItem configurationItem, AccesslevelsElement accesslevelsElement)
		{
			// Without an access levels element DataAccesslevels stays null.
			if (accesslevelsElement != null)
			{
				configurationItem.DataAccesslevels = new DataAccesslevels(accesslevelsElement.Writelevel);
				if(accesslevelsElement.Writelevel != 0)
				{
					configurationItem.DataAccesslevels.Writelevel = accesslevelsElement.Writelevel;
				}
			}
		}
		
		private string GetAttributeString(AttributeType attributeType, int attributeNumber, string attributeText)
		{
			// Number attributes are looked up in the dictionary; UNDEFINED, NullType and any other
			// type give null.
			switch (attributeType)
			{
				case AttributeType.TextType:
					return attributeText;
				case AttributeType.NumberType:
					return languageDictionary.GetText(attributeNumber);
				case AttributeType.UNDEFINED:
				case AttributeType.NullType:
					return null;
			}
			return null;
		}
	}
}
