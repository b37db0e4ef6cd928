using System;

namespace Weldatix.Open3D.MeshVCG
{
    /// <summary>
    /// casting utility class
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Convert a string to an array of byte terminated by 0 to be used by unmanaged calls
        /// </summary>
        /// <param name="s">string to be converted</param>
        public static byte[] StringToByte(string s)
        {
            if (s == null) s = "";
            // One extra byte holds the terminating zero; a null string becomes a single zero byte.
            byte[] bytes = new byte[s.Length + 1];
            // Non-ASCII characters are written as '?'.
            System.Text.Encoding.ASCII.GetBytes(s, 0, s.Length, bytes, 0);
            bytes[bytes.Length - 1] = 0;
            return bytes;
        }

        /// <summary>
        ///  convert a string in a byte array where string size = bufferSize
        /// </summary>
        public static byte[] StringToByte(string s, int bufferSize)
        {
            // A string exactly as long as the buffer leaves no zero terminator.
            if (bufferSize < s.Length) throw new Exception("String is longer than the buffer size");
            byte[] bytes = new byte[bufferSize];
            System.Text.Encoding.ASCII.GetBytes(s, 0, s.Length, bytes, 0);
            return bytes;
        }


        public static string BytesToString(byte[] buff)
        {
            for (int i = 0; i < buff.Length; i++)
            {
                // Decodes the whole buffer and keeps only the part before the first zero byte.
                if (buff[i] == 0) return System.Text.Encoding.ASCII.GetString(buff).Substring(0, i);
            }
            // A buffer with no zero byte returns its whole contents.
            return System.Text.Encoding.ASCII.GetString(buff);
        }

        public static byte[] ColorToArray(System.Drawing.Color color)
        {
            // Alpha is dropped; order is R, G, B.
            byte[] f = new byte[3];
            f[0] = color.R;
            f[1] = color.G;
            f[2] = color.B;
            return f;
        }
    }
}
