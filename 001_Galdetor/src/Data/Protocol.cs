namespace Galdetor.Data
{
    /// <summary>
    /// Base of the protocol definition classes (MCBAProtocol, AvantaProtocol, ZalsarelProtocol,
    /// RalviniaProtocol, SiemensBSBProtocol, CANopenProtocol): the block arithmetic they share.
    /// </summary>
    public class Protocol
    {
        /// <summary>
        /// Number of blocks of blockSize bytes needed to hold totalSize bytes, rounded up:
        /// 84 bytes in 8-byte blocks are 11 blocks, 88 bytes in 14-byte entries are 7.
        /// </summary>
        public static int GetBlockCountCeil(int totalSize, int blockSize)
        {
            return (totalSize + blockSize - 1) / blockSize;
        }

        /// <summary>
        /// Number (from 1) of the log entry held in slot index of a cyclic log of slotCount slots
        /// into which count entries have been written so far, entry n going to slot (n - 1) % slotCount.
        /// While the log has not wrapped (count up to slotCount) this is index + 1; after that slot
        /// (count - 1) % slotCount holds the newest entry, number count, and the slots after it the
        /// oldest ones still kept.
        /// </summary>
        public static int CalculateBlockNr(int index, int count, int slotCount)
        {
            if (count <= slotCount)
            {
                return index + 1;
            }
            int lastSlot = (count - 1) % slotCount;
            if (index <= lastSlot)
            {
                return count - (lastSlot - index);
            }
            return count - (lastSlot - index + slotCount);
        }
    }
}
