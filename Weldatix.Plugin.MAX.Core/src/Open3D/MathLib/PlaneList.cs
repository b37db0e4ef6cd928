using System.Collections;

namespace Weldatix.Open3D.MathLib
{
	/// <summary>
	/// Lista di Plane.
	/// </summary>

    public class PlaneList : ArrayList
    {
        /// <summary>
        /// Typed Add for Plane; other ArrayList Add overloads still take any object.
        /// </summary>
        public void Add( Plane plane)
        {
            base.Add( plane );
        }
    }

}
