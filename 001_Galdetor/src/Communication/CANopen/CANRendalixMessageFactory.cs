/*
 * Builds raw byte frames for commands addressed to a node. Each frame is a six-byte header
 * (sender, node, message type, total length, command, extended command) followed by optional
 * payload bytes. Two shortcuts cover a configuration-number write and a device reset.
 */
using System;
using Galdetor.Communication.Zalsarel;
using Galdetor.Data;

namespace Galdetor.Communication.CANopen
{
    public static class CANRendalixMessageFactory
	{
        /// <summary>
        /// Fills byte 0 of every frame built here.
        /// </summary>
        private const byte SENDER_PC = 0x7f;

		public static byte[] CreateCommandSetBoilerConfigurationNr(byte nodeId, byte[] newValue)
		{
            return CreateCommandMessage(nodeId, ZalsarelProtocol.MESSAGE.ENQ, ZalsarelProtocol.COMMAND.SET_DFDU, ZalsarelProtocol.EXT_COMMAND.IDENTIFICATION, newValue );
		}

        public static byte[] CreateCommandResetDevice(byte nodeId)
        {
            return CreateCommandMessage(nodeId, ZalsarelProtocol.MESSAGE.ENQ, ZalsarelProtocol.COMMAND.RESET, ZalsarelProtocol.EXT_COMMAND.SAMPLES_FORMAT, null);
        }

        public static byte[] CreateCommandMessage(byte nodeId, ZalsarelProtocol.MESSAGE messageType, ZalsarelProtocol.COMMAND command, ZalsarelProtocol.EXT_COMMAND extCommand, byte[] data)
        {
			// The header is always six bytes and the payload is copied in from offset 6. Example:
			// a 2-byte payload gives an 8-byte buffer whose byte 3 holds 8, the length including
			// the header.
			int dataLength = 6;

            if (data != null){
                dataLength += data.Length;
            }

            byte[] databuffer = new byte[dataLength];
			databuffer[0] = SENDER_PC;
			databuffer[1] = nodeId;
            databuffer[2] = (byte) messageType;
            databuffer[3] = (byte)databuffer.Length;
            databuffer[4] = (byte) command;
			databuffer[5] = (byte)extCommand;

            if (data != null){
				Buffer.BlockCopy(data, 0, databuffer, 6, data.Length);
            }

            return databuffer;
        }
    }
}
