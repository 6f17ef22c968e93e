/*
 * Small vector and rect helpers for distances, rounding, planar projection and normalized mapping.
 */
using UnityEngine;

public static class ExtGeometry
{
    public static float Dist2(this Vector3 a, Vector3 b)
    {
        return (a - b).sqrMagnitude;
    }

    public static Vector3 Round(this Vector3 v)
    {
        return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
    }

    public static Vector2 XZ(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    /// <summary>
    /// Maps normalized coordinates into the rect: with xMin 10 and width 100, v.x 0.5 gives 60.
    /// </summary>
    public static Vector2 ApplyTransform(this Rect r, Vector2 v)
    {
        return new Vector2(r.xMin + r.width * v.x, r.yMin + r.height * v.y);
    }
}
