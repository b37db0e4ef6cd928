/*
 * Reads one animated-object chunk by walking its sub-chunks in order and keeping the pivot point,
 * the rotation matrix and the object name from the IDs it recognises. The constructor runs Read at
 * once, so ObjectName and Pivot are filled by the time construction returns. Sub-chunks with other
 * IDs fall through the switch untouched.
 */
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.Autodesk;

internal class AnimatedObjectInfo
{
    private string objectName = null;
    private Vector3 pivot = Vector3.Zero;
    private Matrix3 rotation = Matrix3.Identity;

    public string ObjectName { get { return objectName; } }
    public Vector3 Pivot { get { return pivot; } }

    public AnimatedObjectInfo(Chunk animObjectChunk)
    {
        Read(animObjectChunk);

    }

    public void Read(Chunk chunk)
    {
        // NextSubChunk is called on the parent on each pass, and the loop ends when it returns
        // null.
        for(Chunk child = chunk.NextSubChunk(); child != null; child = chunk.NextSubChunk())
        {
            switch(child.ID)
            {
                case File3DSChunkID.ANIM_POS:
                    {
                        float[] fValues = new float[8];
                        string txt = "";
                        for( int i = 0; i < fValues.Length; i++ )
                        {
                            fValues[i] = child.ReadSingle();
                            txt = txt + fValues[i].ToString()+ " ";
                        }

                    }
                    break;
                case File3DSChunkID.ANIM_PIVOT:
                    pivot = child.ReadVector3();
                    child.WriteDebugLine( " - " + this.pivot.ToString() );
                    break;
                case File3DSChunkID.ANIM_ROT:
                    rotation = child.ReadMatrix3();
                    break;
                case File3DSChunkID.ANIM_NAME:
                {
                    // The name is read up to a zero byte. Two unsigned 16-bit values and then the
                    // signed parent index follow it, in that order.
                    objectName = child.ReadString('\0');
                    int i1 = child.ReadUInt16();
                    int i2 = child.ReadUInt16();
                    int parentIdx = child.ReadInt16();
                    child.WriteDebugLine( " - " + this.objectName + " " + parentIdx.ToString("X") );
                    }
                    break;
            }
        }
    }
}
