/*
 * Maps byte-index keys of the form "a.b" to raw data bytes for one model and device. It derives
 * the total data length from the entry with the highest second index and the length of its byte
 * array, unless an explicit length has been set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galdetor.Communication.Gateway
{
	public class GatewayModelDataTable
	{
		public GatewayModelDataTable()
		{
			modelDataTable = new Dictionary<string, byte[]>();
		}

		public void Add(string byteIndex, byte[] data)
		{
			// Adding an existing key replaces its bytes.
			if (modelDataTable.Keys.Contains(byteIndex))
			{
				modelDataTable[byteIndex] = data;
			}
			else
			{
				modelDataTable.Add(byteIndex, data);
			}
		}

		public List<string> GetKeys()
		{
			return modelDataTable.Keys.ToList();
		}

		public byte[] GetValue(string key)
		{
			// Throws KeyNotFoundException for a key that was never added.
			return modelDataTable[key];
		}

		/// <summary>
		/// Calculate dataLength or get dataLength from DLEN
		/// </summary>
		public uint DataLength
		{
			get
			{
				if (rawDataLength != 0)
				{
					return rawDataLength;
				}
				else
				{
					int tmpPosition = 0;
					// Starting with a one-byte array means an empty table yields 0 + 1 = 1, not 0.
					// Example: keys "0.4"→3 bytes and "0.9"→2 bytes give 9 + 2 = 11.
					byte[] tmpLength = new byte[1];
					foreach (KeyValuePair<string, byte[]> pair in this.modelDataTable)
					{
						String[] tmpIndex = pair.Key.Split('.');
						if (tmpPosition == 0 || Convert.ToByte(tmpIndex[1]) > tmpPosition)
						{
							tmpPosition = Convert.ToInt32(tmpIndex[1]);
							tmpLength = pair.Value;
						}
					}
					return Convert.ToUInt16(tmpPosition + tmpLength.Length);
				}
			}
			set
			{
				rawDataLength = value;
			}
		}

		private Dictionary<string, byte[]> modelDataTable;
		private uint rawDataLength;
	}
}
