/*
 * Evaluates the Lagrange polynomial through the points packed as x0, y0, x1, y1 and so on. For the
 * points (0,0), (1,1) and (2,4), x = 3 gives 0 - 3 + 12 = 9. Two equal x values divide by zero,
 * which yields infinity or NaN.
 */
using Weldatix.Open3D;
using Weldatix.Open3D.MathLib;


namespace Weldatix.Open3D.MathLib
{
    public class Interpolator
    {
        //px0 y0 x1 y1
        private float[] pointCouple;

        public Interpolator(float[] pointCouple)
        {
            this.pointCouple = pointCouple;
        }

        public float GetFun(float x)
        {
            int num = pointCouple.Length / 2;
            float mult, res = 0;

            for (int i = 0; i < num; i++)
            {
                mult = 1;
                for (int j = 0; j < num; j++)
                    if( j != i )
                        mult = mult * (x - pointCouple[j * 2]) / ( pointCouple[i*2]-pointCouple[j*2]);
                
                res += mult * pointCouple[i * 2 + 1];

            }

            return res;
        }
    }
}
