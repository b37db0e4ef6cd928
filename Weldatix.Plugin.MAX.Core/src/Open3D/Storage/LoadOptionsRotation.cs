/*
 * Holds combinable rotation choices for loading. Each value is its own power of two: Original,
 * plus one value for each signed axis used as up and one for each used as forward. An up and a
 * forward value can be ORed together, for example plusZUp | minusYForward = 64 + 512 = 576.
 */
using System;

namespace Weldatix.Open3D.Storage
{
    [System.Flags]
    public enum LoadOptionsRotation
    {
        /// <summary>Undefined / automatic axis selection</summary>
        Undefined       = 0,
        Original        = 1,
        minusXUp        = 2,
        plusXUp         = 4,
        minusYUp        = 8,
        plusYUp         = 16,
        minusZUp        = 32,
        plusZUp         = 64,
        minusXForward   = 128,
        plusXForward    = 256,
        minusYForward   = 512,
        plusYForward    = 1024,
        minusZForward   = 2048,
        plusZForward    = 4096,
    }
}
