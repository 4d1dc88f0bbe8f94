using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Galdetor.Data;
using Galdetor.Language;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The table of a worksheet: a column width and the rows.
	/// </summary>
	[XmlType(Namespace = WorkBookRootElement.SpreadsheetNamespace)]
	public class TableElement
	{
		#region Fields
		private ColumnElement column;
		private List<RowElement> rows = new List<RowElement>();
		#endregion

		#region Public properties
		[XmlElement("Column")]
		public ColumnElement Column
		{
			get
			{
				return column;
			}
			set
			{
				column = value;
			}
		}

		[XmlElement("Row")]
		public List<RowElement> Rows
		{
			get
			{
				return rows;
			}
			set
			{
				rows = value;
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Adds a row of a bold name and its value.
		/// </summary>
		public void CreateHeaderTextRow(string name, string value)
		{
			RowElement row = new RowElement();
			row.Cells.Add(CellElement.CreateText(name, WorkBookRootElement.HeaderStyleId));
			row.Cells.Add(CellElement.CreateText(value, null));
			rows.Add(row);
		}

		/// <summary>
		/// Adds the values of a model. Samples: a row of item names, a row of units, then one row
		/// per sample with its time and the item values. Other models: one row per item with its
		/// code, name, the value of each data row and its unit; with more than one data row a first
		/// row gives the row ids. The items already carry their texts in the user's language, so
		/// the boiler and the dictionary add nothing here.
		/// </summary>
		public void LoadValues(IDataCollectionModel dataCollectionModel, IBoilerIdentifier boilerIdentifier, LanguageDictionary languageDictionary)
		{
			if (ModelIdentifier.SAMPLE.Equals(dataCollectionModel.ModelIdentifier))
			{
				LoadSampleValues(dataCollectionModel);
			}
			else
			{
				LoadItemValues(dataCollectionModel);
			}
		}
		#endregion

		#region Private methods
		private void LoadSampleValues(IDataCollectionModel dataCollectionModel)
		{
			RowElement nameRow = new RowElement();
			RowElement unitRow = new RowElement();
			nameRow.Cells.Add(CellElement.CreateText(null, null));
			unitRow.Cells.Add(CellElement.CreateText(null, null));
			for (int itemIndex = 0; itemIndex < dataCollectionModel.ItemCount; itemIndex++)
			{
				DataCollectionItem item = dataCollectionModel.GetDataCollectionItem(itemIndex);
				nameRow.Cells.Add(CellElement.CreateText(item.ConfigurationItem.Name, WorkBookRootElement.HeaderStyleId));
				unitRow.Cells.Add(CellElement.CreateText(item.ConfigurationItem.Unit, WorkBookRootElement.HeaderStyleId));
			}
			rows.Add(nameRow);
			rows.Add(unitRow);

			for (int rowIndex = 0; rowIndex < dataCollectionModel.RowCount; rowIndex++)
			{
				long rowId = dataCollectionModel.GetRowId(rowIndex);
				RowElement row = new RowElement();
				row.Cells.Add(CellElement.CreateDateTime(DateTime.FromFileTime(rowId)));
				for (int itemIndex = 0; itemIndex < dataCollectionModel.ItemCount; itemIndex++)
				{
					row.Cells.Add(CellElement.CreateValue(dataCollectionModel.GetDataCollectionItem(itemIndex).GetValueText(rowId)));
				}
				rows.Add(row);
			}
		}

		private void LoadItemValues(IDataCollectionModel dataCollectionModel)
		{
			if (dataCollectionModel.RowCount > 1)
			{
				RowElement idRow = new RowElement();
				idRow.Cells.Add(CellElement.CreateText(null, null));
				idRow.Cells.Add(CellElement.CreateText(null, null));
				for (int rowIndex = 0; rowIndex < dataCollectionModel.RowCount; rowIndex++)
				{
					idRow.Cells.Add(CellElement.CreateText(dataCollectionModel.GetRowId(rowIndex).ToString(), WorkBookRootElement.HeaderStyleId));
				}
				rows.Add(idRow);
			}

			for (int itemIndex = 0; itemIndex < dataCollectionModel.ItemCount; itemIndex++)
			{
				DataCollectionItem item = dataCollectionModel.GetDataCollectionItem(itemIndex);
				RowElement row = new RowElement();
				row.Cells.Add(CellElement.CreateText(item.ConfigurationItem.Code, null));
				row.Cells.Add(CellElement.CreateText(item.ConfigurationItem.Name, null));
				for (int rowIndex = 0; rowIndex < dataCollectionModel.RowCount; rowIndex++)
				{
					row.Cells.Add(CellElement.CreateValue(item.GetValueText(dataCollectionModel.GetRowId(rowIndex))));
				}
				row.Cells.Add(CellElement.CreateText(item.ConfigurationItem.Unit, null));
				rows.Add(row);
			}
		}
		#endregion
	}
}
