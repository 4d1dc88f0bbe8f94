/*
 * Configuration item whose numeric value is shown as text from a table of selectables filled by
 * the factory. GetValueText decodes the number through the data function and maps it to text,
 * falling back to reserved entries or the bare number. GetSelectableId maps a text back to its
 * number.
 */
using System;
using System.Collections.Generic;
using Galdetor.Data;

namespace Galdetor.Configuration.Items
{
	public class SelectionConfigurationItem : ConfigurationItem
	{
		/// <summary>
		/// Reserved key whose text is shown after the raw number when a value has no entry of its
		/// own.
		/// </summary>
		private const int UnknownSelectableId = 999;
		/// <summary>
		/// Reserved key whose text replaces an unmatched value outright; it is checked only when
		/// 999 is absent.
		/// </summary>
		private const int UnknownSelectableNoId = 998;

		public string[] SelectablesStringArray
		{
			get
			{
				// Includes the reserved fallback entries; the order follows dictionary
				// enumeration, which is not guaranteed to match insertion.
				string[] stringArray = new string[selectables.Values.Count];
				selectables.Values.CopyTo(stringArray, 0);
				return stringArray;
			}
		}

		private Dictionary<int, string> selectables = new Dictionary<int, string>();
		
		public SelectionConfigurationItem(DeviceIdentifier deviceIdentifier, int dataIndex, int groupNbr, IDataFunction dataFunction, string identifier)
			:base(deviceIdentifier, dataIndex, groupNbr, dataFunction, identifier)
		{
		}
		
		public override String GetValueText(Byte[] data)
		{
			// A missing value gives null text; a fractional value is truncated by the int cast,
			// e.g. 2.7 becomes 2.
			double? value = dataFunction.GetValue(data, dataIndex);
			if (!value.HasValue)
			{
				return null;
			}
			return GetSelectable((int)value.Value);
		}
		
		public void AddSelectable(int numberId, string selectableName)
		{
			selectables.Add(numberId, selectableName);
		}
		
		/// <summary>
		/// Example: with {0: "Off", 1: "On", 999: "Unknown"}, 5 gives "5: Unknown"; with neither
		/// 999 nor 998 present it gives "5".
		/// </summary>
		public string GetSelectable(int numberId)
		{
			if (selectables.ContainsKey(numberId))
			{
				return selectables[numberId];
			}
			else if (selectables.ContainsKey(UnknownSelectableId))
			{
				return numberId.ToString() + ": " + selectables[UnknownSelectableId];
			}
			else if (selectables.ContainsKey(UnknownSelectableNoId))
			{
				return selectables[UnknownSelectableNoId];
			}
			else
			{
				return numberId.ToString();
			}
		}
		
		public bool HasSelectable(int numberId)
		{
			return selectables.ContainsKey(numberId);
		}
		
		/// <summary>
		/// Returns the first key whose text matches exactly and throws KeyNotFoundException when
		/// none does.
		/// </summary>
		public int GetSelectableId(string selectableText)
		{
			foreach (KeyValuePair<int, string> selectablePair in this.selectables)
			{
				if (selectablePair.Value == selectableText)
				{
					return selectablePair.Key;
				}
			}
			throw new System.Collections.Generic.KeyNotFoundException("Requested Selectable key does not exist in dictionary for this value: "+selectableText);
		}
	}
}
