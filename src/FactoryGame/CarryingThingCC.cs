/*
 * Lets a world object carry one GameObject. Pickup takes the item off its tile and parents it to
 * the carrier. Drop reparents the item, places it on a tile and frees the reservations. The
 * carried item is saved as a string and picked up again after deserialization, and OnDestroy drops
 * it on the carrier's own tile.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class CarryingThingCC<T> : WorldObjectController<T> where T : ComponentInfo
{
    [NotNull]
    private GameObjectManager gameObjectManager;

    [CanBeNull]
    protected GameObject? carrying;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        gameObjectManager = injectionFastPath.gameObjectManager;
    }

    public void Drop([CanBeNull] Tile? t)
    {
        // A null tile only logs an error and leaves the carried item in place.
        if (t == null)
        {
            Debug.LogError("Tile is null");
            return;
        }

        if (carrying != null)
        {
            // With meta, the item goes under the manager's parent for its object type; otherwise
            // it goes to the scene root and an error is logged.
            if (carrying.HasMeta())
            {
                carrying.SetParent(gameObjectManager.GetParentFor(carrying.GetObjectType()), true);
            }
            else
            {
                carrying.SetParent(null, true);
                Debug.LogError($"No Meta for {carrying}");
            }

            if (carrying == null) throw new NullReferenceException(nameof(carrying));
            var carryingTransform = carrying.transform;
            if (carryingTransform == null) throw new ArgumentNullException(nameof(carryingTransform));
            // The tile's x and y map to world x and z, and the height comes from the tile type's
            // ChildHeight.
            carryingTransform.SetPositionAndRotation(new Vector3(t.x, t.type.ChildHeight, t.y),
                Quaternion.identity);
            t.ProcessDrop(carrying);
            carrying.SetActive(true);
            this.Free(carrying);
        }

        // The tile reservation is freed even when nothing is carried.
        this.Free(t);
        carrying = null;
    }

    public void Pickup([NotNull] GameObject go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        // Removes the item from its current tile, if it has one, before it is taken.
        TileManager.Get(go)?.ProcessPickup(go);
        carrying = go;
        if (this == null) throw new NullReferenceException("this");
        // The item is parented with its world position kept, and its local position and rotation
        // are then zeroed so it sits at the carrier's origin.
        go.SetParent(this.gameObject, true);
        if (carrying == null) throw new NullReferenceException(nameof(carrying));
        var carryingTransform = carrying.transform;
        if (carryingTransform == null) throw new ArgumentNullException(nameof(carryingTransform));
        carryingTransform.localPosition =
            new Vector3(0, 0, 0);
        carryingTransform.localRotation = Quaternion.identity;
    }
    
    private void OnDestroy()
    {
        Tile? t = this.GetTile();
        // Drops the item on the carrier's tile only when the item has meta.
        if (carrying != null && t != null && carrying.HasMeta())
        {
            Drop(t);
        }
    }

    [SerializeField]
    private string _carrying;

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();

        SerializationUtil.GameObjectToString(carrying, ref _carrying);
    }

    public override void OnDelayedDeserialize()
    {
        if (!string.IsNullOrEmpty(_carrying))
        {
            SerializationUtil.StringToGameObject(_carrying, ref carrying);
            if (carrying == null) throw new NullReferenceException(nameof(carrying));
            // Pickup re-parents the deserialized item to this carrier.
            Pickup(carrying);
        }
    }
}
