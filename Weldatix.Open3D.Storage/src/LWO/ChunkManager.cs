/*
 * Reads and writes big-endian values in a byte array through a cursor (readBytes). Reads advance
 * the cursor, while WriteUInt32 and WriteUInt16 overwrite bytes at the cursor and leave it where
 * it is, so a value can be read, stepped over with Back, and rewritten in place.
 */
using System;
using System.Text;

namespace Weldatix.Open3D.Storage.LWO
{
	public class ChunkManager{
		private byte[] objectBuffer;
		private int readBytes;
		byte[] buffer = new byte[4];

		public ChunkManager(byte[] objectBuffer){
			this.objectBuffer = objectBuffer;
			readBytes = 0;
		}

		/// <summary>
		/// Moves the cursor back by step bytes without touching the data, for example Back(4) after
		/// ReadUInt32 to rewrite that value.
		/// </summary>
		public void Back(int step){
			readBytes-=step;
		}

		private void revbytes(byte[] bp, int elsize, int elcount){
			byte a;
			int i = 0;
			if (elsize == 2) {
				int p2 = 1;
				while (elcount-- > 0) {
					a = bp[p2]; bp[p2]=bp[i]; bp[i]=a;
					i += 2; p2 += 2;
				}
				return;
			}
			int p1;
			while (elcount-- > 0) {
				p1 = i + elsize - 1;
				for (; i < p1; i++, p1--){
					a = bp[p1]; bp[p1]=bp[i]; bp[i]=a;
				}
				i += elsize >> 1;
			}
		}

		public ushort[] GetUInt16Array(){
			int len = this.objectBuffer.Length-this.readBytes;
			// Takes every remaining whole 16-bit value; with 5 bytes left this reads 2 values and
			// leaves the odd byte unread.
			int count = len/2;
			ushort[] v = new ushort[count];
			for(int i=0; i<count; i++){
				v[i] = ReadUInt16();
			}
			return v;
		}

		public uint ReadUInt32(){
			for (int i = 0; i < 4; i++){
				this.buffer[i] = this.objectBuffer[i+this.readBytes];
			}
			this.revbytes(this.buffer, 4, 1);
			this.readBytes+=4;
			return BitConverter.ToUInt32(this.buffer,0);
		}

		/// <summary>
		/// Writes at the current cursor without advancing it.
		/// </summary>
		public void WriteUInt32(uint n) {
			byte[] d = BitConverter.GetBytes(n);
			this.revbytes(d,4,1);
			for (int i = 0; i < 4; i++){
				this.objectBuffer[i+this.readBytes] = d[i];
			}
		}

		public void WriteUInt16(ushort n) {
			byte[] d = BitConverter.GetBytes(n);
			this.revbytes(d,2,1);
			for (int i = 0; i < 2; i++){
				this.objectBuffer[i+this.readBytes] = d[i];
			}
		}

		public ushort ReadUInt16(){
			for (int i = 0; i < 2; i++){
				this.buffer[i] = this.objectBuffer[i+this.readBytes];
			}
			this.revbytes(this.buffer, 2, 1);
			this.readBytes+=2;
			return BitConverter.ToUInt16(this.buffer,0);
		}

		public LWOObjectChunkID GetID(){
			return (Open3D.Storage.LWO.LWOObjectChunkID) ((Int32)this.ReadUInt32());
		}

		public String ReadString(char delimiter){
			StringBuilder sb = new StringBuilder();
			// Scans from the cursor up to the delimiter or the end of the array, mapping each byte
			// to one char.
			for(int i = (int)readBytes; i<objectBuffer.Length; i++){
				if (objectBuffer[i] == delimiter)
					break;
				sb.Append((char) objectBuffer[i]);
			}
			String ret = sb.ToString();
			// Skips the string, its delimiter and a pad byte when those two come to an odd count,
			// keeping the cursor on an even boundary.
			if ((ret.Length+1)%2 != 0){
				this.readBytes+=ret.Length+2;
			}else{
				this.readBytes+=ret.Length+1;
			}
			return ret;
		}
	}

}
