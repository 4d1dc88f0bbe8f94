using System;

namespace Galdetor.Data
{
  /// <summary>
  /// Defines the boiler identifier and specific functionality for the SiemensBSB protocol.
  /// </summary>
  class SiemensBSBBoilerIdentifier : BoilerIdentifier
  {
    public SiemensBSBBoilerIdentifier(Model.DataModel identificationDataModel, BoilerType boilerType, Int32 blockSize)
      : base(identificationDataModel, boilerType, blockSize)
    { }

    /// <summary>
    /// This method initializes the boiler identifier, add required boiler devices.
    /// </summary>
    protected override void Initialize()
    {
      // add default boiler devices
      connectedDevices.Add(DeviceIdentifier.PSU);
    }
  }
}
