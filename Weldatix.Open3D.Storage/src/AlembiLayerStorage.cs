/*
 * Holds one layer's file path and transform matrix, plus a scale, walk speed and walk rotation
 * that default to 1, 0 and zero.
 */
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
    public class AlembiLayerStorage
    {
        public string filePath = "";
        public Matrix4 Transform= Matrix4.Identity;
        public float Scale = 1;
        public float WalkSpeed = 0;
        public Vector3 WalkRot = new(0, 0, 0);

        public AlembiLayerStorage(string filePath, Matrix4 transform)
        {
            this.filePath = filePath;
            this.Transform = transform;
        }
    }
}
