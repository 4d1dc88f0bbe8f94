/*
 * Groups per-device state models under the boiler-state identifier. The constructor fills the list
 * from the given array, GetDeviceStateModel finds an entry by identifier, and Equals uses that
 * lookup to compare two models device by device.
 */
using System;
using System.Collections.Generic;
using Galdetor.Data;

namespace Galdetor.Model
{
	public class BoilerStateModel : Model
	{
		public List<DeviceStateModel> DeviceStateModels
		{
			get
			{
				return deviceStateModels;
			}
		}

		private List<DeviceStateModel>
				deviceStateModels = new List<DeviceStateModel>();

		public BoilerStateModel(DeviceStateModel[] deviceStateModels)
			: base(ModelIdentifier.BOILER_STATE)
		{
			this.deviceStateModels.AddRange(deviceStateModels);
		}

		public DeviceStateModel GetDeviceStateModel(DeviceIdentifier deviceIdentifer)
		{
			foreach (DeviceStateModel deviceStateModel in deviceStateModels)
			{
				// Linear scan where the first match wins, so a later entry with a duplicate
				// identifier is never returned.
				if (deviceStateModel.DeviceIdentifier == deviceIdentifer) { return deviceStateModel; }
			}
			return null;
		}

		public override bool Equals(object obj)
		{
			BoilerStateModel other = obj as BoilerStateModel;
			if (null != other && other.deviceStateModels.Count == this.deviceStateModels.Count)
			{
				foreach (DeviceStateModel deviceStateModel in this.deviceStateModels)
				{
					DeviceStateModel otherDeviceState = other.GetDeviceStateModel(
						deviceStateModel.DeviceIdentifier);
					if (!deviceStateModel.Equals(otherDeviceState)) { return false; }
				}
				return true;
			}
			// Reached when obj is not a BoilerStateModel or the two device counts differ, so the
			// result comes from the base Model comparison.
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
