/*
 * Reads one 3DS chunk as a cursor over the shared stream. The constructor takes the 6-byte header,
 * and bytesRead counts every byte taken from the chunk, header included, against size. Sub-chunks
 * are opened one at a time by NextSubChunk, which first skips what the previous one left unread,
 * so callers may read only the fields they need.
 */
using System;
using System.Collections;
using System.Text;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.Autodesk
{
	public class Chunk
	{
		private const int CHUNK_HEADER_SIZE = 6;

		public File3DSChunkID ID;
		public int size; 
		public int bytesRead;

		/// <summary>
		/// The sub-chunk opened last. Its size is added to bytesRead only when it is skipped or
		/// FillSubChunk is called.
		/// </summary>
		private Chunk curSubChunk;
		private AutodeskBinaryReader reader;

		public int BytesToread { get { return this.size - this.bytesRead; } }

		public Chunk(AutodeskBinaryReader reader)
		{
			this.reader = reader;
			this.ID = (File3DSChunkID)reader.ReadUInt16();
			this.size = reader.ReadInt32();
			this.bytesRead = CHUNK_HEADER_SIZE;
			Console.WriteLine("Chunk= " + ID + "(" + CHUNK_HEADER_SIZE + "+" + (size - CHUNK_HEADER_SIZE) + "=" + size + ")");
		}

		public Chunk(AutodeskBinaryReader reader, File3DSChunkID id, int size, int bytesRead)
		{
			this.ID = id;
			this.size = size;
			this.bytesRead = bytesRead;
			this.reader = reader;
		}

		/// <summary>
		/// Example: a 24-byte parent has bytesRead 6, and its 9-byte child has been read in full.
		/// This call raises bytesRead to 15, so the later Skip seeks the remaining 9 bytes.
		/// </summary>
		public void FillSubChunk()
		{
			if (this.curSubChunk != null)
			{
				this.bytesRead += curSubChunk.size;
			}
		}

		public Chunk NextSubChunk()
		{
			if (this.bytesRead < this.size)
			{
				if (this.curSubChunk != null)
				{
					this.curSubChunk.Skip();
					this.bytesRead += this.curSubChunk.size;
				}

				// When one byte or fewer is left, no header can follow, so the chunk is marked
				// fully read and null is returned.
				if (this.bytesRead < (this.size - 1))
				{
					this.curSubChunk = new Chunk(this.reader);
				}
				else
				{
					this.bytesRead = this.size;
					this.curSubChunk= null;	
				}
			}
			else 
			{
				this.curSubChunk = null;
			}
			return this.curSubChunk;
		}

		private void Skip()
		{
			reader.Seek(this.size-this.bytesRead);
			this.bytesRead += (this.size-this.bytesRead);
		}
		
		public int ReadInt32()
		{
			this.bytesRead += 4;
			return this.reader.ReadInt32();
		}

		public short ReadInt16()
		{
			this.bytesRead += 2;
			return this.reader.ReadInt16();
		}

		public UInt16 ReadUInt16()
		{
			this.bytesRead += 2;
			return this.reader.ReadUInt16();
		}

		public float ReadSingle()
		{
			this.bytesRead += 4;
			return this.reader.ReadSingle();
		}

		public byte ReadByte()
		{
			this.bytesRead += 1;
			return this.reader.ReadByte();
		}

		public void ReadArray(byte[] buffer, int start, int len)
		{
			this.bytesRead += len;
			this.reader.Read(buffer, start, len);
		}

		/// <summary>
		/// The string is decoded as ASCII, one byte per character, and the delimiter counts toward
		/// bytesRead.
		/// </summary>
		public string ReadString(char delimiter)
		{
			byte b;
			ArrayList l = new ArrayList();
			while ((b = this.reader.ReadByte()) != delimiter)
			{
				l.Add(b);
			}
			string str = System.Text.Encoding.ASCII.GetString((byte[])l.ToArray(typeof(byte)));
			this.bytesRead += str.Length + 1;
			return str; 
		}
	}
}
