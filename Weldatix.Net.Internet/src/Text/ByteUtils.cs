using System;

namespace Weldatix.Text
{
    /// <summary>Conversioni intero/byte usate nei buffer dei messaggi (little endian).</summary>
    public class ByteUtils
    {
        public static byte[] ConvertToBytesInt32(int value)
        {
            return new byte[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
        }

        public static int ConvertToInt32(byte[] buffer, int offset)
        {
            return buffer[offset] | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16) | (buffer[offset + 3] << 24);
        }

        public static int ConvertToInt32(byte[] buffer)
        {
            return ConvertToInt32(buffer, 0);
        }
    }
}
