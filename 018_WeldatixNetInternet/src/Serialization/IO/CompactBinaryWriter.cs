using System;
using System.IO;
using System.Text;
using Weldatix.Net.Internet.Serialization.Formatters;

namespace Weldatix.Net.Internet.Serialization.IO
{
    /// <summary>Scrittore binario compatto: tipi base piu' WriteObject per un grafo qualsiasi.</summary>
    public class CompactBinaryWriter : BinaryWriter
    {
        public CompactBinaryWriter(Stream output) : base(output, Encoding.UTF8)
        {
        }

        public void WriteObject(object graph)
        {
            CompactBinaryFormatter.Serialize(this, graph);
        }
    }
}
