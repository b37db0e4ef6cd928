/*
 * Abstract animated-mesh base that adds a list of loaded matrices and a reference point, which
 * defaults to OriginalY. Its skeleton, pose and animation hooks all have empty bodies, so calling
 * them does nothing unless a subclass overrides them.
 */
using log4net;
using System.Collections.Generic;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.MeshVCG;
using Weldatix.Open3D.QuickCast;
using Weldatix.Open3D.Sort;
using Weldatix.Open3D.ToolPaths;
using Weldatix.Open3D.Util;

namespace Weldatix.Open3D.Storage {
    public abstract class ObjectMeshAnimatedKeys : ObjectMeshAnimated {
        public List<Matrix4> LoadedTrx = new List<Matrix4>();

        public ObjectMeshAnimated_ReferencePoint ReferencePoint = ObjectMeshAnimated_ReferencePoint.OriginalY;

        public abstract int GetNumRenderable { get; }

        public virtual void RenderSkeleton(List<Vector3> pointList) {
        }

        public virtual void ApplyAnimation(int animationIdx, float time, float weight) { }

        /// <summary>
        /// Both position-taking overloads are overridden here with empty bodies, so calling them
        /// through this type changes nothing.
        /// </summary>
        public override void ApplyAnimation(int animationIdx, float time, float weight, Vector3 position, Quaternion orientation, Vector3 scale, bool resetMoveAxe) { }

        public override void ApplyAnimation(int meshIdx, int animationIdx, float time, float weight, Vector3 position, Quaternion orientation, Vector3 scale, bool resetMoveAxe) { }

        public virtual void SetPose() { }

    }
}
