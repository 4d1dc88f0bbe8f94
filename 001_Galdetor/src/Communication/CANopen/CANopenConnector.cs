using System;
using System.Runtime.InteropServices;
using Galdetor.Framework;

namespace Galdetor.Communication.CANopen
{
    /// <summary>
    /// Transport of the "RENDALIX CAN" port: SDO reads and writes through the USB-CAN adapter's
    /// library (BDRcanLib). The library is initialised and started on the first transfer and
    /// stopped by Close. Every call of the library returns 0 on success or one of the error codes
    /// that CANopenProtocol.GetBDRcanLibErrorstring names; a failure is thrown as a
    /// CommunicationException whose message holds that name, which is what the controller looks
    /// for (code 31 = SDO timeout, code 54 = object access not supported).
    /// </summary>
    /// <remarks>
    /// Library functions (cdecl), as this class calls them:
    /// <code>
    /// int BDRcan_Initialize(void);   int BDRcan_Start(void);
    /// int BDRcan_Stop(void);         int BDRcan_Deinitialize(void);
    /// int BDRcan_ReadSDO(uint8 nodeId, uint16 index, uint8 subIndex, uint8 dataType,
    ///                    uint16 txChannel, uint16 rxChannel, uint8 transferMode,
    ///                    uint8* buffer, uint16* length);   // in: buffer size, out: bytes read
    /// int BDRcan_WriteSDO(uint8 nodeId, uint16 index, uint8 subIndex, uint8 dataType,
    ///                     uint16 txChannel, uint16 rxChannel, uint8 transferMode,
    ///                     const uint8* buffer, uint16 length);
    /// </code>
    /// dataType is the code of CANopenProtocol.GetDatatypeCode, txChannel/rxChannel the CAN
    /// identifiers of CANopenChannelController, transferMode CANopenProtocol.SEGMENTED_TRANSFER_MODE.
    /// </remarks>
    public class CANopenConnector
    {
        private const string LIBRARY = "BDRcanLib.dll";

        /// <summary>
        /// Return code of a successful library call.
        /// </summary>
        private const int NO_ERROR = 0;

        /// <summary>
        /// Library codes that mean the wanted state is already there (see GetBDRcanLibErrorstring).
        /// </summary>
        private const int ALREADY_INITIALIZED = 12;
        private const int ALREADY_STARTED = 13;

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        private static extern int BDRcan_Initialize();

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        private static extern int BDRcan_Start();

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        private static extern int BDRcan_Stop();

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        private static extern int BDRcan_Deinitialize();

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        private static extern int BDRcan_ReadSDO(byte nodeId, ushort index, byte subIndex, byte dataType,
            ushort txChannel, ushort rxChannel, byte transferMode, [In, Out] byte[] buffer, ref ushort length);

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        private static extern int BDRcan_WriteSDO(byte nodeId, ushort index, byte subIndex, byte dataType,
            ushort txChannel, ushort rxChannel, byte transferMode, [In] byte[] buffer, ushort length);

        private bool initialized;
        private bool started;

        /// <summary>
        /// Reads the object of the function from its node. Returns BufferLength bytes: what the node
        /// sent, zero-filled if it sent less.
        /// </summary>
        /// <exception cref="CommunicationException">the adapter or the node reported an error</exception>
        public byte[] ReadSDO(CANopenFunction canopenFunction)
        {
            Start();
            byte[] buffer = new byte[canopenFunction.BufferLength];
            ushort length = canopenFunction.BufferLength;
            int result = BDRcan_ReadSDO(canopenFunction.NodeId, canopenFunction.Index, canopenFunction.Subindex, canopenFunction.Datatype,
                canopenFunction.TxChannel, canopenFunction.RxChannel, CANopenProtocol.SEGMENTED_TRANSFER_MODE, buffer, ref length);
            CheckResult(result, "ReadSDO", canopenFunction);
            if (length < buffer.Length)
            {
                Array.Clear(buffer, length, buffer.Length - length);
            }
            return buffer;
        }

        /// <summary>
        /// Writes the first BufferLength bytes of the function's Buffer to the object of the
        /// function on its node.
        /// </summary>
        /// <exception cref="CommunicationException">the adapter or the node reported an error</exception>
        public void WriteSDO(CANopenFunction canopenFunction)
        {
            Start();
            byte[] buffer = canopenFunction.Buffer ?? new byte[0];
            ushort length = (ushort)Math.Min(buffer.Length, canopenFunction.BufferLength);
            int result = BDRcan_WriteSDO(canopenFunction.NodeId, canopenFunction.Index, canopenFunction.Subindex, canopenFunction.Datatype,
                canopenFunction.TxChannel, canopenFunction.RxChannel, CANopenProtocol.SEGMENTED_TRANSFER_MODE, buffer, length);
            CheckResult(result, "WriteSDO", canopenFunction);
        }

        /// <summary>
        /// Stops and releases the adapter if this connector started it; does nothing otherwise, so
        /// the library is not touched when no transfer was made.
        /// </summary>
        public void Close()
        {
            if (started)
            {
                started = false;
                LogIfFailed(BDRcan_Stop(), "Stop");
            }
            if (initialized)
            {
                initialized = false;
                LogIfFailed(BDRcan_Deinitialize(), "Deinitialize");
            }
        }

        private void Start()
        {
            if (!initialized)
            {
                int result = BDRcan_Initialize();
                if (result != NO_ERROR && result != ALREADY_INITIALIZED)
                {
                    throw CreateException(result, "Initialize");
                }
                initialized = true;
            }
            if (!started)
            {
                int result = BDRcan_Start();
                if (result != NO_ERROR && result != ALREADY_STARTED)
                {
                    throw CreateException(result, "Start");
                }
                started = true;
            }
        }

        private static void CheckResult(int result, string operation, CANopenFunction canopenFunction)
        {
            if (result != NO_ERROR)
            {
                throw CreateException(result, string.Format("{0} node {1} object 0x{2:X4}/{3}", operation,
                    canopenFunction.NodeId, canopenFunction.Index, canopenFunction.Subindex));
            }
        }

        private static CommunicationException CreateException(int result, string operation)
        {
            return new CommunicationException(string.Format("CAN adapter {0} failed: {1} ({2})", operation,
                CANopenProtocol.GetBDRcanLibErrorstring((byte)result), result));
        }

        private static void LogIfFailed(int result, string operation)
        {
            if (result != NO_ERROR)
            {
                ApplicationExpert.Instance.Logger.Warning(CreateException(result, operation).Message);
            }
        }
    }
}
