using System;
using System.Collections.Generic;
using Galdetor.Data;
using Galdetor.Framework;

namespace Galdetor.Communication.CANopen
{
    /// <summary>
    /// Definitions of the CANopen protocol
    /// </summary>
    public class CANopenProtocol : Protocol
    {
        #region CAN Protocol

        /// <summary>
        /// The Function index containing the identification data
        /// </summary>
        public const UInt16 IDENTIFICATION_FUNCTION_INDEX = 0x2001;

        /// <summary>
        /// Total size of identifier data
        /// </summary>
        public const Int32 BOILER_IDENTIFIER_DATA_SIZE = 0x1F;  // = 31

        /// <summary>
        /// Boiler type data index
        /// </summary>
        public const Int32 BOILER_TYPE_DATA_INDEX = 0x00;

        /// <summary>
        /// Parameter type data index
        /// </summary>
        public const Int32 PARAMETER_TYPE_DATA_INDEX = 0x02;

        /// <summary>
        /// SubIndex of the boilertype data within the 'Identification' Function
        /// </summary>
        public const Byte BOILER_TYPE_FUNCTION_SUBINDEX = 0x02;

        /// <summary>
        /// SubIndex of the parametertype data within the 'Identification' Function
        /// </summary>
        public const Byte PARAMETER_TYPE_FUNCTION_SUBINDEX = 0x05;

        /// <summary>
        /// Datatype of the boiler type field.
        /// </summary>
        public const String BOILER_TYPE_DATATYPE = "UINT16";

        /// <summary>
        /// Datatype of the parameter type field.
        /// </summary>
        public const String PARAMETER_TYPE_DATATYPE = "UINT16";

        /// <summary>
        /// The serialnumber data index.
        /// </summary>
        public const Int32 SERIALNUMBER_DATA_INDEX = 0x04;

        /// <summary>
        /// SubIndex of the serial number within the 'Identification' Function
        /// </summary>
        public const Byte SERIALNUMBER_SUBINDEX = 0x0A;     // = 10

        /// <summary>
        /// Datatype of the serialnumber field.
        /// </summary>
        public const String SERIALNUMBER_DATATYPE = "UINT32";

        /// <summary>
        /// Total size of serial number
        /// </summary>
        public const Int32 SERIALNUMBER_DATA_LENGTH = 0x04;

        /// <summary>
        /// Boiler Devicename data index.
        /// </summary>
        public const Int32 DEVICENAME_DATA_INDEX = 0x0B;

        /// <summary>
        /// The Function index containing the Devicename
        /// </summary>
        public const UInt16 DEVICENAME_FUNCTION_INDEX = 0x300F;

        /// <summary>
        /// SubIndex of the Devicename within the 'Devicename' Function
        /// </summary>
        public const Byte DEVICENAME_FUNCTION_SUBINDEX = 0x00;

        /// <summary>
        /// Total size of the device name
        /// </summary>
        public const Int32 DEVICENAME_DATA_LENGTH = 0x14;   // 20 Bytes

        /// <summary>
        /// Datatype of the device name field.
        /// </summary>
        public const String DEVICENAME_DATATYPE = "VISIBLESTRING";

        /// <summary>
        /// DF data index.
        /// </summary>
        public const Int32 DF_DATA_INDEX = 0x08;

        /// <summary>
        /// DU data index.
        /// </summary>
        public const Int32 DU_DATA_INDEX = 0x09;

        /// <summary>
        /// Current operating level data index.
        /// </summary>
        public const Int32 USERLEVEL_DATA_INDEX = 0x0A;

        /// <summary>
        /// Index of the error type field
        /// </summary>
        public const Int32 ERROR_TYPE_DATA_INDEX = 0x00;

        /// <summary>
        /// Error type field index
        /// </summary>
        public const UInt16 ERROR_TYPE_INDEX = 0x2004;

        /// <summary>
        /// CAN ERROR STATE Reset index: Function index for resetting the current error states (state and type)
        /// </summary>
        public const UInt16 ERROR_RESET_INDEX = 0x1003;

        /// <summary>
        /// CAN ERROR STATE Reset sub-index: Index within the Function for resetting the current error states (state and type)
        /// </summary>
        public const Byte ERROR_RESET_SUBINDEX = 0x00;

        /// <summary>
        /// CAN ERROR STATE Reset datatype: Datatype for resetting the current error states (state and type)
        /// 1 byte
        /// </summary>
        public const String ERROR_RESET_DATATYPE = "UINT8";

        /// <summary>
        /// CAN ERROR STATE Reset byte index: Byte index within the data buffer for resetting the current error states (state and type)
        /// </summary>
        public const Int32 ERROR_RESET_BYTE_INDEX = 0;

        /// <summary>
        /// CAN ERROR STATE Reset nullification: Enter this byte value for resetting the current error states (state and type)
        /// </summary>
        public const Byte ERROR_RESET_DATA = 0x00;

        /// <summary>
        /// Error state data index (bit)
        /// </summary>
        public const Int32 ERROR_STATE_INDEX = 0x00;

        /// <summary>
        /// Error state: No error
        /// </summary>
        public const Byte ERROR_STATE_NOERROR = 0xFF;
        #endregion

        #region CAN command protocol

        /// <summary>
        /// Function index for handling CAN commands for boiler configuration
        /// </summary>
        public const Int32 CAN_CMD_INDEX = 0x4000;

        /// <summary>
        /// SubIndex within the CAN command Function for writing the CAN command message (Message ID und CAN command)
        /// </summary>
        public const Int32 CAN_CMD_MSG_SUBINDEX = 0x01;

        /// <summary>
        /// Datatype of the CAN command message content (Message ID und CAN command)
        /// </summary>
        public const String CAN_CMD_MSG_DATATYPE = "OCTETSTRING";

        /// <summary>
        /// SubIndex within the CAN command Function for setting the request state (Idle or Processing)
        /// </summary>
        public const Int32 CAN_CMD_STATE_SUBINDEX = 0x02;

        /// <summary>
        /// Datatype for setting the request state (Idle or Processing)
        /// </summary>
        public const String CAN_CMD_STATE_DATATYPE = "UINT8";

        /// <summary>
        /// SubIndex within the CAN command Function for requesting the CAN command response
        /// </summary>
        public const Int32 CAN_CMD_RESPONSE_SUBINDEX = 0x03;

        /// <summary>
        /// Maximum CAN command response data size
        /// </summary>
        public const Int32 CAN_CMD_RESPONSE_MAXLENGTH = 0x14;

        /// <summary>
        /// Datatype of the command response
        /// </summary>
        public const String CAN_CMD_RESPONSE_DATATYPE = "OCTETSTRING";
        #endregion

        #region authentification

        /// <summary>
        /// Request function index containing the 32 bit token to do authorisation
        /// from customer to boiler (readlevel)
        /// </summary>
        public const Int32 AUTHENTICATION_TOKEN_INDEX = 0x4001;

        /// <summary>
        /// Index of the 32 bit token within the authorisation request function
        /// </summary>
        public const Int32 AUTHENTICATION_TOKEN_SUBINDEX = 0x00;

        /// <summary>
        /// Size of the 32 bit token within the authorisation request function
        /// </summary>
        public const Int32 AUTHENTICATION_TOKEN_LENGTH = 0x04; // 4 Bytes

        /// <summary>
        /// Request function index containing informations about the response
        /// from boiler to customer (writelevel)
        /// </summary>
        public const Int32 AUTHENTICATION_RESPONSE_INDEX = 0x4003;

        /// <summary>
        /// First index of the response information within the
        /// response request function index for writelevel
        /// </summary>
        public const Byte AUTHENTICATION_RESPONSE_SUBINDEX1 = 0x01;

        /// <summary>
        /// Second index of the response information within the
        /// response request function index for writelevel
        /// </summary>
        public const Byte AUTHENTICATION_RESPONSE_SUBINDEX2 = 0x02;

        /// <summary>
        /// Index of the requested user level within the
        /// response request function index for writelevel
        /// </summary>
        public const Byte AUTHENTICATION_REQUEST_USERLEVEL_SUBINDEX = 0x03;

        /// <summary>
        /// Function index containing the current writelevel of the boiler
        /// </summary>
        public const Int32 USERLEVEL_INDEX = 0x4002;

        /// <summary>
        /// SubIndex of the current writelevel by the accesslevel function index
        /// </summary>
        public const Byte USERLEVEL_SUBINDEX = 0x00;

        /// <summary>
        /// Function index containing freechannels of the boiler
        /// </summary>
        public const Int32 AUTHENTICATION_FREECHANNEL_INDEX = 0x4004;

        /// <summary>
        /// Index of the freechannels within the authorisation freechannel function
        /// </summary>
        public const Int32 AUTHENTICATION_FREECHANNEL_SUBINDEX = 0x00;

        /// <summary>
        /// Size of the freechannels within the authorisation request function
        /// </summary>
        public const Int32 AUTHENTICATION_FREECHANNEL_LENGTH = 0x01; // 1 Byte

        /// <summary>
        /// Datatype of the freechannels field.
        /// </summary>
        public const String AUTHENTICATION_FREECHANNEL_DATATYPE = "UINT8";

        /// <summary>
        /// Datatype of the token (param read enable) field.
        /// </summary>
        public const String AUTHENTICATION_DATATYPE = "UINT32";

        /// <summary>
        /// Fixed key to calculate the auhtentificaion response at RENDALIX manufacturing use only
        /// </summary>
        public const UInt32 AUTHENTICATION_RENDALIX_KEY = 0x15F2A47F; //= 368026687
        #endregion

        #region CAN error handling

        /// <summary>
        /// Sdo timeout error code
        /// </summary>
        public const Byte SDO_TIMEOUT_ERROR = 0x1F;

        /// <summary>
        /// Error code for a non existing sdo object
        /// </summary>
        public const Byte SDO_OBJECT_NOT_EXIST_ERROR = 0x32;
        #endregion

        #region RENDALIX specific

        /// <summary>
        /// Configuration number subindex
        /// </summary>
        public const Int32 BOILER_CONFIG_NR_SUBINDEX = 0x01; //= 1

        /// <summary>
        /// Configuration number byte index
        /// </summary>
        public const Int32 BOILER_CONFIG_NR_BYTE_INDEX = 0x00;

        /// <summary>
        /// Datatype of the configuration number field
        /// </summary>
        public const String BOILER_CONFIG_NR_DATATYPE = "OCTETSTRING";

        /// <summary>
        /// Configuration number flag state subindex
        /// </summary>
        public const Int32 BOILER_CONFIG_NR_SUBINDEX_FLAG_STATE = 0x02;

        /// <summary>
        /// Configuration number response subindex
        /// </summary>
        public const Int32 BOILER_CONFIG_NR_SUBINDEX_RESPONSE = 0x03;

        /// <summary>
        /// The CAN-ARRAY count datatype
        /// </summary>
        public const String ARRAY_COUNT_DATATYPE = "UINT8";

        /// <summary>
        /// subindex of arraycount
        /// </summary>
        public const Byte ARRAY_COUNT_SUBINDEX = 0x00;

        /// <summary>
        /// arraycount data index.
        /// </summary>
        public const Int32 ARRAY_COUNT_DATA_INDEX = 0x00;

        /// <summary>
        /// subindex of start address of array entries
        /// </summary>
        public const Byte ARRAY_ENTRYPOINT_SUBINDEX = 0x01;

        /// <summary>
        /// The default value for list element readout
        /// </summary>
        public const Byte ARRAY_DEFAULT_VALUE = 0xFF;

        /// <summary>
        /// subindex of first array entry
        /// </summary>
        public const Int32 ARRAY_START_SUBINDEX = 0x01;

        /// <summary>
        /// specifies segmented transfermode
        /// </summary>
        public const Byte SEGMENTED_TRANSFER_MODE = 0x00;

        /// <summary>
        /// specifies block transfermode
        /// </summary>
        public const Byte BLOCK_TRANSFER_MODE = 0x01;
        #endregion

        #region General definitions

        /// <summary>
        /// Initial value of the web server's node id
        /// </summary>
        public const Byte DEFAULT_NODE_ID = 0x01;

        /// <summary>
        /// The USB-CANopen port name
        /// </summary>
        public const String PORT_NAME = "RENDALIX CAN";

        /// <summary>
        /// The boiler's node id.
        /// </summary>
        public const Byte CAN_MASTER_NODE_ID = 0x01;

        /// <summary>
        /// Reserved node_id for libfunctionality
        /// </summary>
        public const Byte RESERVED_NODE_ID = 0x02;

        /// <summary>
        /// maximum number of retries per accesslevel continuos call
        /// </summary>
        public const UInt32 MAX_RETRIES = 0x02;

        /// <summary>
        /// Min writelevel
        /// </summary>
        public const UInt32 MIN_WRITELEVEL = 1;

        /// <summary>
        /// Max writelevel
        /// </summary>
        public const UInt32 MAX_WRITELEVEL = 5;

        /// <summary>
        /// Min readlevel
        /// </summary>
        public const UInt32 MIN_READLEVEL = 1;

        /// <summary>
        /// Max readlevel
        /// </summary>
        public const UInt32 MAX_READLEVEL = 5;

        /// <summary>
        /// Error code for an internal lib error at runtime
        /// </summary>
        public const Byte ACCESSLEVEL_LIB_ERROR = 0x36;
        #endregion

        #region Slave assignment

        /// <summary>
        /// Reserved Slave Assignment index
        /// </summary>
        public const Int32 SLAVE_ASSIGNMENT_INDEX = 0x1F85;  //8069

        /// <summary>
        /// Minimum slave node address
        /// </summary>
        public const Byte SLAVE_ASSIGNMENT_MIN_SLAVE_NODE_ID = 0x03;

        /// <summary>
        /// Maximum slave node address
        /// </summary>
        public const Byte SLAVE_ASSIGNMENT_MAX_SLAVE_NODE_ID = 0x3F;

        /// <summary>
        /// Slave Assignment datatype
        /// </summary>
        public const String SLAVE_ASSIGNMENT_DATATYPE = "UINT32";

        /// <summary>
        /// Slave Assignment SubIndex for the slave count
        /// </summary>
        public const Int32 SLAVE_ASSIGNMENT_COUNT_SUBINDEX = 0x00;

        /// <summary>
        /// Slave Assignment count datatype
        /// </summary>
        public const String SLAVE_ASSIGNMENT_COUNT_DATATYPE = "UINT8";

        #endregion

        #region Default time slice values
        /// <summary>
        /// Default transmit time slice value
        /// </summary>
        public const ushort DEFAULT_TX_CHANNEL = 1536;

        /// <summary>
        /// Default receive time slice value
        /// </summary>
        public const ushort DEFAULT_RX_CHANNEL = 1408;
        #endregion

        #region Class methods

        /// <summary>
        /// Check if the given connection string is a valid CANopen connection string
        /// </summary>
        /// <param name="connectionString"></param>
        public static bool IsCANopenPort(string connectionString)
        {
            // The match is exact and case-sensitive against PORT_NAME. The null/empty guard lets
            // callers pass an unset connection string and get false instead of an exception.
            return (!string.IsNullOrEmpty(connectionString) && connectionString.Equals(PORT_NAME));
        }

        /// <summary>
        /// Get RENDALIX-CAN lib error string
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns>Returns a string containing information about the errorcode</returns>
        public static string GetBDRcanLibErrorstring(byte errorCode)
        {
            // These are the error codes of the adapter library, grouped in tens by area: 1x
            // library state, 2x stack, 3x SDO transfer, 4x value range and 5x object access. Any
            // code not listed, including 0, maps to "Unknown errorcode" rather than throwing.
            switch (errorCode)
            {
                case (10):
                    return "BDRCAN_LIBRARY_NOT_INITIALIZED";
                case (11):
                    return "BDRCAN_LIBRARY_NOT_STARTED";
                case (12):
                    return "BDRCAN_LIBRARY_ALREADY_INITIALIZED";
                case (13):
                    return "BDRCAN_LIBRARY_ALREADY_STARTED";
                case (20):
                    return "BDRCAN_LIBRARY_STACK_ERROR";
                case (21):
                    return "BDRCAN_LIBRARY_STACK_USB_ERROR";
                case (22):
                    return "BDRCAN_LIBRARY_STACK_INIT";
                case (23):
                    return "BDRCAN_LIBRARY_STACK_TIMEOUT_INIT";
                case (24):
                    return "BDRCAN_LIBRARY_STACK_ACTIVE";
                case (30):
                    return "BDRCAN_LIBRARY_SDO_ERROR";
                // Code 31 (0x1F) is the same value as SDO_TIMEOUT_ERROR, so the constant and this
                // text must stay in step.
                case (31):
                    return "BDRCAN_LIBRARY_SDO_TIMEOUT";
                case (32):
                    return "BDRCAN_LIBRARY_SDO_INVALID_VALUE";
                case (33):
                    return "BDRCAN_LIBRARY_SDO_BUSY";
                case (40):
                    return "BDRCAN_LIBRARY_SDO_VALUE_TO_HIGH";
                case (41):
                    return "BDRCAN_LIBRARY_SDO_VALUE_TO_LOW";
                case (42):
                    return "BDRCAN_LIBRARY_SDO_VALUE_RANGE_ERROR";
                // Code 50 (0x32) is the same value as SDO_OBJECT_NOT_EXIST_ERROR, so the constant
                // and this text must stay in step.
                case (50):
                    return "BDRCAN_LIBRARY_SDO_OBJECT_NOT_EXISTS";
                case (51):
                    return "BDRCAN_LIBRARY_SDO_INDEX_NOT_EXISTS";
                case (52):
                    return "BDRCAN_LIBRARY_SDO_WRITE_ONLY";
                case (53):
                    return "BDRCAN_LIBRARY_SDO_READ_ONLY";
                // Code 54 (0x36) is the same value as ACCESSLEVEL_LIB_ERROR.
                case (54):
                    return "BDRCAN_LIBRARY_SDO_UNSUPPORTED_ACCESS";
                default:
                    return "Unknown errorcode";
            }
        }

        /// <summary>
        /// User levels mapping from web server USER-LEVEL to WritePermission CANopen USER-LEVEL
        /// </summary>
        private static readonly KeyValuePair<UserLevel, UInt32>[] userLevelMapping =
                             {
                                 new KeyValuePair<UserLevel, UInt32>(UserLevel.GUEST, 1),
                                 new KeyValuePair<UserLevel, UInt32>(UserLevel.SERVICE, 2),
                                 new KeyValuePair<UserLevel, UInt32>(UserLevel.EXPERT, 3),
                                 new KeyValuePair<UserLevel, UInt32>(UserLevel.FACTORY, 4),
                                 new KeyValuePair<UserLevel, UInt32>(UserLevel.SUPERVISOR, 5)
                             };

        /// <summary>
        /// Get CANopen userlevel from given userlevel
        /// </summary>
        /// <param name="userLevel">The userlevel of galdetor library</param>
        /// <returns>The equivalent CANopen userlevel</returns>
        public static UInt32 GetCANopenUserLevel(UserLevel userLevel)
        {
            // The lookup is a linear scan over five pairs, and the first matching key is returned.
            // A duplicate key in the mapping would shadow its later entries.
            foreach (var mapping in userLevelMapping)
            {
                if (mapping.Key == userLevel) return mapping.Value;
            }
            // Every UserLevel missing from userLevelMapping ends here, so adding a new enum member
            // without a mapping entry makes this method throw instead of returning a default. This
            // is the opposite of GetUserLevel, which never throws.
            throw new ArgumentException(string.Format("Invalid value for UserLevel: {0}", userLevel));
        }

        /// <summary>
        /// Get UserLevel for given CANopen userlevel
        /// </summary>
        /// <param name="canopenUserLevel">The CANopen userlevel</param>
        /// <returns>The equivalent userlevel, if no equivalent exists, the ENDUSER level will be returned.</returns>
        public static UserLevel GetUserLevel(UInt32 canopenUserLevel)
        {
            // The first entry whose value matches wins. Two tool levels mapped to the same CANopen
            // number would make the later one unreachable in this direction, so keep the values
            // unique.
            foreach (var mapping in userLevelMapping)
            {
                if (mapping.Value == canopenUserLevel) return mapping.Key;
            }

            //error occured
            ApplicationExpert.Instance.Logger.Debug(
                string.Format("Failed to get userlevel. CANopen userlevel {0} does not exist in userlevel dictionary!", 
                                            canopenUserLevel));

            // An unmapped device level, such as 0 or anything above 5, silently becomes GUEST,
            // the lowest tool level. Callers cannot tell a real level 1 from a failed lookup
            // except through the debug log.
            return UserLevel.GUEST;
        }

        /// <summary>
        /// Returns the data type code for the specified data type.
        /// </summary>
        public static byte GetDatatypeCode(string dataType)
        {
            // The comparison ignores case, so "uint16" and "UINT16" map to the same code. A null
            // dataType throws a NullReferenceException here because ToUpper is called on it
            // directly.
            switch (dataType.ToUpper())
            {
                // These codes follow the order of the CANopen basic data types: BOOLEAN is 1 up to
                // UNSIGNED32 at 7, REAL32 is 8, VISIBLE_STRING is 9, OCTET_STRING is 0x0A and
                // DOMAIN is 0x0F. Changing a value here breaks agreement with the device's type
                // codes.
                case "BOOL":
                    return 0x01;

                case "INT8":
                    return 0x02;

                case "INT16":
                    return 0x03;

                case "INT32":
                    return 0x04;

                // UINT8 is used for the command state, the error reset byte, the array count and
                // the free-channel field.
                case "UINT8":
                    return 0x05;

                // UINT16 is the type of both the boiler type and the parameter type fields.
                case "UINT16":
                    return 0x06;

                // UINT32 is used for the serial number, the authentication token and the slave
                // assignment entries.
                case "UINT32":
                    return 0x07;

                case "REAL32":
                    return 0x08;

                // VISIBLESTRING is the type of the 20-byte device name.
                case "VISIBLESTRING":
                    return 0x09;

                // OCTETSTRING is the type used for the CAN command message, the command response
                // and the configuration number.
                case "OCTETSTRING":
                    return 0x0A;

                case "DOMAIN":
                    return 0x0F;
            }

            // An unknown or misspelled type name returns 0x00 rather than throwing. 0x00 is not
            // used by any listed type, so callers must treat it as "no code". Sized types such as
            // UINT24 or INT64 have a size in GetDatatypeSize but no code here, so they also yield
            // 0x00.
            return 0x00;
        }

        /// <summary>
        /// Returns the data type size for the specified data type.
        /// </summary>
        /// <param name="dataType"></param>
        public static ushort GetDatatypeSize(string dataType)
        {
            // The name is upper-cased before the switch, so the case labels must stay in upper
            // case. A null dataType throws here, as it does in GetDatatypeCode.
            dataType = dataType.ToUpper();
            switch (dataType)
            {
                case "BOOL":
                    return 1;

                case "UINT8":
                    return 1;

                // Two bytes, matching the boiler type and parameter type fields read from the
                // identification function.
                case "UINT16":
                    return 2;
                    
                // Four bytes, matching SERIALNUMBER_DATA_LENGTH and AUTHENTICATION_TOKEN_LENGTH.
                case "UINT32":
                    return 4;

                case "INT8":
                    return 1;

                case "INT16":
                    return 2;

                case "INT32":
                    return 4;

                case "REAL32":
                    return 4;

                // The odd-width integer types (24, 40, 48 and 56 bit) have sizes here but no type
                // code in GetDatatypeCode.
                case "UINT24":
                    return 3;

                case "UINT40":
                    return 5;

                case "UINT48":
                    return 6;

                case "UINT56":
                    return 7;

                case "UINT64":
                    return 8;

                case "INT24":
                    return 3;

                case "INT40":
                    return 5;

                case "INT48":
                    return 6;

                case "INT56":
                    return 7;

                case "INT64":
                    return 8;

                case "REAL64":
                    return 8;
            }

            // An unknown name returns 0, and a caller that allocates a buffer from this value gets
            // an empty one. VISIBLESTRING, OCTETSTRING and DOMAIN have no fixed size and also
            // return 0, so their lengths come from the separate *_LENGTH constants, such as the 20
            // bytes in DEVICENAME_DATA_LENGTH.
            return 0;
        }
        #endregion

        #region Type definitions

        /// <summary>
        /// Object dictionary object types
        /// </summary>
        public enum ObjectType
        {
            /// <summary>
            /// Array with limited data type size
            /// </summary>
            ARRAY = 0x00,

            /// <summary>
            /// Array with containing an individiual list of sub objects
            /// </summary>
            RECORD = 0x01
        };

        /// <summary>
        /// Request state of the CAN command response flag
        /// </summary>
        public enum CommandState
        {
            /// <summary>
            /// Unknown is -1 so that it cannot collide with any state value read from the device,
            /// which is transferred as UINT8 (CAN_CMD_STATE_DATATYPE).
            /// </summary>
            Unknown = -1,   /* Unknown state */
            /// <summary>
            /// Idle is the state in which the next command may be written to CAN_CMD_MSG_SUBINDEX.
            /// </summary>
            Idle = 0,       /* Command interface is ready for next command */
            Processing = 1, /* Command is currently in progress and a command response is not available yet */
            /// <summary>
            /// Done means a response is expected, so the response subindex
            /// (CAN_CMD_RESPONSE_SUBINDEX) is read only after this state is seen. Reading it while
            /// the state is Processing has no response available yet.
            /// </summary>
            Done = 2,       /* The requested command was successful and a response is expected */
        }

        /// <summary>
        /// CAN error types
        /// </summary>
        public enum ErrorType
        {
            /// <summary>
            ///  Failure responses
            /// </summary>
            FAILURE = 0x00,

            /// <summary>
            /// Errors triggered for example the temperature exceed the maximum value
            /// </summary>
            ERROR = 0x03,

            /// <summary>
            /// Errors triggered for example the temperature exceed the limit temperature setting
            /// </summary>
            WARNING = 0x06,

            /// <summary>
            /// Any unidentified error types
            /// </summary>
            UNKNOWN = 0x07
        };
        #endregion
    }
}
