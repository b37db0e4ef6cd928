/*
 * Declares an internal UI class whose Show method has an empty body.
 */
using Autodesk.Max;
using Autodesk.Max.Plugins;

namespace Weldatix.Plugin.MAX.Core
{
    class UI
    {
        public void Show()
        {
        }
    } 
}
