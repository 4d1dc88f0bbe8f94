namespace Galdetor.Communication.CANopen
{
    /// <summary>
    /// Direction of an SDO channel (CAN identifier) of a node, as kept by CANopenChannelController.
    /// </summary>
    public enum ChannelType
    {
        /// <summary>
        /// Requests from the PC to the node: 0x600 + node id by default.
        /// </summary>
        TX,

        /// <summary>
        /// Answers from the node to the PC: 0x580 + node id by default.
        /// </summary>
        RX
    }
}
