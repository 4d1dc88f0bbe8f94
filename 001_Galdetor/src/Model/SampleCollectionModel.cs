/*
 * Combines several data models with the configuration items of one or more configuration models
 * into a single sample collection. Rows come only from the first data model: its count, keys and
 * nearest-key lookup stand for the whole collection. The other data models are reached only
 * through items. Items are kept as one flat list in the order given, and each item is paired with
 * the data model whose device identifier equals the item's own.
 */
using Galdetor.Configuration;
using Galdetor.Data;
using System;
using System.Collections.Generic;

namespace Galdetor.Model
{
	public class SampleCollectionModel : IDataCollectionModel
	{
		#region Private members
		
		private DataModel[] dataModels;
		List<ConfigurationItem> configurationItems = new List<ConfigurationItem>();
		#endregion
		
		#region Public access to private members
		
		public ModelIdentifier ModelIdentifier
		{
			get { return ModelIdentifier.SAMPLE; }
		}
		
		public DataModel[] DataModels
		{
			get { return dataModels; }
		}
		
		public int ItemCount
		{
			get { return configurationItems.Count; }
		}
		
		public int RowCount
		{
			get { return dataModels[0].Count; }
		}

		#endregion
		
		#region Public methods

		/// <summary>
		/// At least one data model and one configuration model are required, with no fewer data
		/// models than configuration models; items are appended model by model.
		/// </summary>
		public SampleCollectionModel(DataModel[] dataModels, ConfigurationModel[] configurationModels)
		{
			if (dataModels.Length == 0)
			{
				throw new ArgumentException("The length of the DataModel-array must be at least 1.", "dataModels");
			}
			if (configurationModels.Length == 0)
			{
				throw new ArgumentException("The length of the ConfigurationModel-array must be at least 1.", "configurationModels");
			}
			if (dataModels.Length < configurationModels.Length)
			{
				throw new ArgumentException("The length of the DataModel-array must be equal to or greater than that of the ConfigurationModel-array.", "dataModels");
			}
			this.dataModels = dataModels;
			foreach (ConfigurationModel configurationModel in configurationModels)
			{
				this.configurationItems.AddRange(configurationModel.ConfigurationItems);
			}
		}

		/// <summary>
		/// Only emptiness is checked here; the item list is copied, so later changes to the
		/// caller's list are not seen.
		/// </summary>
		public SampleCollectionModel(DataModel[] dataModels, List<ConfigurationItem> configurationItems)
		{
			if (dataModels.Length == 0)
			{
				throw new ArgumentException("The length of the DataModel-array must be at least 1.", "dataModels");
			}
			if (configurationItems.Count == 0)
			{
				throw new ArgumentException("The length of the ConfigurationModel-array must be at least 1.", "configurationModels");
			}
			this.dataModels = dataModels;
			this.configurationItems.AddRange(configurationItems);
		}
		
		public long GetRowId(int index)
		{
			return dataModels[0].GetRowId(index);
		}
		
		/// <summary>
		/// Gives the row index within the first data model, or -1 if the id is absent there.
		/// </summary>
		public int GetRowIndex(long rowId)
		{
			return dataModels[0].TableRows.Keys.IndexOf(rowId);
		}

		public long GetNearestKey(long lookupKey)
		{
			return dataModels[0].GetNearestKey(lookupKey);
		}
		
		public DataCollectionItem GetDataCollectionItem(int index)
		{
			return GetDataCollectionItem(configurationItems[index]);
		}
		
		public List<DataCollectionItem> GetDataCollectionItems(int groupNbr)
		{
			List<DataCollectionItem> result = new List<DataCollectionItem>();
			foreach (ConfigurationItem configurationItem in configurationItems)
			{
				if (groupNbr == configurationItem.GroupNbr)
				{
					result.Add(GetDataCollectionItem(configurationItem));
				}
			}
			return result;
		}
		
		#endregion

		#region Private methods
		
		/// <summary>
		/// Returns the first data model whose device identifier equals the requested one; no match
		/// throws ArgumentException, so every item must belong to a device among the data models.
		/// </summary>
		private DataModel GetDataModel(DeviceIdentifier deviceIdentifier)
		{
			foreach (DataModel dataModel in dataModels)
			{
				if (dataModel.DeviceIdentifier.Equals(deviceIdentifier))
				{
					return dataModel;
				}
			}
			throw new ArgumentException(string.Format("Could not find DataModel for the requested device identifier: {0}.", deviceIdentifier));
		}
		
		/// <summary>
		/// Each call creates a new item bound to the device-matched data model.
		/// </summary>
		private DataCollectionItem GetDataCollectionItem(ConfigurationItem configurationItem)
		{
			return new DataCollectionItem(configurationItem, GetDataModel(configurationItem.DeviceIdentifier));
		}

		#endregion
	}
}
