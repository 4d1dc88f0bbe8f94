/*
 * Holds constants for the Siemens BSB link: object numbers, timeouts and byte offsets into sample
 * data. It also keeps a table of data type names and their sizes in bytes, which is read through
 * GetDataTypeSize.
 */
using System.Collections.Generic;

namespace Galdetor.Communication.SiemensBSB
{
    public class SiemensBSBProtocol : Data.Protocol
    {
        #region CONST

        public const int IDENTIFICATION_DATA_SIZE = 2;
        public const int IDENTIFICATION_BLOCK_SIZE = 9;
        public const uint EVENTSAMPLE_BLOCK_SIZE = 58;
        public const int RAW_SAMPLE_DATA_SIZE = 17;

        public const int FLOW_TEMPERATURE_SIZE = 2;
        public const int RETURN_TEMPERATURE_SIZE = 2;
        public const int DIGITAL_SIGNALS_SIZE = 2;
        public const ushort STATUS_COMMAND_FLAG_SIZE = 1;

        /// <summary>
        /// Trend blocks sit 0x11 (17) bytes apart, matching RAW_SAMPLE_DATA_SIZE, so the third
        /// block ends at 0x33, where the flow temperature starts.
        /// </summary>
        public const uint TRENDING_BLOCK_1_INDEX = 0x00;
        public const uint TRENDING_BLOCK_2_INDEX = 0x11;
        public const uint TRENDING_BLOCK_3_INDEX = 0x22;

        /// <summary>
        /// RAWDATA offsets index within one 17-byte raw sample, where 0x10 is the last byte; the
        /// other offsets index within the event sample, where 0x39 is byte 57, the last of
        /// EVENTSAMPLE_BLOCK_SIZE.
        /// </summary>
        public const int FLOW_TEMPERATURE_RAWDATA_INDEX = 0x00;
        public const int FLOW_TEMPERATURE_INDEX = 0x33;

        public const int RETURN_TEMPERATURE_RAWDATA_INDEX = 0x02;
        public const int RETURN_TEMPERATURE_INDEX = 0x35;

        public const int DIGITAL_SIGNALS_RAWDATA_INDEX = 0x0F;
        public const int DIGITAL_SIGNALS_INDEX = 0x37;

        public const int PUMP_SPEED_RAWDATA_INDEX = 0x10;
        public const int PUMP_SPEED_INDEX = 0x39;

        /// <summary>
        /// The message factory adds an object number to this value, so 0x05 ends up in the frame's
        /// destination byte.
        /// </summary>
        public const uint DEFAULT_DESTINATION_ADRESS = 0x050000;

        /// <summary>
        /// Several members share 6000, which C# allows, so turning 6000 back into a member name is
        /// ambiguous.
        /// </summary>
        public enum READ_TIMEOUT_MS
        {
            SAMPLE = 10000,
            SAMPLE_DATAPOINT = 6000,
            IDENTIFICATION = 6000,
            PARAMETER = 6000,
            COUNTER = 6000,
            ERROR_AND_FAILURE = 6000
        };

        public const ushort DEVICE_TYPE_OBJECT_NR = 100;
        public const ushort TRENDING_BLOCK_1_ACTIVATION_OBJECT_NR = 9911;
        public const ushort TRENDING_BLOCK_2_ACTIVATION_OBJECT_NR = 9912;
        public const ushort TRENDING_BLOCK_3_ACTIVATION_OBJECT_NR = 9915;
        public const ushort TRENDING_BLOCK_1_OBJECT_NR = 9901;
        public const ushort TRENDING_BLOCK_2_OBJECT_NR = 9902;
        public const ushort TRENDING_BLOCK_3_OBJECT_NR = 9905;
        public const ushort RESET_ERRORS_AND_FAILURES_OBJECT_NR = 1767;

        public const uint READ_TIMEOUT_SIEMENS_MS = 100;

        public const double ENABLE_TRENDBLOCKS_INTERVAL_HOURS = 2;

        public const ushort BSB_ONLY = 3;
        public const ushort RESULT_OK = 0;
        public const uint PARAMETER_TYPE_INDEX = 1;
        public const int BOILER_CODE = 1;
        public const string PORT_NAME = "OCI700/LPB";

        public const byte LBLOCK_REQUEST_SERVICECODE = 0x06;

		/// <summary>
		/// Keys are matched case-sensitively by the default string comparer.
		/// </summary>
		private static Dictionary<string, uint> DataSizeMapping = new Dictionary<string, uint>()
		{
			{ "VALB", 1},
			{ "VALI8", 1},
			{ "VALI", 2},
			{ "VALN", 2},
			{ "VALI32", 4},
			{ "VALMN8", 1},
			{ "VALN8", 1},
			{ "VALME8", 1},
			{ "VALME", 2},
			{ "VALMV", 2},
			{ "VALDATE", 8},
			{ "FieldB", 1},
			{ "FieldI8", 1},
			{ "FieldI", 2},
			{ "FieldI32", 4},
			{ "FieldME8", 1},
			{ "FieldMN8", 1},
			{ "FieldME", 2},
			{ "FieldMN", 2},
			{ "FieldMV", 2},
			{ "FieldS8", 1},
			{ "FieldS", 2},
			{ "LFieldT", 4},
			{ "LFieldTOD", 2},
		};


		#endregion

		/// <summary>
		/// Any name not in the table gives 0: "VALI32" gives 4 and "VALI64" gives 0, so callers
		/// must read 0 as unsupported.
		/// </summary>
		public static uint GetDataTypeSize(string dataType)
		{
			if (DataSizeMapping.ContainsKey(dataType))
			{
				return DataSizeMapping[dataType];
			}
			else
			{
				//Not supported
				return 0;
			}
		}
	}
}
