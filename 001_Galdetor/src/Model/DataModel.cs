/*
 * Stores a device's raw rows as byte arrays in a list sorted by row id, so positions and keys run
 * in the same ascending order. Rows can be read by position (int) or by row id (long), and the
 * argument type picks the overload.
 */
using System;
using System.Collections.Generic;
using Galdetor.Data;

namespace Galdetor.Model
{
	public class DataModel : Model
	{
		protected SortedList<long, byte[]> tableRows = new SortedList<long, byte[]>();
		
		public int Count
		{
			get { return tableRows.Count; }
		}
		
		public SortedList<long, byte[]> TableRows
		{
			get { return tableRows; }
		}
		
		private DeviceIdentifier deviceIdentifier;
		public DeviceIdentifier DeviceIdentifier
		{
			get { return deviceIdentifier; }
		}
		
		public virtual int DataCapacity
		{
			get { return tableRows.Count; }
		}
		
		public DataModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
			: base(modelIdentifier)
		{
			if (null == deviceIdentifier)
			{
				throw new ArgumentNullException("deviceIdentifier");
			}
			this.deviceIdentifier = deviceIdentifier;
		}
		
		/// <summary>
		/// A duplicate row id throws, because SortedList.Add rejects existing keys.
		/// </summary>
		public virtual void AddData(long rowId, byte[] rowData)
		{
			tableRows.Add(rowId, rowData);
		}

		/// <summary>Return the nearest key that is equal to or greater than the lookup value.</summary>
		public long GetNearestKey(long lookupKey)
		{
			// Linear scan over the ascending keys: with keys 10, 20 and 30, a lookup of 15 returns
			// 20 and a lookup of 31 throws.
			foreach (long key in tableRows.Keys)
			{
				if (key >= lookupKey)
				{
					return key;
				}
			}
			throw new ArgumentException("Invalid lookup value.");
		}
		
		public long GetRowId(int index)
		{
			return tableRows.Keys[index];
		}
		
		/// <summary>
		/// The index is a position, not a row id; passing 0L instead selects the overload below.
		/// </summary>
		public byte[] GetData(int index)
		{			
			return tableRows.Values[index];
		}
		
		/// <summary>
		/// Returns null for an unknown row id rather than throwing.
		/// </summary>
		public virtual byte[] GetData(long rowId)
		{
			if (tableRows.ContainsKey(rowId))
			{
				return tableRows[rowId];
			}
			return null;
		}
		
		/// <summary>
		/// Relies on GetData(long); an unknown row id leaves nothing to index, so the call fails.
		/// </summary>
		public virtual byte GetDataValue(long rowId, int columnIndex)
		{
			return GetData(rowId)[columnIndex];
		}
		
		public virtual void SetDataValue(long rowId, int columnIndex, byte value)
		{
			GetData(rowId)[columnIndex] = value;
		}
	}
}
