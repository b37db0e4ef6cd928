using System.Linq;
using System.Security.Cryptography;
using System.IO;
using Weldatix.Open3D.MathLib;
using System.Numerics;
using log4net;

namespace Weldatix.Open3D.Storage
{
    #region Exposed Methods / Enums / Structs

    public delegate string GetTranlationHndler(string text);

    public enum LoadOpitionsImportPreset
    {
        Default,
        Archicad_21
    }

    /// <summary>
    /// Enumerable of object type.
    /// </summary>
    public enum ObjectLayerType : int
    {
        Geometry,
        ObjectDarts
    };

    public enum ObjectMeshAnimated_ReferencePoint
    {
        Zero,
        OriginalY,
        BBoxCenter
    }

    public interface IObjectMeshRenderTarget
    {
        /// <summary>
        /// Passed by ref so the implementer can swap in different arrays, not just fill them.
        /// </summary>
        void LockFromAnimate(ref float[] vertices, ref float[] normals);
    }

    public interface IObjectMeshRenderable
    {
        void SetRenderBuffers(float[] vertices, float[] normals);
    }

    public interface IObjectMeshAnimationTrajectory
    {
        double PeriodTime { get; }

        void BuildInfo();

        /// <summary>
        /// loopMode selects whether times past PeriodTime wrap around the clip.
        /// </summary>
        float GetClipDistanceFromTime(float clipTime, bool loopMode);
    }

    /// <summary>
    /// File format extensions.
    /// </summary>
    public enum FormatType : byte
    {
        /// <summary>
        /// No format.
        /// </summary>
        None = 0,
        /// <summary>
        /// OpenVDB extensions volume format.
        /// </summary>
        OpenVDB = 1
    };

    /// <summary>
    /// Mesh data layout for the LOD service.
    /// </summary>
    public enum MeshLodService_MeshType
    {
        /// <summary>
        /// Only vertex part.
        /// </summary>
        MeshV = 0,
        /// <summary>
        /// Vertex + normal.
        /// </summary>
        MeshVN,
        /// <summary>
        /// Vertex + texture.
        /// </summary>
        MeshVT,
        /// <summary>
        /// Vertex + normal + texture.
        /// </summary>
        MeshVNT
    };

    #endregion
}
