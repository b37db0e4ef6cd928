/*
 * Holds the buffers for one mesh, sized from its shared vertex data: flat position and normal
 * arrays with three floats per vertex, and a new animation state set, all created once in the
 * constructor.
 */
using Axiom.Animating;
using Axiom.Core;
using Axiom.Graphics;
using Weldatix.Open3D.Sim;

namespace Weldatix.Open3D.Storage {
    public unsafe class MeshInfo {
        public float[] vertices;
        public float[] normals;

        public Mesh mesh;
        public int numVertices;
        public AnimationStateSet animationState;

        public MeshInfo(Mesh mesh) {
            this.mesh = mesh;
            this.numVertices = mesh.SharedVertexData.vertexCount;

            vertices = new float[numVertices * 3];
            normals = new float[numVertices * 3];

            animationState = new AnimationStateSet();
        }

    }
}
