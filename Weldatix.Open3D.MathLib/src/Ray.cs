namespace Weldatix.Open3D.MathLib
{
    /// <summary>
    /// A half line: the points Origin + t * Direction for t at or above 0.
    /// </summary>
    public struct Ray
    {
        public Vector3 Origin;
        public Vector3 Direction;
    }
}
