/*
 * Node of the chunk tree built by AutodeskWriter. Its payload is a ByteArray that starts with 32
 * bytes of capacity, and each Write method appends to it in call order. Children are written in
 * the order they sit in Childs.
 */
using System;
using Weldatix.Open3D.MathLib;
using System.Collections;

namespace Weldatix.Open3D.Storage.Autodesk.Writer
{
	public class ChunkNode
	{
		public File3DSChunkID ID;
		public ChunkNode Parent;
		public ArrayList Childs;
		public ByteArray bufferArray;

		/// <summary>
		/// Payload length in bytes, used for chunk lengths and for writing.
		/// </summary>
		public int Count { get { return this.bufferArray.Count; } }

		public ChunkNode(File3DSChunkID ID)
		{
			this.ID = ID;
			this.Childs = new ArrayList();
			this.bufferArray = new ByteArray(32);
		}

		public void WriteUInt16(UInt16 val)
		{
			this.bufferArray.WriteUInt16(val);
		}
		
		public void WriteInt16(short val)
		{
			this.bufferArray.WriteInt16(val);
		}

		public void WriteInt32(Int32 val)
		{
			this.bufferArray.WriteInt32(val);
		}

		public void WriteUInt32(UInt32 val)
		{
			this.bufferArray.WriteUInt32(val);
		}

		public void WriteUInt32Full(UInt32 val)
		{
			this.bufferArray.WriteUInt32Full(val);
		}

		public void WriteSingle(float val)
		{
			this.bufferArray.WriteSingle(val);
		}

		public void WriteString(string str)
		{
			this.bufferArray.WriteString(str);
		}

		public void WriteByte(byte b)
		{
			this.bufferArray.WriteByte(b);
		}
	}
}
