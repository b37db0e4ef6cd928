/*
 * Stores paint darts as parallel arrays: three floats of position and three of normal, plus one
 * ray value per dart. A subclass adds one data value per dart, and PaintDarts groups a points
 * layer with height and density data layers.
 */
using System.Collections.Generic;

namespace Weldatix.Open3D.Storage {
    public class PaintDartsLayer {
        int count;
        float[] vertices, normals, rays;

        public int Count { get { return count; } }
        public float[] Vertices { get { return vertices; } }

        public float[] Normals { get { return normals; } }

        public float[] Rays {
            get { return rays; }
            set { rays = value; }
        }

        public PaintDartsLayer(int dartCount) {
            this.count = dartCount;
            vertices = new float[dartCount * 3];
            normals = new float[dartCount * 3];
            rays = new float[dartCount];
        }

        public PaintDartsLayer(float[] vertices, float[] normals, float[] rays) {
            // Count is derived from vertices alone; the other arrays are taken as given, without
            // length checks.
            count = vertices.Length / 3;
            this.vertices = vertices;
            this.normals = normals;
            this.rays = rays;
        }
    }

    public class PaintDartsLayerData : PaintDartsLayer {
        float[] data;

        public float[] Data {
            get { return data; }
            set { data = value; }
        }

        public PaintDartsLayerData(int dartCount) : base(dartCount) {
            data = new float[dartCount];
        }

        public PaintDartsLayerData(float[] vertices, float[] normals, float[] rays, float[] data) : base(vertices, normals, rays) {
            this.data = data;
        }
    }

    public class PaintDarts {
        public PaintDartsLayer points;
        public PaintDartsLayerData height, density;

        public IEnumerable<PaintDartsLayer> Layers {
            // Yields points, height and density in that order, including any that are null.
            get => new PaintDartsLayer[] { points, height, density };
        }
    }
}
