using System;
using UnityEngine;

/// <summary>
/// A position moving from one point to another over a given time, eased in and out.
/// </summary>
[Serializable]
public class InterpolatedVectorCurve : AbstractInterpolatedCurve<Vector3>
{
    public InterpolatedVectorCurve(Vector3 from, Vector3 to, float totaltime) : base(from, to, totaltime)
    {
    }

    public Vector3 GetCurrent()
    {
        return Vector3.Lerp(from, to, GetProgress());
    }
}
