namespace Weldatix.Open3D.Storage.Autodesk
{
	/// <summary>
	/// The standard 3DS chunk ids that the reader and the writer use (16 bits each in the file).
	/// </summary>
	public enum File3DSChunkID : ushort
	{
		VERSION = 0x0002,
		COLOR_F = 0x0010,
		COLOR_24 = 0x0011,
		LIN_COLOR_24 = 0x0012,
		LIN_COLOR_F = 0x0013,

		EDIT3DS = 0x3D3D,
		NAMED_OBJECT = 0x4000,
		OBJ_MESH = 0x4100,
		MESH_VERTICES = 0x4110,
		MESH_FACES = 0x4120,
		MESH_MATER = 0x4130,
		MESH_TEX_VERT = 0x4140,
		MESH_XFMATRIX = 0x4160,
		HEADER = 0x4D4D,

		MAT_NAME = 0xA000,
		MAT_AMBIENT = 0xA010,
		MAT_DIFFUSE = 0xA020,
		MAT_SPECULAR = 0xA030,
		MATERIAL = 0xAFFF,

		ANIM_NAME = 0xB010,
		ANIM_PIVOT = 0xB013,
		ANIM_POS = 0xB020,
		ANIM_ROT = 0xB021
	}
}
