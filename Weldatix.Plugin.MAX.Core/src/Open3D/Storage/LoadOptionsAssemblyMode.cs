/*
 * Lists the ways loaded objects are grouped; values after Layers_Pure implicitly run 2 to 5.
 */
namespace Weldatix.Open3D.Storage
{
    public enum LoadOptionsAssemblyMode
    {
        Undefined= 0,
        Layers_Pure = 1,
        Layers_Renamed,
        Material,
        Aggregated,
        Layers_DifferentMap
    }
}
