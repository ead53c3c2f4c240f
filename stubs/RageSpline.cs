// Stand-in for the RageSpline curve asset: RageCurve does the real curve (a closed chain of cubic
// Bezier spans), RageSpline is a plain renderer component that draws nothing.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A control point; its handles are offsets from point.</summary>
public class RageSplinePoint
{
    public Vector3 point;
    public Vector3 inCtrl;
    public Vector3 outCtrl;

    public RageSplinePoint (Vector3 point, Vector3 inCtrl, Vector3 outCtrl)
    {
        this.point = point;
        this.inCtrl = inCtrl;
        this.outCtrl = outCtrl;
    }
}

public class RageCurve
{
    public RageSplinePoint[] points;

    /// <summary>One point per position, its out handle from ctrl and the in handle mirroring it.</summary>
    public RageCurve (Vector3[] pts, Vector3[] ctrl, bool[] natural, float[] widths)
    {
        this.points = new RageSplinePoint[pts.Length];
        for (int i = 0; i < pts.Length; i++) {
            this.points [i] = new RageSplinePoint (pts [i], -(Vector2)ctrl [i], ctrl [i]);
        }
    }

    public void DelPoint (int index)
    {
        var list = new List<RageSplinePoint> (points);
        list.RemoveAt (index);
        points = list.ToArray ();
    }

    /// <summary>Inserts a point at index; width and natural only matter to the renderer.</summary>
    public void AddRageSplinePoint (int index, Vector3 position, Vector3 inCtrl, Vector3 outCtrl, float width, bool natural)
    {
        var list = new List<RageSplinePoint> (points);
        list.Insert (index, new RageSplinePoint (position, inCtrl, outCtrl));
        points = list.ToArray ();
    }

    /// <summary>
    /// The curve at splinePosition 0..1, which spans points.Length cubic Bezier spans: span k runs
    /// from point k to point (k + 1) % count, with control points point + outCtrl and next point +
    /// inCtrl.
    /// </summary>
    public Vector2 GetPoint (float splinePosition)
    {
        var count = points.Length;
        var scaled = splinePosition * count;
        var span = (int)scaled;
        if (span >= count) {
            span = count - 1;
        }
        var t = scaled - span;
        var from = points [span];
        var to = points [(span + 1) % count];

        Vector2 p0 = from.point;
        Vector2 p1 = p0 + from.outCtrl;
        Vector2 p3 = to.point;
        Vector2 p2 = p3 + to.inCtrl;
        var s = 1 - t;
        return p0 * (s * s * s) + p1 * (3 * s * s * t) + p2 * (3 * s * t * t) + p3 * (t * t * t);
    }
}

/// <summary>The renderer component: holds the curve it would draw, and draws nothing.</summary>
public class RageSpline : MonoBehaviour
{
    public RageCurve spline = new RageCurve (new Vector3[0], new Vector3[0], new bool[0], new float[0]);

    public int VertexDensity { get; set; }

    public void RefreshMesh (bool createMesh, bool loadVertMesh, bool createMatMesh)
    {
    }
}
