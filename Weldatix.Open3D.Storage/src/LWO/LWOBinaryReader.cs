/*
 * Extends BinaryReader so that ReadUInt32 and ReadUInt16 decode big-endian values, and adds
 * relative seeking. The other read methods are not overridden, so they keep BinaryReader's
 * little-endian decoding.
 */
using System;
using System.IO;

namespace Weldatix.Open3D.Storage.LWO{
	public class LWOBinaryReader : BinaryReader {
		private byte[] buffer = new byte[4];

		public LWOBinaryReader(System.IO.Stream dataIn) : base (dataIn){

		}

		/// <summary>
		/// Seeks relative to the current position and throws for any stream that is neither a
		/// FileStream nor a MemoryStream.
		/// </summary>
		public void Seek(long length){
			if ( this.BaseStream is FileStream){
				FileStream fs = (this.BaseStream as FileStream);
				fs.Seek(length, SeekOrigin.Current);
			}
			else if (this.BaseStream is MemoryStream){
				MemoryStream fs = (this.BaseStream as MemoryStream);
				fs.Seek(length, SeekOrigin.Current);
			}else{
				throw new Exception("Unsupported stream type used to load a mesh.");
			}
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

		/// <summary>
		/// The shared 4-byte buffer is reversed in place and then decoded by BitConverter in native
		/// order.
		/// </summary>
		public override UInt32 ReadUInt32(){
			base.Read(buffer, 0, 4);
			revbytes(buffer, 4, 1);
			return BitConverter.ToUInt32(buffer, 0);
		}

		public override UInt16 ReadUInt16(){
			base.Read(buffer, 0, 2);
			revbytes(buffer, 2, 1); //Convert BIG-ENDIAN to LITTLE-ENDIAN
			return BitConverter.ToUInt16(buffer, 0);
		}
	}
}
