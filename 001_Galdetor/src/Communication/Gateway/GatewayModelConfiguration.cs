/*
 * Holds, per model identifier and device address, the configuration tables and data tables the
 * gateway controller builds, along with the lists of models that get each kind. A configuration
 * table is kept from its first registration until Clear, while a data table is replaced on every
 * notification. Lookups return null when nothing is registered. Clear, which Discover calls before
 * each discovery, empties both maps.
 */
using System.Collections.Generic;
using Galdetor.Data;

namespace Galdetor.Communication.Gateway
{
	//Contains modelconfiguration tables and modeldata tables, where nescessary (PARAMTER and COUNTER). 
	public class GatewayModelConfiguration
	{
		/// <summary>
		/// Outer key is the model identifier, inner key the device address; the data-table map on
		/// the next line has the same shape.
		/// </summary>
		private Dictionary<ModelIdentifier, Dictionary<byte, GatewayModelConfigTable>> modelConfigTables;
		private Dictionary<ModelIdentifier, Dictionary<byte, GatewayModelDataTable>> modelDataTables;
		private List<ModelIdentifier> modelConfigTableIdentifiers;
		private List<ModelIdentifier> modelDataTableIdentifiers;
		public GatewayModelConfiguration(List<ModelIdentifier> modelConfigTableIdentifiers, List<ModelIdentifier> modelDataTableIdentifiers)
		{
			modelConfigTables = new Dictionary<ModelIdentifier, Dictionary<byte, GatewayModelConfigTable>>();
			modelDataTables = new Dictionary<ModelIdentifier, Dictionary<byte, GatewayModelDataTable>>();
			this.modelConfigTableIdentifiers = modelConfigTableIdentifiers;
			this.modelDataTableIdentifiers = modelDataTableIdentifiers;
		}

		public void NotifyModelConfigTable(ModelIdentifier modelIdentifier, byte deviceAddress, GatewayModelConfigTable modelConfigTable)
		{
			if (!modelConfigTables.ContainsKey(modelIdentifier))
			{
				Dictionary<byte, GatewayModelConfigTable> tmpDict = new Dictionary<byte, GatewayModelConfigTable>();
				tmpDict.Add(deviceAddress, modelConfigTable);
				modelConfigTables.Add(modelIdentifier, tmpDict);
			}
			else
			{
				// An existing entry for the same model and address is kept; a later table for it
				// is ignored until Clear.
				if(!modelConfigTables[modelIdentifier].ContainsKey(deviceAddress))
				{
					modelConfigTables[modelIdentifier].Add(deviceAddress, modelConfigTable);            
				}
			}
		}

		public void NotifyModelDataTable(ModelIdentifier modelIdentifier, byte deviceAddress, GatewayModelDataTable modelDataTable)
		{
			// This one-entry dictionary is only used when the model has no entry yet; otherwise
			// the table is added for the address or replaces the existing one.
			Dictionary<byte, GatewayModelDataTable> tmpDict = new Dictionary<byte, GatewayModelDataTable>();
			tmpDict.Add(deviceAddress, modelDataTable);
			if (!modelDataTables.ContainsKey(modelIdentifier))
			{
				modelDataTables.Add(modelIdentifier, tmpDict);
			}
			else
			{
				if (!modelDataTables[modelIdentifier].ContainsKey(deviceAddress))
				{
					modelDataTables[modelIdentifier].Add(deviceAddress, modelDataTable);            
				}
				else
				{
					modelDataTables[modelIdentifier][deviceAddress] = modelDataTable;
				}
			}
		}

		public GatewayModelConfigTable GetModelConfigTable(ModelIdentifier modelIdentifier, byte deviceAddress)
		{
			// Both the model and the address must be present; otherwise null is returned.
			if (modelConfigTables.ContainsKey(modelIdentifier) && modelConfigTables[modelIdentifier].ContainsKey(deviceAddress))
			{
				return modelConfigTables[modelIdentifier][deviceAddress];
			}
			else
			{
				return null;
			}
		}

		public GatewayModelDataTable GetModelDataTable(ModelIdentifier modelIdentifier, byte deviceAddress)
		{
			//modelDataTable clears when re-discovering
			if (modelDataTables.ContainsKey(modelIdentifier) && modelDataTables[modelIdentifier].ContainsKey(deviceAddress))
			{
				return modelDataTables[modelIdentifier][deviceAddress];
			}
			else
			{
				return null;
			}
		}

		public List<ModelIdentifier> GetModelConfigTableIdentifiers()
		{
			// Returns the list passed in at construction rather than a copy, so a caller's changes
			// are seen here too.
			return modelConfigTableIdentifiers;
		}

		public List<ModelIdentifier> GetModelDataTableIdentifiers()
		{
			return modelDataTableIdentifiers;
		}

		/// <summary>
		/// Both table maps are emptied while the identifier lists stay.
		/// </summary>
		public void Clear(){
			modelConfigTables.Clear();
			modelDataTables.Clear();
		}
	}
}
