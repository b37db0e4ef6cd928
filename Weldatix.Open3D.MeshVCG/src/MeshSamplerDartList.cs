using log4net;
using System.Collections.Generic;

namespace Weldatix.Open3D.MeshVCG
{
    /// <summary>
    /// createSampler
    /// </summary>
    public struct MeshSamplerDartList
    {
        /// <summary>
        /// Vertex List, 3 floats
        /// </summary>
        public float[] vertices;

        /// <summary>
        ///  normal list 3 floats
        /// </summary>
        public float[] normals;

        /// <summary>
        ///  ray list 3 rays
        /// </summary>
        public float[] rays;

        /// <summary>
        /// rays set index
        /// </summary>
        public int[] setIndices;

        /// <summary>
        /// for disabling some darts
        /// </summary>
        public bool[] disabled;

        /// <summary>
        /// for some modifier
        /// </summary>
        public float[] heightFactor;
    }

}
