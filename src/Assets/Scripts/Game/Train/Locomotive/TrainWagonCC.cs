using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// A wagon of a train (the locomotive has one as well). It follows its locomotive along the track and carries one
/// cargo object. While the train stands, the wagon is registered to the tile below it: its cargo lies on that tile
/// (so cranes and inserters can take it) and an item dropped onto that tile is loaded.
/// </summary>
[Serializable]
public class TrainWagonCC : WorldObjectController<TrainWagonInfo>
{
	private static readonly Vector3 cargoPosition = new Vector3(0, 4f / 12, 0);

	[NonSerialized] [CanBeNull] public Train train;
	[NonSerialized] [CanBeNull] public GameObject cargo;
	[NonSerialized] [CanBeNull] public AnimationCC animationcc;

	[NonSerialized] [CanBeNull] private Tile registeredTile;

	[SerializeField] private string _cargo;
	[SerializeField] private bool _registered;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		animationcc = GetComponent<AnimationCC>();
	}

	public void InitTrain([NotNull] Train _train)
	{
		train = _train ?? throw new ArgumentNullException(nameof(_train));
	}

	/// <summary>
	/// The sub tile the wagon is on (the high one on bridges).
	/// </summary>
	[NotNull]
	public SubTile SubTile => GetSubTileForHeight(this.GetTileNotNull());

	[Pure]
	public bool CanLoad()
	{
		return type.Cargo && cargo == null && this.Available();
	}

	public void LoadCargo([NotNull] GameObject go)
	{
		if (go == null) throw new ArgumentNullException(nameof(go));
		cargo = go;
		AttachCargo();
		if (registeredTile != null && !registeredTile.itemsOnTile.Contains(go))
			registeredTile.Register(go);
	}

	public void UnloadCargo()
	{
		if (cargo != null)
			cargo.SetParent(null, true);
		cargo = null;
	}

	public void RegisterToCurrentTile()
	{
		UnregisterFromCurrentTile();
		registeredTile = this.GetTile();
		if (registeredTile == null)
			return;
		registeredTile.OnDrop += LoadDroppedItem;
		if (cargo != null && !registeredTile.itemsOnTile.Contains(cargo))
			registeredTile.Register(cargo);
	}

	public void UnregisterFromCurrentTile()
	{
		if (registeredTile == null)
			return;
		registeredTile.OnDrop -= LoadDroppedItem;
		if (cargo != null)
			registeredTile.Unregister(cargo);
		registeredTile = null;
	}

	private void LoadDroppedItem([CanBeNull] GameObject go)
	{
		if (go != null && go.HasMeta() && go.GetObjectType().IsItem && CanLoad())
			LoadCargo(go);
	}

	private void AttachCargo()
	{
		if (cargo == null || cargo.transform == null)
			return;
		cargo.SetParent(gameObject, true);
		cargo.transform.localPosition = cargoPosition;
		cargo.transform.localRotation = Quaternion.identity;
	}

	private void OnDestroy()
	{
		UnregisterFromCurrentTile();
	}

	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();
		SerializationUtil.GameObjectToString(cargo, ref _cargo);
		_registered = registeredTile != null;
	}

	public override void OnDelayedDeserialize()
	{
		base.OnDelayedDeserialize();
		if (!string.IsNullOrEmpty(_cargo))
		{
			SerializationUtil.StringToGameObject(_cargo, ref cargo);
			// the loaded cargo lies on the tile it was saved on; the wagon registers it again if it stood
			TileManager.Get(cargo)?.Unregister(cargo);
			AttachCargo();
		}

		if (_registered)
			RegisterToCurrentTile();
	}
}
