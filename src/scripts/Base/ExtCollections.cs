/*
 * Small LINQ-style helpers for sequences, lists and dictionaries, plus Unity lookups that turn
 * GameObject collections into their components. Most methods return new or lazy sequences and
 * leave the input as it is. GetOrCreate is the exception: it inserts into the dictionary it is
 * given. SelectComponents and NotNull work as a pair: null GameObjects are dropped first, then the
 * GetComponent results are filtered through ExtGameObject.IsNotNull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

#pragma warning disable 1591

public static class ExtCollections
{
    [NotNull, ItemCanBeNull]
    public static IEnumerable<T> Times<T>(this int times, [NotNull] Func<int, T> func)
    {
        for (var i = 0; i < times; i++)
        {
            yield return func(i);
        }
    }

    [NotNull]
    public static IList<T> Shuffle<T>([NotNull] this IList<T> things)
    {
        if (things == null)
        {
            throw new ArgumentNullException(nameof(things));
        }

        // Sorts by a random key per element and returns a new list, so the order of the input is
        // left untouched.
        return things.OrderBy(r => Random.value).ToList();
    }

    [Pure, NotNull]
    public static IEnumerable<T> SelectComponents<T>([NotNull] this IEnumerable<GameObject> list) where T : Component
    {
        // Null GameObjects are removed before GetComponent so it is never called on them. Objects
        // lacking a T are then dropped by NotNull.
        return list.Where(e => e != null).Select(t => t.GetComponent<T>()).NotNull();
    }

    [Pure, NotNull, ItemNotNull, ContractAnnotation("=> notnull")]
    public static IEnumerable<T> NotNull<T>([NotNull, ItemCanBeNull] this IEnumerable<T> list) where T : class
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        return list.Where(ExtGameObject.IsNotNull<T>);
    }

    [Pure]
    public static bool None<T>([NotNull] this IEnumerable<T> list, [NotNull] Func<T, bool> condition)
    {
        return !list.Any(condition);
    }

    public static void ForEach<T>([NotNull] this IEnumerable<T> list, [NotNull] Action<T> action)
    {
        foreach (var e in list)
        {
            action(e);
        }
    }

    [Pure, NotNull]
    public static IEnumerable<float> Normalize([NotNull] this IEnumerable<float> list)
    {
        // The input is read once into a list so the sum and the division see the same items; for
        // example [1, 3] sums to 4 and gives [0.25, 0.75].
        var l = list.ToList();
        var sum = l.Sum();
        return l.Select(e => e / sum);
    }

    [NotNull]
    public static string Cat([NotNull] this IEnumerable<string> list, [NotNull] string sep = "\n")
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        if (sep == null)
        {
            throw new ArgumentNullException(nameof(sep));
        }

        var l = list.ToList();
        if (!l.Any())
        {
            return "";
        }

        // The separator is added after every item but the last, so ["a", "b", "c"] with "," gives
        // "a,b,c", and a single item gets no separator.
        var s = "";
        var l2 = l.ToList();
        for (var i = 0; i < l2.Count; i++)
        {
            s += l2[i];
            if (i != l2.Count - 1)
            {
                s += sep;
            }
        }

        return s;
    }

    [CanBeNull]
    public static T SafeGetByIndex<T>([CanBeNull] this IEnumerable<T> list, int i)
    {
        // Count() walks the whole sequence and ElementAt walks it again, so the source is
        // enumerated twice. A null source, or an index at or past the end, gives default(T).
        if (list == null || list.Count() <= i)
        {
            return default;
        }

        return list.ElementAt(i);
    }

    [CanBeNull]
    public static U SafeGetByKey<T, U>([NotNull] this IDictionary<T, U> list,
        [NotNull] T i)
    {
        // A missing key gives default(U) instead of the KeyNotFoundException the indexer would
        // throw.
        switch (list.ContainsKey(i))
        {
            case false:
                return default;
            default:
                return list[i];
        }
    }

    [NotNull]
    public static U GetOrCreate<T, U>([NotNull] this IDictionary<T, U> list, [NotNull] T i,
        [NotNull] U def)
    {
        // def is stored only when the key is absent; an existing entry is kept and returned even
        // if it differs from def.
        if (!list.ContainsKey(i))
        {
            list.Add(i, def);
        }

        var e = list[i];
        // A null stored value, whether it was already there or came in as def, raises
        // NullReferenceException instead of being returned.
        if (e == null)
        {
            throw new NullReferenceException(nameof(e));
        }

        return e;
    }

    [Pure, CanBeNull]
    public static T FirstComponent<T>([NotNull] this IEnumerable<GameObject> list) where T : Component
    {
        // Returns the first T found while walking the objects in order, skipping null objects, and
        // default when none of them has one.
        foreach (var item in list.Where(e => e != null))
        {
            var t = item.GetComponent<T>();
            if (t != null)
            {
                return t;
            }
        }

        return default;
    }

    public static int IndexOf<T>([NotNull] this IEnumerable<T> list, [NotNull] T elementToFind)
    {
        var ind = 0;
        foreach (var element in list)
        {
            // Null elements are skipped but still counted in the index. A value that never matches
            // ends in ArgumentException.
            if (element != null && element.Equals(elementToFind))
            {
                return ind;
            }

            ind++;
        }

        throw new ArgumentException($"Element {elementToFind} not found");
    }
}
