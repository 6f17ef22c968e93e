// Stand-in for ArrowRenderer, the asset script that draws an animated arrow of segments between two points.
// It keeps its end points, colour and speed, and counts its segments from the distance; nothing is drawn.
using System;
using UnityEngine;

public class ArrowRenderer : MonoBehaviour
{
    public Vector3 start;
    public Vector3 end;
    public Color color = new Color(1f, 1f, 1f, 1f);
    public float speed = 1f;
    public float segmentLength = 0.5f;

    /// <summary>The number of arrow segments between start and end, as of the last UpdateSegments.</summary>
    public int segments;

    public void SetPositions(Vector3 start, Vector3 end)
    {
        this.start = start;
        this.end = end;
    }

    /// <summary>Clears the arrow back to its defaults.</summary>
    public void Reset()
    {
        start = default;
        end = default;
        color = new Color(1f, 1f, 1f, 1f);
        speed = 1f;
        segments = 0;
    }

    public void UpdateSegments()
    {
        float dx = end.x - start.x, dy = end.y - start.y, dz = end.z - start.z;
        float length = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        segments = segmentLength > 0f ? (int)Math.Ceiling(length / segmentLength) : 0;
    }
}
