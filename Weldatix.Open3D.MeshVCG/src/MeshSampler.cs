/*
 * Base for samplers: it holds the Mesh whose native pointer subclasses such as PoissonMeshSampler
 * pass to native calls.
 */
namespace Weldatix.Open3D.MeshVCG
{
	public class MeshSampler
	{
		protected Mesh mesh;

		protected MeshSampler (Mesh mesh)
		{
			this.mesh = mesh;
		}

	}
}
