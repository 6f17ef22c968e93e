/*
 * Holds the one object an actor carries. Pickup takes the object from its tile and sets it at the
 * actor type's carry position, and Drop hands it to a tile. On save, the carried object is stored
 * as a string. It is picked up again in a delayed callback.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class CarryCC : MonoBehaviour, ISerializationCallbackReceiver, ISerializeComponent, IDynamicRepo {
	public GameObject carrying;
	[SerializeField] private string _carrying;

	public void Pickup(GameObject itemToCarry) {
		if (this == null) {
			throw new NullReferenceException("this");
		}
		if (gameObject == null) {
			throw new NullReferenceException("gameObject");
		}
		if (itemToCarry == null) {
			throw new NullReferenceException("itemToCarry");
		}
		// The tile handles the pickup first, if the item is registered on one.
		TileManager.Get(in itemToCarry)?.ProcessPickup(itemToCarry, gameObject, true);
		carrying = itemToCarry;
		Transform transform = carrying.transform;
		if (!transform) {
			throw new ArgumentNullException("carryingTransform");
		}
		ActorInfo actorInfo = ExtMetaGameObject.GetObjectType(base.gameObject).actorInfo;
		if (actorInfo == null) {
			throw new ArgumentNullException("actorInfo");
		}
		// The carry offset comes from the carrier's actor info, not from the item.
		transform.localPosition = actorInfo.CarryPosition;
		transform.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// With nothing carried this does nothing, even if tile is null.
	/// </summary>
	public void Drop([NotNull] Tile tile, Vector3? exactPosition = default) {
		if ((bool)carrying) {
			if (tile == null) {
				throw new NullReferenceException("tile");
			}
			tile.ProcessDrop(in carrying, in exactPosition, true);
			carrying = null;
		}
	}

	public void OnBeforeSerialize() {
		SerializationUtil.GameObjectToString(carrying, ref _carrying);
	}

	public void OnAfterDeserialize() {
		ExtInjection.Inject(this);
		DelayedDeserializationBehaviour.Schedule((System.Action)OnDelayedDeserialize);
	}

	/// <summary>
	/// Restores the carried object by picking it up again, then makes it visible.
	/// </summary>
	private void OnDelayedDeserialize() {
		if (!string.IsNullOrEmpty(_carrying)) {
			GameObject go = null;
			SerializationUtil.StringToGameObject(_carrying, ref go);
			if ((bool)go) {
				Pickup(go);
				VisibilityUpdater.MakeVisible(go);
			}
		}
	}
}
