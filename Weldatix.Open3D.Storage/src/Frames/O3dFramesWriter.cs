/*
 * Serializes a frames mesh by copying the first layer's transform into it with the translation
 * zeroed, then handing the mesh to a BlockFramesMesh block that writes it.
 */
using System.IO;
using Weldatix.Open3D.Axiom;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.Storage.O3D;
using Weldatix.Open3D.Storage;

namespace Weldatix.Open3D.Storage.Frames
{
    public class O3dFramesWriter : O3dWriter
    {
        // ----------------------------------------------------------------------
        protected override void WriteObjectDataToStream( ObjectMesh obj, BinaryWriter writer )
        {
            // The cast throws for any mesh that is not an O3dFramesMesh, and at least one layer is
            // needed.
            O3dFramesMesh m = (O3dFramesMesh)obj;
            m.Transform = obj.Layers[0].Transform;
            m.Transform.Translation = Vector3.Zero;

            WriteO3dBlock( m, writer );

            void WriteO3dBlock( O3dFramesMesh o3dMesh, BinaryWriter wr )
            {
                BlockFramesMesh framesMesh = new BlockFramesMesh( o3dMesh );
                framesMesh.Write( wr );
            }
        }
    }
}
