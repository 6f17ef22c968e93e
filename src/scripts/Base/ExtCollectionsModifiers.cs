/*
 * In-place edits of lists and dictionaries that skip or replace on duplicates and missing items
 * instead of failing. Each method changes the collection it is given and returns nothing, except
 * Pop, which returns the removed head.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

#pragma warning disable 1591

public static class ExtCollectionsModifiers
{
    public static void SafeAdd<X>([NotNull] this List<X> dict, [NotNull] X value)
    {
        // Contains is a linear scan, so each add costs O(n) and keeps the list free of repeats.
        if (!dict.Contains(value))
        {
            dict.Add(value);
        }
    }

    public static void RemoveAll<X>([NotNull] this IList<X> list, [NotNull] IEnumerable<X> delete)
    {
        // Remove deletes only the first match, so each entry in delete removes at most one
        // occurrence.
        foreach (var item in delete)
        {
            list.Remove(item);
        }
    }

    public static void AddReplace<X, Y>([NotNull] this Dictionary<X, Y> dict, X key,
        [NotNull] Y value) where X : class
    {
        if (key.IsNull())
        {
            throw new NullReferenceException(nameof(key));
        }

        // Removing the key first lets Add succeed when the key exists, so the new value overwrites
        // the old one.
        if (dict.ContainsKey(key))
        {
            dict.Remove(key);
        }

        dict.Add(key, value);
    }

    public static void Toggle<X>([NotNull] this IList<X> dict, [NotNull] X key)
    {
        if (dict.Contains(key))
        {
            dict.Remove(key);
        }
        else
        {
            dict.Add(key);
        }
    }

    public static void SafeRemove<T>([NotNull] this IList<T> list, [CanBeNull] T i)
    {
        if (i == null)
        {
            return;
        }

        if (list.Contains(i))
        {
            list.Remove(i);
        }
    }

    public static void SafeRemove<T>([NotNull] this IList<T> list, int i)
    {
        // Indexes at or beyond Count are ignored.
        if (list.Count > i)
        {
            list.RemoveAt(i);
        }
    }

    [CanBeNull]
    public static T Pop<T>([NotNull] this IList<T> list)
    {
        if (list.Count == 0)
        {
            return default;
        }

        // An empty list yields default(T). Otherwise the first element is taken and removed, so
        // repeated calls drain the list from front to back.
        var head = list.First();
        list.Remove(head);
        return head;
    }
}
