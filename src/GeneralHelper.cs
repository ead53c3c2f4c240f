using UnityEngine;

public static class GeneralHelper
{
    public static void Swap<T> (ref T a, ref T b)
    {
        var temp = a;
        a = b;
        b = temp;
    }

    /// <summary>
    /// A random point inside the area shrunk by inset on every side.
    /// </summary>
    public static Vector2 RandomPosition (Rect area, float inset)
    {
        return new Vector2 (Random.Range (area.xMin + inset, area.xMax - inset), Random.Range (area.yMin + inset, area.yMax - inset));
    }
}
