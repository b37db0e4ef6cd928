using System;
using System.IO;
using System.Text;
using Weldatix.Net.Internet.Serialization.Formatters;

namespace Weldatix.Net.Internet.Serialization.IO
{
    /// <summary>Lettore binario compatto: tipi base piu' ReadObject per un grafo qualsiasi.</summary>
    public class CompactBinaryReader : BinaryReader
    {
        public CompactBinaryReader(Stream input) : base(input, Encoding.UTF8)
        {
        }

        public object ReadObject()
        {
            return CompactBinaryFormatter.Deserialize(this);
        }
    }
}
