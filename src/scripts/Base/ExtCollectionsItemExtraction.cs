/*
 * Picks one element out of a sequence: the smallest by natural order or by a projected key, the
 * largest, or a uniformly random one. The random pickers share one index calculation built on
 * UnityEngine.Random.value. The IEnumerable overload of RandomOrDefault copies the sequence to a
 * list and delegates to the IList overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

#pragma warning disable 1591

/// <summary>
/// Extending Linq with some stuff related to extracting one element from a list
/// depending on a given criterium (smallest, biggest, randomly picked, etc)
/// </summary>
public static class ExtCollectionsItemExtraction
{
    [Pure, CanBeNull, MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T SmallestOrDefault<T>([NotNull] this IEnumerable<T> list) where T : IComparable
    {
        var small = default(T);

        foreach (var e in list)
        {
            if (e == null)
            {
                continue;
            }

            // Null elements are never candidates. Only a CompareTo result of exactly -1 replaces
            // the current pick, so ties keep the earlier element; ["b", "a", "c"] yields "a".
            if (small == null || e.CompareTo(small) == -1)
            {
                small = e;
            }
        }

        return small;
    }

    [Pure, CanBeNull, MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T SmallestOrDefault<T, U>([NotNull] this IEnumerable<T> list, [NotNull] Func<T, U> conv)
        where U : IComparable
    {
        var small = default(T);

        foreach (var e in list)
        {
            // The first element seen becomes the candidate without calling conv. A later element
            // replaces it only when both projected keys are non-null and the new key compares as
            // -1, so projecting words to Length gives the first shortest word.
            if (small == null)
            {
                small = e;
                continue;
            }

            var u = conv(e);
            var u2 = conv(small);
            if (u != null && u2 != null && u.CompareTo(u2) == -1)
            {
                small = e;
            }
        }

        return small;
    }

    [CanBeNull, MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T Biggest<T>([NotNull] this IEnumerable<T> list)
    {
        // Orders by the default comparer, largest first; an empty sequence gives default(T).
        return list.OrderByDescending(b => b).FirstOrDefault();
    }

    [CanBeNull, MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T RandomOrDefault<T>([NotNull] this IEnumerable<T> things)
    {
        return RandomOrDefault(things.ToList());
    }

    [CanBeNull]
    public static T RandomOrDefault<T>([NotNull] this IList<T> things)
    {
        if (things == null)
        {
            throw new ArgumentNullException(nameof(things));
        }

        // Random.value can be exactly 1, so with 4 items the index can reach 4. The clamps below
        // pull it back to 3, keeping the index within 0..Count-1.
        var numb = Mathf.FloorToInt(UnityEngine.Random.value * things.Count);

        if (numb < 0)
        {
            numb = 0;
        }

        if (numb >= things.Count)
        {
            numb = things.Count - 1;
        }

        // An empty list gives default(T) instead of being indexed.
        if (things.Any())
        {
            return things[numb];
        }

        return default;
    }

    [NotNull]
    public static T Random<T>([NotNull] this IList<T> things)
    {
        if (things == null)
        {
            throw new ArgumentNullException(nameof(things));
        }

        // Unlike RandomOrDefault, an empty list throws here.
        if (!things.Any())
        {
            throw new ArgumentNullException("things2");
        }

        var numb = Mathf.FloorToInt(UnityEngine.Random.value * things.Count);
        if (numb < 0)
        {
            numb = 0;
        }

        if (numb >= things.Count)
        {
            numb = things.Count - 1;
        }


        var random = things[numb];
        // The picked element must be non-null and differ from default(T), so in a list of ints a
        // picked 0 also throws.
        if (random == null || random.Equals(default(T)))
        {
            throw new ArgumentNullException(nameof(random));
        }

        return random;
    }
}
