/*
 * Interpolates y for any x with a natural cubic spline through a list of (x, y) samples. Init
 * turns the samples into interval widths and second derivatives by solving a tridiagonal system,
 * and GetValue evaluates the cubic of the interval holding x. GetValue runs Init lazily, and
 * AddKnownSample clears the flag so the next call recomputes. Samples must be in ascending key
 * order, and there must be at least two.
 */
using System.Collections.Generic;

namespace Weldatix.Open3D.MathLib
{
    public class SplineFunction
    {
        #region FIELDS

        private List<KeyValuePair<double, double>> knownSamples = new List<KeyValuePair<double, double>>();
        public List<KeyValuePair<double, double>> KnownSamples { get { return knownSamples; } }

        /// <summary>
        /// Second derivative of the spline at each sample; entries 0 and n-1 are never written
        /// after allocation, so they stay zero, which gives the natural end condition.
        /// </summary>
        private double[] a;
        /// <summary>
        /// h[i] is the width between sample i-1 and sample i; h[0] is unused.
        /// </summary>
        private double[] h;

        bool initialized = false;

        #endregion

        #region CONSTRUCTORS

        public SplineFunction(List<KeyValuePair<double, double>> knownSamples)
        {
            this.knownSamples = knownSamples;
        }

        public SplineFunction()
        {
            this.knownSamples = new List<KeyValuePair<double, double>>();
        }

        #endregion

        #region METHODS

        public void AddKnownSample(double x, double y)
        {
            this.knownSamples.Add(new KeyValuePair<double, double>(x, y));
            initialized = false;
        }

        #endregion

        #region FUNCTION METHODS

        public float GetValueF(double x)
        {
            return (float)GetValue(x);
        }

        public double GetValue(double x)
        {
            if (!initialized)
            {
                Init();
                initialized = true;
            }

            // index_a ends one past the largest key lying strictly between the first key and x; if
            // no key does, interval 1 is used, measured from the first key.
            int index_a = 1;
            double x_start = knownSamples[0].Key;
            for (int i = 0; i < knownSamples.Count; i++)
            {
                if (knownSamples[i].Key < x && knownSamples[i].Key > x_start)
                {
                    x_start = knownSamples[i].Key;
                    index_a = i + 1;
                }
            }

            // With keys 0, 1, 2, x = 1.5 picks key 1 so index_a = 2, while x = 2.5 picks key 2 so
            // index_a = 3 = h.Length and the last sample's y is returned; x at or below the first
            // key keeps index_a = 1 and uses the first cubic.
            if (index_a == h.Length)
                return knownSamples[knownSamples.Count - 1].Value;

            double x_minus_xi = x - x_start;
            double h_minus_x_minus_xi = h[index_a] - x_minus_xi;
            // Cubic spline form with t = x - x_start: at t = 0 it yields the left sample's y and
            // at t = h the right sample's y, with a[] giving the curvature at each end.
            double y = (-a[index_a - 1] / 6.0 * (h_minus_x_minus_xi + h[index_a]) * x_minus_xi + knownSamples[index_a - 1].Value) * h_minus_x_minus_xi +
                    (-a[index_a] / 6.0 * (x_minus_xi + h[index_a]) * h_minus_x_minus_xi + knownSamples[index_a].Value) * x_minus_xi;
            y /= h[index_a];

            return y;
        }

        public void Init()
        {
            int n = knownSamples.Count;

            if (n > 1)
            {
                a = new double[n];
                h = new double[n];

                for (int i = 1; i <= n - 1; i++)
                {
                    h[i] = knownSamples[i].Key - knownSamples[i - 1].Key;
                }

                if (n > 2)
                {
                    double[] sub_ = new double[n - 1];
                    double[] diag = new double[n - 1];
                    double[] sup_ = new double[n - 1];

                    // Row i says h[i]/6·a[i-1] + (h[i]+h[i+1])/3·a[i] + h[i+1]/6·a[i+1] equals the
                    // change in slope across sample i; a[i] holds that right side until the solve
                    // replaces it.
                    for (int i = 1; i <= n - 2; i++)
                    {
                        diag[i] = (h[i] + h[i + 1]) / 3.0;
                        sup_[i] = h[i + 1] / 6.0;
                        sub_[i] = h[i] / 6.0;
                        a[i] = (knownSamples[i + 1].Value - knownSamples[i].Value) / h[i + 1] - (knownSamples[i].Value - knownSamples[i - 1].Value) / h[i];
                    }

                    SolveTridiag(sub_, diag, sup_, ref a, n - 2);
                }
            }
        }

        private static void SolveTridiag(double[] sub, double[] diag, double[] sup, ref double[] b, int n)
        // sub - sub-diagonal (means it is the diagonal below the main diagonal)
        // diag - the diagonal
        // sup - sup-diagonal (means it is the diagonal above the main diagonal)
        // b - right part, also the destination for the answer
        // n - number of equations
        {
            // Thomas algorithm on indices 1..n: forward elimination folds each sub-diagonal term
            // into the row below, then back-substitution fills b from n down to 1; sub and diag
            // are overwritten.
            for (int i = 2; i <= n; i++)
            {
                sub[i] = sub[i] / diag[i - 1];
                diag[i] = diag[i] - sub[i] * sup[i - 1];
                b[i] = b[i] - sub[i] * b[i - 1];
            }

            b[n] = b[n] / diag[n];

            for (int i = n - 1; i >= 1; i--)
            {
                b[i] = (b[i] - sup[i] * b[i + 1]) / diag[i];
            }
        }

        #endregion
    }
}
