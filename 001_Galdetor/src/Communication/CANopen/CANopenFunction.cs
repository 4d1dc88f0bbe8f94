using System;
using System.Linq;

namespace Galdetor.Communication.CANopen
{
    /// <summary>
    /// Holds information pertaining to a canopen sdo function.
    /// </summary>
    public class CANopenFunction : ICloneable
    {
        /// <summary>
        /// Gets or sets the canopen function's object type string.
        /// ("ARRAY", "RECORD", "VARIABLE")
        /// </summary>
        public string Object { get; set; }
        /// <summary>
        /// Gets or sets the canopen function's maximum count of objects, if any.
        /// A state bit array item for example has a maximum count of 2, one each for state 1 and 2.
        /// </summary>
        public byte MaxCount { get; set; }
        /// <summary>
        /// Gets or sets the canopen function's byte index regarding the unpacked database.
        /// </summary>
        public int ByteIndex { get; set; }
        /// <summary>
        /// Gets or sets the canopen function's node id.
        /// </summary>
        public byte NodeId { get; set; }
        /// <summary>
        /// Gets or sets the canopen function's index.
        /// </summary>
        public ushort Index { get; set; }
        /// <summary>
        /// Gets or sets the canopen function's subindex.
        /// </summary>
        public byte Subindex { get; set; }
        /// <summary>
        /// Gets or sets the canopen function's buffer length.
        /// </summary>
        public ushort BufferLength { get; set; }
        /// <summary>
        /// Gets or sets the canopen function's buffer.
        /// </summary>
        public byte[] Buffer { get; set; }
        /// <summary>
        /// Gets or sets the canopen function's datatype code.
        /// </summary>
        public byte Datatype { get; set; }
        /// <summary>
        /// Gets or sets the canopen function's channel number for device to PC communcation.
        /// </summary>
        public ushort TxChannel { get; set; }
        /// <summary>
        /// Gets or sets the canopen function's channel number for PC to device communcation.
        /// </summary>
        public ushort RxChannel { get; set; }
        /// <summary>
        /// Gets or sets the canopen function's minimum user level required to read.
        /// </summary>
        public uint Readlevel { get; set; }
        /// <summary>
        /// Gets or sets the canopen function's minimum user level required to write.
        /// </summary>
        public uint Writelevel { get; set; }
        /// <summary>
        /// Clones the current instance.
        /// </summary>
        /// <returns>the cloned instance</returns>
        public object Clone()
        {
            // This is a field-by-field copy. Buffer is an array, so the clone receives its own
            // copy of the array.
            return new CANopenFunction
            {
                Object = this.Object,
                MaxCount = this.MaxCount,
                ByteIndex = this.ByteIndex,
                NodeId = this.NodeId,
                Index = this.Index,
                Subindex = this.Subindex,
                BufferLength = this.BufferLength,
                Buffer = this.Buffer?.ToArray(),
                Datatype = this.Datatype,
                TxChannel = this.TxChannel,
                RxChannel = this.RxChannel,
                Readlevel = this.Readlevel,
                Writelevel = this.Writelevel
            };
        }
    }
}
