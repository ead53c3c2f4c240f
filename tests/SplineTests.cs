using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine's statics (Random, Time, the pads) are shared, so tests run one at a time.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

public class SplineTraverserTests
{
    static readonly Rect Area = new Rect (0, 0, 100, 100);
    const float Speed = 20;
    /// <summary>
    /// 20 units per second times the 0.02 second frame gives 0.4 units per FixedUpdate.
    /// </summary>
    const float Step = Speed * 0.02f;
    // Extending the path recomputes every tangent, which moves the samples near its end a little.
    const float Nudge = 0.01f;

    readonly GameObject gameObject = new GameObject ();
    readonly RageSpline rageSpline;
    readonly SplineTraverser traverser;

    /// <summary>
    /// As a scene would: a traverser drawing on a RageSpline, its serialized fields set, woken,
    /// initialized with no TimeBase, and started.
    /// </summary>
    public SplineTraverserTests ()
    {
        Random.InitState (7);
        // Time.deltaTime is a shared static that another test may have changed, so it is reset
        // before the traverser is built.
        Time.deltaTime = 0.02f;
        rageSpline = gameObject.AddComponent<RageSpline> ();
        traverser = gameObject.AddComponent<SplineTraverser> ();
        // The private fields are set through reflection before Awake is sent, so Awake already
        // sees them.
        SetField ("rageSpline", rageSpline);
        SetField ("speed", Speed);
        gameObject.SendMessage ("Awake");
        traverser.Initialize (Area, null);
        gameObject.SendMessage ("Start");
    }

    void SetField (string name, object value)
    {
        // Throws if SplineTraverser has no private instance field of that name.
        typeof (SplineTraverser).GetField (name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue (traverser, value);
    }

    void AddFollowers (int count)
    {
        for (int i = 0; i < count; i++) {
            traverser.AddFollower ();
        }
    }

    static float[] Gaps (Vector2[] row)
    {
        // For n positions this gives n - 1 distances, one per neighbouring pair, and none for a
        // single position.
        return Enumerable.Range (1, row.Length - 1).Select (i => Vector2.Distance (row [i - 1], row [i])).ToArray ();
    }

    /// <summary>The leader and four followers, the last asked for first so that any extension
    /// of the path comes before all of them are read.</summary>
    Vector2[] FivePositions ()
    {
        traverser.GetPosition (4);
        return Enumerable.Range (0, 5).Select (traverser.GetPosition).ToArray ();
    }

    [Fact]
    public void PathIsBuiltInsideItsAreaAndRandomizePointsRestartsTheLeaderOnANewOne ()
    {
        // Every sample of the path must lie within Area's 0..100 range on both axes.
        Assert.All (traverser.GetUncachedPositions (300), p => Assert.True (p.x >= 0 && p.x <= 100 && p.y >= 0 && p.y <= 100, p.ToString ()));
        AddFollowers (5);
        for (int i = 0; i < 100; i++) {
            gameObject.SendMessage ("FixedUpdate");
        }
        FivePositions ();

        traverser.RandomizePoints ();

        // After RandomizePoints the leader is expected at the new path's first control point, with
        // the followers 0.1 apart again.
        var start = (Vector2)rageSpline.spline.points [0].point;
        Assert.Equal (start, traverser.GetUncachedPositions (1) [0]);
        Assert.All (Gaps (FivePositions ()), gap => Assert.Equal (0.1f, gap, 4));
        gameObject.SendMessage ("FixedUpdate");
        Assert.Equal (Step, Vector2.Distance (start, traverser.GetPosition (0)), 4);
    }

    [Fact]
    public void LeaderMovesSpeedTimesDeltaTimeEachFixedUpdateThroughTheDefaultTime ()
    {
        // The first follower added gets index 0.
        Assert.Equal (0, traverser.AddFollower ());
        for (int i = 0; i < 300; i++) {
            var before = traverser.GetPosition (0);
            gameObject.SendMessage ("FixedUpdate");
            // Each step must be 0.4 within Nudge, that is 0.39 to 0.41, including frames where the
            // path is extended.
            Assert.InRange (Vector2.Distance (before, traverser.GetPosition (0)), Step - Nudge, Step + Nudge);
        }
    }

    [Fact]
    public void FollowersKeepPointDistanceWhileThePathIsExtendedAndTrimmed ()
    {
        AddFollowers (5);
        for (int i = 0; i < 300; i++) {
            gameObject.SendMessage ("FixedUpdate");
            Assert.All (Gaps (FivePositions ()), gap => Assert.Equal (0.1f, gap, 4));
        }

        // 120 units travelled, over 13 control points' worth, while few stay.
        Assert.InRange (rageSpline.spline.points.Length, 8, 16);
    }

    [Fact]
    public void UncachedPositionsFormAnEvenRowAcrossPathExtensions ()
    {
        AddFollowers (5);
        // Far enough that extending the path drops control points behind the leader.
        for (int i = 0; i < 120; i++) {
            gameObject.SendMessage ("FixedUpdate");
        }
        var leader = traverser.GetPosition (0);

        var row = traverser.GetUncachedPositions (400);

        // After 120 steps the 400-sample row starts exactly at the leader and keeps 0.1 spacing
        // within Nudge.
        Assert.Equal (leader, row [0]);
        Assert.All (Gaps (row), gap => Assert.InRange (gap, 0.1f - Nudge, 0.1f + Nudge));
    }

    [Fact]
    public void TraverserDestroysItsObjectAfterTheLastFollowerIsRemoved ()
    {
        Assert.Equal (0, traverser.AddFollower ());
        Assert.Equal (1, traverser.AddFollower ());

        traverser.RemoveFollower ();
        Assert.False (traverser == null);
        traverser.RemoveFollower ();

        Assert.True (traverser == null);
        Assert.True (gameObject == null);
    }

    [Fact]
    public void AssignedRageSplineHoldsThePathAndIsRefreshed ()
    {
        Assert.True (rageSpline.spline.points.Length > 5);
        Assert.Equal ((Vector2)rageSpline.spline.points [0].point, traverser.GetPosition (0));
        // The traverser is expected to give the renderer a VertexDensity of 9.
        Assert.Equal (9, rageSpline.VertexDensity);
    }
}

public class SplinePathTests
{
    readonly RageCurve curve = new RageCurve (new Vector3[0], new Vector3[0], new bool[0], new float[0]);
    readonly SplinePath path;

    /// <summary>Ten random control points, density 9, 4 left unsampled: 45 samples.</summary>
    public SplinePathTests ()
    {
        Random.InitState (3);
        path = new SplinePath (curve, 9, 4, 0.25f);
        for (int i = 0; i < 10; i++) {
            path.AddRandomPoint (6, 9, 90, new Rect (0, 0, 100, 100));
        }
        path.RefreshControlPoints ();
    }

    float StraightDistance (float from, float to)
    {
        return Vector2.Distance (path.GetSplinePositionBySplineIndex (from), path.GetSplinePositionBySplineIndex (to));
    }

    [Fact]
    public void MoveSplineIndex ()
    {
        var last = path.PointCount - 1;
        // 45 samples give indices 0 to 44.
        Assert.Equal (44, last);

        // A zero distance leaves the index where it is.
        Assert.Equal (10.5f, path.MoveSplineIndex (10.5f, 0, 1));

        // Clamps at both ends, from there and on the way.
        Assert.Equal (last, path.MoveSplineIndex (last, 1, 1));
        Assert.Equal (0, path.MoveSplineIndex (0, 1, -1));
        Assert.Equal (last, path.MoveSplineIndex (last - 2.5f, 50, 1));
        Assert.Equal (0, path.MoveSplineIndex (2.5f, 50, -1));

        // Inside a segment: linear in the segment's length.
        var segment = StraightDistance (10, 11);
        // A quarter of segment 10's chord moves a quarter index, 10.25 to 10.5, and the same
        // distance back returns it.
        Assert.Equal (10.5f, path.MoveSplineIndex (10.25f, segment / 4, 1), 4);
        Assert.Equal (10.25f, path.MoveSplineIndex (10.5f, segment / 4, -1), 4);

        // Over several segments: lands at the straight-line distance, both ways.
        var forward = path.MoveSplineIndex (20.3f, 3, 1);
        // Three units of straight distance cover more than 2.7 index units here, so the move
        // crosses several segments.
        Assert.True (forward > 23, forward.ToString ());
        // The distance is checked as the chord between start and end, not the length along the
        // curve.
        Assert.Equal (3, StraightDistance (20.3f, forward), 4);
        var back = path.MoveSplineIndex (forward, 3, -1);
        Assert.True (back < forward - 3, back.ToString ());
        Assert.Equal (3, StraightDistance (forward, back), 4);

        // Back from the last sample.
        var fromLast = path.MoveSplineIndex (last, 3, -1);
        Assert.Equal (3, StraightDistance (last, fromLast), 4);
    }

    [Fact]
    public void FindCPointsGivesTangentsWithZeroEnds ()
    {
        // Four evenly spaced collinear points: the inner tangents are expected at 0.4 times the
        // direction (1, 2), the end ones at zero.
        var tangents = path.FindCPoints (new[] { new Vector2 (0, 0), new Vector2 (1, 2), new Vector2 (2, 4), new Vector2 (3, 6) });

        // Rounding to five places before comparing with doubles absorbs float error.
        Assert.Equal (new[] { 0, 0.4, 0.4, 0 }, tangents.Select (t => System.Math.Round (t.x, 5)));
        Assert.Equal (new[] { 0, 0.8, 0.8, 0 }, tangents.Select (t => System.Math.Round (t.y, 5)));
    }

    [Fact]
    public void RemoveUnusedPointsDropsWholeControlPoints ()
    {
        var second = curve.points [2];

        // Trimming at sample 20 drops two whole control points, so the one at index 2 moves to
        // index 0 and 2 × 9 = 18 samples go.
        Assert.Equal (2, path.RemoveUnusedPoints (20));

        Assert.Same (second, curve.points [0]);
        Assert.Equal (45 - 18, path.PointCount);
    }

}
