namespace DataUtils
{
    /// <summary>
    /// Frame sizes in bytes (counts of UINT8) used when building Avanta messages.
    /// </summary>
    public static class CalculationGlobals
    {
        /// <summary>
        /// A frame without data: read, sample, identification and service mode requests.
        /// </summary>
        public const int EIGHT_SIZEOF_UINT8 = 8;

        /// <summary>
        /// A frame carrying one 16-byte EEPROM block: the block write.
        /// </summary>
        public const int TWENTYFOUR_SIZEOF_UINT8 = 24;
    }
}
