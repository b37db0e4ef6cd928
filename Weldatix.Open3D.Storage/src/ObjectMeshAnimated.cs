using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
    /// <summary>
    /// ObjectMeshAnimated
    /// Animated version of the mesh format
    /// </summary>
    public abstract class ObjectMeshAnimated : ObjectMesh
    {
        public abstract int GetNumAnimations { get; }

        public abstract ObjectMeshAnimation GetAnimation(int idx);
        public abstract IObjectMeshRenderable GetRenderable(int idx);

        /// <summary>
        /// Applies the animation indexed by idx at a given time
        /// </summary>
        /// <param name="animationIdx">Index of the animation to apply</param>
        /// <param name="time">Animation/sequence time</param>
        public virtual void ApplyAnimation(int animationIdx, float time, float weight, Vector3 position, Quaternion orientation, Vector3 scale, bool resetMoveAxe)
        {
        }

        /// <summary>
        /// Does nothing unless overridden; the same holds for the overload without a mesh index.
        /// </summary>
        public virtual void ApplyAnimation(int meshIdx, int animationIdx, float time, float weight, Vector3 position, Quaternion orientation, Vector3 scale, bool resetMoveAxe)
        {
        }

        /// <summary>
        /// Returns null unless a subclass provides trajectories.
        /// </summary>
        public virtual IObjectMeshAnimationTrajectory GetHipTrajectory(int meshIdx, int animIdx, bool testMode)
        {
            return null;
        }

        /// <summary>
        /// Always asks for the non-test trajectory.
        /// </summary>
        public IObjectMeshAnimationTrajectory GetHipTrajectory(int meshIdx, int animIdx)
        {
            return GetHipTrajectory(meshIdx, animIdx, false);
        }
    }


    /// <summary>
    /// A ObjectMeshAnimated which has only one 'Animation' equal to the entire data stream
    /// </summary>
    public abstract class ObjectMeshAnimatedStream : ObjectMeshAnimated
    {
        /// <summary>
        /// A stream counts as one animation but has no ObjectMeshAnimation for it, so GetAnimation
        /// returns null for every index.
        /// </summary>
        public override int GetNumAnimations => 1;
        public override ObjectMeshAnimation GetAnimation(int idx) => null;

        /// <summary>
        /// Update the vertex, normal, uv and triangle buffers for some layer used in GetRenderable()
        /// </summary>
        /// <param name="layerIdx">The layer index to modify</param>
        /// <param name="vertices">The vertices to set</param>
        /// <param name="normals">The normals to set of null if there are none</param>
        /// <param name="uvs">The uvs to set of null if there are none</param>
        /// <param name="tris"></param>
        public virtual void UpdateRenderBuffers(int layerIdx, float[] vertices, float[] normals, float[] uvs, int[] tris)
        {
        }

        /// <summary>
        /// Retrieve the frame index for a given animation time
        /// </summary>
        /// <param name="clipTime">The animation/sequence time</param>
        /// <param name="framesCount">The total number of frames</param>
        /// <returns>The frame index</returns>
        public virtual int GetFrameByTime(float clipTime, int framesCount)
        {
            // Base streams report frame 0 whatever the time.
            return 0;
        }
    }
}
