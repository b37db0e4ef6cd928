/*
 * Barycentric3 keeps a Vector3 whose three components are scaled to sum to 1, so the components
 * act as barycentric weights. The constructor and both Normalize methods divide by the component
 * sum, and RandomVector uses the same division to produce random weights.
 */
using System;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.LOD
{
    public struct Barycentric3
    {
        public Vector3 vector;
        public float x { get => vector.x; set => vector.x = value; }
        public float y { get => vector.y; set => vector.y = value; }
        public float z { get => vector.z; set => vector.z = value; }
        /// <summary>
        /// This is the sum of the components, not the Euclidean length. After normalization it is
        /// 1.
        /// </summary>
        public float magnitude => Magnitude(vector);
        public Barycentric3(Vector3 v)
        {
            vector = v;
            Normalize(ref vector);
        }
        public void Normalize()
        {
            Normalize(ref vector);
        }
        public static Barycentric3 Random(System.Random rnd)
        {
            return new Barycentric3(RandomVector(rnd));
        }
        /// <summary>
        /// Each component is drawn from NextDouble in [0, 1), so the vector is redrawn until it is
        /// non-zero. Only then is it divided by its component sum.
        /// </summary>
        public static Vector3 RandomVector(System.Random rnd)
        {
            Vector3 b = new Vector3((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble());
            while (b == Vector3.Zero)
                b = new Vector3((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble());
            Normalize(ref b);
            return b;
        }
        /// <summary>
        /// For example, (1, 2, 1) gives 4. Normalize then turns it into (0.25, 0.5, 0.25).
        /// </summary>
        public static float Magnitude(Vector3 v)
        {
            return v.x + v.y + v.z;
        }
        public static void Normalize(ref Vector3 v)
        {
            v = v / Magnitude(v);
        }
    }
}
