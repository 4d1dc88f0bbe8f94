/*
 * Collects the Avanta protocol's sizes, timeouts, block addresses, frame positions and command
 * codes, which the controller, message and factory code index with. Block indexes and counts are
 * in 16-byte EEPROM blocks, not bytes, and the timeouts are passed unchanged to the sender and
 * receiver.
 */
namespace Galdetor.Communication.Avanta
{
    public class AvantaProtocol : Data.Protocol
    {
        /// <summary>
        /// This value and the next equal MSG_LENGTH_ENQ and MSG_LENGTH_ANSWER minus 2, the value a
        /// frame of that length carries in its length byte.
        /// </summary>
        public const int SIZE_OF_READ_BLOCK = 6;
        public const int SIZE_OF_WRITE_BLOCK = 22;
        public const int SIZE_OF_SAMPLE_BLOCK = 56;
        public const int SIZE_OF_BLOCK = 16;
        public const int SIZE_OF_FAILURE_BLOCK = 5;
        public const int TIMEOUT_AVANTA = 300;
        public const int TIMEOUT_LONG = 450;
        public const int MSG_INDEX_LENGTH = 3;
        /// <summary>
        /// Index 6 follows STX, type, ENQ/ACK, length, command and extended command.
        /// </summary>
        public const int MSG_FIRST_DATA_INDEX = 6;
        public const byte FAILURE_BLOCK_INDEX = 11;
        /// <summary>
        /// 5 blocks of 16 bytes give 80 bytes, exactly MAX_FAILURES_IN_MEMORY entries of
        /// SIZE_OF_FAILURE_BLOCK bytes each.
        /// </summary>
        public const byte FAILURE_BLOCK_COUNT = 5;
        public const byte MAX_FAILURES_IN_MEMORY = 16;
        public const byte PARAMETER_BLOCK_INDEX = 3;
        public const byte PARAMETER_BLOCK_COUNT = 4;
        /// <summary>
        /// The counter blocks start at the same block 1 as the version and failure counter, so
        /// counter reads and writes cover that byte too.
        /// </summary>
        public const byte COUNTER_BLOCK_INDEX = 1;
        public const byte COUNTER_BLOCK_COUNT = 2;
        public const byte DFDU_BLOCK_INDEX = 16;
        public const byte VERSION_AND_COUNTER_BLOCK_INDEX = 1;
        public const byte VERSION_AND_COUNTER_BLOCK_FAILURE_INDEX = 3;
        public const byte MSG_LENGTH_ENQ = 8;
        public const byte MSG_LENGTH_NACK = 8;
        public const byte MSG_LENGTH_ANSWER = 24;
        public const byte MSG_LENGTH_LONG_ANSWER = 64;
        public const byte POSITION_IN_MESSAGE_SIZE = 3;
        public const byte COMMANDO_TYPE_READ = 0x52;
        public const byte COMMANDO_TYPE_WRITE = 0x57;
        public const byte COMMANDO_TYPE_ACKNOWLEDGE = 0x41;
        public const byte COMMANDO_TYPE_ERROR = 0x45;
        public const int BAUDRATE = 9600;

        /// <summary>
        /// Byte values placed at fixed frame positions: STX first, ETX last, and ENQ or ACK in byte
        /// 2.
        /// </summary>
        public enum MESSAGE { STX = 0x02, ETX = 0x03, ENQ = 0x05, ACK = 0x06, NACK = 0x15 }

        /// <summary>
        /// Cast to a byte as frame byte 4, which CheckMessageImpl compares between question and
        /// answer.
        /// </summary>
        public enum COMMAND
        {
            IDENTIFICATION = 1,
            SAMPLES = 2,
            CODE_SERIVCE_START = 8,
            CODE_FACTORY_COMMANDO = 9,
            READ_EPROM_BLOCK = 16,
            WRITE_EPROM_BLOCK = 17,
            CODE_SERIVCE_STOP = 31			
		};
		public enum EXT_COMMAND { NONE=0, IDENTIFICATION=11, CODE_SERIVCE=12, CODE_FACTORY=82 };

	}

}
