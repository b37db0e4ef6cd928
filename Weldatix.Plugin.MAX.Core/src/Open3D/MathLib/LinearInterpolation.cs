using System;

namespace Weldatix.Open3D.MathLib
{
    /*
     * Simple linear interpolation based on knows values
     */
    public class LinearInterpolation : Interpolation
    {
        /// <summary>
        /// True if the value below the minimum is constant and equal to minmax.
        /// </summary>
        public bool ConstanceBelowMin
        {
            get { return constanceBelowMin; }
            set { constanceBelowMin = value; }
        }


        /// <summary>
        /// True if the value beyond the maximum is constant and equal to minmax.
        /// </summary>
        public bool ConstanceOverMax
        {
            get { return constanceOverMax; }
            set { constanceOverMax = value; }
        }

        // euristic constance value below/beyond limits  
        private bool constanceBelowMin = false;
        private bool constanceOverMax = false;

        log4net.ILog log = log4net.LogManager.GetLogger("RenderTimeEstimator");

        /// <summary>
        /// Samples must be in rising x order; at least two are needed unless a clamp applies.
        /// </summary>
        public override double GetValue(double x)
        {
            // euristic constance value below/beyond limits  
            if (constanceBelowMin && x <= knownSamples[0].Key)
                return knownSamples[0].Value;
            else if (constanceOverMax && x >= knownSamples[knownSamples.Count-1].Key)
                return knownSamples[knownSamples.Count-1].Value;

            else
            {
                double xMinBound = knownSamples[0].Key;
                // uping to upper interval bound
                int i = 1;
                for (;  i < knownSamples.Count; i++)
                {
                    // treat borders as interval apparteance
                    if (knownSamples[i].Key == x)
                        return knownSamples[i].Value;

                    if (knownSamples[i].Key > x)
                    {
                        break;
                    }
                }

                // check if the value is over-maximum (linear estimation)
                if (i == knownSamples.Count)
                    i--;

                // identifing borders:
                double x1 = knownSamples[i-1].Key;
                double y1 = knownSamples[i-1].Value;
                double x2 = knownSamples[i].Key;
                double y2 = knownSamples[i].Value;


                return GetLinearInterpolation(x1, y1, x2, y2, x);
            }
        }


        public double GetLinearInterpolation(double x1, double y1, double x2, double y2, double x)
        {
            // Equal x1 and x2 give a division by zero.
            double f = y1 + ((x-x1)/(x2-x1))*(y2-y1);

            log.Debug("x1 = " + x1 + " y1=" + y1 + " x2=" + x2 + " y2= " + y2 + " x=" + x + " result = " + f);

            return f;
        }

    }
}
