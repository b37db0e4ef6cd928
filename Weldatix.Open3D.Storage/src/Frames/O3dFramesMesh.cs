/*
 * Stores an animation as a list of captured frames, each a per-layer snapshot of vertex, normal,
 * UV and triangle arrays, and plays it back by swapping one frame's arrays into the mesh's live
 * layers. AddFrame fills the list and, for frame 0, creates those live layers. ApplyAnimation
 * turns a time into CurrentTime relative to StartTime and calls Update, which selects the frame to
 * show. The clip length is EndTime minus StartTime, and the trajectory wrapper maps time to
 * distance at a fixed speed of 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Weldatix.Open3D.Axiom;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.Frames;

/// <summary>
/// Exposes the frames mesh as a trajectory. The period is the clip length of its single animation,
/// and distance grows linearly with time.
/// </summary>
internal class O3dFramesMesh_ObjectMeshAnimationTrajectory : IObjectMeshAnimationTrajectory
{
    O3dFramesMesh mesh;

    public double PeriodTime
    {
        get
        {
            return this.mesh.GetAnimation(0).ClipTime.TotalSeconds;
        }
    }
    public O3dFramesMesh_ObjectMeshAnimationTrajectory(O3dFramesMesh mesh)
    {
        this.mesh = mesh;
    }

    public void BuildInfo()
    {
    }

    /// <summary>
    /// Forces the mesh's WalkSpeed to 1 before multiplying, so the result equals clipTime (2.5 in
    /// gives 2.5 out) and loopMode has no effect. The write to WalkSpeed stays on the mesh.
    /// </summary>
    public float GetClipDistanceFromTime(float clipTime, bool loopMode)
    {
        this.mesh.WalkSpeed = 1f;
        float ret = this.mesh.WalkSpeed * clipTime;
        return ret;
    }
}

public class O3dFramesMesh : ObjectMeshAnimatedStream
{
    // ----------------------------------------------------------------------
    private Vector3 position;
    private Quaternion orientation;

    // ----------------------------------------------------------------------
    public override int GetNumAnimations => 1;

    // ----------------------------------------------------------------------
    public override ObjectMeshAnimation GetAnimation(int idx) => new Frames_ObjectMeshAnimation(this);

    // ----------------------------------------------------------------------
    public Matrix4 Transform = Matrix4.Identity;

    // ----------------------------------------------------------------------
    private List<Frame> frames = new List<Frame>();

    // ----------------------------------------------------------------------
    public float StartTime { get; set; }
    
    // ----------------------------------------------------------------------
    public float EndTime { get; set; }

    // ----------------------------------------------------------------------
    public float CurrentTime { get; set; }

    // ----------------------------------------------------------------------
    public float WalkSpeed { get; set; }

    // ----------------------------------------------------------------------
    public Vector3 WalkRot { get; set; }

    // ----------------------------------------------------------------------
    public List<Frame> Frames
    {
        get
        {
            return frames;
        }
    }

    // ----------------------------------------------------------------------
    public O3dFramesMesh()
    {
    }
    /// <summary>
    /// The frame list is shared, not copied, so frames added through either mesh appear in both.
    /// Layers and CurrentTime are left as they are.
    /// </summary>
    public void CopyFrom( O3dFramesMesh m)
    {
        Transform = m.Transform;
        frames = m.frames;
        StartTime = m.StartTime;
        EndTime = m.EndTime;
        WalkRot = m.WalkRot;
        WalkSpeed = m.WalkSpeed;
    }
    // ----------------------------------------------------------------------
    public void AddFrame( int frameIdx, float time, ObjectMesh mesh )
    {
        // ToArray makes fresh arrays, so each frame keeps a snapshot of the layer data as it was
        // when the frame was added.
        List<FrameLayer> frameLayers = new List<FrameLayer>();
        foreach( ObjectLayer layer in mesh.Layers )
        {
            frameLayers.Add( new FrameLayer()
            {
                vertices = layer.vertices.ToArray(),
                normals = layer.normals.ToArray(),
                textures = layer.textures.ToArray(),
                tris = layer.faces.ToArray()
            } );

            // Only frame 0 clones its layers into Layers, giving the live layers that Update later
            // refills. Update pairs Layers[i] with FrameLayer i, so every frame needs at least as
            // many layers, in the same order.
            if( frameIdx == 0 )
            {
                ObjectLayer newLayer = layer.Clone();
                Layers.Add( newLayer );
            }
        }

        frames.Add( new Frame() { frameIdx = frameIdx, time = time, Layers = frameLayers } );
    }

    // ----------------------------------------------------------------------
    public override IObjectMeshRenderable GetRenderable( int idx )
    {
        // The cast requires the layer at idx to implement IObjectMeshRenderable.
        return (IObjectMeshRenderable)Layers[idx];
    }

    // ----------------------------------------------------------------------
    public override void ApplyAnimation( int animationIdx, float time, float weight, Vector3 position, Quaternion orientation, Vector3 scale, bool resetMoveAxe )
    {
        // time is an offset from StartTime. Weight, scale and the animation index do not affect
        // which frame is shown.
        CurrentTime = StartTime + time;
        this.position = position;
        this.orientation = orientation;
        Update();
    }

    // ----------------------------------------------------------------------
    public override void ApplyAnimation( int meshIdx, int animationIdx, float time, float weight, Vector3 position, Quaternion orientation, Vector3 scale, bool resetMoveAxe )
    {
        // Behaves the same as the overload above, and meshIdx is not used either.
        CurrentTime = StartTime + time;
        this.position = position;
        this.orientation = orientation;
        Update();
    }

    // ----------------------------------------------------------------------
    public override void UpdateRenderBuffers( int layerIdx, float[] vertices, float[] normals, float[] uvs, int[] tris )
    {
    }

    // ----------------------------------------------------------------------
    public override IObjectMeshAnimationTrajectory GetHipTrajectory( int meshIdx, int animIdx, bool testMode )
    {
        return new O3dFramesMesh_ObjectMeshAnimationTrajectory( this );
    }

    // ----------------------------------------------------------------------
    public void SetRenderBuffers( float[] vertices, float[] normals )
    {
    }

    // ----------------------------------------------------------------------
    private void Update()
    {
        // Picks the last frame whose time is not later than CurrentTime, with no blending, so
        // frames are expected in time order. With times 0, 0.5 and 1.0, a CurrentTime of 0.7 stops
        // at i = 2 and selects frame 1, -0.1 selects frame 0, and 2.0 finds no later frame and
        // falls back to the last.
        int frameA = -1;
        for( int i = 0; i < Frames.Count; i++ )
        {
            Frame a = Frames[i];
            if( a.time > CurrentTime )
            {
                // If the first frame is already later than CurrentTime the first frame is
                // used.
                frameA = Math.Max( i - 1, 0 );
                break;
            }
        }

        // With an empty frame list the index stays -1 and the lookup below throws.
        if( frameA == -1 )
            frameA = Frames.Count - 1;

        Frame FrameA = Frames[frameA];

        for( int i = 0; i < Layers.Count; i++ )
        {
            ObjectLayer l = Layers[i];
            FrameLayer fl = FrameA.Layers[i];

            // Arrays are assigned by reference, so the live layer and the chosen frame share the
            // same buffers.
            l.vertices = fl.vertices;
            l.normals = fl.normals;
            l.textures = fl.textures;
            l.faces = fl.tris;

        }

    }

    // ----------------------------------------------------------------------
    public override void Dispose()
    {
        base.Dispose();
        frames = null;
    }

    // ----------------------------------------------------------------------
    public class Frames_ObjectMeshAnimation : ObjectMeshAnimation
    {
        private O3dFramesMesh player;

        // ----------------------------------------------------------------------
        public Frames_ObjectMeshAnimation( O3dFramesMesh player )
        {
            this.player = player;
        }

        public override TimeSpan ClipTime
        {
            get
            {
                // For a StartTime of 1 and an EndTime of 3.5, the clip lasts 2.5 seconds.
                return TimeSpan.FromSeconds( this.player.EndTime - this.player.StartTime );
            }
        }
    }

    // ----------------------------------------------------------------------
    public class Frame
    {
        public int frameIdx;
        public float time;
        public List<FrameLayer> Layers = new List<FrameLayer>();
    }

    // ----------------------------------------------------------------------
    public class FrameLayer
    {
        public float[] vertices;
        public float[] normals;
        public float[] textures;
        public int[] tris;

    }
}
