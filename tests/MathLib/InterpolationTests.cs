using System;
using System.IO;
using System.Xml;
using Weldatix.Open3D.MathLib;
using Xunit;

namespace Weldatix.Tests.MathLib
{
    public class InterpolationTests
    {
        [Fact]
        public void LinearInterpolatesBetweenAndBeyondSamples()
        {
            LinearInterpolation f = new LinearInterpolation();
            f.AddKnownSample(0, 0);
            f.AddKnownSample(2, 4);
            f.AddKnownSample(4, 0);
            Assert.Equal(2, f.GetValue(1));
            Assert.Equal(4, f.GetValue(2));
            Assert.Equal(-2, f.GetValue(5));
            f.ConstanceOverMax = true;
            Assert.Equal(0, f.GetValue(5));
        }

        [Fact]
        public void LinearLoadsFromItsXmlConfig()
        {
            XmlReader reader = XmlReader.Create(new StringReader(
                "<LinearInterpolation name='t'><Samples><Sample x='0' y='1'/><Sample x='0.5' y='2'/></Samples></LinearInterpolation>"));
            reader.MoveToContent();
            Interpolation f = Interpolation.CreateFromConfig(reader);
            Assert.IsType<LinearInterpolation>(f);
            Assert.Equal(1.5, f.GetValue(0.25));
        }

        [Fact]
        public void UnknownConfigModeThrows()
        {
            XmlReader reader = XmlReader.Create(new StringReader("<CubicInterpolation/>"));
            reader.MoveToContent();
            Assert.Throws<Exception>(() => Interpolation.CreateFromConfig(reader));
        }

        [Fact]
        public void IntervalTakesTheNextSampleAbove()
        {
            IntervalInterpolation f = new IntervalInterpolation();
            f.AddKnownSample(1, 10);
            f.AddKnownSample(2, 20);
            Assert.Equal(10, f.GetValue(0.5));
            Assert.Equal(20, f.GetValue(1));
            Assert.Equal(20, f.GetValue(5));
        }

        [Fact]
        public void NaturalSplineThroughThreePoints()
        {
            // M1 = -3, so on [0,1] S(x) = -x^3/2 + 3x/2 and S(0.5) = 0.6875.
            SplineFunction f = new SplineFunction();
            f.AddKnownSample(0, 0);
            f.AddKnownSample(1, 1);
            f.AddKnownSample(2, 0);
            Assert.Equal(0.6875, f.GetValue(0.5), 9);
            Assert.Equal(0.6875, f.GetValue(1.5), 9);
            Assert.Equal(0, f.GetValue(3));
        }

        [Fact]
        public void NaturalSplineFromANegativeKey()
        {
            // The same curve moved one to the left.
            SplineFunction f = new SplineFunction();
            f.AddKnownSample(-1, 0);
            f.AddKnownSample(0, 1);
            f.AddKnownSample(1, 0);
            Assert.Equal(0.6875, f.GetValue(-0.5), 9);
        }

        [Fact]
        public void LagrangeThroughThreePoints()
        {
            // (0,1), (1,3), (2,7) lie on x^2 + x + 1.
            Assert.Equal(13f, new Interpolator(new float[] { 0, 1, 1, 3, 2, 7 }).GetFun(3));
        }
    }
}
