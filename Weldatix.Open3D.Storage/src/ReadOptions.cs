/*
 * Option enums for reading models: the text decoding of input files, the layer assembly mode a
 * reader produces, and axis orientation flags.
 */
using System;
using Weldatix.Open3D.Storage.LWO;

namespace Weldatix.Open3D.Storage
{
    public enum TextDecodingMode
    {
        UTF8,
        SHIFT_JIS,
        CP_1250,
        CP_1251,
        CP_1252,
        ISO_8859_1,
        ISO_8859_2
    }

    public enum LoadOptionsAssemblyMode
    {
        Undefined,
        Layers_Pure,
        Layers_Renamed,
        Material,
        Aggregated,
        Layers_DifferentMap
    }

    /// <summary>
    /// Values are single bits, so an up flag and a forward flag can be combined, e.g. plusYUp |
    /// minusZForward = 0x0010 | 0x0800 = 0x0810; Undefined is zero.
    /// </summary>
    [Flags]
    public enum LoadOptionsRotation
    {
        Undefined = 0x0000,
        Original = 0x0001,
        minusXUp = 0x0002,
        plusXUp = 0x0004,
        minusYUp = 0x0008,
        plusYUp = 0x0010,
        minusZUp = 0x0020,
        plusZUp = 0x0040,
        minusXForward = 0x080,
        plusXForward = 0x0100,
        minusYForward = 0x0200,
        plusYForward = 0x0400,
        minusZForward = 0x0800,
        plusZForward = 0x1000
    }
}
