/*
 * Moves a leading position along an endless random path at speed per second and gives positions
 * for followers, each pointDistance farther along than the one before. The path is a SplinePath
 * over a RageCurve that is trimmed behind the leader and extended with random points whenever a
 * move reaches the last sample. Follower indices are computed lazily and cached, and the cache is
 * cleared whenever the leader moves or the path is trimmed. An assigned RageSpline has its mesh
 * rebuilt after each extension, and the object destroys itself when its last follower is removed.
 */
using UnityEngine;

public class SplineTraverser : MonoBehaviour
{
    /// <summary>
    /// The number of control points kept behind the leader when trimming. It is also passed to
    /// SplinePath as the count of trailing spans left unsampled.
    /// </summary>
    const int PointBuffer = 4;

    [SerializeField]
    float pointDistance = 0.1f;
    [SerializeField]
    float speed = 0.1f;
    [SerializeField]
    int density = 9;
    [SerializeField]
    float tightness = 0.25f;
    [SerializeField]
    int addPointCount = PointBuffer;
    [SerializeField]
    float randomPointMinDistance = 6;
    [SerializeField]
    float randomPointMaxDistance = 9;
    [SerializeField]
    float randomPointMaxAngleDelta = 90;

    [SerializeField]
    RageSpline rageSpline;

    [SerializeField]
    int extraFollowerPoints = 0;

    RageCurve spline;
    SplinePath splinePath;

    public Rect FullAssignedArea { get; set; }

    float currentStartPosition;

    int followerCount = 0;
    /// <summary>
    /// Cached spline index per follower. Slot 0 is never filled, because follower 0 is the leader
    /// at currentStartPosition.
    /// </summary>
    float?[] followerSplineIndizes;

    TimeBase time;

    void Awake ()
    {
        if (this.rageSpline == null) {
            this.spline = new RageCurve (new Vector3[0], new Vector3[0], new bool[0], new float[0]);
        } else {
            this.spline = rageSpline.spline;
        }
        // Starts from an empty curve even when a RageSpline is assigned, so that spline's existing
        // points are discarded.
        this.spline.points = new RageSplinePoint[0];
        
        splinePath = new SplinePath (spline, density, PointBuffer, tightness);

        followerSplineIndizes = new float?[extraFollowerPoints];
        currentStartPosition = 0;
    }
    public void Initialize (Rect area, TimeBase time)
    {
        this.time = time;
        this.FullAssignedArea = area;
        RemoveAndAddPoints ();
    }

    void Start ()
    {
        RemoveAndAddPoints ();

        // Falls back to the default time base if Initialize has not supplied one before Start.
        if (time == null) {
            time = TimeBaseSingleton<TimeDefault>.Instance;
        }
    }

    public void RandomizePoints ()
    {
        // Clears the curve and restarts the leader at index 0 before generating a new path.
        this.spline.points = new RageSplinePoint[0];
        currentStartPosition = 0;
        ResetFollowerCache ();
        RemoveAndAddPoints ();
    }

    void FixedUpdate ()
    {
        // Moves by speed per second along the path in fixed steps; the follower cache is stale
        // after that. A step that hits the last sample extends the path and is taken again.
        var newPosition = splinePath.MoveSplineIndex (currentStartPosition, speed * time.DeltaTime, 1);
        if (newPosition == splinePath.PointCount - 1) {
            RemoveAndAddPoints ();
            newPosition = splinePath.MoveSplineIndex (currentStartPosition, speed * time.DeltaTime, 1);
        }
        currentStartPosition = newPosition;
        ResetFollowerCache ();
    }

    void Update ()
    {
    }

    void ResetFollowerCache ()
    {
        for (int i = 0; i < followerSplineIndizes.Length; i++) {
            followerSplineIndizes [i] = null;
        }
    }

    public Vector2 GetPosition (int followerIndex)
    {
        if (splinePath.PointCount == 0) {
            RemoveAndAddPoints ();
        }

        float newPosition = GetSplineIndex (followerIndex);
        return splinePath.GetSplinePositionBySplineIndex (newPosition);
    }

    float GetSplineIndex (int followerIndex)
    {
        // Any index of 0 or below refers to the leader itself.
        if (followerIndex <= 0) {
            return currentStartPosition;
        }

        float newPosition;

        var match = followerSplineIndizes [followerIndex];

        if (match != null) {
            return followerSplineIndizes [followerIndex].Value;
        }

        // Each follower is computed from the one before it, recursing down to the leader and
        // filling the cache on the way back up.
        newPosition = splinePath.MoveSplineIndex (GetSplineIndex (followerIndex - 1), pointDistance, 1);

        // Reaching the last sample means the path is too short. After extending it, the move is
        // repeated from the predecessor, whose index may have shifted if points were trimmed.
        if (newPosition == splinePath.PointCount - 1) {
            RemoveAndAddPoints ();
            newPosition = splinePath.MoveSplineIndex (GetSplineIndex (followerIndex - 1), pointDistance, 1);
        }

        followerSplineIndizes [followerIndex] = newPosition;

        return newPosition;
    }

    public Vector2[] GetUncachedPositions (int count)
    {
        // count must be at least 1. Positions are recomputed from the leader without reading or
        // filling the cache.
        Vector2[] points = new Vector2[count];
        float newPosition = currentStartPosition;
        points [0] = splinePath.GetSplinePositionBySplineIndex (newPosition);

        for (int i = 1; i < count; i++) {
            float tempPosition = splinePath.MoveSplineIndex (newPosition, pointDistance, 1);

            if (tempPosition == splinePath.PointCount - 1) {
                // Dropped points shift the leader's index down; this index moves with it.
                newPosition -= currentStartPosition;
                RemoveAndAddPoints ();
                newPosition += currentStartPosition;
                tempPosition = splinePath.MoveSplineIndex (newPosition, pointDistance, 1);
            }

            newPosition = tempPosition;
            points [i] = splinePath.GetSplinePositionBySplineIndex (newPosition);
        }

        return points;
    }

    void RemoveAndAddPoints ()
    {
        // Trims the path while keeping density * PointBuffer samples behind the leader. Example:
        // density 9, PointBuffer 4 and position 50 pass 14, one control point is removed, and the
        // leader's index becomes 41.
        float j = splinePath.RemoveUnusedPoints (currentStartPosition - density * PointBuffer) + density * PointBuffer;

        if (currentStartPosition != j) {
            currentStartPosition = j;
            ResetFollowerCache ();
        }
            
        do {
            // Appends points in batches until more than PointBuffer + 1 exist, since sampling
            // leaves the last PointBuffer + 1 spans unsampled.
            for (int pointCount = 0; pointCount < addPointCount; pointCount++) {
                this.splinePath.AddRandomPoint (randomPointMinDistance, randomPointMaxDistance, randomPointMaxAngleDelta, FullAssignedArea);
            }
        } while(this.spline.points.Length <= PointBuffer + 1);

        // Solves tangents that include the new points and resamples, so the samples line up with
        // the leader's adjusted index.
        this.splinePath.RefreshControlPoints ();
        this.splinePath.RefreshPoints ();

        if (rageSpline != null) {
            rageSpline.VertexDensity = density;
            rageSpline.RefreshMesh (createMesh:true, loadVertMesh:true, createMatMesh:false);
        }
    }

    public int AddFollower ()
    {
        followerCount++;
        // Reallocating the array discards all cached follower indices. The first follower receives
        // id 0, which GetPosition treats as the leader.
        followerSplineIndizes = new float?[followerCount + extraFollowerPoints];
        return followerCount - 1;
    }

    public void RemoveFollower ()
    {
        // The cache array keeps its size when followers are removed.
        followerCount--;
        if (followerCount == 0) {
            Destroy (gameObject);
        }
    }
}
