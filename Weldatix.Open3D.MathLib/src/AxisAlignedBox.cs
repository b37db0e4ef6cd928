namespace Weldatix.Open3D.MathLib
{
    /// <summary>
    /// A box whose faces are parallel to the axes, given by its lowest and highest corners.
    /// </summary>
    public class AxisAlignedBox
    {
        public Vector3 minVector;
        public Vector3 maxVector;

        public AxisAlignedBox(Vector3 min, Vector3 max)
        {
            minVector = min;
            maxVector = max;
        }

        public Vector3 Minimum
        {
            get { return minVector; }
        }

        public Vector3 Maximum
        {
            get { return maxVector; }
        }

        public Vector3 Center
        {
            get { return (minVector + maxVector) * 0.5f; }
        }
    }
}
