using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// A depot: stores items on its storage tiles, takes them from its entry hoppers and hands them to its exit hoppers
/// with its crane, and takes part in the logistics system as a container.
/// Every target of the logistics system gets at most its share of the storage tiles, so that goods waiting for one
/// target can never block the goods for another one.
/// </summary>
[Serializable]
public class DepotStorageCC : PickerCC<DepotInfo>, IDepot, IGoodContainer {
  [NonSerialized] [NotNull] public List<ILogisticsClient> logisticsTargets = new List<ILogisticsClient>();
  [NonSerialized] [NotNull] public ObjectTypeFilter typeFilter;

  public bool UseTypeFilterToRequest = true;
  public int priority = 2;

  [Inject] [NotNull] LogisticsSystemStatusUtil statusUtil;
  [Inject] [NotNull] LogisticsJobManager logisticsJobManager;

  [SerializeField] string _typefilter;
  [SerializeField] List<string> _logisticsTargets;

  /// <summary>
  /// Number of logistics targets that the goods stored here are sent to.
  /// </summary>
  public int Recipients => logisticsTargets.Count(t => t != null);

  /// <summary>
  /// Number of storage tiles that may hold goods for one logistics target.
  /// </summary>
  public int TileLimitPerLogisticsTarget => Mathf.CeilToInt(storage.allTiles.Count / (float) Mathf.Max(1, Recipients));

  public override void InjectFrom(InjectionFastPath injectionFastPath) {
    base.InjectFrom(injectionFastPath);
    statusUtil = injectionFastPath.statusUtil;
    logisticsJobManager = injectionFastPath.logisticsJobManager;
    typeFilter = new ObjectTypeFilter();
    typeFilter.InjectFrom(injectionFastPath);
  }

  public virtual Type BaseType() => typeof(DepotStorageCC);

  [CanBeNull]
  protected override Depot.AbstractCraneJob CreateJob() {
    return GenerateExitJob() ?? GenerateEntryJob();
  }

  public override void OnLateInitStorage(DepotStorage depotStorage) {
    base.OnLateInitStorage(depotStorage);
    // Hoppers registered before the storage knew its tiles.
    foreach(var h in hoppers.EntryHoppers.Where(h => h != null)) depotStorage.allTiles.Remove(h.GetTile());
    foreach(var h in hoppers.ExitHoppers.Where(h => h != null)) depotStorage.allTiles.Remove(h.GetTile());
  }

  // Hides PickerCC's OnDestroy (only the most derived one is called), so it removes the crane as that one does,
  // and cancels the logistics jobs that pass through this depot.
  private void OnDestroy() {
    if(crane != null) crane.Destroy();
    logisticsJobManager.ProcessDestruction(this);
  }

  public override (bool, string) Warning() => statusUtil.Warning(this, false);

  #region Names

  public string GetName() {
    if(this == null || gameObject == null || !gameObject.HasMeta()) return "?";
    return gameObject.Meta().givenname;
  }

  public void UpdateName(string newName) {
    if(this != null && gameObject != null && gameObject.HasMeta()) gameObject.Meta().givenname = newName;
  }

  public string GetGameObjectName() => this != null && gameObject != null ? gameObject.name : null;

  public Transform GetTransform() => this != null ? transform : null;

  #endregion

  #region Type filter and priority

  public ObjectTypeFilter GetTypeFilter() => typeFilter;

  public string GetTypeFilterText(ObjectType otype, int quality) {
    if(otype is null) throw new ArgumentNullException(nameof(otype));
    var amount = storage.StoredItems().Count(i => i.HasMeta() && i.GetObjectType() == otype && (otype.toolInfo == null || i.GetObjectQuality() == quality));
    return amount != 0 ? amount.ToString() : " ";
  }

  public bool CanRequestFromLogisticsSystem() => true;

  public bool RequestingFromLogisticsSystem() => UseTypeFilterToRequest;

  public void ToggleRequestingFromLogisticsSystem() => UseTypeFilterToRequest = !UseTypeFilterToRequest;

  public int GetPriority() => priority;

  public void SetPriority(int val) => priority = val;

  #endregion

  #region Container

  public IEnumerable<Tile> GetTiles() => storage.allTiles;

  public IEnumerable<Tile> GetFreeTiles(ObjectType otype, int quality = 0, bool ignoreFilter = false) {
    if(!enabled) return Array.Empty<Tile>();
    return otype == null
      ? storage.allTiles.AvailableElements().Where(t => !t.itemsOnTile.Any())
      : ignoreFilter || typeFilter.AcceptsType(otype, quality) ? storage.AvailableTiles(otype, quality).AvailableElements() : Array.Empty<Tile>();
  }

  public bool CanTakeMoreOf(ObjectType output, int quality = 0, bool logisticsSystem = false) {
    if(output is null) throw new ArgumentNullException(nameof(output));
    return GetFreeTiles(output, quality).Any();
  }

  public float FillState() => !storage.allTiles.Any() ? 1 : storage.allTiles.Average(t => t.itemsOnTile.Any() ? 1f : 0f);

  #endregion

  #region Logistics

  public List<ILogisticsClient> GetLogisticsTargets() => logisticsTargets;

  public virtual IEnumerable<GameObject> ProvidedItems() => storage.StoredItems();

  public virtual Tile AvailableTileForLogisticsSystem(GameObject go, ILogisticsClient target = null) {
    if(go == null || !go.HasMeta()) {
      Debug.LogError($"No meta for {go}");
      return null;
    }
    if(!enabled) return null;

    var (otype, quality) = go.GetTypeAndQuality();
    // Several carriers may bring goods to the same tile at once: the incoming goods count against its stack
    // (reservationCount), so a tile fills up before the next one is used.
    var candidates = storage.AvailableTiles(otype, quality).ToList();

    // A tile already holding goods for the same target.
    var tile = candidates.FirstOrDefault(t => t.logisticsTarget != null && t.logisticsTarget == target);
    if(tile != null) return tile;

    // A free tile, as long as the target has not used up its share.
    if(target != null && storage.allTiles.Count(t => t.logisticsTarget == target) >= TileLimitPerLogisticsTarget) return null;
    return candidates.FirstOrDefault(t => t.logisticsTarget == null);
  }

  public bool WantsToHaveAnything() => typeFilter.acceptedtypes.Count > 0;

  // Also what its exit hoppers hand on: the crane passes those goods from the storage to them.
  public virtual bool WantsToHave(ObjectType _type, int quality, bool logisticsSystem) =>
    enabled && (typeFilter.AcceptsType(_type, quality)
                || hoppers.ExitHoppers.Any(h => h != null && h.typeFilter.AcceptsType(_type, quality)));

  public IEnumerable<(ObjectType type, int quality)> RequestedTypes() => typeFilter.acceptedtypes;

  #endregion

  #region Serialization

  public override void OnBeforeSerialize() {
    base.OnBeforeSerialize();
    _typefilter = JsonUtility.ToJson(typeFilter);
    SerializationUtil.ComponentListToString(logisticsTargets, ref _logisticsTargets);
  }

  public override void OnDelayedDeserialize() {
    base.OnDelayedDeserialize();
    JsonUtility.FromJsonOverwrite(_typefilter, typeFilter);
    if(_logisticsTargets != null) {
      var targets = new List<ILogisticsClient>();
      SerializationUtil.StringToComponentList(_logisticsTargets, ref targets);
      logisticsTargets.AddRange(targets);
    }
  }

  #endregion
}
