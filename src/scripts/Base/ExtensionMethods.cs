/*
 * Value helpers for colour tweaks, parsing separated text into vectors and poses, Gaussian random
 * numbers, and conversion of strings to numbers or factions. Parsing flows from CommaSplit to
 * ToFloat: each field is trimmed and read with the invariant culture, so decimals use a dot
 * whatever the system locale. The array parsers split on semicolons first and hand each group to
 * the single-value parser.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

#pragma warning disable 1591

public static class ExtensionMethods
{
    public static Color Transparenter(this Color c, float factor = 0.5f)
    {
        // Only alpha is scaled, so factor 0.5 halves opacity and leaves RGB unchanged.
        return new Color(c.r, c.g, c.b, c.a * factor);
    }

    public static Color Darker(this Color c, float factor = 0.5f)
    {
        // Scales RGB and keeps alpha; a factor above 1 brightens, since nothing clamps the result.
        return new Color(c.r * factor, c.g * factor, c.b * factor, c.a);
    }

    public static Color ToGrayScale(this Color c, float factor, float add)
    {
        // Luminance is scaled, offset and clamped to 0..1. Grayscale 0.5 with factor 2 and add
        // -0.2 gives 0.8 on all three channels.
        var gray = Mathf.Clamp01(c.grayscale * factor + add);
        return new Color(gray, gray, gray, c.a);
    }

    #region Rnd

    [NotNull, ItemNotNull]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string[] CommaSplit([NotNull] this string r)
    {
        if (r == null)
        {
            throw new ArgumentNullException(nameof(r));
        }

        // Empty entries are dropped, so "1,,2" yields two fields and the positional indexing in
        // the callers shifts to match.
        return r.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 ToVector2([NotNull] this string r)
    {
        var spl = r.CommaSplit();
        // Expects at least two fields, so "1.5, 2" becomes (1.5, 2); any further fields are
        // ignored.
        return new Vector2(spl[0].NN("?").ToFloat(), spl[1].NN("?").ToFloat());
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3 ToVector3([NotNull] this string r)
    {
        var spl = r.CommaSplit();
        return new Vector3(spl[0].NN("?").ToFloat(), spl[1].NN("?").ToFloat(),
            spl[2].NN("?").ToFloat());
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3[] ToVector3Array([NotNull] this string r)
    {
        return r.Split(';').Select(ToVector3).ToArray();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static PositionAndRotation ToPositionAndRotation([NotNull] this string r)
    {
        var spl = r.CommaSplit();
        // Six fields: the first three are the position and the last three the rotation.
        return new PositionAndRotation
        {
            position = new Vector3(spl[0].NN("?").ToFloat(), spl[1].NN("?").ToFloat(), spl[2].NN("?").ToFloat()),
            rotation = new Vector3(spl[3].NN("?").ToFloat(), spl[4].NN("?").ToFloat(), spl[5].NN("?").ToFloat())
        };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static PositionAndRotation[] ToPositionAndRotationArray([NotNull] this string r)
    {
        // Groups are separated by ';', and each group holds six comma-separated numbers.
        return r.Split(';').Select(ToPositionAndRotation).ToArray();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int NextGaussianInt([NotNull] this Random r, double mean = 0, double sd = 1)
    {
        // Rounds a Gaussian sample to the nearest int, so 2.6 becomes 3.
        return Mathf.RoundToInt((float) r.NextGaussian(mean, sd));
    }

    public static double NextGaussian([NotNull] this Random r, double mean = 0, double sd = 1)
    {
        double u1;
        double u2;
        double rs;
        do
        {
            // Marsaglia polar method: draw points in the square [-1,1]² and reject those outside
            // the unit circle.
            u1 = 2.0 * Random.value - 1.0;
            u2 = 2.0 * Random.value - 1.0;
            rs = u1 * u1 + u2 * u2;
        } while (rs >= 1.0);

        // Scaling u1 by c gives a standard normal value, which is then stretched by sd and shifted
        // by mean. u2 is used only in the rejection test.
        var c = Math.Sqrt(-2.0 * Math.Log(rs) / rs);
        return u1 * c * sd + mean;
    }

    #endregion

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int ToInt([NotNull] this string obj)
    {
        return int.Parse(obj, CultureInfo.InvariantCulture);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float ToFloat([NotNull] this string obj)
    {
        // Trim lets space-padded fields such as " 2.5" parse.
        return float.Parse(obj.Trim(), CultureInfo.InvariantCulture);
    }

    public static string Capitalize([NotNull] this string s)
    {
        // Needs at least one character; only the first is upper-cased and the rest is kept as is.
        return s.Substring(0, 1).ToUpper() + s.Substring(1);
    }

    public static float PlusMinus50Percent(this float f)
    {
        // Multiplies by a factor between 0.5 and 1.5, so 10 becomes a value from 5 to 15.
        return f * (0.5f + Random.value);
    }

    public static Faction ToFaction([NotNull] this string text)
    {
        // Matching ignores case. Unknown text logs an error and falls back to Neutral instead of
        // throwing.
        switch (text.ToLower())
        {
            case "player":
                return Faction.Player;
            case "neutral":
                return Faction.Neutral;
            case "enemy":
                return Faction.Enemy;
            default:
                Debug.LogError("Invalid faction " + text);
                return Faction.Neutral;
        }
    }
}
