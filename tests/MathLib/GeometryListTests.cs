using Weldatix.Open3D.MathLib;
using Xunit;

namespace Weldatix.Tests.MathLib
{
    public class GeometryListTests
    {
        [Fact]
        public void SplineMovesAndReverses()
        {
            Spline s = new Spline();
            s.Add(new Vector3(0, 0, 0));
            s.Add(new Vector3(1, 0, 0));
            s.Add(new Vector3(2, 0, 0));
            s.Translate(new Vector3(0, 1, 0));
            s.Move(0, new Vector3(5, 5, 5));
            s.RemoveAt(1);
            s.Invert();
            Assert.Equal(new Vector3(2, 1, 0), (Vector3)s.pointList[0]);
            Assert.Equal(new Vector3(5, 5, 5), (Vector3)s.pointList[1]);
        }

        [Fact]
        public void NurbsKeepsSplinesWithTheirTypes()
        {
            Spline u0 = new Spline(), v0 = new Spline(), u1 = new Spline(), other = new Spline();
            Nurbs n = new Nurbs();
            n.Add(u0, NurbsSplineType.USpline);
            n.Add(v0, NurbsSplineType.VSpline);
            n.Add(u1, NurbsSplineType.USpline);
            n.Set(1, other);
            NurbsSplineType type = NurbsSplineType.Undef;
            Assert.Equal(3, n.Count);
            Assert.Same(other, n.Get(1, ref type));
            Assert.Equal(NurbsSplineType.VSpline, type);
            Assert.Same(u1, n.Get(1, NurbsSplineType.USpline));
            Assert.Null(n.Get(1, NurbsSplineType.VSpline));
        }

        [Fact]
        public void PlaneSideAndDistance()
        {
            Plane p = new Plane(new Vector3(0, 0, 1), new Vector3(3, 4, 2));
            Assert.Equal(3, p.GetDistance(new Vector3(0, 0, 5)));
            Assert.Equal(PlaneSide.Positive, p.GetSide(new Vector3(0, 0, 5)));
            Assert.Equal(PlaneSide.Negative, p.GetSide(new Vector3(0, 0, 0)));
            Assert.Equal(PlaneSide.None, new Plane(new Vector3(0, 0, 1), 2).GetSide(new Vector3(1, 1, 2)));

            PlaneList planes = new PlaneList();
            planes.Add(p);
            PlaneBoundedVolumeList volumes = new PlaneBoundedVolumeList();
            volumes.Add(new PlaneBoundedVolume());
            Assert.Same(p, planes[0]);
            Assert.IsType<PlaneBoundedVolume>(volumes[0]);
        }
    }
}
