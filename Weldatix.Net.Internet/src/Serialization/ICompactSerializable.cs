/*
 * Contract for types that write and read themselves with the compact binary writer and reader.
 */
using Weldatix.Net.Internet.Serialization.IO;

namespace Weldatix.Net.Internet.Serialization
{
    public interface ICompactSerializable
    {
        void Serialize(CompactBinaryWriter writer);
        void Deserialize(CompactBinaryReader reader);
    }
}
