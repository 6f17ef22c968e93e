// Stand-in for BevelShaderMB, the camera script that drives the bevel shader by zoom.
// It keeps the zoom it is given (turning it on and off is its Behaviour's enabled state); nothing is drawn.
using UnityEngine;

public class BevelShaderMB : MonoBehaviour
{
    public float zoom;

    public void SetZoom(float value) => zoom = value;
}
