/*
 * Declares UV orientation choices and a set of material shading model kinds.
 */
using Autodesk.Max;
using Autodesk.Max.Plugins;

namespace Weldatix.Plugin.MAX.Core
{
    public enum UVMode
    {
        Original, Inverted
    }

    public enum MaterialType
    {
        MT_SURFACE_SHADER, MT_LAMBERT, MT_PHONG, MT_BLINN, MT_CGFX, MT_FACETED
    }
}
