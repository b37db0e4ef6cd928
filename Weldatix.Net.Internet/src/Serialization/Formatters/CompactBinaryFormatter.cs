using System;
using System.IO;
using Weldatix.Net.Internet.Serialization.IO;

namespace Weldatix.Net.Internet.Serialization.Formatters
{
    /// <summary>
    /// Serializzazione compatta di argomenti e risultati (RPC, query HTTP): un byte di tipo seguito
    /// dal valore. Tipi base, stringhe, date, guid, enum, array e oggetti ICompactSerializable.
    /// </summary>
    public class CompactBinaryFormatter
    {
        private enum TypeCode : byte
        {
            Null, Boolean, Byte, SByte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Single, Double,
            Decimal, Char, String, DateTime, Guid, ByteArray, Array, Enum, Compact, TimeSpan
        }

        public static byte[] ToByteBuffer(object graph)
        {
            MemoryStream ms = new MemoryStream();
            CompactBinaryWriter w = new CompactBinaryWriter(ms);
            Serialize(w, graph);
            w.Flush();
            return ms.ToArray();
        }

        public static object FromByteBuffer(byte[] buffer)
        {
            return Deserialize(new CompactBinaryReader(new MemoryStream(buffer)));
        }

        private static void Serialize(CompactBinaryWriter w, object graph)
        {
            if (graph == null) { w.Write((byte)TypeCode.Null); return; }
            Type t = graph.GetType();
            if (t.IsEnum) { w.Write((byte)TypeCode.Enum); w.Write(t.AssemblyQualifiedName); w.Write(Convert.ToInt64(graph)); }
            else if (graph is bool) { w.Write((byte)TypeCode.Boolean); w.Write((bool)graph); }
            else if (graph is byte) { w.Write((byte)TypeCode.Byte); w.Write((byte)graph); }
            else if (graph is sbyte) { w.Write((byte)TypeCode.SByte); w.Write((sbyte)graph); }
            else if (graph is short) { w.Write((byte)TypeCode.Int16); w.Write((short)graph); }
            else if (graph is ushort) { w.Write((byte)TypeCode.UInt16); w.Write((ushort)graph); }
            else if (graph is int) { w.Write((byte)TypeCode.Int32); w.Write((int)graph); }
            else if (graph is uint) { w.Write((byte)TypeCode.UInt32); w.Write((uint)graph); }
            else if (graph is long) { w.Write((byte)TypeCode.Int64); w.Write((long)graph); }
            else if (graph is ulong) { w.Write((byte)TypeCode.UInt64); w.Write((ulong)graph); }
            else if (graph is float) { w.Write((byte)TypeCode.Single); w.Write((float)graph); }
            else if (graph is double) { w.Write((byte)TypeCode.Double); w.Write((double)graph); }
            else if (graph is decimal) { w.Write((byte)TypeCode.Decimal); w.Write((decimal)graph); }
            else if (graph is char) { w.Write((byte)TypeCode.Char); w.Write((char)graph); }
            else if (graph is string) { w.Write((byte)TypeCode.String); w.Write((string)graph); }
            else if (graph is DateTime) { w.Write((byte)TypeCode.DateTime); w.Write(((DateTime)graph).ToBinary()); }
            else if (graph is TimeSpan) { w.Write((byte)TypeCode.TimeSpan); w.Write(((TimeSpan)graph).Ticks); }
            else if (graph is Guid) { w.Write((byte)TypeCode.Guid); w.Write(((Guid)graph).ToByteArray()); }
            else if (graph is byte[]) { w.Write((byte)TypeCode.ByteArray); w.Write(((byte[])graph).Length); w.Write((byte[])graph); }
            else if (graph is Array)
            {
                Array a = (Array)graph;
                w.Write((byte)TypeCode.Array);
                w.Write(t.GetElementType().AssemblyQualifiedName);
                w.Write(a.Length);
                foreach (object o in a) Serialize(w, o);
            }
            else if (graph is ICompactSerializable)
            {
                w.Write((byte)TypeCode.Compact);
                w.Write(t.AssemblyQualifiedName);
                ((ICompactSerializable)graph).Serialize(w);
            }
            else throw new MessageException("Type not serializable: " + t.FullName);
        }

        private static object Deserialize(CompactBinaryReader r)
        {
            switch ((TypeCode)r.ReadByte())
            {
                case TypeCode.Null: return null;
                case TypeCode.Boolean: return r.ReadBoolean();
                case TypeCode.Byte: return r.ReadByte();
                case TypeCode.SByte: return r.ReadSByte();
                case TypeCode.Int16: return r.ReadInt16();
                case TypeCode.UInt16: return r.ReadUInt16();
                case TypeCode.Int32: return r.ReadInt32();
                case TypeCode.UInt32: return r.ReadUInt32();
                case TypeCode.Int64: return r.ReadInt64();
                case TypeCode.UInt64: return r.ReadUInt64();
                case TypeCode.Single: return r.ReadSingle();
                case TypeCode.Double: return r.ReadDouble();
                case TypeCode.Decimal: return r.ReadDecimal();
                case TypeCode.Char: return r.ReadChar();
                case TypeCode.String: return r.ReadString();
                case TypeCode.DateTime: return DateTime.FromBinary(r.ReadInt64());
                case TypeCode.TimeSpan: return new TimeSpan(r.ReadInt64());
                case TypeCode.Guid: return new Guid(r.ReadBytes(16));
                case TypeCode.ByteArray: return r.ReadBytes(r.ReadInt32());
                case TypeCode.Enum: return Enum.ToObject(GetType(r.ReadString()), r.ReadInt64());
                case TypeCode.Array:
                    {
                        Type et = GetType(r.ReadString());
                        Array a = Array.CreateInstance(et, r.ReadInt32());
                        for (int i = 0; i < a.Length; i++) a.SetValue(Deserialize(r), i);
                        return a;
                    }
                case TypeCode.Compact:
                    {
                        Type t = GetType(r.ReadString());
                        if (!typeof(ICompactSerializable).IsAssignableFrom(t)) throw new MessageException("Type not serializable: " + t.FullName);
                        ICompactSerializable o = (ICompactSerializable)Activator.CreateInstance(t, true);
                        o.Deserialize(r);
                        return o;
                    }
                default:
                    throw new MessageException("Bad serialized type code");
            }
        }

        private static Type GetType(string name)
        {
            Type t = Type.GetType(name);
            if (t == null) throw new MessageException("Unknown type: " + name);
            return t;
        }
    }
}
