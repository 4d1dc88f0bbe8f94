using System;

namespace Galdetor.Data
{
  /// <summary>
  /// Defines the boiler identifier and specific functionality for the CANopen protocol: every
  /// node of the discovery is a device, node 1 is the controller.
  /// </summary>
  class CANopenBoilerIdentifier : BoilerIdentifier
  {
    public CANopenBoilerIdentifier(Model.DataModel identificationDataModel, BoilerType boilerType, Int32 blockSize)
      : base(identificationDataModel, boilerType, blockSize)
    { }

    /// <summary>
    /// This method initializes the boiler identifier, one device per node of the discovery.
    /// </summary>
    protected override void Initialize()
    {
      defaultDeviceAddress = 1;
      foreach (long nodeId in identifierDataModel.TableRows.Keys)
      {
        connectedDevices.Add(DeviceIdentifier.GetDevice((byte)nodeId, BoilerType.CANOPEN_PROTOCOL_NR));
      }
    }
  }
}
