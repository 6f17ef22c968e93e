/*
 * Extension helpers for finding, adding, toggling and removing components on a GameObject, plus
 * reparenting and clearing children. Several helpers turn a missing component into an exception
 * instead of a null return, so callers get either a usable reference or a throw.
 * AddSingleComponent and ToggleComponent create new components through AddComponentInject rather
 * than plain AddComponent. Removal goes through Object.Destroy, which Unity defers to the end of
 * the current frame.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;

/// <summary>
/// Extensions for the GameObject and related methods.
/// </summary>
public static class ExtGameObjectComponents
{
    /// <summary>
    /// A null go gives false here rather than an exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static bool HasComponent<U>([NotNull] this GameObject go) where U : Component =>
        null != go && null != go.GetComponent<U>();


    /// <summary>
    /// Try-style lookup that returns true together with the component only when go is non-null and
    /// carries a U.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool GetComponent<U>([NotNull] this GameObject go, [CanBeNull] out U comp) where U : Component
    {
        if (null != go)
        {
            comp = go.GetComponent<U>();
            if (null != comp)
                return true;
        }

        // Reached when go is null or no U was found; the out parameter is set on every path so
        // callers never read an unassigned value.
        comp = null;
        return false;
    }

    /// <summary>
    /// Reuses an existing U, so repeated calls never attach a second one; a component is added only
    /// when none is found.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public static U AddSingleComponent<U>([NotNull] this GameObject go) where U : Component
    {
        if (go == null)
            throw new ArgumentNullException("go");
        var c = go.GetComponent<U>();
        // Equals(null) is true for a destroyed Unity object, so a destroyed component is treated
        // as absent and replaced.
        return null != c && !c.Equals(null) ? c : ExtInjection.AddComponentInject<U>(go);
    }

    /// <summary>
    /// Flips presence of U: an existing one is destroyed, otherwise one is added through injection.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ToggleComponent<U>([NotNull] this GameObject go) where U : Component
    {
        if (go == null)
            throw new ArgumentNullException("go");
        if (go.HasComponent<U>())
            Object.Destroy(go.GetComponent<U>());
        else
            go.AddComponentInject<U>();
    }


    /// <summary>
    /// Searches go and its descendants, throwing when nothing matches.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    [NotNull]
    public static U GetComponentInChildrenNotNull<U>([NotNull] this GameObject go) where U : Component
    {
        var c = go.GetComponentInChildren<U>();
        if (null == c)
            throw new ArgumentNullException("c");
        return c;
    }

    /// <summary>
    /// Works on any reference and counts a destroyed Unity object as null; it returns x itself so
    /// it can be chained. errormsg becomes the exception's parameter name and "x" its message.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public static U NN<U>([CanBeNull] this U x, [NotNull] string errormsg = "?") where U : class
    {
        if (null == x || x.Equals(null))
            throw new ArgumentNullException(errormsg, "x");
        return x;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    [NotNull]
    public static U GetComponentNotNull<U>([NotNull] this GameObject go) where U : Component
    {
        var c = go.GetComponent<U>();
        if (null == c)
            throw new ArgumentException("Error getting Component {U}");
        return c;
    }

    /// <summary>
    /// Unlike the GameObject overload, the exception text names the requested type and the owning
    /// component.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public static U GetComponentNotNull<U>([NotNull] this Component go) where U : Component
    {
        var c = go.GetComponent<U>();
        if (null == c)
            throw new ArgumentNullException(string.Format("No component of type {0} for {1}", typeof(U), go));

        return c;
    }

    /// <summary>
    /// Plain AddComponent with no injection and no check for an existing U.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public static U AddComponentNotNull<U>([NotNull] this GameObject go) where U : Component
    {
        var c = go.AddComponent<U>();
        if (null == c)
            throw new ArgumentNullException("c");
        return c;
    }


    /// <summary>
    /// The implicit bool test on c also skips an already destroyed component.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SafeRemoveComponent<U>([NotNull] this GameObject go) where U : Component
    {
        var c = go.GetComponent<U>();
        if (c)
            Object.Destroy(c);
    }


    /// <summary>
    /// Set a (new) parent;
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="positionStays"></param>
    /// <returns></returns>
    [NotNull]
    public static GameObject SetParent([NotNull] this GameObject a, [CanBeNull] GameObject b, bool positionStays = true)
    {
        if (a == null)
            throw new ArgumentNullException("a");
        var transform = a.transform;
        if (transform == null)
            throw new ArgumentNullException("transform");
        // A null b moves a to the scene root; positionStays true keeps its world position,
        // rotation and scale.
        transform.SetParent(b != null ? b.transform : null, positionStays);
        return a;
    }

    /// <summary>
    /// Destroy all child gameobjects of this object.
    /// </summary>
    /// <param name="go"></param>
    /// <exception cref="ArgumentNullException"></exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ClearChildren([NotNull] this GameObject go)
    {
        if (go == null)
            throw new ArgumentNullException("go");
        var transform = go.transform;
        if (transform == null)
            throw new ArgumentNullException("transform");
        // Enumerating a Transform yields its direct children only; because Destroy is deferred,
        // they stay in the hierarchy while the loop runs.
        foreach (Transform child in transform)
            Object.Destroy(child.gameObject);
    }
}
