namespace Weldatix.Open3D.MathLib
{
    /// <summary>
    /// Defines a plane in 3D space.
    /// </summary>
    /// <remarks>
    /// A plane is defined in 3D space by the equation
    /// Ax + By + Cz + d = 0 but here a vector normal (A, B, C) is maintained along with d value.
    /// The plane is normalised (vector normal is 1).
    /// </remarks>
    public sealed class Plane {
        /// <summary>
        /// Plane normal
        /// </summary>
        private Vector3 normal;

        /// <summary>
        /// d component
        /// </summary>
        private float d;

        public Plane() {
        }

	    public Plane(Plane plane) {
	        this.normal = plane.normal;
	        this.d = plane.d;
	    }

	    public Plane(Vector3 normal, float constant) {
	        this.normal = normal;
	        // Storing the negated constant makes the plane the set of points p with normal·p =
	        // constant.
	        this.d = -constant;
	    }

	    public Plane(Vector3 normal, Vector3 point) {
	        this.normal = normal;
	        // Chosen so that the given point lies on the plane: its distance works out to zero.
	        this.d = -normal.Dot(point);
	    }

    	public PlaneSide GetSide(Vector3 point) {
    	    float d = this.GetDistance(point);
    	    // Exact comparisons with no tolerance, so only a distance of exactly zero counts as on
    	    // the plane.
    	    if (d < 0.0f) {
                // negative side
                return PlaneSide.Negative;
    	    }
    		else if (d > 0.0f) {
                // positive side
                return PlaneSide.Positive;
            }
            else {
                // on plane
    			return PlaneSide.None;
            }
    	}

	    public float GetDistance(Vector3 point) {
	        // Signed, positive on the side the normal points to; it equals the true distance only
	        // while the normal has length 1, which the constructors do not enforce.
	        return this.normal.Dot(point) + this.d;
	    }

		public Vector3 Normal {
		    get { return this.normal; }
		    set { this.normal = value; }
		}

		public float D {
            get { return this.d; }
            set { this.d = value; }
        }

		public override string ToString() {
            return "";
        }
    }
}
