/*
 * Samples a RageCurve into a list of 2D points and moves along it by a fractional sample index:
 * the integer part picks a sample, and the fraction interpolates toward the next one. Each control
 * point contributes density samples, so deleting the first control point also drops the first
 * density samples and shifts every index down by density. New control points are appended at
 * random inside a rectangle. RefreshControlPoints then solves smooth tangents and resamples.
 * Indices only match the curve after RefreshPoints has run following a change to its points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

public class SplinePath
{
    /// <summary>
    /// Retry limits for AddRandomPoint: the outer candidates, the in-bounds attempts per candidate,
    /// the follow-up points that must fit after a candidate, and the attempts per follow-up point.
    /// </summary>
    const int RandomPointTriesOuterLoop = 50;
    const int RandomPointTriesInnerLoop = 30;
    const int RandomPointNumberOfFollowUpPoints = 5;
    const int RandomPointNumberOfFollowUpPointsTriesPerPoint = 10;

    readonly RageCurve spline;
    readonly int density;
    readonly int pointDistanceToEnd;
    /// <summary>
    /// Sampled positions along the curve. The spline index taken by the movement methods is a
    /// position in this list.
    /// </summary>
    List<Vector2> splinePoints;
    /// <summary>
    /// Seeds the tangent solve in FindCPoints and scales the inset that random points keep from the
    /// area edges.
    /// </summary>
    readonly float tightness;

    public SplinePath (RageCurve spline, int density, int pointDistanceToEnd, float tightness)
    {
        this.spline = spline;
        this.density = density;
        this.pointDistanceToEnd = pointDistanceToEnd;
        this.tightness = tightness;

        this.splinePoints = new List<Vector2> ();
        UpdateSplinePoints ();
    }

    void UpdateSplinePoints ()
    {
        this.splinePoints = new List<Vector2> ();
        RefreshPoints ();
    }
        
    public void RefreshPoints ()
    {
        splinePoints.Clear ();

        var pointsCount = spline.points.Length;
        // The t step between samples, so each control point spans density samples. Example: 10
        // points, density 9 and pointDistanceToEnd 4 give a step of 1/90 and stopI 45, so t runs
        // from 0 to 44/90 and the last five spans stay unsampled. With too few points stopI is
        // zero or negative and the list stays empty.
        var pDist = 1.0f / (pointsCount * density);
        var stopI = (pointsCount - 1 - pointDistanceToEnd) * density;
        for (int i = 0; i < stopI; i++) {
            var point = spline.GetPoint (pDist * i);
            splinePoints.Add (point);
        }
    }

    public Vector2 GetSplinePositionBySplineIndex (float splineIndex)
    {
        // A negative index wraps by whole list lengths, so -0.5 on 40 samples becomes 39.5.
        while (splineIndex < 0) {
            splineIndex += splinePoints.Count;
        }

        int preSplineIndex = (int)splineIndex;
        var newPosition = GetSplinePoint (preSplineIndex);

        if (preSplineIndex == splineIndex) {
            return newPosition;
        }

        // GetSplinePoint wraps modulo the count, so the last sample interpolates toward the first.
        // Example: 3.25 gives the point a quarter of the way from sample 3 to sample 4.
        var nextPosition = GetSplinePoint (preSplineIndex + 1);
        float lerpPos = splineIndex - preSplineIndex;
        return Vector2.Lerp (newPosition, nextPosition, lerpPos);

    }

    public Vector2 GetSplinePoint (int index)
    {
        return splinePoints [index % splinePoints.Count];
    }

    /// <summary>
    /// Return likely Index for index + distance
    /// 
    /// Calculate the resulting position of spline, when a spline participant starts at the specified point and has to travel a specified distance.
    /// </summary>
    public float MoveSplineIndex (float splineIndex, float distance, int moveDirection)
    {
        // Returns Count - 1 when moving forward from the last sample or beyond it. Callers compare
        // against that value to know the path must be extended.
        if (distance <= 0f) return  splineIndex;
            
        if (splineIndex >= splinePoints.Count-1 && moveDirection > 0) return splinePoints.Count - 1;
        if (splineIndex <= 0 && moveDirection < 0) return 0;
            
        var currentSplinePosition = GetSplinePositionBySplineIndex (splineIndex);
        // From the last sample the segment below it is the current one.
        var floorIndex = Math.Min ((int)splineIndex, splinePoints.Count - 2);
        var preSplinePosition = splinePoints [floorIndex];
        var nextSplinePosition = splinePoints [floorIndex + 1];
        // The segment's length in world units, used to convert a world distance into index units.
        var preSplineDistance = Vector2.Distance (preSplinePosition, nextSplinePosition);

        // If the step stays inside the current segment, the index moves linearly. Example: a
        // segment of length 0.5, index 3.2 and forward distance 0.1 give 3.4.
        if ((moveDirection > 0 && (distance <= Vector2.Distance (currentSplinePosition, nextSplinePosition))) ||
            (moveDirection < 0 && (distance <= Vector2.Distance (currentSplinePosition, preSplinePosition)))) {
            return splineIndex + distance / preSplineDistance * moveDirection;
        }
            
        // Otherwise walks whole segments in the direction of travel and tests each one with
        // MathUtil.CircleIntersections around the start position, with distance as the radius. The
        // distance is therefore measured from the start rather than summed along segments.
        while (true) {
            floorIndex += moveDirection;
            // Running past the sampled ends clamps to Count - 1 or 0.
            if (floorIndex >= splinePoints.Count - 1 && moveDirection > 0) {
                return splinePoints.Count - 1;
            }
            if (floorIndex < 0 && moveDirection < 0) {
                return 0;
            }
                
            preSplinePosition = splinePoints [floorIndex];
            nextSplinePosition = splinePoints [floorIndex + 1];
            var intersections = MathUtil.CircleIntersections (currentSplinePosition, distance, preSplinePosition, nextSplinePosition, true);
            if (intersections != null) {
                if (moveDirection < 0) {
                    // For backward travel the ends are swapped, so nextSplinePosition is the end
                    // being moved toward and the fraction is measured from the end left behind.
                    GeneralHelper.Swap (ref preSplinePosition, ref nextSplinePosition);
                }
                // With two hits, keeps the one nearer the far end in the direction of travel.
                var finalPos = intersections.Count == 1 ? intersections [0] :
                    Vector2.Distance (nextSplinePosition, intersections [0]) <= Vector2.Distance (nextSplinePosition, intersections [1]) ? intersections [0] : intersections [1]; // shortest for the way
                var preNextDistance = Vector2.Distance (preSplinePosition, nextSplinePosition);
                var preFinalDistance = Vector2.Distance (preSplinePosition, finalPos);
                // The fraction of the segment measured from its starting end. Backward movement
                // counts it down from floorIndex + 1.
                var mod = preFinalDistance / preNextDistance;
                if (moveDirection > 0) {
                    return floorIndex + mod;
                } else {
                    return floorIndex + 1 - mod;
                }
            }
        }
    }

    public float RemoveUnusedPoints (float minimalNeededPosition)
    {
        // Example: density 9 and position 20 loop twice, deleting two control points and 18
        // samples, and return 2. A position of density or less is returned unchanged.
        if (minimalNeededPosition > density) {
            
            while (minimalNeededPosition > density) {
                minimalNeededPosition -= density;
                spline.DelPoint (0);
                splinePoints.RemoveRange (0, density);
            }
        
            return minimalNeededPosition;
        }

        return minimalNeededPosition;
    }

    public int PointCount {
        get {
            return splinePoints.Count;
        }
    }

    public void RefreshControlPoints ()
    {
        // Tangents are solved from control point positions alone. Setting inCtrl to the negated
        // outCtrl keeps each point's tangent symmetric.
        var cPoints = FindCPoints (spline.points.Select (x => (Vector2)x.point).ToArray ());
                
        for (int i = 0; i < spline.points.Length; i++) {
            var rageSplinePoint = spline.points [i];
            rageSplinePoint.inCtrl = -cPoints [i];
            rageSplinePoint.outCtrl = cPoints [i];
        }

        RefreshPoints ();
    }

    /// <summary>
    /// Solves a tridiagonal system for one tangent per point, using a forward sweep into u, lr and
    /// lp followed by back substitution. The first and last tangents stay zero, and at least three
    /// points are required because p[2] is read.
    /// </summary>
    public Vector2[] FindCPoints (Vector2[] p)
    { //p == Data Points
        var length = p.Length;
        var x = new Vector2[length];
        for (int i = 0; i < x.Length; i++) {
            x [i] = new Vector2 ();
        }

        var u = new float[length];
        var lr = new float[length];
        var lp = new float[length];
        // The sweep starts from -tightness. With tightness 0.25 this equals the -1/4 the
        // recurrence gives from u[0] = 0.
        u [1] = -tightness; //for when current pt is a max
        lr [1] = (p [2].x - p [0].x - x [0].x) / 4;
        lp [1] = (p [2].y - p [0].y - x [0].y) / 4;

        for (int i = 2; i < length - 1; i++) {
            u [i] = -1 / (4 + u [i - 1]);
            lr [i] = -(p [i + 1].x - p [i - 1].x - lr [i - 1]) * u [i]; //for when current pt is a max
            lp [i] = -(p [i + 1].y - p [i - 1].y - lp [i - 1]) * u [i];
        }

        // Back substitution runs from the second-to-last point down to index 1. Because x[length -
        // 1] stays zero, the last point contributes nothing.
        for (int i = length - 2; i > 0; i--) {
            x [i].x = lr [i] + x [i + 1].x * u [i]; //for when current pt is a max
            x [i].y = lp [i] + x [i + 1].y * u [i];
        }

        return x;
    }

    /// <summary>
    /// Adds the random point with the specified distance to the last point.
    /// Also adds subsequent points for better curve.
    /// </summary>
    /// <param name="minimalDistance">Minimal distance to last point.</param>
    /// <param name="maximalDistance">Maximal distance to last point.</param>
    /// <param name="maxAngleDelta">max angle delta; + or - the previous angle.</param>
    /// <param name="area">Area.</param>
    public void AddRandomPoint (float minimalDistance, float maximalDistance, float maxAngleDelta, Rect area)
    {
        // Points are kept maximalDistance * tightness inside the area. Example: maximalDistance 9
        // and tightness 0.25 inset each edge by 2.25.
        var areaInset = maximalDistance * this.tightness;
        var innerLeft = area.xMin + areaInset;
        var innerTop = area.yMin + areaInset;
        var innerRight = area.xMax - areaInset;
        var innerBottom = area.yMax - areaInset;

        Vector2 nextPos;

        var allPoints = spline.points.Select (x => (Vector2)x.point).ToArray ();

        // The first point goes anywhere in the inset area, with no constraint on direction.
        if (allPoints.Length == 0) {
            nextPos = GeneralHelper.RandomPosition (area, areaInset);
        } else {
            var lastPoint = allPoints [allPoints.Length - 1];
            float newAngle;

            var tries = RandomPointTriesOuterLoop;
            do {
                
                if (allPoints.Length == 1) {
                    // only one point exists; use random direction
                    var triesInner = RandomPointTriesInnerLoop;
                    do {

                        newAngle = UnityEngine.Random.value * 360;
                        float newDistance = UnityEngine.Random.Range (minimalDistance, maximalDistance);
                        nextPos = lastPoint + UnityHelper.CreateVector2AngleDeg (newAngle) * newDistance;

                        // When the inner attempts run out, the last candidate is kept even if it
                        // lies outside the inner rectangle.
                        if (--triesInner < 0) {
                            Debug.Log ("triesInner exhausted; aborting");
                            break;
                        }
                    } while (!(nextPos.x >= innerLeft && nextPos.x <= innerRight && nextPos.y >= innerTop && nextPos.y <= innerBottom));
                } else {
                    var secondLastPoint = allPoints [allPoints.Length - 2];
                    // Later points continue the heading of the last segment within plus or minus
                    // maxAngleDelta.
                    double angle = UnityHelper.GetAngleDeg (lastPoint - secondLastPoint);

                    var triesInner = RandomPointTriesInnerLoop;
                    do {

                        newAngle = (float)(angle + UnityEngine.Random.Range (-maxAngleDelta, maxAngleDelta));
                        float newDistance = UnityEngine.Random.Range (minimalDistance, maximalDistance);
                        nextPos = lastPoint + UnityHelper.CreateVector2AngleDeg (newAngle) * newDistance;

                        if (--triesInner < 0) {
                            Debug.Log ("triesInner exhausted; aborting");
                            break;
                        }
                    } while (!(nextPos.x >= innerLeft && nextPos.x <= innerRight && nextPos.y >= innerTop && nextPos.y <= innerBottom));
                }

                // When the outer tries run out, the current candidate is used without the
                // follow-up check.
                if (--tries < 0) {
                    Debug.Log ("triesTotal exhausted; aborting");
                    break;
                }

                // try to find one more follow up point; those will reduce the probability to
                // return back to the same area
            } while (!FindFollowupRandomPoints (RandomPointNumberOfFollowUpPoints, RandomPointNumberOfFollowUpPointsTriesPerPoint, newAngle, nextPos, maxAngleDelta, minimalDistance, maximalDistance, innerLeft, innerTop, innerRight, innerBottom));
        }

        // add next point
        spline.AddRageSplinePoint (spline.points.Length, nextPos, Vector3.zero, Vector3.zero, 1.0f, true);
    }

    bool FindFollowupRandomPoints (int numberOfFollowupPoints, int numberOfTriesEachPoint, float newPointAngle, Vector2 lastPoint, float angleRangeToEachSide, float minimalDistance, float maximalDistance, float innerLeft, float innerTop, float innerRight, float innerBottom)
    {
        // Succeeds once the required chain length is reached. Follow-up points are only tested and
        // never added to the curve.
        if (numberOfFollowupPoints == 0) {
            return true;
        }

        // Each level takes its first in-bounds candidate and returns whatever the deeper levels
        // report, without retrying at this level if they fail.
        for (int triesI = numberOfTriesEachPoint; triesI > 0; triesI--) {
            float newAngle = newPointAngle + UnityEngine.Random.Range (-angleRangeToEachSide, angleRangeToEachSide);
            float newDistance = UnityEngine.Random.Range (minimalDistance, maximalDistance);
            var leftNextPos = lastPoint + UnityHelper.CreateVector2AngleDeg (newAngle) * newDistance;

            if (leftNextPos.x >= innerLeft && leftNextPos.x <= innerRight && leftNextPos.y >= innerTop && leftNextPos.y <= innerBottom) {
                return FindFollowupRandomPoints (numberOfFollowupPoints - 1, numberOfTriesEachPoint, newAngle, leftNextPos, angleRangeToEachSide, minimalDistance, maximalDistance, innerLeft, innerTop, innerRight, innerBottom);
            }
        }

        return false;
    }
}
