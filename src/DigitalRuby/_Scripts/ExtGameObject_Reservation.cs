/*
 * Wraps ReservedResources so components, game objects, tiles and arbitrary values can be checked
 * for availability, reserved by an owner and freed. A component counts as available only when both
 * it and its GameObject are, so a reservation on either one blocks it. The sequence filters apply
 * these checks lazily through LINQ Where, so the result reflects the reservations in place when it
 * is enumerated. Reserve, ReserveSafe and Free only validate their arguments before delegating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Extensions for Reservation.
/// </summary>
public static class ExtGameObjectReservation
{
    [JetBrains.Annotations.Pure]
    public static bool Available<T>([NotNull] this T a) where T : Component
    {
// ReSharper disable once Unity.PerformanceCriticalCodeNullComparison
        if (a == null)
            throw new NullReferenceException("a");
        // Both checks must pass, so reserving either the component or its GameObject makes the
        // component unavailable.
        return ReservedResources.Available(a) && ReservedResources.Available(a.gameObject);
    }

    [JetBrains.Annotations.Pure]
    public static bool Available([NotNull] this GameObject a)
    {
// ReSharper disable once Unity.PerformanceCriticalCodeNullComparison
        if (a == null)
            throw new NullReferenceException("a");
        return ReservedResources.Available(a);
    }

    [JetBrains.Annotations.Pure]
    public static bool Available([NotNull] this Tile a)
    {
// ReSharper disable once Unity.PerformanceCriticalCodeNullComparison
        if (a == null)
            throw new ArgumentNullException("a");
        return ReservedResources.Available(a);
    }

    /// <summary>
    /// Generic form for values of any type, including non-components.
    /// </summary>
    [Pure]
    public static bool AvailableGeneric<T>([NotNull] this T a)
    {
// ReSharper disable once Unity.PerformanceCriticalCodeNullComparison
        if (a == null)
            throw new ArgumentNullException("a");

        // The Unity null comparison makes a destroyed component skip the GameObject step and go
        // straight to the value check.
        if (a is Component c && c != null)
        {
            var g = c.gameObject;
            // A missing or destroyed GameObject makes the component unavailable.
            if (g == null)
                return false;
            if (!g.Available())
                return false;
        }

        // Every value that gets this far, component or not, is finally checked by itself.
        return ReservedResources.Available(a);
    }

    [Pure]
    [CanBeNull]
    public static object ReservedBy<T>([NotNull] this T a)
    {
// ReSharper disable once Unity.PerformanceCriticalCodeNullComparison
        if (a == null)
            throw new ArgumentNullException("a");
        // Returns the recorded owner of a; the result may be null.
        return ReservedResources.ReservedBy(a);
    }

    /// <summary>
    /// Extension of enumerable to filter available elements.
    /// </summary>
    /// <param name="s"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    [JetBrains.Annotations.Pure]
    [NotNull]
    [ItemNotNull]
    public static IEnumerable<T> AvailableElements<T>([NotNull] [ItemNotNull] this IEnumerable<T> s)
        where T : Component =>
        s.Where(Available);

    /// <summary>
    /// Method group resolution picks the Available overload that matches the element type.
    /// </summary>
    [JetBrains.Annotations.Pure]
    [NotNull]
    [ItemNotNull]
    public static IEnumerable<GameObject> AvailableElements(
        [NotNull] [ItemNotNull] this IEnumerable<GameObject> s) => s.Where(Available);

    [JetBrains.Annotations.Pure]
    [NotNull]
    [ItemNotNull]
    public static IEnumerable<Tile> AvailableElements([NotNull] [ItemNotNull] this IEnumerable<Tile> s) =>
        s.Where(Available);

    /// <summary>
    /// For element types without a dedicated overload; component elements still get the GameObject
    /// check.
    /// </summary>
    [JetBrains.Annotations.Pure]
    [NotNull]
    [ItemNotNull]
    public static IEnumerable<T> AvailableElementsGeneric<T>([NotNull] [ItemNotNull] this IEnumerable<T> s) =>
        s.Where(AvailableGeneric);


    /// <summary>
    /// Records owner against every object in gos; an empty array passes validation and is handed on
    /// unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Reserve([NotNull] this object owner, [NotNull] params object[] gos)
    {
        if (owner == null)
            throw new ArgumentNullException("owner");
        if (gos == null)
            throw new ArgumentNullException("gos");
        ReservedResources._Add(owner, gos);
    }

    /// <summary>
    /// Add Reservation.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ReserveSafe([NotNull] this object owner, [NotNull] params object[] gos)
    {
        if (owner == null)
            throw new ArgumentNullException("owner");
        if (gos == null)
            throw new ArgumentNullException("gos");
        // Same validation as Reserve, but delegates to _AddSafe instead of _Add.
        ReservedResources._AddSafe(owner, gos);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Free([NotNull] this object owner, [NotNull] params object[] gos)
    {
        if (owner == null)
            throw new ArgumentNullException("owner");
        if (gos == null)
            throw new ArgumentNullException("gos");
        // owner is only checked for null and is not passed on; _Free receives just the objects.
        ReservedResources._Free(gos);
    }
}
