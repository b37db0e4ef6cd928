using System;
using System.IO;
using System.Text;

namespace Weldatix.Net.Internet.Serialization.IO
{
    /// <summary>Scrittore binario (UTF-8) usato da CompactBinaryFormatter e dagli ICompactSerializable.</summary>
    public class CompactBinaryWriter : BinaryWriter
    {
        public CompactBinaryWriter(Stream output) : base(output, Encoding.UTF8)
        {
        }
    }
}
