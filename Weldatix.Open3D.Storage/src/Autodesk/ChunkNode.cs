/*
 * Holds chunks as an in-memory tree of raw byte payloads. AddChild copies a chunk's unread bytes
 * into a new child. Clone deep-copies a subtree, and Copy inserts such a copy beside an ancestor.
 * The remaining methods edit little-endian values and zero-terminated names inside a buffer.
 */
using System;
using System.Collections;
using System.Text;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.Autodesk
{
	public class ChunkNode
	{
		public File3DSChunkID ID;
		public ChunkNode Parent;
		public ArrayList Childs;
		public byte[] buffer;

		public ChunkNode(File3DSChunkID ID)
		{
			this.ID = ID;
			this.Childs = new ArrayList();
		}

		public ChunkNode AddChild(Chunk c)
		{
			ChunkNode cn;
			cn = new ChunkNode(c.ID);
			cn.buffer = new byte[c.BytesToread];
			c.ReadArray(cn.buffer, 0, c.BytesToread);
			this.Childs.Add(cn);
			cn.Parent = this;
			return cn;
		}

		private ChunkNode Clone(ChunkNode parent, ChunkNode node)
		{
			ChunkNode c = new ChunkNode(node.ID);
			if (node.buffer != null)
			{
				c.buffer = new byte[node.buffer.Length];
				for (int n=0; n<node.buffer.Length; n++)
				{
					c.buffer[n] = node.buffer[n];
				}
			}
			c.Parent = parent;
			foreach (ChunkNode c2 in node.Childs)
			{
				c.Childs.Add(this.Clone(c, c2));
			}
			return c;
		}

		/// <summary>
		/// Climbs lev parents, then places a clone of that node in its parent's Childs just before
		/// it. The chosen node must have a parent.
		/// </summary>
		public ChunkNode Copy(int lev)
		{
			ChunkNode target = this;
			for (int n=0; n<lev; n++)
			{
				target = target.Parent;
			}
			ChunkNode parent = target.Parent;
			ChunkNode clone = Clone(parent, target);
			int index = parent.Childs.IndexOf(target);
			parent.Childs.Insert(index, clone);
			return clone;
		}	

		public void WriteUInt16(int index, int val)
		{
			// Little-endian: 0x1234 is stored as 0x34 at index and 0x12 at index+1.
			this.buffer[index+1] = (byte)(val >> 8);
			this.buffer[index] = (byte)(val & 0xff);
		}

		public void SetBuffer(string str)
		{
			this.buffer = new byte[str.Length+1];//terminating zero
			for (int n=0; n<str.Length; n++)
			{
				this.buffer[n]=(byte)str[n];
			}
			this.buffer[str.Length] = 0;
		}

		public string GetName()
		{
			StringBuilder sb = new StringBuilder();
			char c;
			int x=0;
			do {
				c=(char)this.buffer[x++];
				if (c>0)
				{
					sb.Append(c);
				}
			} while (c!=0);
			return sb.ToString();
		}

		/// <summary>
		/// Replaces the name before the first zero byte and keeps the terminator and everything
		/// after it. For example, "ab\0XYZ" with "abcd" gives "abcd\0XYZ", and the buffer grows by
		/// 2.
		/// </summary>
		public void SetName(string name)
		{
			char c;
			int x = 0;
			do {
				c=(char)this.buffer[x++];
			} while (c!=0);
			x--;
			int oldLen = buffer.Length-x;
			byte[] nbuf = new byte[name.Length + oldLen];
			int j;
			for (j=0; j<name.Length; j++)
			{
				nbuf[j] = (byte)name[j];
			}
			int m, n;
			m=x;
			n=name.Length;
			while (n<nbuf.Length)
			{
				nbuf[n]=this.buffer[m];
				n++;
				m++;
			}
			this.buffer = nbuf;
		}
	}
}
