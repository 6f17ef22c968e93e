using System;
using UnityEngine;

/// <summary>
/// A float moving from one value to another over a given time, eased in and out.
/// </summary>
[Serializable]
public class InterpolatedFloatCurve : AbstractInterpolatedCurve<float>
{
    public InterpolatedFloatCurve(float from, float to, float totaltime) : base(from, to, totaltime)
    {
    }

    public float GetCurrent()
    {
        return Mathf.Lerp(from, to, GetProgress());
    }
}
