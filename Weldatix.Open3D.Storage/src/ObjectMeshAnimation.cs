/*
 * Holds an animation's index, name and local-to-world placement as a position, a rotation
 * quaternion and a scale, with a cached Matrix4 built from them on demand. Each setter clears
 * trxValid, so the localToWorld getter rebuilds the matrix only after a change. Load and Save read
 * and write the three parts in the same order through the Assimp conversion helpers.
 */
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.Storage.AssimpLib;

namespace Weldatix.Open3D.Storage
{
    public class ObjectMeshAnimation
    {
        public int index;
        public string name;
        private Vector3 _localToWorldPos;
        private Quaternion _localToWorldRot;
        private Vector3 _localToWorldScale;
        private Matrix4 _localToWorldTrx;

        internal ObjectMeshAnimationTrajectory? hipTrajectory = null;
        internal ObjectMeshAnimationTrajectory? testTrajectory = null;

        public Vector3 localToWorldPos {
            get
            {
                return _localToWorldPos;
            }
            set
            {
                _localToWorldPos = value;
                trxValid = false;
            }
        }
        public Quaternion localToWorldRot {
            get
            {
                return _localToWorldRot;
            }
            set
            {
                _localToWorldRot = value;
                trxValid = false;
            }
        }
        public Vector3 localToWorldScale {
            get
            {
                return _localToWorldScale;
            }
            set
            {
                _localToWorldScale = value;
                trxValid = false;
            }
        }

        private bool trxValid = false;

        /// <summary>
        /// Zero unless a subclass overrides it.
        /// </summary>
        public virtual TimeSpan ClipTime { get => TimeSpan.Zero; }
        public bool LoopMode = true;
        public bool ClearHipTrx = true;

        /// <summary>
        /// Starts with zero position, rotation quaternion (1, 0, 0, 0) and unit scale. It writes
        /// the fields directly and leaves the matrix marked stale.
        /// </summary>
        public ObjectMeshAnimation()
        {
            this._localToWorldPos = new Vector3(0, 0, 0);
            this._localToWorldRot = new Quaternion(1, 0, 0, 0);
            this._localToWorldScale = new Vector3(1, 1, 1);
            this.trxValid = false;
        }

        public Matrix4 localToWorld {
            get
            {
                if (!trxValid)
                {
                    // The rotation matrix is expanded to 4x4 first, then translation and scale are
                    // set on it.
                    _localToWorldTrx = Matrix4.FromMatrix3(_localToWorldRot.ToRotationMatrix());
                    _localToWorldTrx.Translation = _localToWorldPos;
                    _localToWorldTrx.Scale = _localToWorldScale;
                    trxValid = true;
                }
                return _localToWorldTrx;
            }
        }

        /// <summary>
        /// Goes through the property setters, so loading also invalidates the cached matrix. The
        /// read order of position, rotation, scale must match Save.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            this.localToWorldPos = AssimpIOUtils.assimpToMath(AssimpIOUtils.ReadVector(reader));
            this.localToWorldRot = AssimpIOUtils.assimpToMath(AssimpIOUtils.ReadQuaternion(reader));
            this.localToWorldScale = AssimpIOUtils.assimpToMath(AssimpIOUtils.ReadVector(reader));
        }

        public void Save(BinaryWriter writer)
        {
            Assimp.Vector3D pos = AssimpIOUtils.mathToAssimp(localToWorldPos);
            Assimp.Quaternion rot = AssimpIOUtils.mathToAssimp(localToWorldRot);
            Assimp.Vector3D scale = AssimpIOUtils.mathToAssimp(localToWorldScale);
            
            AssimpIOUtils.Write(pos, writer);
            AssimpIOUtils.Write(rot, writer);
            AssimpIOUtils.Write(scale, writer);

        }

        public static Vector3 synolinDir = new Vector3(0, 0, 1);
    }
}
