using System;
using System.Globalization;
using Galdetor.Configuration;
using Galdetor.Configuration.Items;
using Galdetor.Data.Functions;
using Galdetor.Model;

namespace Galdetor.Data {
	/// <summary>
	/// One configuration item with the data model its value is read from and written to.
	/// </summary>
	public class DataCollectionItem {
		private readonly ConfigurationItem configurationItem;
		private readonly DataModel dataModel;

		public DataCollectionItem(ConfigurationItem configurationItem, DataModel dataModel) {
			this.configurationItem = configurationItem;
			this.dataModel = dataModel;
		}

		public ConfigurationItem ConfigurationItem {
			get { return configurationItem; }
		}

		public DataModel DataModel {
			get { return dataModel; }
		}

		/// <summary>
		/// The id of the first row, 0 when there is no data.
		/// </summary>
		public long RowId {
			get { return dataModel.Count > 0 ? dataModel.GetRowId(0) : 0; }
		}

		public int GroupNumber {
			get { return configurationItem.GroupNbr; }
		}

		public UserLevel UserLevel {
			get { return configurationItem.UserLevel; }
		}

		public string GetValueText(long rowId) {
			return configurationItem.GetValueText(dataModel.GetData(rowId));
		}

		/// <summary>
		/// Stores a value given as text into the row: a selection's text, a text of a special
		/// function, or a number.
		/// </summary>
		public void SetValueText(long rowId, string valueText) {
			byte[] data = dataModel.GetData(rowId);
			SelectionConfigurationItem selectionItem = configurationItem as SelectionConfigurationItem;
			SpecialDataFunction specialFunction = configurationItem.DataFunction as SpecialDataFunction;
			if (null != selectionItem) {
				configurationItem.DataFunction.SetValue(data, configurationItem.DataIndex, selectionItem.GetSelectableId(valueText));
			} else if (null != specialFunction) {
				specialFunction.SetValue(data, configurationItem.DataIndex, valueText);
			} else {
				configurationItem.DataFunction.SetValue(data, configurationItem.DataIndex, Double.Parse(valueText, CultureInfo.CurrentCulture));
			}
		}

		public double? GetValueDouble(long rowId) {
			return configurationItem.DataFunction.GetValue(dataModel.GetData(rowId), configurationItem.DataIndex);
		}

		public float? GetValueFloat(long rowId) {
			double? value = GetValueDouble(rowId);
			return value.HasValue ? (float?)value.Value : null;
		}

		/// <summary>
		/// True when the value lies within the item's limits, or when there are no limits or no data.
		/// </summary>
		public bool IsValueWithinLimits(long rowId) {
			if (null == configurationItem.DataLimits || !dataModel.TableRows.ContainsKey(rowId)) {
				return true;
			}
			double? value = GetValueDouble(rowId);
			return !value.HasValue || IsWithinLimits(value.Value);
		}

		/// <summary>
		/// True when the value lies within the item's limits, or when there are no limits.
		/// </summary>
		public bool IsWithinLimits(double value) {
			DataLimits limits = configurationItem.DataLimits;
			return null == limits || (value >= limits.Minimum && value <= limits.Maximum);
		}
	}
}
