using System;
using System.IO;
using System.Xml;
using Weldatix.Open3D.MathLib;

// Example of Weldatix.Open3D.MathLib: places a triangle with a Transform, as ObjectLayer.TrasformVertices
// does with a layer's matrix, tells on which side of a plane each corner lies, and reads a curve from
// its XML config.
class Program
{
    static void Main()
    {
        Transform trx = Transform.Rotate(90, new Vector3(0, 0, 1));
        trx.Translate(new Vector3(0, 0, 2));

        Plane ground = new Plane(new Vector3(0, 0, 1), 1.5f);
        Vector3[] triangle = { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, -1) };
        foreach (Vector3 corner in triangle)
        {
            Vector3 p = trx.Matrix * corner;
            Console.WriteLine("({0:0.###}, {1:0.###}, {2:0.###}) -> ({3:0.###}, {4:0.###}, {5:0.###}) {6} of the plane z=1.5",
                corner.x, corner.y, corner.z, p.x, p.y, p.z, ground.GetSide(p));
        }

        XmlReader reader = XmlReader.Create(new StringReader(
            "<LinearInterpolation name='speed'><Samples><Sample x='0' y='0'/><Sample x='10' y='100'/></Samples></LinearInterpolation>"));
        reader.MoveToContent();
        Interpolation speed = Interpolation.CreateFromConfig(reader);
        Console.WriteLine("speed(2.5) = {0}", speed.GetValue(2.5));
    }
}
