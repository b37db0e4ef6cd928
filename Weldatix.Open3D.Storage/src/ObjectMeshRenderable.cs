using System;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
    public class ObjectMeshRenderable : IObjectMeshRenderable
    {
        internal int index;
        internal ObjectLayer layer;

        // Optional: additional vertex data used by the renderer. If this is set, the renderer
        // will use the contents of the vertex data to render the object. Must be
        // of the same size as the corresponding vertex/normal arrays if set or passed as null otherwise.
        protected float[] render_vertices = null;
        protected float[] render_normals = null;
        /// <summary>
        /// vertices must be non-null and match the layer's vertex array length. normals may be
        /// null; otherwise they must match the layer's normal array length. The layer must be
        /// assigned before this is called.
        /// </summary>
        public void SetRenderBuffers(float[] vertices, float[] normals)
        {
            this.render_vertices = vertices;
            this.render_normals = normals;
            if (this.render_vertices.Length != layer.vertices.Length)
                throw new Exception("Bad vertex render buffer size: " + vertices.Length);
            if (normals != null)
            {
                if (this.render_normals.Length != layer.normals.Length)
                    throw new Exception("Bad normal render buffer size: " + normals.Length);
            }
        }
    }
}
