/*
 * Key frame of a camera animation; position and orientation are read-only publicly but internal
 * fields, so the scene loader sets their components directly.
 */
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
	public class LWKeyFrame
	{
		int frameNr;
		public int FrameNr
		{
			get { return frameNr; }
			set { frameNr = value; }
		}
		internal Vector3 position;
		public Vector3 Position 
		{ 
			get { return position; } 
		}
		internal Vector3 orientation;
		public Vector3 Orientation
		{
			get { return orientation; }
		}
		Vector3 taregt;
		public Vector3 Taregt
		{
			get { return taregt; }
			set { taregt = value; }
		}

		public LWKeyFrame(int frameNr)
		{
			this.frameNr = frameNr;
		}

	}
}
