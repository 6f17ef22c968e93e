/*
 * Groups spawned objects under per-type child containers of one injected scene object, and empties
 * those containers when a world-clear signal fires. Init runs on injection, subscribes
 * ClearChildren to the signal and, when a map size is available, centers the object at half the
 * map size on x and z. GetParentFor lazily builds the containers that ClearChildren later
 * destroys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class GameObjectManager : MonoBehaviour
{
    [Inject, NotNull] private Signal.ClearWorldRequest clearWorld;
    [Inject, NotNull] private ObjectDestroyer objectDestroyer;
    [CanBeNull, InjectOptional] private MapSizeInfo mapSize;

    [NotNull] private Dictionary<string, GameObject> typeList = new Dictionary<string, GameObject>();


    [Inject]
    private void Init()
    {
        if (this == null) throw new NullReferenceException(nameof(GameObjectManager));
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));

        clearWorld.Listen(ClearChildren);

        if (transform == null) throw new NullReferenceException(nameof(transform));
        if (mapSize != null)
            transform.position = new Vector3(mapSize / 2f, 0, mapSize / 2f);
    }


    private void ClearChildren()
    {
        if (this == null) throw new NullReferenceException(nameof(GameObjectManager));

        foreach (Transform child in transform)
        {
            if (child == null) throw new NullReferenceException(nameof(child));
            // Each child is destroyed in its own try block, so a failing child is logged as a
            // warning and the remaining children are still attempted.
            try
            {
                objectDestroyer.Destroy(child.gameObject, true);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Error deleting {child}: " + e);
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public GameObject GetParentFor([NotNull] ObjectType type)
    {
        if (type == null)
            throw new ArgumentNullException(nameof(type));

        if (typeList == null) throw new NullReferenceException(nameof(typeList));
        // A cached container that Unity has since destroyed compares equal to null, so it is
        // rebuilt rather than returned.
        if (!typeList.ContainsKey(type.name) || typeList[type.name] == null)
        {
            var goc = new GameObject();
            if (this == null) throw new NullReferenceException(nameof(GameObjectManager));
            if (goc == null) throw new NullReferenceException(nameof(goc));
            if (transform == null) throw new NullReferenceException(nameof(transform));
            if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
            // Parented under this object, so ClearChildren removes it together with everything
            // placed inside it.
            goc.SetParent(gameObject, true);
            goc.name = type.name;
            typeList.AddReplace(type.name, goc);
        }

        var parentFor = typeList[type.name];
        if (parentFor == null) throw new ArgumentNullException(nameof(parentFor));
        return parentFor;
    }
}
