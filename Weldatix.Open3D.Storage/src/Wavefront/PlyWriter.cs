/*
 * Writes the first layer of a mesh to the stream as ASCII PLY. A header declares the vertex and
 * triangle counts, then vertex lines and face lines follow. Faces are written as index triples,
 * each prefixed with its vertex count 3.
 */
using Weldatix.Open3D.MathLib;
using System.Windows.Forms;
using System.IO;

namespace Weldatix.Open3D.Storage.Wavefront
{
    public class PlyWriter : ObjectWriter
    {	//** Metoda zapisu					**

        #region Properties

        public override ObjectFormat[] OutputFormats
        {
            get { return new ObjectFormat[] { new ObjectFormat("PLY", ".ply") }; }
        }

        #endregion

        public PlyWriter()
        {

        }

        /// <summary>
        /// A mesh with no layers writes nothing.
        /// </summary>
        protected override void Save(ObjectMesh obj, System.IO.Stream stream, ObjectFormat format)
        {
            foreach (ObjectLayer layer in obj.Layers)
            {
                // Disposing the StreamWriter also closes the passed stream, so only one layer can
                // be written to it.
                using (StreamWriter file = new StreamWriter(stream))
                {

                    file.WriteLine("ply");
                    file.WriteLine("format ascii 1.0");
                    // Vertices are flat x,y,z floats, e.g. 12 floats declare 4 vertices. Faces are
                    // flat index triples, so Faces.Length / 3 is the triangle count.
                    file.WriteLine("element vertex " + layer.Vertices.Length / 3);
                    file.WriteLine("property float32 x");
                    file.WriteLine("property float32 y");
                    file.WriteLine("property float32 z");
                    file.WriteLine("element face " + layer.Faces.Length / 3);
                    file.WriteLine("property list uint8 int32 vertex_indices");
                    file.WriteLine("end_header");

                    // Coordinates are formatted with ObjWriter's culture so the file always uses a
                    // dot as the decimal separator.
                    for (int i = 0; i < layer.Vertices.Length; i += 3)
                        file.WriteLine(layer.Vertices[i].ToString(ObjWriter.en_cultureInfo) + " " + layer.Vertices[i + 1].ToString(ObjWriter.en_cultureInfo) + " " + layer.Vertices[i + 2].ToString(ObjWriter.en_cultureInfo));

                    // Each face line writes the count 3 followed by the three indices, matching
                    // the uint8 list declared in the header.
                    for (int i = 0; i < layer.Faces.Length; i += 3)
                        file.WriteLine("3 " + layer.Faces[i] + " " + layer.Faces[i + 1] + " " + layer.Faces[i + 2]);

                    file.WriteLine();
                }

                // Leaves the loop after the first layer.
                break;
            }
        }
    }
}
