using System;

namespace Weldatix.Open3D.Storage
{
    /// <summary>
    /// Flag tests on LoadOptionsRotation, used by ObjectReader.RotatePoints.
    /// </summary>
    public static class BitHelper
    {
        /// <summary>
        /// True when every bit of flag is set in value.
        /// </summary>
        public static bool ContainsFlag(LoadOptionsRotation value, LoadOptionsRotation flag)
        {
            return (value & flag) == flag;
        }
    }
}
