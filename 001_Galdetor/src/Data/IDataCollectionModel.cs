using System.Collections.Generic;

namespace Galdetor.Data {
	/// <summary>
	/// The items of a configuration joined with the rows of a data model.
	/// </summary>
	public interface IDataCollectionModel {
		ModelIdentifier ModelIdentifier { get; }

		int ItemCount { get; }

		int RowCount { get; }

		long GetRowId(int index);

		DataCollectionItem GetDataCollectionItem(int index);

		List<DataCollectionItem> GetDataCollectionItems(int groupNbr);
	}
}
