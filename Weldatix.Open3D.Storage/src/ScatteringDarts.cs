/*
 * Holds per-dart data in parallel arrays: three position floats and three normal floats per dart,
 * plus one scale and one set index.
 */
namespace Weldatix.Open3D.Storage
{
    public class ScatteringDarts
    {
        int count;
        float[] vertices;
        float[] normals;
        float[] scales;
        int[] setIndices;

        public int Count
        {
            get { return count; }
        }

        public float[] Vertices
        {
            get { return vertices; }
        }

        public float[] Normals
        {
            get { return normals; }
        }

        public float[] Scales
        {
            get { return scales; }
        }

        public int[] SetIndices
        {
            get { return setIndices; }
        }

        /// <summary>
        /// Allocates zero-filled arrays for dartCount darts; for example, 4 darts give 12 position
        /// floats and 4 scales.
        /// </summary>
        public ScatteringDarts(int dartCount)
        {
            count = dartCount;
            vertices = new float[dartCount * 3];
            normals = new float[dartCount * 3];
            scales = new float[dartCount];
            setIndices = new int[dartCount];
        }

        /// <summary>
        /// Keeps the given arrays themselves and takes the count from vertices alone: 10 floats
        /// give 3 darts.
        /// </summary>
        public ScatteringDarts(float[] vertices, float[] normals, float[] scales, int[] setIndices)
        {
            this.count = vertices.Length / 3;
            this.vertices = vertices;
            this.normals = normals;
            this.scales = scales;
            this.setIndices = setIndices;
        }
    }
}
