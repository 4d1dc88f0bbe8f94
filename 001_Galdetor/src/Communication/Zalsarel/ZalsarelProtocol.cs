/*
 * Defines the Zalsarel framing bytes, command codes and memory layout. Command codes go in frame
 * byte 5 and extended codes in byte 6. GetConnectedDevices reads one 16-byte block of
 * identification data and treats each byte's position as a device slot.
 */
using System.Collections.Generic;
using Galdetor.Data;

namespace Galdetor.Communication.Zalsarel
{
    public class ZalsarelProtocol : Protocol
    {
        #region CONST
        /// <summary>
        /// STX opens and ETX closes every frame, and byte 3 holds ENQ, ACK or NACK.
        /// </summary>
        public enum MESSAGE
        {
            STX = 0x02,
            ETX = 0x03,
            ENQ = 0x05,
            ACK = 0x06,
            NACK = 0x15
        };

        public enum COMMAND
        {
            IDENTIFICATION = 0x01,
            SAMPLES = 0x02,
            CODE_SERIVCE_START = 0x08,
            CODE_FACTORY_COMMANDO = 0x09,
            READ_EPROM_BLOCK = 0x10,
            WRITE_EPROM_BLOCK = 0x11,
            CODE_SERIVCE_STOP = 0x1F,
            RESET = 0x31,
            SET_DFDU = 0x32,
            AUTO_DETECT = 0x33,
            SERVICE_CODE = 0x37,
            SCU_C_SAMPLES = 0x66

        };

        public enum EXT_COMMAND
        {
            NONE = 0x00,
            SAMPLES_FORMAT = 0x01,
            IDENTIFICATION = 0x0B,
            CODE_SERIVCE = 0x0C,
            CODE_FACTORY = 0x52,
        };

        /// <summary>
        /// 128 blocks of 16 bytes make the 2048 bytes of EEPROM_MEMORY_SIZE.
        /// </summary>
        public const int SIZE_OF_SAMPLE_BLOCK = 64;
        public const int SIZE_OF_BLOCK = 16;
        private const int BLOCK_COUNT = 128;
        public const int SIZE_OF_PSU_IDENTIFY_BLOCK = 64;

        public const int TIMEOUT_ZALSAREL = 300;
        public const int TIMEOUT_ZALSAREL_SCUC = 600;
        public const int TIMEOUT_LONG = 1000;

        public const byte MSG_INDEX_LENGTH = 4;
        public const byte MSG_FIRST_DATA_INDEX = 7;
        public const byte MSG_TYPE_INDEX = 3;
        /// <summary>
        /// Each length is 10 bytes of framing plus payload: 26 carries one 16-byte block, 74 a
        /// 64-byte sample block, and 12 the two service-code bytes.
        /// </summary>
        public const byte MSG_LENGTH_ENQ = 10;
        public const byte MSG_LENGTH_NACK = 10;
        public const byte MSG_LENGTH_SERVICE_CODE = 12;
        public const byte MSG_LENGTH_ANSWER = 26;
        public const byte MSG_LENGTH_LONG_ANSWER = 74;

        /// <summary>
        /// After the identification block, the block numbers run in order: parameters 20 to 27,
        /// counters 28 to 31, errors 32 to 47 and failures 48 to 63.
        /// </summary>
        public const byte IDENTIFICATION_BLOCK_INDEX = 16;
        public const byte PARAMETER_BLOCK_INDEX = 20;
        public const byte PARAMETER_BLOCK_COUNT = 8;

        public const byte COUNTER_BLOCK_INDEX = 28;
        public const byte COUNTER_BLOCK_COUNT = 4;

        public const byte ERROR_BLOCK_INDEX = 32;
        public const byte ERROR_BLOCK_COUNT = 16;

        public const byte FAILURE_BLOCK_INDEX = 48;
        public const byte FAILURE_BLOCK_COUNT = 16;

        public const int EEPROM_MEMORY_SIZE = 2048;

        public const byte IDENTIFICATION_FAILURE_COUNT_INDEX = 9;
        public const byte IDENTIFICATION_ERROR_COUNT_INDEX = 8;

        public const byte MAX_COUNT_BLOCKS = 16;
        #endregion

        public const int BAUDRATE = 9600;

        public static DeviceIdentifier[] GetConnectedDevices(byte[] identificationData)
        {

            List<DeviceIdentifier> devices = new List<DeviceIdentifier>();

            // Starts at offset 16, so identificationData needs at least 32 bytes. Slot x is paired
            // with the byte at 16 + x (slot 3 with byte 19), and any slot whose GetDevice result
            // is null is skipped.
            int index = SIZE_OF_BLOCK;
            for (byte x = 0; x < SIZE_OF_BLOCK; x++)
            {
                DeviceIdentifier id = DeviceIdentifier.GetDevice(x, identificationData[index + x], 1);
                if (id != null)
                {
                    devices.Add(id);
                }
            }
            return devices.ToArray();
        }
    }
}
