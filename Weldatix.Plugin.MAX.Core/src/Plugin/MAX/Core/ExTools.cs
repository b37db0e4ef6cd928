/*
 * Static helpers over the 3ds Max managed API used by the exporter code. Factories create points,
 * matrices and affine parts through GlobalInterface.Instance. Vertex-normal lookup prefers a
 * mesh's specified normals and otherwise reads render-vertex data. Matrix helpers rebuild a node's
 * object-offset transform and can re-express it in a rotated axis frame, and scene helpers find a
 * biped master among skin bones, switch it to figure mode, convert a node to a triangle mesh and
 * resolve sub-materials by ID. No state is kept beyond the constant fields.
 */
using System;
using System.Linq;
using Autodesk.Max;

namespace Weldatix.Plugin.MAX.Core
{
	public class ExTools
	{
        public static IGlobal Interface { get { return GlobalInterface.Instance; } }

        public static IInterface7 GetCOREInterface()
        {
            return GlobalInterface.Instance.COREInterface7;
        }

        /// <summary>
        /// Biped mode bit flags; BMODE_ALL adds three distinct bits, 4096 + 8192 + 16384 = 28672,
        /// which gives the same value as OR-ing them.
        /// </summary>
        public static uint BMODE_FIGURE     = 1;
		public static uint BMODE_TWISTLINKS = (1<<12);
		public static uint BMODE_TWISTIND	= (1<<13);
		public static uint BMODE_SMOOTHTWIST= (1<<14);
		public static uint BMODE_ALL		= BMODE_TWISTLINKS+BMODE_TWISTIND+BMODE_SMOOTHTWIST;

		/// <summary>
		/// Render-vertex flag layout read below: bit 14 (16384) marks a specified normal, and the
		/// low 8 bits hold the number of normals.
		/// </summary>
		private static long SPECIFIED_NORMAL = 1 << 14;
        private static long NORCT_MASK = 255;
        /// <summary>
        /// Picks the normal for one corner of face faceNo. Example: RFlags 0x0003 means three
        /// normals and no specified bit; with face smoothing group 0x2 and Ern.SmGroup 0x6 the
        /// groups share a bit, so Ern's normal is used. With no smoothing group or no normals the
        /// face normal is returned, and with several normals where Ern shares no group the zero
        /// vector is returned.
        /// </summary>
        public static IPoint3 getVertexNormal(IMesh mesh, int faceNo, ref IRVertex rv)
        {
            IFace f = mesh.Faces[faceNo];
            // Obtaining Normals
            UInt32 smGroup = f.SmGroup;
            int numNormals;

            // Get the normals we need
            IPoint3 vertexNormal = new_Point3(0, 0, 0);

            // Is normal specified or vertex has no normal assigned to it
            if ((rv.RFlags & SPECIFIED_NORMAL) != 0)
            {
                vertexNormal = rv.Rn.Normal;
            }
            else
            {
                numNormals = (int)(rv.RFlags & (Int32)NORCT_MASK);
                // If not specified and only one face is attached to this vertex
                if ((numNormals != 0) && (smGroup != 0))
                {
                    // If there is only one vertex is found in the rn member.
					if ( numNormals == 1 )
                    {
                        vertexNormal = rv.Rn.Normal;
                    }
                    else
                    {
                        if ((rv.Ern.SmGroup & smGroup) != 0)
                        {
                            vertexNormal = rv.Ern.Normal;
                        }
                    }
                }
                else
                {
                    vertexNormal = mesh.FaceNormal((uint)faceNo, false);
                }
            }

            return vertexNormal;
        }

        /// <summary>
        /// fpos is the face index and vpos the corner within it, used for specified normals; vId is
        /// the vertex index used by the render-vertex fallback when the mesh has no specified
        /// normals or stores none.
        /// </summary>
        public static IPoint3 GetVertexNormals (IMesh mesh, int fpos, int vpos, int vId)
        {
            IMeshNormalSpec specNorms = mesh.SpecifiedNormals;
            if (specNorms != null && specNorms.NumNormals != 0)
            {
                return specNorms.GetNormal(fpos, vpos);
            }
		    else
            {
			    IRVertex rvert = mesh.GetRVertPtr(vId);
			    return getVertexNormal(mesh, fpos, ref rvert);
		    }
		}
        /// <summary>
        /// With yUp false the passed matrix object itself is returned. With yUp true the result is
        /// tangles × orig × inverse(tangles), the same transform expressed in axes rotated by
        /// tangles; applied to a row vector, tangles sends (x, y, z) to (x, -z, y), so (0, 1, 0)
        /// becomes (0, 0, 1).
        /// </summary>
        public static IMatrix3 TransformMatrix(IMatrix3 orig_cur_mat, bool yUp)
        {
            IMatrix3 torigin, tangles;
            IMatrix3 ret_mat = orig_cur_mat;
                IGMatrix GMAT1 = new_GMatrix();
                GMAT1.SetRow(0, new_Point4(1.0f, 0.0f, 0.0f, 0.0f));
                GMAT1.SetRow(1, new_Point4(0.0f, 0.0f, 1.0f, 0.0f));
                GMAT1.SetRow(2, new_Point4(0.0f, -1.0f, 0.0f, 0.0f));
                GMAT1.SetRow(3, new_Point4(0.0f, 0.0f, 0.0f, 1.0f));
                tangles = GMAT1.ExtractMatrix3();
                torigin = Interface.Inverse(tangles);
                
                if (yUp)
                {
                    IMatrix3 mtrx1 = new_Matrix3();
                    Interface.MatrixMultiply(mtrx1, tangles, orig_cur_mat);
                    Interface.MatrixMultiply(ret_mat, mtrx1, torigin);
                };

                return ret_mat;
        }
        /// <summary>
        /// Starts from identity and applies the node's object-offset position, rotation and scale
        /// in that order, then passes the result through TransformMatrix for the optional axis
        /// change.
        /// </summary>
        public static IMatrix3 GetNodeOffsetMatrix(IINode node, bool yUp)
        {
            IMatrix3 ofs_mat = new_Matrix3();

            ofs_mat.IdentityMatrix();

            // Get current offset pos, rot and scale
            ofs_mat.PreTranslate(node.ObjOffsetPos);
            Interface.PreRotateMatrix(ofs_mat, node.ObjOffsetRot);
            Interface.ApplyScaling(ofs_mat, node.ObjOffsetScale);

            return TransformMatrix(ofs_mat, yUp);
        }
        /// <summary>
        /// Bones are checked in index order, and the first bone TM controller that answers the
        /// queried interface ID supplies the result; null comes back when skin is null or no bone
        /// matches.
        /// </summary>
        public static IIBipMaster GetBipedMasterInterface(IIGameSkin skin)
        {
            if (skin == null)
                return null;

            IIBipMaster bipMaster = null;
            for (int pn = 0; pn < skin.TotalBoneCount && bipMaster == null; pn++)
            {
                IINode pBone = skin.GetBone(pn, false);
                IControl controller = pBone.TMController;
                if (controller != null)
                {
                    bipMaster = (IIBipMaster)controller.GetInterface((InterfaceID)0x1060);
                }
            }
            return bipMaster;
        }
        /// <summary>
        /// The active modes are saved into previousMode before they are ended, so the caller can
        /// restore them later; with a null master previousMode is left as it was.
        /// </summary>
        public static void SetBipedToBindPose(IIBipMaster bipMaster, ref uint previousMode)
        {
            if (bipMaster == null)
                return;

            previousMode = bipMaster.ActiveModes;
            bipMaster.EndModes(previousMode, 0);
            bipMaster.BeginModes(BMODE_FIGURE, 0);
        }
        // Gets a TriObject from an INode
        public static ITriObject getTriObjectFromNode(IINode Node, int time, ref bool Delete)
        {
            // Delete is reset first, so it is false whenever null is returned.
            Delete = false;

            // Get the object from the node
            IObject Object = Node.EvalWorldState(time, false).Obj;

            // Is it a tri mesh shape
            IGlobal gi = GlobalInterface.Instance;
            IClass_ID CID = gi.Class_ID.Create(9, 0);
            // When conversion yields an object other than the evaluated one, Delete tells the
            // caller that it owns this new object and must delete it after use.
            if (Object != null && Object.CanConvertToType(CID) != 0)
            {
                //Convert to a triObject and return its pointer
                ITriObject tri = (ITriObject)Object.ConvertToType(time, CID);

                // If the object is not a trimesh then delete it from the memory
                if (!tri.Equals(Object))
                    Delete = true;

                return tri;
            }
            else
                return null;
        }

        /// <summary>
        /// For a material with sub-materials, the first one whose material ID equals matId is
        /// returned, or null when none matches; any other material, including null, comes back
        /// unchanged.
        /// </summary>
        public static IIGameMaterial GetSubMaterialByID(IIGameMaterial mat, int matId)
        {
            if (mat != null && mat.IsSubObjType)
            {
                IIGameMaterial submat = null;
                for (int i = 0; i < mat.SubMaterialCount; i++)
                {
                    if (mat.GetMaterialID(i) == matId)
                    {
                        submat = mat.GetSubMaterial(i);
                        break;
                    }
                }
                return submat;
            }
            else                
                return mat;
        }

        public static int GetTicksPerFrame()
        {
			return GlobalInterface.Instance.TicksPerFrame;
        }

        /// <summary>
        /// Animation range start in ticks, not frames; divide by GetTicksPerFrame to get a frame
        /// number.
        /// </summary>
        public static int GetFirstFrame()
        {
            return GetCOREInterface().AnimRange.Start;
        }

        // wrapper del COREInterface.Point3.Create ... alcune funzioni (soprattutto proprietà) non hanno l'override corretto
        public static IPoint3 new_Point3(float x, float y, float z)
        {
            return GlobalInterface.Instance.Point3.Create(x, y, z);
        }

		/// <summary>
		/// Reads the components into a newly created point, so later writes to p do not reach the
		/// result.
		/// </summary>
		public static IPoint3 new_Point3(IPoint3 p)
		{
			return GlobalInterface.Instance.Point3.Create(p.X, p.Y, p.Z);
		}

		public static IPoint4 new_Point4(float x, float y, float z, float w)
		{
			return GlobalInterface.Instance.Point4.Create(x, y, z, w);
		}

		public static IPoint4 new_Point4(IPoint4 p)
		{
			return GlobalInterface.Instance.Point4.Create(p.X, p.Y, p.Z, p.W);
		}

		public static IAffineParts new_AffineParts()
		{
			return GlobalInterface.Instance.AffineParts.Create();
		}

        public static IMatrix3 new_Matrix3(IPoint3 U, IPoint3 V, IPoint3 N, IPoint3 T)
        {
            return GlobalInterface.Instance.Matrix3.Create(U, V, N, T);
        }

        public static IMatrix3 new_Matrix3()
        {
            return GlobalInterface.Instance.Matrix3.Create();
        }

        public static IGMatrix new_GMatrix()
        {
            return Interface.GMatrix.Create();
        }
	}
}
