using System.Collections.Generic;
using UnityEngine;

public static class MathUtil
{
    /// <summary>
    /// Where the circle crosses the line through p1 and p2; with onlySegment, only the points
    /// between p1 and p2. Null where there is none, else one or two points.
    /// </summary>
    public static List<Vector2> CircleIntersections (Vector2 center, float radius, Vector2 p1, Vector2 p2, bool onlySegment)
    {
        // Solves |p1 + t * (p2 - p1) - center| = radius for t.
        var d = p2 - p1;
        var f = p1 - center;
        var a = d.x * d.x + d.y * d.y;
        var b = 2 * (f.x * d.x + f.y * d.y);
        var c = f.x * f.x + f.y * f.y - radius * radius;
        var discriminant = b * b - 4 * a * c;
        if (a == 0 || discriminant < 0) {
            return null;
        }

        var root = Mathf.Sqrt (discriminant);
        var ts = root == 0 ? new[] { -b / (2 * a) } : new[] { (-b - root) / (2 * a), (-b + root) / (2 * a) };
        var intersections = new List<Vector2> ();
        foreach (var t in ts) {
            if (!onlySegment || (t >= 0 && t <= 1)) {
                intersections.Add (p1 + d * t);
            }
        }
        return intersections.Count == 0 ? null : intersections;
    }
}
