using System;
using System.IO;
using System.Text;

namespace Weldatix.Net.Internet.Serialization.IO
{
    /// <summary>Lettore binario (UTF-8) usato da CompactBinaryFormatter e dagli ICompactSerializable.</summary>
    public class CompactBinaryReader : BinaryReader
    {
        public CompactBinaryReader(Stream input) : base(input, Encoding.UTF8)
        {
        }
    }
}
