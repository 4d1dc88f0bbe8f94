/*
 * Device state for CANopen devices. Status shows only the STATUS selection and skips the LOCKING
 * and BLOCKING checks of the base class. ErrorStatus builds a single line from the custom and
 * generic error items. All values are decoded from data row 0 through the configuration items.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Galdetor.Communication;
using Galdetor.Communication.CANopen;
using Galdetor.Configuration;
using Galdetor.Configuration.Items;
using Galdetor.Data;
using Galdetor.Framework;

namespace Galdetor.Model
{
	public class CANopenDeviceStateModel : DeviceStateModel
	{
		public override string Status
		{
			get { return GetStatusString("STATUS"); }
		}

		public override string ErrorStatus
		{
			get { return CreateErrorString(); }
		}
		
		public CANopenDeviceStateModel(ConfigurationModel configurationModel, DataModel dataModel, string name)
			: base(configurationModel, dataModel, name)
		{	
		}
				
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		/// <summary>
		/// Only STATUS and SUBSTATUS are prefixed with the item name; other items return just the
		/// selected text. A missing item, a non-selection item or a missing row 0 gives an empty
		/// string.
		/// </summary>
		protected override string GetStatusString(string configurationIdentifier)
		{
			SelectionConfigurationItem statusConfigurationItem = 
				(SelectionConfigurationItem) GetConfigurationItem(configurationIdentifier);
			byte[] data = dataModel.GetData(0L);
			if (statusConfigurationItem != null && data != null)
			{	
				int id = (int) statusConfigurationItem.DataFunction.GetValue(data, statusConfigurationItem.DataIndex).Value;
				if ("STATUS" == configurationIdentifier ||
					"SUBSTATUS" == configurationIdentifier)
				{
					return string.Format("{0}: {1}", statusConfigurationItem.Name, statusConfigurationItem.GetSelectable(id));
				}
				return statusConfigurationItem.GetSelectable(id);
			}
			return "";
		}
		
		/// <summary>
		/// The separators are always written, so with no data the result is " :  :  : ". Numeric
		/// parts appear only when a value exists, e.g. "TypeText : 5 : GroupText : ErrText :
		/// codetext".
		/// </summary>
		private string CreateErrorString()
		{
			StringBuilder sb = new StringBuilder();
			// Custom Error (if set)
			sb.Append(GetStatusString("CUSTOM_ERROR_TYPE"));
			sb.Append(" : ");
			int? customErrorValue = GetValueId("CUSTOM_ERROR");
			if (customErrorValue.HasValue)
			{
				sb.Append(customErrorValue.Value);
				sb.Append(" : ");
			}
			// Generic Error
			sb.Append(GetStatusString("GENERIC_ERROR_GROUP"));
			sb.Append(" : ");
			sb.Append(GetStatusString("GENERIC_ERROR"));
			sb.Append(" : ");
			int? genericErrorValue = GetValueId("GENERIC_ERROR");
			if (genericErrorValue.HasValue)
			{
				// The generic error value is narrowed to ushort before it is formatted as an error
				// code.
				sb.Append(RENDALIXErrorCode.ToString((ushort) genericErrorValue.Value));
			}
			return sb.ToString();
		}
	}
}
