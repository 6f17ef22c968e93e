// Stand-in for ArrowRenderer, the asset script that draws an animated arrow of segments between two points.
// It keeps its end points, colour and speed; nothing is drawn, so there are no segments to lay out.
using UnityEngine;

public class ArrowRenderer : MonoBehaviour
{
    public Vector3 start;
    public Vector3 end;
    public Color color = new Color(1f, 1f, 1f, 1f);
    public float speed = 1f;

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
    }

    public void UpdateSegments()
    {
    }
}
