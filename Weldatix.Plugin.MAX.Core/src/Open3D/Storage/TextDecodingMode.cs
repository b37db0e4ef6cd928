namespace Weldatix.Open3D.Storage
{
    /// <summary>
    /// The values are implicit, so UTF8 is 0 and is the default.
    /// </summary>
    public enum TextDecodingMode
    {
        UTF8,

        // Japanese
        SHIFT_JIS, 

        // Central European
        CP_1250,

        // Cyrillic
        CP_1251,

        // Western European
        CP_1252,
        ISO_8859_1,

        // Central European
        ISO_8859_2
    }
}
