namespace Weldatix.Open3D.Storage.LWO
{
    /// <summary>
    /// Each value packs the four characters in its comment, one byte each, first character in the
    /// highest byte, so a big-endian 32-bit read compares equal.
    /// </summary>
    public enum LWOObjectChunkID
    {
        ID_FORM = 0x464F524D, // FORM
        ID_LWO2 = 0x4C574F32, // LWO2
        ID_LWOB = 0x4C574F42, // LWOB

        ID_LAYR = 0x4C415952,  // LAYR
        ID_TAGS = 0x54414753,  // TAGS
        ID_PNTS = 0x504E5453, // PNTS
        ID_BBOX = 0x42424F58, // BBOX
        ID_VMAP = 0x564D4150, // VMAP
        ID_VMAD = 0x564D4144, // VMAD
        ID_POLS = 0x504F4C53, // POLS
        ID_PTAG = 0x50544147, // PTAG
        ID_ENVL = 0x454E564C, // ENVL
        ID_CLIP = 0x434C4950, // CLIP
        ID_SURF = 0x53555246, // SURF
        ID_DESC = 0x44455343, // DESC
        ID_TEXT = 0x54455854, // TEXT
        ID_ICON = 0x49434F4E, // ICON
        ID_RIMG = 0x52494D47, // RIMG
        ID_BLOK = 0x424C4F4B, // BLOK
        ID_IMAG = 0x494D4147, // IMAG
        ID_COLR = 0x434F4C52, // COLR
        ID_TMAP = 0x544D4150, // TMAP
        ID_SIZE = 0x53495A45, // SIZE
        ID_MNVW = 0x4D4E5657, // MNVW
        ID_TXUV = 0x54585556, // TXUV
        ID_IMAP = 0x494D4150, // IMAP
        ID_PROJ = 0x50524F4A, // PROJ
        ID_FACE = 0x46414345, // FACE
    }
}
