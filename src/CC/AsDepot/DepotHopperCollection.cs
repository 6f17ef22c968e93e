/*
 * Tracks the entry and exit hoppers of one depot storage, and takes each registered hopper's tile
 * out of the storage's tiles. For saving, both lists are written as strings. After loading, the
 * hoppers are found again one step later, and each is passed through RegisterHopper, which also
 * takes its tile out of storage again.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// The entry and exit hoppers placed on the tiles of a depot. A tile that holds a hopper is no storage tile.
/// </summary>
[Serializable]
public class DepotHopperCollection : ISerializationCallbackReceiver {
  /// <summary>
  /// Both lists are rebuilt from _entryHoppers and _exitHoppers on load, not saved directly.
  /// </summary>
  [NonSerialized] [NotNull] public readonly List<EntryHopperCC> EntryHoppers = new List<EntryHopperCC>();
  [NonSerialized] [NotNull] public readonly List<ExitHopperCC> ExitHoppers = new List<ExitHopperCC>();

  [NonSerialized] [NotNull] readonly DepotStorage storage;

  [SerializeField] List<string> _entryHoppers, _exitHoppers;

  public DepotHopperCollection([NotNull] DepotStorage storage) {
    this.storage = storage ?? throw new ArgumentNullException(nameof(storage));
  }

  public void RegisterHopper([NotNull] AbstractHopper hopper) {
    // The Contains checks keep registration idempotent, so registering the same hopper again adds
    // no duplicate.
    if(hopper is EntryHopperCC entry && !EntryHoppers.Contains(entry)) EntryHoppers.Add(entry);
    if(hopper is ExitHopperCC exit && !ExitHoppers.Contains(exit)) ExitHoppers.Add(exit);
    // This runs for every hopper, even one that is neither an entry nor an exit hopper.
    storage.allTiles.Remove(hopper.GetTile());
  }

  public void OnBeforeSerialize() {
    EntryHoppers.MonoBehaviourListToString(ref _entryHoppers);
    ExitHoppers.MonoBehaviourListToString(ref _exitHoppers);
  }

  public void OnAfterDeserialize() {
    // Unity's deserialization callback is too early to look up scene objects, so the rebuild is
    // scheduled for later.
    DelayedDeserializationBehaviour.Schedule(OnDelayedDeserialize);
  }

  void OnDelayedDeserialize() {
    var entries = new List<EntryHopperCC>();
    var exits = new List<ExitHopperCC>();
    _entryHoppers.StringToMonoBehaviourList(entries);
    _exitHoppers.StringToMonoBehaviourList(exits);
    // Registering again also removes the hopper tiles from storage.allTiles, which is rebuilt on
    // load.
    foreach(var h in entries) RegisterHopper(h);
    foreach(var h in exits) RegisterHopper(h);
  }
}
