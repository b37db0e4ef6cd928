/*
 * Two plain holders: one for a layer name, and one for a pair of long stream positions labelled
 * for vertex and triangle data.
 */
namespace Weldatix.Open3D.Storage.O3D
{
	public class O3dIOReference
	{ 
		public string layer;

		public O3dIOReference(string layer)
		{ 
			this.layer = layer; 
		}
	}

	public class O3dIOLayer
	{
		public long vertexPos;
		public long triPos;

		public O3dIOLayer(long vertexPos, long triPos)
		{
			this.vertexPos = vertexPos;
			this.triPos = triPos;
		}
	}
}
