/*
 * A global registry that maps each reserved object to the one owner holding it. Owners claim
 * objects through the add methods and release them by key, by owning game object, or all at once
 * through Clear. The first owner always stays recorded; a later claimant is only logged, and not
 * in the safe variant or when both sides are AbstractActions. ColorFor returns translucent green
 * for reserved objects and fully transparent otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public static class ReservedResources
{
    [NotNull]
    public static readonly Dictionary<object, object> reserved = new Dictionary<object, object>();

    private static readonly Color cReserved = new Color(0, 1, 0, 0.75f);
    private static readonly Color cIdle = new Color(0, 0, 0, 0);

    internal static Color ColorFor([NotNull] object t)
    {
        if (t == null) throw new ArgumentNullException(nameof(t));
        if (!reserved.ContainsKey(t)) return cIdle;
        return cReserved;
    }

    public static void _Add([NotNull] object owner, [NotNull] params object[] gos) => __Add(false, owner, gos);
    /// <summary>
    /// Same as _Add, but a conflicting claim is not logged.
    /// </summary>
    public static void _AddSafe([NotNull] object owner, [NotNull] params object[] gos) => __Add(true, owner, gos);

    public static void __Add(bool safe, [NotNull] object owner, [NotNull] params object[] gos)
    {
        if (owner == null) throw new ArgumentNullException(nameof(owner));
        if (gos == null) throw new ArgumentNullException(nameof(gos));
        foreach (var go in gos)
        {
            // A null entry is logged and skipped, and the remaining entries are still processed.
            if (go == null) Debug.LogError("go");
            else
            {
                // The first reservation wins: a later owner never replaces the stored one.
                if (!reserved.ContainsKey(go))
                {
                    reserved.Add(go, owner);
                }
                else
                {
                    var resgo = reserved[go];
                    if (resgo == null) throw new ArgumentNullException(nameof(resgo));

                    if (!safe && resgo != owner)
                    {
                        // A conflict is only logged when at least one of the two owners is not an
                        // AbstractAction.
                        if (!(reserved[go] is Actions.AbstractAction) || !(owner is Actions.AbstractAction))
                            Debug.Log(
                                $"Object {go} already reserved by {reserved[go]}@{resgo.GetHashCode()} but {owner}@{owner.GetHashCode()} tries to grab it.");
                    }
                }
            }
        }
    }

    [Pure]
    public static bool Available([NotNull] object go)
    {
        return !reserved.ContainsKey(go);
    }

    [CanBeNull]
    public static object ReservedBy([NotNull] object go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        return reserved.ContainsKey(go) ? reserved[go] : null;
    }

    public static void _Free([NotNull] params object[] gos)
    {
        if (gos == null) throw new ArgumentNullException(nameof(gos));
        // Null entries are filtered out, and objects that are not reserved are ignored.
        foreach (var g in gos.NotNull())
        {
            if (reserved.ContainsKey(g))
            {
                reserved.Remove(g);
            }
        }
    }

    [CanBeNull]
    internal static GameObject ReservedByGameObject([NotNull] object go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        if (reserved.ContainsKey(go))
        {
            var resgo = reserved[go];
            // A GameObject owner is returned as is and a MonoBehaviour owner as its game object;
            // any other owner gives null.
            if (resgo is GameObject g1) return g1;
            if (resgo is MonoBehaviour m) return m.gameObject;
        }

        return null;
    }

    internal static void Clear() => reserved.Clear();

    public static void FreeReservationsBy([CanBeNull] GameObject gameObject)
    {
        if (gameObject != null)
            foreach (var reservedKv in reserved.Where(e
                         => e.Value is GameObject tree && tree == gameObject).ToList())
            {
                Debug.LogWarning($"{reservedKv.Key} is still reserved by {reservedKv.Value}.");
                if (reservedKv.Key != null) reserved.Remove(reservedKv.Key);
            }
    }
}
