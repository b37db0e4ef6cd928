/*
 * Holds chunks as a tree of nodes, each owning a copy of its raw payload bytes and a link to its
 * parent. Nodes are filled from a Chunk by draining its unread bytes, and can be deep-cloned or
 * duplicated under an ancestor's parent. The write helpers then patch values in the payload in
 * place or append them to an ArrayList, mostly in big-endian ("Inv") order.
 */
using System;
using System.Collections;
using System.Text;

namespace Weldatix.Open3D.Storage.LWO{
	public class ChunkNode {
		public LWOObjectChunkID ID;
		public ChunkNode Parent;
		public ArrayList Childs;
		public bool SubChunk;
		public byte[] buffer;

		public ChunkNode(LWOObjectChunkID ID, bool SubChunk){
			this.ID = ID;
			this.SubChunk = SubChunk;
			Childs = new ArrayList();
		}

		/// <summary>
		/// Drains the chunk's remaining payload into a new child node, so the Chunk is fully read
		/// afterwards.
		/// </summary>
		public ChunkNode AddChild(Chunk c, bool SubChunk){
			ChunkNode r = new ChunkNode(c.ID, SubChunk);
			r.buffer = new byte[c.BytesToread];
			c.ReadArray(r.buffer,0,c.BytesToread);
			Childs.Add(r);
			r.Parent = this;
			return r;
		}

		public static ChunkNode Read(Chunk c, bool SubChunk){
			ChunkNode r = new ChunkNode(c.ID, SubChunk);
			r.buffer = new byte[c.BytesToread];
			c.ReadArray(r.buffer,0,c.BytesToread);
			return r;
		}

		public ChunkNode Clone(ChunkNode parent){
			return Clone(parent,this);
		}

		/// <summary>
		/// Deep copy: the payload bytes and every descendant are copied, and each copied child gets
		/// the new node as its parent.
		/// </summary>
		static private ChunkNode Clone(ChunkNode parent, ChunkNode node){
			ChunkNode r = new ChunkNode(node.ID, node.SubChunk);

			if (node.buffer != null){
				r.buffer = new byte[node.buffer.Length];
				for(int i=0; i<node.buffer.Length; i++){
					r.buffer[i] = node.buffer[i];
				}
			}

			r.Parent = parent;
			foreach(ChunkNode n in node.Childs){
				r.Childs.Add(Clone(r, n));
			}
			return r;
		}

		/// <summary>
		/// Climbs lev parents, clones that ancestor and appends the clone to the ancestor's parent
		/// as a sibling; the ancestor reached must have a parent.
		/// </summary>
		public ChunkNode Copy(int lev){
			ChunkNode n = this;
			for(int i = 0; i<lev; i++){
				n = n.Parent;
			}
			ChunkNode child = Clone(n.Parent, n);
			n.Parent.Childs.Add(child);
			return child;
		}

		/// <summary>
		/// Little-endian: the low byte goes at index and the high byte at index+1.
		/// </summary>
		public void WriteUInt16(int index, int val) {
			this.buffer[index+1] = (byte) (val >> 8);
			this.buffer[index  ] = (byte) (val & 0xFF);
		}

		/// <summary>
		/// Big-endian: the high byte goes first.
		/// </summary>
		public void WriteUInt16Inv(int index, int val) {
			this.buffer[index] = (byte) (val >> 8);
			this.buffer[index+1] = (byte) (val & 0xFF);
		}

		public void WriteUInt16Inv(System.Collections.ArrayList buffer, int val) {
			buffer.Add((byte) (val >> 8));
			buffer.Add((byte) (val & 0xFF));
		}

		public void WriteUInt32Inv(int index, uint val) {
			byte[] c = System.BitConverter.GetBytes(val);
			this.buffer[index] = c[3];
			this.buffer[index+1] = c[2];
			this.buffer[index+2] = c[1];
			this.buffer[index+3] = c[0];
		}

		public void WriteUInt32Inv(System.Collections.ArrayList buffer, uint val) {
			byte[] c = System.BitConverter.GetBytes(val);
			buffer.Add(c[3]);
			buffer.Add(c[2]);
			buffer.Add(c[1]);
			buffer.Add(c[0]);
		}
		
		/// <summary>
		/// Variable-length index: values up to 0xFEFF take two big-endian bytes, and larger ones
		/// take 0xFF followed by the low three bytes. Example: 70000 = 0x011170 gives FF 01 11 70
		/// and returns index+4. Negative values take the two-byte branch.
		/// </summary>
		public int WriteVariableIntInv(int index, int val) {
			//If the value is between 0 and 65279 then write two bytes else write 4 bytes
			if(val <= 65279) {
				this.buffer[index] = (byte) (val >> 8);
				this.buffer[index+1] = (byte) (val & 0xFF);
				index += 2;
			}
			else {
				// c[2], c[1], c[0] are the high-to-low bytes only on a little-endian machine,
				// where BitConverter puts the low byte first.
				byte[] c = System.BitConverter.GetBytes(val);
				this.buffer[index] = (byte) 0xFF;
				this.buffer[index+1] = c[2];
				this.buffer[index+2] = c[1];
				this.buffer[index+3] = c[0];
				index += 4;
			}
			return index;
		}

		public void WriteVariableIntInv(System.Collections.ArrayList buffer, int val) {
			//If the value is between 0 and 65279 then write two bytes else write 4 bytes
			if(val <= 65279) {
				buffer.Add((byte) (val >> 8));
				buffer.Add((byte) (val & 0xFF));
			} else {
				byte[] c = System.BitConverter.GetBytes(val);
				buffer.Add((byte) 0xFF);
				buffer.Add(c[2]);
				buffer.Add(c[1]);
				buffer.Add(c[0]);
			}
		}

		public void WriteVariableIntInv1(System.Collections.ArrayList buffer, int val) {
			//If the value is between 0 and 65279 then write two bytes else write 4 bytes
			if(val <= 65279) {
				buffer.Add((byte) (val >> 8));
				buffer.Add((byte) (val & 0xFF));
			} else {
				byte[] c = System.BitConverter.GetBytes(val);
				buffer.Add((byte) 0xFF);
				buffer.Add(c[2]);
				buffer.Add(c[1]);
				buffer.Add(c[0]);
			}
		}

		/// <summary>
		/// Native order, unlike the Inv writers.
		/// </summary>
		public void WriteUInt32(int index, uint val) {
			byte[] c = System.BitConverter.GetBytes(val);
			this.buffer[index] = c[0];
			this.buffer[index+1] = c[1];
			this.buffer[index+2] = c[2];
			this.buffer[index+3] = c[3];
		}

		public void WriteSingleInv(int index, float val) {
			byte[] c = System.BitConverter.GetBytes(val);
			this.buffer[index] = c[3];
			this.buffer[index+1] = c[2];
			this.buffer[index+2] = c[1];
			this.buffer[index+3] = c[0];
		}

		/// <summary>
		/// Stores each char as one byte (only its low 8 bits) followed by a zero terminator.
		/// </summary>
		public void SetBuffer(string str) {
			this.buffer = new byte[str.Length+1];
			for(int x=0; x<str.Length; x++) {
				this.buffer[x] = (byte) str[x];
			}
			this.buffer[str.Length]=0;
		}

		/// <summary>
		/// Reads up to the first zero byte, so the buffer must contain one.
		/// </summary>
		public string GetName(){
			StringBuilder str = new StringBuilder();
			char c;
			int i = 0;
			do{
				c = (char) this.buffer[i++];
				if(c != 0) {
					str.Append(c);
				}
			}
			while(c != 0);
			return str.ToString();
		}

		/// <summary>
		/// Replaces the zero-terminated name at the start of the buffer and keeps everything from
		/// the terminator on. Example: "ab\0XY" renamed to "xyz" becomes "xyz\0XY".
		/// </summary>
		public void SetName(string name){
			char c;
			int i = 0;
			do{
				c = (char) this.buffer[i++];
			}
			while(c != 0);
			// Steps back onto the terminator so it is copied along with the trailing bytes.
			i--;
			int end = this.buffer.Length - i;
			byte[] newBuff = new byte[name.Length+end];
			for(int j=0; j<name.Length; j++) {
				newBuff[j] = (byte) name[j];
			}
			int fill=i;
			int off = name.Length;
			while(off < newBuff.Length) {
				newBuff[off] = this.buffer[fill];
				off++;
				fill++;
			}
			this.buffer = newBuff;
		}

		/// <summary>
		/// Reads four big-endian bytes at offset as a float by reversing them into native order.
		/// </summary>
		public Single ReadSingleInv(int offset){
			byte[] c = new byte[4];
			for(int i=0; i<4; i++){
				c[3-i] = this.buffer[i+offset];
			}
			return BitConverter.ToSingle(c,0);
		}
	}
}
