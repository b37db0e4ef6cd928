/*
 * Holds a chunk's ID, its declared size and the bytes consumed so far; BytesToread is the
 * difference, so a 20-byte chunk with 6 bytes read has 14 left.
 */
namespace Weldatix.Open3D.Storage.LWO.Writer
{
	/// <summary>
	/// Description of Chunk.
	/// </summary>
	public class Chunk
	{
		public LWOObjectChunkID ID;
		public int size;
		public int bytesRead;
		LWOReader reader;
		
		public int BytesToread{get{return size-bytesRead;}}
		
		public Chunk(LWOReader reader, LWOObjectChunkID id,int size, int bytesRead)
		{
			this.ID = id;
			this.size = size; 
			this.bytesRead = bytesRead; 
			
			this.reader = reader;

		}
		
		/// <summary>
		/// Same in-place byte reversal as the reader's revbytes.
		/// </summary>
		private void revbytes(byte[] bp, int elsize, int elcount)
		{ 
			/*
				=================
				revbytes
				=================
			*/
			byte[]	p;
			int  i = 0,j;
			byte	tmp;

			p = bp;
			if (elsize == 2)
				for (i = 0,j=1; elcount-- > 0 ; i+=2,j+=2) {
					tmp = p[i];
					p[i] = p[j];
					p[j] = tmp;		
				}
			else
				for (  ; elcount-- > 0 ; ) 
				{
					for (j=i+elsize-1 ; i<j ; i++,j--)
					{
						tmp = p[i];
						p[i] = p[j];
						p[j] = tmp;
					}
					i += elsize >> 1;
				}
		}
	}
}
