using System;
using System.Collections;

namespace Weldatix.Open3D.MathLib {
	/// <summary>
	/// NurbsPatch can hold information to create a 'patch' a NURBS surface, be it planar or round
	/// </summary>
    public class Nurbs {
        /// <summary>
        /// Gets the number of Patches.
        /// </summary>
        public int Count {
            // The list stores each spline followed by its type, so two entries make one patch;
            // three added splines give six entries and a count of 3.
            get { return splineArray.Count / 2; }
        }

        /// <summary>
        /// Gets or sets if we do a DEFORMATION or if we Insert a newGeometry NURB'd surface.
        /// </summary>
        public NurbsSplineOperation Operation {
            get { return operation; }
            set { operation = value; }
        }

        /// <summary>
		/// SplineArray holds all of the splines. It contains the curve splines and the
		/// trim curve splines if the ndPatch is actually a newGeometry Nurbs surface
		/// </summary>
		public ArrayList splineArray = new ArrayList();
		private NurbsSplineOperation operation;
		public Vector3[,] M;

		public Nurbs() {
		}

		/// <summary>
		/// Add Spline and its type to the SplineArray
		/// </summary>
		public void Add(Spline spline, NurbsSplineType type) {
		    // Spline and type are always appended as a pair, which keeps splines at even slots and
		    // types at odd slots.
		    splineArray.Add(spline);
		    splineArray.Add(type);
		}
		
		/// <summary>
		/// Replace the value at index with spline spline, without changing its type.
		/// </summary>
		/// <param name="idx">index inside the SplineArray</param>
		public void Set(int idx, Spline spline) {
		    // Only the even slot is replaced, so the type stored at idx * 2 + 1 stays as it was.
		    splineArray[idx * 2] = spline;
		}

		/// <summary>
		/// Returns the spline at the given position in the SplineArray and return its type.
		/// </summary>
		public Spline Get(int idx, ref NurbsSplineType type) {
		    // The type is written before the spline is read; an index at or past Count throws from
		    // the list.
		    type = (NurbsSplineType) splineArray[idx * 2 + 1];
		    return (Spline) splineArray[idx * 2];
		}
		
		/// <summary>
		/// Returns the spline at the given position in the SplineArray. 
		/// The index selects only splines of type type.
		/// </summary>
		public Spline Get(int idx, NurbsSplineType type) {
			int j = 0;
		    // Steps over whole pairs, reading the type slot of each.
		    for (int i = 0; i < splineArray.Count; i += 2)
		    {
				NurbsSplineType tmp = (NurbsSplineType) splineArray[i + 1];
				if (tmp ==  type)
				{
					// idx counts only splines of the requested type, so idx 1 is the second match,
					// not the second entry.
					if (idx == j)
						return(Spline)splineArray[i];
					j++;
				}
		    }

		    // Returned when fewer than idx + 1 splines have that type, including an empty list.
		    return null;
		}

		/// <summary>
		/// Clears the SplineArray
		/// </summary>
		public void Clear() {
		    splineArray.Clear();
		}
    }

    public class Pair {
        public Object first;
        public Object second;

        public Pair(Object first, Object second) {
            this.first = first;
            this.second = second;
        }
    }
}
