using UnityEngine;

public static class UnityHelper
{
    /// <summary>
    /// The unit vector at angleDeg degrees, counted from the x axis towards the y axis.
    /// </summary>
    public static Vector2 CreateVector2AngleDeg (float angleDeg)
    {
        var angleRad = angleDeg * Mathf.Deg2Rad;
        return new Vector2 (Mathf.Cos (angleRad), Mathf.Sin (angleRad));
    }

    /// <summary>
    /// The vector's angle in degrees, the inverse of CreateVector2AngleDeg.
    /// </summary>
    public static float GetAngleDeg (Vector2 vector)
    {
        return Mathf.Atan2 (vector.y, vector.x) * Mathf.Rad2Deg;
    }
}
