/*
 * Groups triangle indices that share one texture-mapping operation, either a rotation about an
 * origin or a Nurbs surface, and yields those indices as ints when enumerated. A Nurbs-built
 * instance can also carry six UV floats per entry, sized by BeginUV and then filled by SetUV.
 */
using System.Collections;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
	public class OperationIndexRangeList : IndexRangeList, IEnumerable
    {
        public bool IsRotation
        {
            get
            {
                // A list built with the rotation constructor leaves Nurbs null, so it reads as a
                // rotation.
                return Nurbs == null;
            }
        }
        public Nurbs Nurbs = null;

        public object Tag = null;

        public Quaternion Rotation = Quaternion.Zero;
        public Vector3 Origin = new Vector3(0, 0, 0);
        public float[] UVNurbs = null;

        public OperationIndexRangeList(Quaternion rotation, Vector3 origin )
        {
            this.Rotation = rotation;
            this.Origin = origin;
        }
        public OperationIndexRangeList(Nurbs nurbs)
        {
            this.Nurbs = nurbs;
        }


        public void BeginUV()
        {
            UVNurbs = new float[6 * Count];
        }
        public void SetUV(int idx, float[] uv)
        {
            // Each entry owns six consecutive floats, so idx 2 writes offsets 12 through 17; idx
            // must stay below the Count that BeginUV saw.
            int i = idx * 6;
            UVNurbs[i] = uv[0];
            UVNurbs[i + 1] = uv[1];
            UVNurbs[i + 2] = uv[2];
            UVNurbs[i + 3] = uv[3];
            UVNurbs[i + 4] = uv[4];
            UVNurbs[i + 5] = uv[5];
        }

        public override string ToString()
        {
            string range = "";
            foreach (IndexRange r in indexRangeList)
                range += "[" + r.First + "-" + r.Last + "] ";
            return Rotation + " " + Origin + "," + (Nurbs != null ? Nurbs.ToString() : "") + " (" + count + ") " + range;
        }
        

		public IEnumerator GetEnumerator()
		{
			return new OperationIndexRangeListEnum(this);
		}
    }
}
