using System;

namespace Galdetor.Data
{
  /// <summary>
  /// Formats a 16-bit error code as its high byte followed by its low byte.
  /// </summary>
  public class RENDALIXErrorCode
  {
    static public string ToString(UInt16 errorcode)
    {
      // Convert the value to  2 byte buffer
      Byte[] bytes = BitConverter.GetBytes(errorcode);

      // BitConverter follows machine endianness; on little-endian x86, 0x0102 becomes "1 2".
      return bytes[1].ToString() + " " + bytes[0].ToString();
    }
  }
}
