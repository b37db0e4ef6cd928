/*
 * Models a 2D circle and works out its area and the area it shares with another circle, which
 * Mesh.ConcatPoints sums over pairs of point circles.
 */
using System;

class Circle
{
    public float X { get; }
    public float Y { get; }
    public float Radius { get; }

    public Circle(float x, float y, float radius)
    {
        this.X = x;
        this.Y = y;
        this.Radius = radius;
    }

    public float Area()
    {
        return (float)((float)(Math.PI) * Radius * Radius);
    }

    public float IntersectionArea(Circle other)
    {
        float d = (float)
            Math.Sqrt(Math.Pow(other.X - X, 2) + Math.Pow(other.Y - Y, 2));

        if (d >= (Radius + other.Radius))
        {
            // no overlap
            return 0;
        }

        float sqR1 = Radius * Radius;
        float sqR2 = other.Radius * other.Radius;
        if (d <= Math.Abs(Radius - other.Radius))
        {
            // one circle inside the other
            return (float)Math.Min(Area(), other.Area());
        }

        float sqD = d * d;
        // rad1 and rad2 are the half-angles that the shared chord makes at each center, from the
        // law of cosines on the triangle formed by the two centers and one chord end.
        float rad1 = (float)Math.Acos((sqR1 + sqD - sqR2) / (2 * Radius * d));
        float rad2 = (float)Math.Acos((sqR2 + sqD - sqR1) / (2 * other.Radius * d));
        // Lens area: two sectors r²·angle minus the kite between the centers and chord ends, whose
        // area is d times the half-chord Radius·sin(rad1); e.g. two unit circles at d=1 give
        // rad1=rad2=π/3 and 2.094−0.866≈1.228.
        float calc = sqR1 * rad1 + sqR2 * rad2 - Radius * d * (float)Math.Sin(rad1);
        return calc;
    }
}
