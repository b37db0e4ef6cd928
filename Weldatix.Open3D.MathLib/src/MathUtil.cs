using System;

namespace Weldatix.Open3D.MathLib
{
    /// <summary>
    /// Float versions of the System.Math functions the library uses.
    /// </summary>
    public static class MathUtil
    {
        public static float Sin(float angle)
        {
            return (float)Math.Sin(angle);
        }

        public static float Cos(float angle)
        {
            return (float)Math.Cos(angle);
        }

        public static float Sqrt(float value)
        {
            return (float)Math.Sqrt(value);
        }

        public static float DegreesToRadians(float degrees)
        {
            return degrees * (float)(Math.PI / 180.0);
        }
    }
}
