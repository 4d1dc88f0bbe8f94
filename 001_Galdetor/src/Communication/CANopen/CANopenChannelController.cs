using System;
using System.Collections.Generic;

namespace Galdetor.Communication.CANopen
{
    /// <summary>
    /// Holds channel numbers for all connected nodes.
    /// </summary>
    public class CANopenChannelController
    {
        /// <summary>
        /// Helper class to hold channel numbers for a connected node.
        /// </summary>
        private class Channels
        {
            /// <summary>
            /// The channel dedicated to data send.
            /// </summary>
            public ushort TxChannel { get; set; }
            /// <summary>
            /// The channel dedicated to data receive.
            /// </summary>
            public ushort RxChannel { get; set; }
        }

        /// <summary>
        /// Channel numbers per node id.
        /// </summary>
        private Dictionary<byte, Channels> channelsDictionary;

        /// <summary>
        /// Calculates default channel numbers upon construction.
        /// </summary>
        public CANopenChannelController()
        {
            // Node ids 1 to 63 are filled here, except node 2. Any id not in this dictionary
            // always falls back to the computed default channels.
            channelsDictionary = new Dictionary<byte, Channels>();
            InitializeChannels();
        }

        /// <summary>
        /// Initializes default channels for all nodes.
        /// </summary>
        private void InitializeChannels()
        {
            // The byte loop stops after 63, so ids 0 and 64 to 255 never get an entry.
            for (byte i = 1; i <= 63; i++)
            {
                // Node 2 gets no entry, so it always reports non-default and always uses the
                // computed defaults. Change and reset calls for node 2 are ignored.
                if (i != 2)
                {
                    Channels channels = new Channels();
                    // Default channels are fixed by the node id. For example, node 5 gets Tx 0x605
                    // and Rx 0x585.
                    channels.TxChannel = Convert.ToUInt16(0x600 + i);
                    channels.RxChannel = Convert.ToUInt16(0x580 + i);
                    channelsDictionary.Add(i, channels);
                }
            }
        }

        /// <summary>
        /// Returns whether the channels for the given node id are default or not.
        /// </summary>
        /// <param name="nodeId">the node's node id to check</param>
        /// <returns>true if default, otherwise false</returns>
        public bool IsChannelDefault(byte nodeId)
        {
            // This returns false for any id without an entry, even though GetChannel would hand
            // out the default numbers for that id.
            return channelsDictionary.ContainsKey(nodeId) &&
                channelsDictionary[nodeId].TxChannel == (0x600 + nodeId) &&
                channelsDictionary[nodeId].RxChannel == (0x580 + nodeId);
        }

        /// <summary>
        /// Retrieves the channel for the given node id.
        /// </summary>
        /// <param name="channelType">the channel type (tx or rx)</param>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>the desired node's channel number</returns>
        public ushort GetChannel(ChannelType channelType, byte nodeId)
        {
            // Ids without an entry, or an unknown channel type, fall through to the computed
            // default instead of failing.
            if (channelsDictionary.ContainsKey(nodeId))
            {
                if (ChannelType.TX == channelType)
                {
                    return channelsDictionary[nodeId].TxChannel;
                }
                else if (ChannelType.RX == channelType)
                {
                    return channelsDictionary[nodeId].RxChannel;
                }
            }
            return GetDefaultChannel(channelType, nodeId);
        }

        /// <summary>
        /// Changes the channel for the given node id.
        /// </summary>
        /// <param name="channelType">the channel type (tx or rx)</param>
        /// <param name="channel">the new channel number</param>
        /// <param name="nodeId">the node's node id</param>
        public void ChangeChannel(ChannelType channelType, ushort channel, byte nodeId)
        {
            // Only ids with an entry can be changed. For other ids the call does nothing and
            // raises no error.
            if (channelsDictionary.ContainsKey(nodeId))
            {
                if (ChannelType.TX == channelType)
                {
                    // The stored value is not the given channel. It is derived from it, the node
                    // id and the direction by CalculateFreeChannel.
                    channelsDictionary[nodeId].TxChannel = CalculateFreeChannel(channel, nodeId, channelType);
                }
                if (ChannelType.RX == channelType)
                {
                    channelsDictionary[nodeId].RxChannel = CalculateFreeChannel(channel, nodeId, channelType);
                }
            }
        }

        /// <summary>
        /// Sets the channel numbers for the given node to default.
        /// </summary>
        /// <param name="nodeId">the node's node id</param>
        public void ResetChannels(byte nodeId)
        {
            if (channelsDictionary.ContainsKey(nodeId))
            {
                channelsDictionary[nodeId].TxChannel = Convert.ToUInt16(0x600 + nodeId);
                channelsDictionary[nodeId].RxChannel = Convert.ToUInt16(0x580 + nodeId);
            }
        }

        /// <summary>
        /// Calculates and returns the default channel using the given parameters.
        /// </summary>
        /// <param name="channelType">the channel type (tx or rx)</param>
        /// <param name="nodeId">the node's node id</param>
        /// <returns>the default channel</returns>
        public ushort GetDefaultChannel(ChannelType channelType, byte nodeId)
        {
            if (ChannelType.TX == channelType)
            {
                return Convert.ToUInt16(0x600 + nodeId);
            }
            else if (ChannelType.RX == channelType)
            {
                return Convert.ToUInt16(0x580 + nodeId);
            }
            // An unknown channel type gives 0 rather than an exception.
            return 0;
        }

        /// <summary>
        /// Calculates a free channel number using the given parameters.
        /// </summary>
        /// <param name="channel">the new channel number</param>
        /// <param name="nodeId">the node's node id</param>
        /// <param name="channelType">the channel type (tx or rx)</param>
        /// <returns>a free channel number</returns>
        private ushort CalculateFreeChannel(ushort channel, byte nodeId, ChannelType channelType)
        {
            // Each channel step is 256 ids wide, with the node id in the low part. For example,
            // channel 3 for node 5 gives TX 512 + 0x240 + 5 = 0x445 and RX 512 + 0x1C0 + 5 =
            // 0x3C5. Channel 1 gives TX 0x245 and RX 0x1C5.
            int channelOffset = 0;
            if (ChannelType.TX == channelType)
            {
                channelOffset = 0x240;
            }
            if (ChannelType.RX == channelType)
            {
                channelOffset = 0x1C0;
            }
            // Convert.ToUInt16 throws OverflowException when the sum passes 65535, for example at
            // channel 256. Channel 0 still gives a positive result, 0x140 + nodeId for TX.
            return Convert.ToUInt16(((channel - 1) * 256) + channelOffset + nodeId);
        }
    }
}
