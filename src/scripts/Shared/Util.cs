/*
 * Static helpers for parsing recipe strings, building colours and fading UI. Recipe strings are
 * comma-separated entries, where "count*item" repeats the item count times and "@n" gives a
 * quality. ParseRecipieString caches its parsed lists by the raw string, while
 * ParseRecipieStringWithQuality parses again on every enumeration. The fade methods are coroutines
 * that change a CanvasGroup alpha one frame at a time and stop if the group or object is
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
/// <summary>
/// random utility functions.
/// </summary>
public static partial class Util
{
    public static int Priority(
        [NotNull]IPriorityOwner o)
    {
        return o.GetPriority();
    }

    /// <summary>
    /// Cache keyed by the raw recipe string; entries are never removed. Every caller gets the same
    /// List instance for a given string, so changing a returned list changes later results for that
    /// string.
    /// </summary>
    [NotNull]
    private static Dictionary<string,List<string>> bufferedRecipieStrings = new Dictionary<string, List<string>>();

    [ItemNotNull]
    [NotNull]
    [JetBrains.Annotations.PureAttribute]
    public static List<string> ParseRecipieString(
        [CanBeNull] this string str)
    {
        if (str == null)
        {
            return new List<string>();
        }
        // The first call for a string parses it fully with ToList and stores the result; later
        // calls only look it up.
        if (!bufferedRecipieStrings.ContainsKey(str))
        {
            bufferedRecipieStrings.Add(str,_ParseRecipieString(str).ToList());
        }
        return bufferedRecipieStrings[str];
    }

    [ItemNotNull]
    [NotNull]
    [JetBrains.Annotations.PureAttribute]
    static IEnumerable<string> _ParseRecipieString(
        [CanBeNull] string str)
    {
        if (str == null)
        {
            yield break;
        }
        // Example: "2*wood,stone" yields "wood", "wood", "stone".
        foreach (var ss in str.CommaSplit())
        {
            if (ss.Contains("*"))
            {
                var split = ss.Split('*');
                var countstring = split[0];
                if (countstring == null) throw new ArgumentNullException("countstring");
                // A count that is not a number makes int.Parse throw a FormatException; a count of
                // zero or less adds nothing.
                var count = int.Parse(countstring);
                for (var x = 0; x < count; x++)
                {
                    // Only the text between the first and second '*' is used as the item; any
                    // later '*' parts are ignored.
                    yield return split[1].NN();
                }
            }
            else
            {
                yield return ss;
            }
        }
    }
    
    [NotNull]
    [JetBrains.Annotations.PureAttribute]
    public static IEnumerable<(string item, int quality)> ParseRecipieStringWithQuality(
        [CanBeNull] this string str)
    {
        if (str == null)
        {
            yield break;
        }
        foreach (var ss in str.CommaSplit())
        {
            int quality = 0;
            // Quality is the text after the first '@', and it applies to every copy of the entry.
            // The item string keeps its "@n" suffix, because only the '*' is split off: "2*wood@3"
            // yields ("wood@3", 3) twice. Entries without '@' get quality 0.
            if (ss.Contains("@"))
            {
                quality = ss.Split('@')[1].NN("split").ToInt();
            }
            if (ss.Contains("*"))
            {
                var split = ss.Split('*');
                var countstring = split[0];
                if (countstring == null) throw new ArgumentNullException("countstring");
                var count = int.Parse(countstring);
                for (var x = 0; x < count; x++)
                {
                    yield return (split[1].NN(), quality);
                }
            }
            else
            {
                yield return (ss, quality);
            }
        }
    }


    /// <summary>
    /// h, s and v are taken in the 0..1 range used by Color.HSVToRGB; the alpha is set on the
    /// result afterwards.
    /// </summary>
    public static Color FromHSVA(float h, float s, float v, float a)
    {
        var rgb = Color.HSVToRGB(h, s, v);
        rgb.a = a;
        return rgb;
    }


    [NotNull]
    public static IEnumerator FadeTo(
        [NotNull] CanvasGroup group,
        float alpha,
        float duration)
    {
        // Waits one frame before reading the start alpha. Unity's == treats a destroyed
        // CanvasGroup as null, so the checks below end the fade early instead of throwing.
        yield return null;
        var time = 0f;
        if (group == null)
        {
            yield break;
        }
        var originalAlpha = group.alpha;
        while (time < duration && group != null)
        {
            time += Time.deltaTime;
            // Lerp clamps time / duration to 1. With duration 0.5 and 0.2 s frames, alpha moves
            // 40%, then 80%, then reaches the target.
            group.alpha = Mathf.Lerp(originalAlpha, alpha, time / duration);
            yield return null;
        }
        if (group != null)
        {
            // Sets the exact target at the end, which also covers a duration of zero or less,
            // where the loop never runs.
            group.alpha = alpha;
        }
    }

    [NotNull]
    public static IEnumerator FadeIn([NotNull] GameObject gameObject)
    {
        yield return null;
        if (gameObject == null) throw new ArgumentNullException(nameof(gameObject));
        var canvasGroup = gameObject.AddSingleComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        while (true)
        {
            if (canvasGroup == null)
            {
                yield break;
            }

            // Adds a fixed 0.1 per frame whatever the frame time, so the fade from 0 takes about
            // ten frames.
            canvasGroup.alpha += 0.1f;
            if (canvasGroup.alpha >= 1)
            {
                yield break;
            }
            yield return null;
        }
    }

    public static IEnumerator FadeOut([NotNull] GameObject gameObject)
    {
        // Unlike FadeIn, there is no initial wait, so the first 0.1 step happens as soon as the
        // coroutine starts.
        if (gameObject == null) throw new ArgumentNullException(nameof(gameObject));
        var canvasGroup = gameObject.AddSingleComponent<CanvasGroup>();
        while (gameObject != null)
        {
            if (canvasGroup == null)
            {
                yield break;
            }

            canvasGroup.alpha -= 0.1f;
            if (canvasGroup.alpha <= 0)
            {
                if (gameObject == null)
                {
                    throw new NullReferenceException(nameof(gameObject));
                }
                if (gameObject.IsNotNull())
                {
                    // Once alpha reaches 0, the whole GameObject is destroyed, not just its
                    // CanvasGroup.
                    UnityEngine.Object.Destroy(gameObject);
                }
                yield break;
            }
            yield return null;
        }
    }
}
