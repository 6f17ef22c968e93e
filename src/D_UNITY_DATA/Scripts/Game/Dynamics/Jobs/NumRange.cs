/*
 * Parses text such as "5" or "2:7" into a float interval and draws random integers from it.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

public class NumRange
{
    public float min;
    public float max;

    public NumRange(float a)
        => min = max = a;

    public NumRange(float a, float b)
    {
        min = a;
        max = b;
    }

    /// <summary>
    /// Both ends are rounded first; Unity's integer Random.Range excludes the max, so 1.4 to 3.6
    /// gives 1, 2 or 3.
    /// </summary>
    public int RealizeInt()
        => Random.Range(Mathf.RoundToInt(min), Mathf.RoundToInt(max));
}

public static class ExtNumRange
{
    public static NumRange ToNumRange([NotNull] this string r)
    {
        if (r == null) throw new ArgumentNullException(nameof(r));
        // Text without a colon gives equal ends; otherwise only the first two colon-separated
        // parts are read.
        if (!r.Contains(":")) return new NumRange(r.ToFloat());
        else return new NumRange(r.Split(':')[0].NN("?").ToFloat(), r.Split(':')[1].NN("?").ToFloat());
    }
}
