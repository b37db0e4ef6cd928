/*
 * Step lookup: GetValue returns the value of the first sample, in list order, whose key is greater
 * than x, and the last sample's value otherwise. With the samples (1,10) and (5,20), x = 0 gives
 * 10, x = 3 gives 20, and x = 5 or more gives 20. An empty list throws
 * ArgumentOutOfRangeException.
 */
using System.Collections.Generic;

using Weldatix.Open3D;
using Weldatix.Open3D.MathLib;


namespace Weldatix.Open3D.MathLib
{
    public class IntervalInterpolation
    {
        public List<System.Collections.Generic.KeyValuePair<double, double>> KnownSamples
        {
            get { return knownSamples; }
        }

        //list of (x;f(x))
        private List<System.Collections.Generic.KeyValuePair<double, double>> knownSamples = new List<System.Collections.Generic.KeyValuePair<double, double>>();

        public IntervalInterpolation(List<System.Collections.Generic.KeyValuePair<double, double>> knownSamples)
        {
            this.knownSamples = knownSamples;
        }

        public IntervalInterpolation()
        {
            knownSamples = new List<System.Collections.Generic.KeyValuePair<double, double>>();
        }

        public void AddKnownSample(double x, double y)
        {
            knownSamples.Add(new KeyValuePair<double, double>(x, y));
        }

        public float GetValueF(double x)
        {
            return (float)GetValue(x);
        }

        public double GetValue(double x)
        {
            for (int i = 0; i < knownSamples.Count; i++)
                if (x < knownSamples[i].Key)
                    return knownSamples[i].Value;
            return knownSamples[knownSamples.Count - 1].Value;
        }
    }
}
