/*
 * Wraps a 4x4 matrix and builds it from translations, additive scale changes, rotations given in
 * degrees, and a camera look-at frame. The static rotation factories return new instances, while
 * Translate, Scale and MultRotate change this instance's matrix. Translate and Scale hand back a
 * Transform wrapping the matrix value read before the change, not this instance.
 */
using System;

namespace Weldatix.Open3D.MathLib
{
	/// <summary>
	/// Rigid body transformation class. This class represents a rotation followed by a translation. The rotation
	/// is represented using a rotation matrix.
	/// </summary>
	public class Transform
	{
		/// <summary>Transformation matrix.</summary>
		private Matrix4 matrix;
		
		/// <summary>Gets the transformation matrix.</summary>
		public Matrix4 Matrix
		{
			get { return this.matrix; }
		}

		public Vector3 Translation
		{
			get { return matrix.Translation; }
			set { matrix.Translation = value; }
		}

		public Transform()
		{
			this.matrix = Matrix4.Identity;
		}

		public Transform(Matrix4 matrix)
		{
			this.matrix = matrix;
		}

		public Transform(Transform trx)
		{
			this.matrix = trx.matrix;
		}

		public static implicit operator Transform(Matrix4 right)
		{
			Transform trx = new Transform(right);
			return trx;
		}

		public Transform Translate(Vector3 delta)
		{
			Matrix4 oldmatrix = matrix;
			// Adds delta to the current translation rather than replacing it.
			this.matrix.Translation = this.matrix.Translation + delta;

			return new Transform(oldmatrix);
		}

		public Transform Scale(float x, float y, float z)
		{
			Matrix4 oldmatrix = matrix;
			// Scale grows additively: Scale(1, 1, 1) adds one to each scale component instead of
			// multiplying, and Scale(0, 0, 0) leaves it unchanged.
			this.matrix.Scale = this.matrix.Scale + new Vector3(x,y,z);

			return new Transform(oldmatrix);
		}

		public static Transform RotateX(float angle)
		{
			float SinT = MathUtil.Sin(MathUtil.DegreesToRadians(angle));
			float CosT = MathUtil.Cos(MathUtil.DegreesToRadians(angle));
			Matrix4 m = new Matrix4(1,    0,     0, 0,
									0, CosT, -SinT, 0,
									0, SinT,  CosT, 0,
									0,    0,     0, 1);
			return new Transform(m);
		}

		public static Transform RotateY(float angle)
		{
			float SinT = MathUtil.Sin(MathUtil.DegreesToRadians(angle));
			float CosT = MathUtil.Cos(MathUtil.DegreesToRadians(angle));
			Matrix4 m = new Matrix4( CosT, 0, SinT, 0,
									0,    1,    0, 0,
									-SinT, 0, CosT, 0,
									0,    0,    0, 1);
			return new Transform(m);
		}

		public static Transform RotateZ(float angle)
		{
			float SinT = MathUtil.Sin(MathUtil.DegreesToRadians(angle));
			float CosT = MathUtil.Cos(MathUtil.DegreesToRadians(angle));
			Matrix4 m = new Matrix4( CosT, -SinT, 0, 0,
									 SinT,  CosT, 0, 0,
									0,    0,     1, 0,
									0,    0,     0, 1);
			return new Transform(m);
		}

		public void MultRotate(float angle, Vector3 axis)
		{
			Transform trx = Rotate(angle, axis);
			// The rotation is multiplied on the right of the current matrix; swapping the operands
			// gives a different result whenever the two matrices do not commute.
			this.matrix = this.matrix * trx.matrix;
		}


		public static Transform Rotate(float angle, Vector3 axis)
		{
			// Normalizing means the axis length does not affect the result.
			Vector3 normAxis = Vector3.Normalize(axis);

			float SinT = MathUtil.Sin(MathUtil.DegreesToRadians(angle));
			float CosT = MathUtil.Cos(MathUtil.DegreesToRadians(angle));

			float[,] val = new float[4,4];;
    
			// Axis-angle rotation matrix; for axis (0, 0, 1) and 90 degrees it gives val[0,1] = -1
			// and val[1,0] = 1, the same matrix as RotateZ(90).
			val[0,0] = normAxis.x*normAxis.x + (1-normAxis.x*normAxis.x)*CosT;
			val[0,1] = normAxis.x*normAxis.y*(1-CosT) - normAxis.z*SinT;
			val[0,2] = normAxis.x*normAxis.z*(1-CosT) + normAxis.y*SinT;
			val[0,3] = 0;

			val[1,0] = normAxis.x*normAxis.y*(1-CosT) + normAxis.z*SinT;
			val[1,1] = normAxis.y*normAxis.y + (1-normAxis.y*normAxis.y)*CosT;
			val[1,2] = normAxis.y*normAxis.z*(1-CosT) - normAxis.x*SinT;
			val[1,3] = 0;

			val[2,0] = normAxis.x*normAxis.z*(1-CosT) - normAxis.y*SinT;
			val[2,1] = normAxis.y*normAxis.z*(1-CosT) + normAxis.x*SinT;
			val[2,2] = normAxis.z*normAxis.z + (1-normAxis.z*normAxis.z)*CosT;
			val[2,3] = 0;

			val[3,0] = 0;
			val[3,1] = 0;
			val[3,2] = 0;
			val[3,3] = 1;

			Matrix4 m = new Matrix4(val);

			return new Transform(m);
		}


		//Create a transformation from a viewpoint, lookat point and up direction. Useful
		// for creating camera transformations.

		public static Transform LookAt(Vector3 pos, Vector3 look, Vector3 up)
		{

			float[,] val = new float[4, 4];

			val[0, 3] = pos.x;
			val[1, 3] = pos.y;
			val[2, 3] = pos.z;
			val[3, 3] = 1;

			// zAxis points from pos toward look, xAxis = zAxis × up and yAxis = xAxis × zAxis; if
			// up is parallel to look - pos, xAxis is the zero vector.
			Vector3 zAxis = Vector3.Normalize(look - pos);
			Vector3 xAxis = zAxis.Cross(Vector3.Normalize(up));
			Vector3 yAxis = xAxis.Cross(zAxis);

			val[0, 0] = xAxis.x;
			val[1, 0] = xAxis.y;
			val[2, 0] = xAxis.z;
			val[3, 0] = 0;

			val[0, 1] = yAxis.x;
			val[1, 1] = yAxis.y;
			val[2, 1] = yAxis.z;
			val[3, 1] = 0;

			val[0, 2] = zAxis.x;
			val[1, 2] = zAxis.y;
			val[2, 2] = zAxis.z;
			val[3, 2] = 0;

			Matrix4 m = new Matrix4(val);
			// The columns hold the camera's axes and position in world space; inverting gives the
			// matrix that maps world points into camera space.
			return new Transform(m.Inverse());
		}

		public void MakeFloatArray(float[] arr)
		{
			matrix.MakeFloatArray(arr);
		}
	}
}
