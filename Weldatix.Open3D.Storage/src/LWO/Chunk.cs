/*
 * Walks one chunk of a big-endian chunked stream through an LWOBinaryReader, keeping bytesRead in
 * step with each read so that BytesToread gives the payload still unread. The constructor consumes
 * the header: a 4-byte ID, then a 4-byte size, or a 2-byte size for sub-chunks. NextSubChunk then
 * builds child Chunks on the same reader, first skipping whatever the previous child left unread.
 * Every Chunk in the tree shares one stream position, so reads should go through the innermost
 * current chunk only.
 */
using System;
using System.IO;

namespace Weldatix.Open3D.Storage.LWO
{
	public class Chunk{
		public LWOObjectChunkID ID;
		/// <summary>
		/// Total span in the stream, including the header bytes and rounded up to an even count.
		/// </summary>
		public int size;
		public int bytesRead;
		private Chunk curSubChunk;
		private LWOBinaryReader reader;

		public int BytesToread{
			get{return size - bytesRead;}
		}

		public Chunk(LWOBinaryReader reader, bool mainCrunch)
			: this(reader,mainCrunch,false){

		}

		public Chunk(LWOBinaryReader reader, bool mainCrunch, bool subChunk){
			this.reader = reader;
			ID = (LWOObjectChunkID)(Int32) reader.ReadUInt32();
			if (!subChunk){
				// Example: a declared length of 13 gives 13+8=21, which is padded to 22, so with
				// bytesRead=8 there are 14 bytes left to read.
				size = (int)reader.ReadUInt32()+8;
				if (size%2 != 0){
					size++;
				}
				bytesRead = 8;
			}else{
				size = reader.ReadUInt16()+6;
				if (size%2 != 0){
					size++;
				}
				bytesRead = 6;
			}
			CheckSize();
			// The top chunk carries a 4-byte form type after its header, and only ID_LWO2 or
			// ID_LWOB is accepted.
			if (mainCrunch){
				switch((LWOObjectChunkID)(Int32)reader.ReadUInt32()){
					case LWOObjectChunkID.ID_LWO2:
					case LWOObjectChunkID.ID_LWOB:
						break;
					default:
						throw new Exception("Format Unknown");
				}
				bytesRead +=4;
			}
		}

		public Chunk(LWOBinaryReader reader, LWOObjectChunkID id, int size, int bytesRead){
			this.ID = id;
			this.size = size;
			this.bytesRead = bytesRead;
			this.reader = reader;
		}

		/// <summary>
		/// Rejects sizes smaller than the header and, on seekable streams, sizes reaching more than
		/// one byte past the end of the stream.
		/// </summary>
		private void CheckSize(){
			if (size < bytesRead){
				throw new Exception("Invalid chunk size");
			}
			Stream s = reader.BaseStream;
			//one extra byte is allowed for the padding of an odd-sized last chunk
			if (s.CanSeek && (long)(size - bytesRead) > s.Length - s.Position + 1){
				throw new Exception("Invalid chunk size");
			}
		}

		/// <summary>
		/// Reverses the byte order of each of elcount elements of elsize bytes in place; for 4-byte
		/// elements the inner loop swaps 0↔3 and 1↔2, and adding elsize/2 moves i to the next
		/// element.
		/// </summary>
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

		/// <summary>
		/// Counts the current sub-chunk's full size without seeking, so the count matches the
		/// stream only if that sub-chunk's bytes were already consumed.
		/// </summary>
		public void FillSubChunk(){
			if (curSubChunk != null){
				bytesRead += curSubChunk.size;
			}
		}

		public Chunk NextSubChunk(){
			return NextSubChunk(false);
		}

		public Chunk NextSubChunk(bool subChunk){
			if (bytesRead < size){
				if (curSubChunk != null){
					// Skipping the rest of the previous child keeps the stream aligned on the next
					// header, so the parent's bytesRead grows by whole sub-chunk sizes.
					curSubChunk.Skip();
					bytesRead += curSubChunk.size;
				}
				if (bytesRead < size){
					curSubChunk = new Chunk(reader, false, subChunk);
				}else{
					curSubChunk = null;
				}
			}else{
				curSubChunk = null;
			}
			return curSubChunk;
		}

		/// <summary>
		/// Seeks back to just after an 8-byte header, so the payload can be read again.
		/// </summary>
		public void Back(){
			reader.Seek(-(bytesRead-8));
			bytesRead = 8;
		}

		public void Back(int len){
			reader.Seek(-len);
			bytesRead -= len;
		}

		private void Skip(){
			reader.Seek(size-bytesRead);
			bytesRead += (size-bytesRead);
		}

		public Int32 ReadInt32(){
			bytesRead += 4;
			return reader.ReadInt32();
		}

		public Int16 ReadInt16(){
			bytesRead +=2;
			return reader.ReadInt16();
		}

		public UInt16 ReadUInt16(){
			bytesRead +=2;
			return reader.ReadUInt16();
		}

		public Single ReadSingle(){
			bytesRead +=4;
			return reader.ReadSingle();
		}


		/// <summary>
		/// The bytes are reversed before BitConverter, which decodes in the machine's native order.
		/// </summary>
		public Single ReadSingleInv(){
			bytesRead+=4;
			byte[] p = reader.ReadBytes(4);
			revbytes(p,4,1);
			return BitConverter.ToSingle(p,0);
		}

		public UInt32 ReadUInt32Inv(){
			byte[] p = reader.ReadBytes(4);
			revbytes(p, 4, 1);
			bytesRead+=4;
			return BitConverter.ToUInt32(p,0);
		}

		public UInt16 ReadUInt16Inv(){
			byte[] p = reader.ReadBytes(2);
			revbytes(p,2,1);
			bytesRead +=2;
			return BitConverter.ToUInt16(p,0);
		}

		public byte ReadByte(){
			bytesRead ++;
			return reader.ReadByte();
		}

		public void ReadArray(byte[] buffer, int start, int len){
			bytesRead +=len;
			reader.Read(buffer, start,len);
		}

		public String ReadString(char delimiter){
			byte c;
			System.Collections.ArrayList byteList = new System.Collections.ArrayList();
			while (( c = reader.ReadByte() ) != delimiter ){
				byteList.Add(c);
			}
			String ret = System.Text.Encoding.ASCII.GetString((byte[]) byteList.ToArray(typeof(byte)));
			// Example: "ab" plus its delimiter is 3 bytes, so one pad byte is read (and counted by
			// ReadByte); "abc" plus its delimiter is 4 bytes and needs none.
			if ((ret.Length+1)%2 != 0){
				ReadByte();
			}
			bytesRead+=ret.Length+1;
			return ret;
		}
	}
}
