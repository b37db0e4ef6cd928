namespace Weldatix.Open3D.MathLib
{
    /// <summary>
    /// A volume bounded by planes; kept in a PlaneBoundedVolumeList.
    /// </summary>
    public class PlaneBoundedVolume
    {
    }
}
