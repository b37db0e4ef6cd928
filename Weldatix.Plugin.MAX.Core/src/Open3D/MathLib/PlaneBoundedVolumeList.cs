/*
 * An ArrayList with a typed Add for PlaneBoundedVolume; the inherited Add(object) still accepts
 * any object.
 */
using System.Collections;

namespace Weldatix.Open3D.MathLib
{
	/// <summary>
	/// Lista di PlaneBoundedVolume.
	/// </summary>

    public class PlaneBoundedVolumeList : ArrayList
    {
        public void Add(PlaneBoundedVolume volume)
        {
            base.Add( volume);
        }
    }

}
