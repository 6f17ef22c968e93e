using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using UnityEngine;

/// <summary>
/// Extensions for the GameObject and related methods.
/// </summary>
public static class ExtGameObject
{
    /// <summary>
    /// Get the Type and Quality from the gameobject, if available.
    /// </summary>
    /// <param name="gameObject"></param>
    /// <returns></returns>
    public static (ObjectType, int) GetTypeAndQuality([NotNull] this GameObject gameObject)
    {
        try
        {
            var type = gameObject.GetObjectType();
            var quality = 0;
            if (type.toolInfo != null)
            {
                var toolCC = gameObject.GetComponent<ToolCC>();
                if (toolCC != null)
                    quality = toolCC.Quality;
            }

            return (type, quality);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return (null, 0);
        }
    }


    /// <summary>
    /// Pickup the tile that is relatively positioned with the given building/tile.
    /// </summary>
    /// <param name="gameObject">gameObject to relate to (rotated).</param>
    /// <param name="dx"> </param>
    /// <param name="dy"> </param>
    /// <returns></returns>
    [CanBeNull]
    public static Tile GetTileRelativeToBuilding([CanBeNull] this GameObject gameObject, float dx, float dy)
    {
        if (gameObject == null)
            return null;
        var rotationY = Mathf.RoundToInt(gameObject.SafeRotation()
            .eulerAngles.y); // Attention - it could be, that it is not available.

        var typeAndInfo = gameObject.GetObjectType();
        var size = typeAndInfo.baseInfo.Size; // size of the tile/road
        var sizeUD = typeAndInfo.baseInfo.Size; // size of the tile/road in the other direction.
        // If the tile is not a square, we may have an additional SizeWidth field.
        if (typeAndInfo.baseInfo.SizeWidth > 0)
        {
            if (rotationY == 0 || rotationY == 180) //  facing north/south, so the width is interesting.
                sizeUD = typeAndInfo.baseInfo.SizeWidth;
            else
                size = typeAndInfo.baseInfo.SizeWidth;
        }

        // Center the building to the middle of the tile if the building is odd numbered. (1x1, 3x1)
        if (Math.Abs(size % 2) < 0.1f)
            dx -= 0.5f;
        if (Math.Abs(sizeUD % 2) < 0.1f) // For 1x1 and 3x1 it must match.
            dy -= 0.5f;

        var pos = gameObject.SafeRotation() * new Vector3(dx, 0, dy);
        return TileManager.Get(gameObject, pos.x, pos.z);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull]
    public static T Real<T>([CanBeNull] this T go)
    {
// ReSharper disable once Unity.PerformanceCriticalCodeNullComparison
        return (null == go || go.Equals(null)) ? default(T) : go;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull]
    public static Transform RealTransform([CanBeNull] this GameObject go) 
    {
        return null != go ? go.transform : null;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public static Transform RealTransformNotNull([CanBeNull] this GameObject go) //not actually a 'weak null'
    {
        if (null == go)
            throw new ArgumentException("go");
        var realTransformNotNull = null == go ? null : go.transform.Real();
        if (null == realTransformNotNull)
            throw new ArgumentNullException("realTransformNotNull");
        return realTransformNotNull;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    static Transform RealTransformNotNull([NotNull] this Component go) //not actually a 'weak null'
    {
        if (null == go)
            throw new ArgumentNullException("go");
        var realTransformNotNull = null == go ? null : go.transform.Real();
        if (null == realTransformNotNull)
            throw new ArgumentNullException("realTransformNotNull");
        return realTransformNotNull;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull]
    public static Transform RealTransform([NotNull] this Component mb) //not actually a 'weak null'
    {
        if (null == mb)
            throw new ArgumentNullException("mb");
        return mb.transform.Real();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3 SafePosition([NotNull] this GameObject go)
    {
        if (null == go)
            throw new ArgumentNullException("go");
        return go.RealTransform()?.position ?? Vector3.zero;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3 SafePosition([CanBeNull] this Component mb)
    {
// ReSharper disable once Unity.PerformanceCriticalCodeNullComparison
        if (null == mb)
            throw new ArgumentNullException("mb");
        return mb.RealTransform()?.position ?? Vector3.zero;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Quaternion SafeRotation([CanBeNull] this GameObject go)
    {
        return go.RealTransform()?.rotation ?? Quaternion.identity;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Quaternion SafeRotation([CanBeNull] this Component mb)
    {
        if (null == mb)
            return Quaternion.identity;
        return mb.RealTransform()?.rotation ?? Quaternion.identity;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Dist2([NotNull]
        this Component a, [NotNull] Component b)
    {
        if (null == a)
            throw new NullReferenceException("Dist2.a");
        if (null == b)
            throw new NullReferenceException("Dist2.b");
        return Dist2(a.gameObject, b.gameObject);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Dist2([NotNull] this GameObject a,
        [NotNull] GameObject b) =>
        (a.RealTransformNotNull().position - b.RealTransformNotNull().position).sqrMagnitude;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Dist2<T>([NotNull] this GameObject a,
        [NotNull] T b) where T : Component =>
        (a.RealTransformNotNull().position - b.RealTransformNotNull().position).sqrMagnitude;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Dist2([NotNull] this Component a, float x, float y)
    {
        if (a == null)
            throw new ArgumentNullException("a");
        var transform = a.transform;
        if (transform == null)
            throw new ArgumentNullException("transform");
        return (transform.position - new Vector3(x, 0, y)).sqrMagnitude;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Dist2([NotNull] this GameObject a, Vector3 p) =>
        (a.RealTransformNotNull().position - p).sqrMagnitude;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Dist2([NotNull] this GameObject a, Vector2 p) =>
        (a.RealTransformNotNull().position - new Vector3(p.x, 0, p.y)).sqrMagnitude;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Dist2([NotNull] this Component a, Vector3 p) =>
        (a.RealTransformNotNull().position - p).sqrMagnitude;


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Dist2([NotNull] this Component a, [NotNull] Tile t) =>
        (a.RealTransformNotNull().position - (Vector3) t).sqrMagnitude;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetEnabled([NotNull] this Behaviour b, in bool enabled) => b.enabled = enabled;


    /// <summary>
    /// Is Null or weak null
    /// </summary>
    /// <param name="b"></param>
    /// <returns></returns>
    [ContractAnnotation("Null => true")]
    public static bool IsNull<T>(this T b) where T : class =>
        b == null || b.Equals(null);

    [ContractAnnotation("Null => false")]
    public static bool IsNotNull<T>(this T b) where T : class =>
        b != null && !b.Equals(null);


    /// <summary>
    /// given a (loaded/filtered) ienumerable of gameobjects,  converts it to an enumerable of only those
    /// within the given range.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="range"></param>
    /// <returns></returns>
    [NotNull]
    [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
    private static Func<GameObject, bool> InRange([NotNull] this GameObject a, int range) =>
        b => b != null && Dist2(a, b) <= range * range;


    /// <summary>
    /// Check if this transform is visible.
    /// </summary>
    /// <param name="transform"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsVisible([CanBeNull] this Transform transform)
    {
// ReSharper disable once Unity.PerformanceCriticalCodeNullComparison
        if (transform == null) return false;
        // 20 should be okay (original value)
        // 400 = sqr value
        return (MouseController.screencenterposition - transform.position).sqrMagnitude < 400;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public static IEnumerable<GameObject> InRangeOf([NotNull] this IEnumerable<GameObject> list,
        [NotNull] MonoBehaviour mb, int range = 15)
    {
        if (mb == null)
            throw new NullReferenceException("mb");
        return list.Where(mb.gameObject.InRange(range));
    }

    [NotNull]
    public static IEnumerable<GameObject> OrderByDistanceTo([NotNull] this IEnumerable<GameObject> list,
        [NotNull] Component c) => list.OrderBy(e => e.Dist2(c));

    [NotNull]
    public static IEnumerable<T> OrderByDistanceTo<T>([NotNull] this IEnumerable<T> list,
        [NotNull] Component c) where T : Component => list.OrderBy(e => e.Dist2(c));


    /// <summary>
    /// GetTile is a performance hit if used often. Use only when not using TileCC->Tile.
    /// </summary>
    /// <param name="o"></param>
    /// <returns></returns>
    [CanBeNull]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile GetTile([NotNull] this GameObject o) => TileManager.Get(o);


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull]
    public static Tile GetTile([NotNull] this Component o) => TileManager.Get(o);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public static Tile GetTileNotNull([NotNull] this Component o) => TileManager.GetNotNull(o);
}
