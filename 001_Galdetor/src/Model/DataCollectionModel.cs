/*
 * Presents one data model together with one configuration model as a collection of items and rows.
 * Each configuration item becomes a DataCollectionItem bound to the same data model, and rows
 * follow the data model's keys in ascending order.
 */
using Galdetor.Configuration;
using Galdetor.Data;
using System;
using System.Collections.Generic;

namespace Galdetor.Model
{
	public class DataCollectionModel : IDataCollectionModel
	{
		#region Private members
		
		protected DataModel dataModel;
		protected ConfigurationModel configurationModel;
		
		#endregion
		
		#region Public access to private members
		
		public ModelIdentifier ModelIdentifier
		{
			get { return dataModel.ModelIdentifier; }
		}
		
		public DataModel DataModel
		{
			get { return dataModel; }
		}
		
		public int ItemCount
		{
			get { return configurationModel.ConfigurationItems.Count; }
		}
		
		public int RowCount
		{
			get { return dataModel.Count; }
		}

		#endregion
		
		#region Public methods

		/// <summary>
		/// The fields are assigned before the check, but a null configuration model still throws
		/// ConfigurationException; a null data model is not checked.
		/// </summary>
		public DataCollectionModel(ConfigurationModel configurationModel, DataModel dataModel)
		{
			this.dataModel = dataModel;
			this.configurationModel = configurationModel;
			
			if (configurationModel == null)
			{
				throw new ConfigurationException("No configuration available for this model.");
			}
		}

		public long GetRowId(int index)
		{
			return dataModel.GetRowId(index);
		}
		
		/// <summary>
		/// Returns -1 when the row id is not present.
		/// </summary>
		public int GetRowIndex(long rowId)
		{
			return dataModel.TableRows.Keys.IndexOf(rowId);
		}
				
		public DataCollectionItem GetDataCollectionItem(int index)
		{
			return GetDataCollectionItem(configurationModel.GetConfigurationItem(index));
		}
				
		/// <summary>
		/// Items keep configuration order, each call builds new DataCollectionItem objects, and an
		/// unknown group gives an empty list.
		/// </summary>
		public List<DataCollectionItem> GetDataCollectionItems(int groupNbr)
		{
			List<DataCollectionItem> result = new List<DataCollectionItem>();
			foreach (ConfigurationItem configurationItem in configurationModel.ConfigurationItems)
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
		
		private DataCollectionItem GetDataCollectionItem(ConfigurationItem configurationItem)
		{
			return new DataCollectionItem(configurationItem, dataModel);
		}

		#endregion
	}
}
