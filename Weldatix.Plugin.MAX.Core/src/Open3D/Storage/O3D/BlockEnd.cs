/*
 * Marks the end of an enclosing block: it is typed EndBlock, records which block type it closes,
 * and reads and writes no payload of its own; BlockLayer stops collecting children at the one that
 * closes a Layer.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockEnd : O3dBlock
	{
		private BlockType blockType;
		public BlockType BlockType { get { return blockType; } }


		public BlockEnd(BlockType blockType)
			: base(BlockType.EndBlock, 1)
		{
			this.blockType = blockType;
		}

		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
		}

		protected override void OnWrite()
		{
		}

	} // class BlockEnd

} // namespace
