/*
 * Holds the constants for MCBA boilers: request and answer frame sizes, the 8-byte EEPROM block,
 * start addresses, indexes into read data, timeouts, the bus baud rate and per-boiler layouts for
 * the listed boiler codes. The request sizes match the arrays MCBAMessageFactory builds: 7 for
 * block read, byte write and give signs, 6 for sample read and 10 for block write.
 */
using Galdetor.Data;

namespace Galdetor.Communication.MCBA
{
    public class MCBAProtocol: Protocol
    {
        #region MCBA messages

        public const int MSG_SIZE_REQUEST_READ_EEPROMBLOCK = 7;
        public const int MSG_SIZE_REQUEST_WRITE_BYTE = 7;
        public const int MSG_SIZE_REQUEST_GIVE_SIGNS = 7;
        public const int MSG_SIZE_REQUEST_READ_VALUES = 6;
        public const int MSG_SIZE_REQUEST_WRITE_EEPROM = 10;

        // Answer message length
        public const int MSG_SIZE_ANSWER_READ_VERSION = 8;
        public const int MSG_SIZE_ANSWER_WRITE_BYTE = 4;
        public const int MSG_SIZE_ANSWER_GIVE_SIGNS = 4;
        public const int MSG_SIZE_ANSWER_READ_VALUES = 13;
        public const int MSG_SIZE_ANSWER_READ_PARAMETERS = 11;
        public const int MSG_SIZE_ANSWER_READ_FAILURE = 11;
        public const int MSG_SIZE_ANSWER_READ_ERROR = 11;
        public const int MSG_SIZE_ANSWER_READ_EEPROM = 11;
        public const int MSG_SIZE_ANSWER_READ_STATUS = 6;
        public const int MSG_SIZE_ANSWER_WRITE_EEPROM = 4;
        /// <summary>
        /// Matches the 5-byte read at ADRESS_IDENTIFICATION made by
        /// CreateReadIdentificationMessage.
        /// </summary>
        public const int MSG_SIZE_ANSWER_READ_IDENTIFICATION = 5;
        public const int MSG_SIZE_ANSWER_READ_SERIALNR = 8;

        /// <summary>
        /// A data block in an eeprom has 8 bytes
        /// </summary>
        public const int MCBA_BYTES_PER_BLOCK = 8;

        /// <summary>
        /// defines if the boiler is in failure or note (value 85 (0x55))
        /// </summary>
        public const int STATUS_BOILER_IN_FAILURE = 0x55;

        #endregion

        #region MessageBytes

        /// <summary>
        /// Eight blocks of 8 bytes give 64 bytes from ADRESS_PARAMETERS.
        /// </summary>
        public const int NR_OF_PARAM_BLOCKS_TO_READ = 8;

        #endregion

        #region Adresses

        public const int ADRESS_IDENTIFICATION = 0x00;
        /// <summary>
        /// Failures follow the single identification block; BLOCK_COUNT_FAILURES blocks of 8 bytes,
        /// 7 × 8 = 56, end at 0x08 + 56 = 0x40, where ADRESS_PARAMETERS begins.
        /// </summary>
        public const int ADRESS_FAILURES = 0x08;
        /// <summary>
        /// 0x38 is also the second sample address in both boiler layouts below.
        /// </summary>
        public const int ADRESS_STATUS = 0x38;
        public const int ADRESS_PARAMETERS = 0x40;

        #endregion

        #region IndexDefinitions

        public const int IDENTIFICATION_FAILURE_COUNT_INDEX = 1;

        public const int FAILURE_STATUS_INDEX = 0;
        public const int ERROR_STATUS_INDEX = 2;

        public const int BOILER_STATUS_INDEX = 1;
        #endregion

        #region BlockCounts
        public const int BLOCK_COUNT_FAILURES = 7;
        #endregion

        #region BytesCounts
        public const int BYTE_COUNT_IDENTIFICATION = 5;
        public const int BYTE_COUNT_SERIALNR = 14;
        public const int BYTE_COUNT_VALUES_GAS310_GAS210 = 64;
        public const int BYTE_COUNT_VALUES_MCBA = 32;
        public const int BYTE_COUNT_VALUES_W40W21_W21NL = 24;
        #endregion

        #region Timeouts
        /// <summary>
        /// SHORT and MEDIUM are both 100; GIVESIGNS, at 1000, is the longest wait.
        /// </summary>
        public const int TIMEOUT_SHORT = 100;
        public const int TIMEOUT_MEDIUM = 100;
        public const int TIMEOUT_GIVESIGNS = 1000;
        public const int TIMEOUT_READ_FAILURE = 100;
        public const int TIMEOUT_READ_ERROR = 100;
        public const int TIMEOUT_READ_VALUES = 400;
        public const int TIMEOUT_READ_PARAMETERS = 200;
        public const int TIMEOUT_WRITE_BLOCK = 200;
        public const int TIMEOUT_WRITE_BYTE = 200;
        #endregion

        public const int BAUDRATE = 4800;

        public enum MESSAGE
        {
            NACK = 0x80
        }

        #region BoilerCodes

        public const int GAS310_BOILER_CODE = 44;
        public const int GAS310US_BOILER_CODE = 50; // 50 (0x32);

        public const int GAS310_IDENTIFICATION_ERROR_COUNT_INDEX = 4;

        public const int GAS310_BYTES_PER_ERROR = 14;
        public const int GAS310_BYTES_PER_FAILURE = 14;

        public const int GAS310_ADRESS_SAMPLES1 = 0x00;
        public const int GAS310_ADRESS_SAMPLES2 = 0x38;
        public const int GAS310_ADRESS_ERRORS = 0x9E;
        public const int GAS310_ADRESS_FAILURES_1 = 0x08;
        public const int GAS310_ADRESS_FAILURES_2 = 0x73;
        /// <summary>
        /// 0x43C is 1084, which CreateReadBlockMessage splits into address bytes 0xA8 and 0x3C; the
        /// 14-byte size matches BYTE_COUNT_SERIALNR.
        /// </summary>
        public const int GAS310_ADRESS_SERIALNUMBER = 0x43C;

        /// <summary>
        /// Six records of 14 bytes make 84 bytes, which still fits the one-byte size field of a
        /// block read.
        /// </summary>
        public const int GAS310_SIZE_ERRORS = GAS310_BYTES_PER_ERROR * 6;
        /// <summary>
        /// 48 bytes from 0x00 end at 0x30, so bytes 0x30 to 0x37 lie between this area and the 8
        /// bytes at 0x38.
        /// </summary>
        public const int GAS310_SIZE_SAMPLES1 = MCBA_BYTES_PER_BLOCK * 6;
        public const int GAS310_SIZE_SAMPLES2 = MCBA_BYTES_PER_BLOCK * 1;
        public const int GAS310_SIZE_FAILURES_1 = MCBA_BYTES_PER_BLOCK * 6;
        public const int GAS310_SIZE_FAILURES_2 = MCBA_BYTES_PER_BLOCK * 5;
        /// <summary>
        /// 51 bytes is not a whole number of 8-byte blocks; 6 blocks hold 48.
        /// </summary>
        public const int GAS310_SIZE_PARAMETERS = 51;
        public const int GAS310_SIZE_SERIALNUMBER = 14;

        public const int GAS210_BOILER_CODE = 27;
        public const int GAS210_ADRESS_SAMPLES1 = 0x00;
        public const int GAS210_ADRESS_SAMPLES2 = 0x38;
        /// <summary>
        /// 40 bytes from 0x00 end at 0x28, well before the second area at 0x38.
        /// </summary>
        public const int GAS210_SIZE_SAMPLES1 = MCBA_BYTES_PER_BLOCK * 5;
        public const int GAS210_SIZE_SAMPLES2 = MCBA_BYTES_PER_BLOCK * 1;

        #endregion
    }
}
