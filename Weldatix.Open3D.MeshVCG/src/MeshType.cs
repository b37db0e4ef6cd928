/*
 * Declares MeshType and Poison_Mode, whose members take implicit values counting up from zero.
 */
namespace Weldatix.Open3D.MeshVCG
{
    public enum MeshType
    {
        MeshType_Sampler,
        MeshType_DecimatorV,
        MeshType_DecimatorVN,
        MeshType_DecimatorVT,
        MeshType_DecimatorVNT,
    };
    public enum Poison_Mode
    {
        RayRange,
        RaySet,
        SampleCount,
    }
}
