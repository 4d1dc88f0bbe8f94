/*
 * Maps byte-index keys of the form "a.b" to data lengths for one model and device. It derives the
 * model's total data length from the entry with the highest second index, unless an explicit
 * length has been set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galdetor.Communication.Gateway
{
	public class GatewayModelConfigTable
	{

		public GatewayModelConfigTable()
		{
			modelConfigTable = new Dictionary<string, byte>();
		}

		public void Add(string byteIndex, byte dataLength)
		{
			// Adding an existing key overwrites its length.
			if (modelConfigTable.Keys.Contains(byteIndex))
			{
				modelConfigTable[byteIndex] = dataLength;
			}
			else
			{
				modelConfigTable.Add(byteIndex, dataLength);
			}
		}

		public List<string> GetKeys()
		{
			return modelConfigTable.Keys.ToList();
		}

		public byte GetValue(string key){
			// Throws KeyNotFoundException for a key that was never added.
			return modelConfigTable[key];
		}

		/// <summary>
		/// Calculate dataLength or get dataLength from DLEN
		/// </summary>
		public uint DataLength
		{
			get
			{
				// A nonzero value set through the setter wins and 0 means compute. Example: keys
				// "0.2"→4 and "0.10"→2 give position 10 plus length 2 = 12. An empty table gives
				// 0. Each key needs a second part that parses as a byte.
				if (rawDataLength != 0)
				{
					return rawDataLength;
				}
				else
				{
					int tmpPosition = 0;
					byte tmpLength = 0;
					foreach (KeyValuePair<string, byte> pair in this.modelConfigTable)
					{
						String[] tmpIndex = pair.Key.Split('.');
						if (tmpPosition == 0 || Convert.ToByte(tmpIndex[1]) > tmpPosition)
						{
							tmpPosition = Convert.ToInt32(tmpIndex[1]);
							tmpLength = pair.Value;
						}
					}
					return Convert.ToUInt16(tmpPosition + tmpLength);
				}
			}
			set
			{
				rawDataLength = value;
			}
		}

		private Dictionary<string, byte> modelConfigTable;
		private uint rawDataLength;
	}
}
