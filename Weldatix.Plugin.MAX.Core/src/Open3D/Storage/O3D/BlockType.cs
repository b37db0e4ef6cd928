/*
 * Numbers the kinds of data block in O3D storage, from Layer as 1 through ScatteringDarts as 11.
 */
namespace Weldatix.Open3D.Storage.O3D
{
    public enum BlockType
    {
        Layer  = 1,
        Vertices = 2,
        Faces=3,
        Normals=4,
        Textures=5,
        TextureFaces=6,
        TextureBuilder=7,
        Material = 8,
        Mesh = 9,
        EndBlock = 10,
        ScatteringDarts=11,
    }
}
