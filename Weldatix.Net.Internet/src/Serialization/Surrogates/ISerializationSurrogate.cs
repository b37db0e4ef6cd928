/*
 * Contract for an object that reads and writes values of another type, tagged by a settable short
 * handle.
 */
using System;
using Weldatix.Net.Internet.Serialization.IO;

namespace Weldatix.Net.Internet.Serialization.Surrogates
{
    public interface ISerializationSurrogate
    {
        short TypeHandle { get; set; }
        Type ActualType { get; }
        Object Read(CompactBinaryReader reader);
        void Write(CompactBinaryWriter writer, Object graph);
    }
}
