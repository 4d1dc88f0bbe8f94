/*
 * Decodes a device's state from the data row with id 0, using the named configuration items
 * STATUS, SUBSTATUS, LOCKING and BLOCKING. Status gives priority to a failure (LOCKING), then an
 * error (BLOCKING), then the plain STATUS text. A failure or error counts as active when its value
 * is present and not the "undefined" value. Each status string is the item's name plus the
 * selection text for the decoded number. Equals treats two state models as equal when all four
 * decoded ids match.
 */
using System;
using System.Windows.Forms;
using Galdetor.Communication;
using Galdetor.Communication.CANopen;
using Galdetor.Configuration;
using Galdetor.Configuration.Items;
using Galdetor.Data;
using Galdetor.Framework;

namespace Galdetor.Model
{
	public class DeviceStateModel : IDeviceStateModel
	{
		public const int STATUS_CODE_INVALID = -1;
		public const int STATUS_CODE_IN_FAILURE = 10;
		public const int STATUS_CODE_IN_ERROR = 9;
		/// <summary>
		/// The "undefined" value used when a state item has no data limits.
		/// </summary>
		public const int STATUS_CODE_UNDEFINED = 0xFF;
		
		protected ConfigurationModel configurationModel;
		protected DataModel dataModel;
		
		private string name;
		public DeviceIdentifier DeviceIdentifier
		{
			get { return configurationModel.DeviceIdentifier; }
		}
		public string Name
		{
			get { return name; }
		}
		public virtual string Status
		{
			get
			{
				// Order matters: LOCKING wins over BLOCKING, which wins over STATUS.
				if (IsFailure())
				{
					return GetStatusString("LOCKING");
				}
				if (IsError())
				{
					return GetStatusString("BLOCKING");
				}
				return GetStatusString("STATUS");
			}
		}
		public virtual string SubStatus
		{
			get { return GetStatusString("SUBSTATUS"); }
		}
		/// <summary>
		/// No error text at this level; CANopenDeviceStateModel overrides this.
		/// </summary>
		public virtual string ErrorStatus
		{
			get { return null; }
		}
		
		private int? StatusId
		{
			get { return GetValueId("STATUS"); }
		}
		
		private int? SubStatusId
		{
			get { return GetValueId("SUBSTATUS"); }
		}
		
		private int? FailureId
		{
			get { return GetValueId("LOCKING"); }
		}
		
		private  int? ErrorId
		{
			get { return GetValueId("BLOCKING"); }
		}
		
		
		public DeviceStateModel(ConfigurationModel configurationModel, DataModel dataModel, string name)
		{
			this.configurationModel = configurationModel; 
			this.dataModel = dataModel;
			this.name = name;
		}
		
		/// <summary>
		/// Reference-equal models are equal. Otherwise two models match when their four ids, each
		/// null when missing, are pairwise equal, so two models that both lack row 0 compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (base.Equals(obj))
			{
				return true;
			}
			DeviceStateModel objDeviceStateModel = obj as DeviceStateModel;
			// This "==" operator overloading only works for Nullable values! Else it compares references.
			if (objDeviceStateModel != null &&
			    StatusId == objDeviceStateModel.StatusId &&
			    SubStatusId == objDeviceStateModel.SubStatusId &&
			    FailureId == objDeviceStateModel.FailureId &&
			    ErrorId == objDeviceStateModel.ErrorId)
			{
				return true;
			}
			return false;
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		private bool IsFailure()
		{
			ConfigurationItem FailureConfigurationItem = configurationModel.GetConfigurationItem("LOCKING");
			if (FailureConfigurationItem == null)
			{
				return false;
			}
			// With a configured item but no row 0, the id is null, IsStateUndefined returns false
			// and this reports a failure; Status then asks for the LOCKING text, which is empty
			// for lack of data.
			return !IsStateUndefined(GetValueId(FailureConfigurationItem), FailureConfigurationItem.DataLimits);
		}

		private bool IsError()
		{
			ConfigurationItem ErrorConfigurationItem = configurationModel.GetConfigurationItem("BLOCKING");
			if (ErrorConfigurationItem == null)
			{
				return false;
			}
			return !IsStateUndefined(GetValueId(ErrorConfigurationItem), ErrorConfigurationItem.DataLimits);			
		}
		
		/// <summary>
		/// Undefined means the value equals DataLimits.Maximum when limits exist, else 0xFF. With a
		/// maximum of 3, a value of 3 is undefined and 2 is an active state. A null id is never
		/// undefined.
		/// </summary>
		private bool IsStateUndefined(int? stateId, DataLimits dataLimits)
		{
			if (stateId != null)
			{
				if (dataLimits != null)
				{
					return dataLimits.Maximum == stateId.Value;
				}
				return STATUS_CODE_UNDEFINED == stateId.Value;
			}
			return false;
		}
		
		/// <summary>
		/// Decodes the item's value from row 0 through its data function at its data index; returns
		/// null when the item or row 0 is missing.
		/// </summary>
		protected int? GetValueId(ConfigurationItem configurationItem)
		{
			// Row 0 is read with a long key, so this looks up row id 0, not the first position.
			byte[] data = dataModel.GetData(0L);
			if (configurationItem != null && data != null)
			{
				return (int) configurationItem.DataFunction.GetValue(data, configurationItem.DataIndex).Value;
			}
			return null;
		}
		
		protected int? GetValueId(string configurationIdentifier)
		{
			ConfigurationItem configurationItem = configurationModel.GetConfigurationItem(configurationIdentifier);
			return GetValueId(configurationItem);
		}
		
		protected virtual string GetStatusString(string configurationIdentifier)
		{
			// GetConfigurationItem already uses "as", so a non-selection item arrives here as null
			// and yields an empty string.
			SelectionConfigurationItem statusConfigurationItem = 
				(SelectionConfigurationItem) GetConfigurationItem(configurationIdentifier);
			byte[] data = dataModel.GetData(0L);
			if (statusConfigurationItem != null && data != null)
			{	
				int id = (int) statusConfigurationItem.DataFunction.GetValue(data, statusConfigurationItem.DataIndex).Value;
				// The format is "Name: Selection", e.g. "Status: Heating".
				return string.Format("{0}: {1}", statusConfigurationItem.Name, statusConfigurationItem.GetSelectable(id));
			}
			return "";
		}
		
		/// <summary>
		/// Returns the display name given at construction as this object's text form.
		/// </summary>
		public override string ToString()
		{
			return name;
		}
		
		protected SelectionConfigurationItem GetConfigurationItem(string configurationIdentifier)
		{
			return configurationModel.GetConfigurationItem(configurationIdentifier) as SelectionConfigurationItem;
		}
	}
}
