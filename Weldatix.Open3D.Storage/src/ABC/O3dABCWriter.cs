/*
 * Writes Alembic meshes by casting each object to `AlembicStreamMesh`, updating its animation,
 * then writing its storage with the first layer's transform and zero translation.
 */
using System.IO;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.Storage.O3D;

namespace Weldatix.Open3D.Storage.ABC
{
    public class O3dABCWriter : O3dWriter
    {
        protected override void OnWriteObjectDataToStream(ObjectMesh obj)
        {
            // The cast throws if the object is not an `AlembicStreamMesh`.
            AlembicStreamMesh m = (AlembicStreamMesh)obj;
            m.UpdateAnimation();
        }

        protected override void WriteObjectDataToStream(ObjectMesh obj, BinaryWriter writer)
        {
            AlembicStreamMesh m = (AlembicStreamMesh)obj;

            m.AlembiStorage.Transform = obj.Layers[0].Transform;

            // Setting translation to zero leaves rotation and scale in the transform written to
            // the block.
            m.AlembiStorage.Transform.Translation = Vector3.Zero;

            new BlockAlembic(m.AlembiStorage).Write(writer);
        }
    }
}
