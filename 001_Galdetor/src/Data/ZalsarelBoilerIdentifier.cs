using System;
using Galdetor.Communication.Zalsarel;

namespace Galdetor.Data
{
  /// <summary>
  /// Defines the boiler identifier and specific functionality for the Zalsarel protocol: the
  /// devices on its bus are listed in the PSU identification data.
  /// </summary>
  class ZalsarelBoilerIdentifier : BoilerIdentifier
  {
    public ZalsarelBoilerIdentifier(Model.DataModel identificationDataModel, BoilerType boilerType, Int32 blockSize)
      : base(identificationDataModel, boilerType, blockSize)
    { }

    /// <summary>
    /// Adds the devices of the identification's device table, or, for shorter identification
    /// data (as the gateway gives), one device per identification row; the PSU always.
    /// </summary>
    protected override void Initialize()
    {
      byte[] psuData = identifierDataModel.GetData((long)DeviceIdentifier.PSU.Address);
      if (null != psuData && psuData.Length >= 2 * ZalsarelProtocol.SIZE_OF_BLOCK)
      {
        connectedDevices.AddRange(ZalsarelProtocol.GetConnectedDevices(psuData));
      }
      else
      {
        foreach (long rowId in identifierDataModel.TableRows.Keys)
        {
          connectedDevices.Add(DeviceIdentifier.GetDevice((byte)rowId, BoilerType.ZALSAREL_PROTOCOL_NR));
        }
      }
      if (!connectedDevices.Contains(DeviceIdentifier.PSU))
      {
        connectedDevices.Add(DeviceIdentifier.PSU);
      }
    }
  }
}
