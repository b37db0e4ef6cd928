namespace Weldatix.Open3D.MathLib
{
    /// <summary>
    /// No explicit values are set, so None is 0 and reordering changes the stored numbers.
    /// </summary>
    public enum Intersection { None, Contained, Partial };
    public enum PlaneSide { None, Positive, Negative };
    //---------------------------------------------------------------------
    public enum NurbsSplineOperation
    {
        /// <summary>NURBS Loft constructed skinning by u spline</summary>
        SkinU,

        /// <summary>NURBS Loft constructed skinning by v spline</summary>
        SkinV,

        /// <summary>NURBS Sweep constructed use two spline curves</summary>
        Sweep,

        /// <summary>NURBS patch constructed from the two surface curves</summary>
        Gordon
    }

    //---------------------------------------------------------------------
    public enum NurbsSplineType
    {
        /// <summary>
        /// Undef is 0, so it is the default for an unset field.
        /// </summary>
        Undef, USpline, VSpline
    }
}
