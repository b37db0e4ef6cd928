/*
 * Turns a layer's flat vertex array (three floats per vertex) and face array (three vertex indices
 * per triangle) into an array of Triangle objects. Each triangle is built from its three corner
 * positions and tagged with the navigator index and its own triangle number. Bound merges the
 * triangles' boxes on demand. The second constructor also sets the index and, when the UVs are not
 * already stored per triangle corner, first rebuilds them in that layout.
 */
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.Storage.O3D;

namespace Weldatix.Open3D.Storage.LOD;

public class TriangleNavigator
{
    public int              index = -1;
    private ObjectLayer     layer;
    public Triangle[] triangles;

    private float totalArea = 0;

    public AxisAlignedBox Bound
    {
        get
        {
            // Starts from inverted extremes so that the first triangle sets both corners. With no
            // triangles, the result stays inverted.
            Vector3 min = new( 999999, 999999, 999999 );
            Vector3 max = new( -999999, -999999, -999999 );
            foreach( Triangle t in triangles )
            {
                AxisAlignedBox b = t.Bound;
                min = VextorExtensions.Min( min, b.Minimum );
                max = VextorExtensions.Max( max, b.Maximum );
            }
            return new AxisAlignedBox( min, max );
        }
    }

    public TriangleNavigator( ObjectLayer layer )
    {
        int verticesCount = layer.Vertices.Length / 3;
        int tcount = layer.Faces.Length / 3;

        int[] t = layer.Faces;
        float[] v = layer.Vertices;

        this.layer = layer;

        triangles = new Triangle[tcount];

        for( int i = 0, idx = 0; i < tcount; i++, idx += 3 )
        {
            int i1 = t[idx];
            int i2 = t[idx + 1];
            int i3 = t[idx + 2];

            // Vertex indices become float offsets: face entries 4, 7 and 2 read v[12..14],
            // v[21..23] and v[6..8].
            i1 = i1 * 3;
            i2 = i2 * 3;
            i3 = i3 * 3;

            Triangle tri = new Triangle();

            // This constructor leaves index at -1, so every triangle receives -1.
            tri.Build( index, i,
                new Vector3( v[i1], v[i1 + 1], v[i1 + 2] ),
                new Vector3( v[i2], v[i2 + 1], v[i2 + 2] ),
                new Vector3( v[i3], v[i3 + 1], v[i3 + 2] ) );

            triangles[i] = tri;
        }
    }

    public TriangleNavigator( int index, ObjectLayer layer )
    {
        this.index = index;
        int verticesCount = layer.Vertices.Length / 3;
        int tcount = layer.Faces.Length / 3;

        int[] t = layer.Faces;
        float[] v = layer.Vertices;
        float[] uv = layer.Textures;

        float[] areas = new float[tcount * 2];
        totalArea = 0;

        this.layer = layer;

        triangles = new Triangle[tcount];

        // The per-corner layout needs six floats per triangle (three corners, two floats each), so
        // 10 triangles expect 60. Any other length is treated as one pair per vertex and expanded.
        // Null UVs skip this step.
        if( layer.Textures != null && layer.Textures.Length != (tcount * 6) )
        {
            int tcountex = t.Length * 2;
            float[] uvnew = new float[t.Length * 2];
            for( int i = 0, idx = 0, idx2 = 0; idx2 < tcountex; idx2 += 6, i++, idx += 3 )
            {
                int i1 = t[idx];
                int i2 = t[idx + 1];
                int i3 = t[idx + 2];

                // Entries are read at i1*2 from the layer's UVs, which hold one pair per vertex.
                uvnew[idx2] = uv[i1 * 2];
                uvnew[idx2 + 1] = uv[i1 * 2 + 1];

                uvnew[idx2 + 2] = uv[i2 * 2];
                uvnew[idx2 + 3] = uv[i2 * 2 + 1];

                uvnew[idx2 + 4] = uv[i3 * 2];
                uvnew[idx2 + 5] = uv[i3 * 2 + 1];
            }
            uv = uvnew;
        }

        for( int i = 0, idx = 0; i < tcount; i++, idx += 3 )
        {
            int i1 = t[idx];
            int i2 = t[idx + 1];
            int i3 = t[idx + 2];

            int idx2 = i * 6;

            i1 = i1 * 3;
            i2 = i2 * 3;
            i3 = i3 * 3;

            Triangle tri = new Triangle();

            tri.Build( index, i,
                new Vector3( v[i1], v[i1 + 1], v[i1 + 2] ),
                new Vector3( v[i2], v[i2 + 1], v[i2 + 2] ),
                new Vector3( v[i3], v[i3 + 1], v[i3 + 2] ) );

            triangles[i] = tri;
        }
    }
}
