/*
 * Pairs a chunk ID with a writer. The size and bytesRead fields are not set by this constructor.
 */
namespace Weldatix.Open3D.Storage.Autodesk.Writer
{
	public class Chunk
	{
		private AutodeskBinaryWriter writer;
		public File3DSChunkID ID;
		public int size; 
		public int bytesRead;

		public int BytesToread { get { return this.size - this.bytesRead; } }

		public Chunk(AutodeskBinaryWriter writer, File3DSChunkID id)
		{
			this.ID = id;
			this.writer = writer;
		}
	}
}
