/*
 * Pairs a layer name with an O3dBlock, storing both in public fields set by the constructor.
 */
namespace Weldatix.Open3D.Storage
{
	public class MeshUpdaterEntry
	{
		public string layer;
		public Weldatix.Open3D.Storage.O3D.O3dBlock updatedBlock;
		public MeshUpdaterEntry(string layer, Weldatix.Open3D.Storage.O3D.O3dBlock updatedBlock)
		{
			this.layer = layer;
			this.updatedBlock = updatedBlock;
		}
	}
}
