using Weldatix.Open3D.MathLib;
using Xunit;

namespace Weldatix.Tests.MathLib
{
    public class TransformTests
    {
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.x, actual.x, 5);
            Assert.Equal(expected.y, actual.y, 5);
            Assert.Equal(expected.z, actual.z, 5);
        }

        [Fact]
        public void RotationsTurnAxesByNinetyDegrees()
        {
            Near(new Vector3(0, 0, 1), Transform.RotateX(90).Matrix * new Vector3(0, 1, 0));
            Near(new Vector3(1, 0, 0), Transform.RotateY(90).Matrix * new Vector3(0, 0, 1));
            Near(new Vector3(0, 1, 0), Transform.RotateZ(90).Matrix * new Vector3(1, 0, 0));
            // Only the axis direction counts: (0,0,5) turns like RotateZ.
            Near(new Vector3(-1, 0, 0), Transform.Rotate(90, new Vector3(0, 0, 5)).Matrix * new Vector3(0, 1, 0));
        }

        [Fact]
        public void LookAtMapsTargetOntoViewAxis()
        {
            // Camera at (1,2,3) looking down -z: the target 5 units ahead lands on +z of the view.
            Matrix4 view = Transform.LookAt(new Vector3(1, 2, 3), new Vector3(1, 2, -2), new Vector3(0, 1, 0)).Matrix;
            Near(new Vector3(0, 0, 5), view * new Vector3(1, 2, -2));
            Near(new Vector3(1, 0, 0), view * new Vector3(2, 2, 3));
        }

        [Fact]
        public void TranslateAndScaleReturnThePreviousTransform()
        {
            Transform t = new Transform();
            Transform before = t.Translate(new Vector3(1, 2, 3));
            // Scale adds to the current diagonal: 1 + 1 = 2.
            t.Scale(1, 1, 1);
            Near(new Vector3(3, 4, 5), t.Matrix * new Vector3(1, 1, 1));
            Assert.Equal(Matrix4.Identity, before.Matrix);
        }
    }
}
