namespace Galdetor.Data
{
    /// <summary>
    /// The medium argument of the OCI700 interface library (OCI700.dll, Wrapper* functions): which
    /// interface the library talks through. The program only uses the OCI700 USB interface.
    /// </summary>
    public enum RS_232_INTERFACE
    {
        /// <summary>
        /// The Siemens OCI700 USB-BSB/LPB service interface.
        /// </summary>
        OCI700 = 0
    }
}
