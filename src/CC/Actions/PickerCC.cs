/*
 * Runs a building's crane, which moves goods between hopper tiles and storage tiles, one job at a
 * time. InjectFrom creates the storage, and Init2 then defers the storage tile setup to the next
 * frame, builds the hopper collection around that storage and polls GenerateNewJob every quarter
 * second. OnFinalize spawns the crane and hands it any restored job. Update moves the crane each
 * frame and finishes the job on arrival, and subclasses choose jobs through CreateJob. Save data
 * keeps the hoppers, the job as JSON with its type name, and the good being carried.
 */
using System;
using System.Collections.Generic;
using Depot;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using System.Linq;

[Serializable]
public abstract class PickerCC<T> : BuildingCC<T>, IFinalizationCallbackReceiver where T : PickerInfo {
  /// <summary>
  /// Stays null until OnFinalize spawns it, and stays null for good when type.SpawnCrane is false,
  /// which stops both job generation and Update's crane handling.
  /// </summary>
  [NonSerialized] [CanBeNull] public DepotCrane crane;
  /// <summary>
  /// Holds at most one job: GenerateNewJob only creates one while this is null, and Update clears
  /// it once IsFinished reports true.
  /// </summary>
  [NonSerialized] [CanBeNull] public AbstractCraneJob currentJob;
  [NonSerializedAttribute] [NotNull] public DepotHopperCollection hoppers;
  [NonSerialized] [NotNull] public DepotStorage storage;

  [NotNull] DiContainer diContainer;
  /// <summary>
  /// JSON and serialized text written by OnBeforeSerialize and read back in OnAfterDeserialize and
  /// OnDelayedDeserialize.
  /// </summary>
  [SerializeField] string _currentJob, _currentJobType, _currentgood, _hoppers;

  public override void InjectFrom(InjectionFastPath injectionFastPath) {
    base.InjectFrom(injectionFastPath);
    diContainer = injectionFastPath.diContainer;
    // Must exist before Init2, which passes it to the hopper collection and to the deferred init
    // callback.
    storage = new DepotStorage();
    Init2(injectionFastPath.everyQuarterSecond, injectionFastPath.nextFrameManager);
  }

  protected abstract AbstractCraneJob CreateJob();

  private void OnDestroy() {
    if (crane != null) crane.Destroy();
  }

  public virtual void OnLateInitStorage([NotNull] DepotStorage depotStorage) { }

  public void Init2([NotNull] Signal.EveryQuarterSecond everyQuarterSecond, [NotNull] NextFrameManager nextFrameManager) {
    nextFrameManager.Register(() => {
      // Unity's overloaded null check skips storage setup for a controller destroyed before the
      // next frame.
      if(this != null) {
        if(gameObject == null) throw new NullReferenceException("gameObject");
        storage.Init(gameObject, type.StorageTiles);
        OnLateInitStorage(storage);
      }
    });
    // The storage instance is passed as an extra constructor argument, so the hoppers and the
    // picker share one storage.
    hoppers = diContainer.InstantiateParams<DepotHopperCollection>(storage);
    everyQuarterSecond.Listen(GenerateNewJob);
  }

  public void RegisterHopper([NotNull] AbstractHopper hopper) {
    if(hopper == null) throw new ArgumentNullException(nameof(hopper));
    hoppers.RegisterHopper(hopper);
  }

  public virtual void OnFinalize() {
    if(this == null) throw new NullReferenceException("this");
    // Creates the crane only once, so a crane that already exists is kept when finalize runs
    // again.
    if(crane == null && type.SpawnCrane) crane = diContainer.InstantiateParams<DepotCrane>(gameObject, type);
    if(crane != null && currentJob != null) {
      // a job restored from a save goes on with the new crane, which first has to move to where the job is
      currentJob.crane = crane;
      crane.MoveToTarget(currentJob.GetTarget(), 90);
    }
    if(crane != null) crane.arrange = type.ArrangeOnPickup;
    // Shows every MeshRenderer in the object's hierarchy before marking it built.
    foreach(var r in GetComponentsInChildren<MeshRenderer>().NN()) r.enabled = true;
    built = true;
  }

  protected bool built;

  void GenerateNewJob() {
    // Does nothing while a job runs or no crane exists; if CreateJob returns null, the next
    // quarter-second tick tries again.
    if(this != null && crane.IsNotNull() && currentJob == null) {
      currentJob = CreateJob();
      if(currentJob != null && crane.IsNotNull()) crane.MoveToTarget(currentJob.GetTarget(), 90);
    }
  }

  protected void Update() {
    if(crane != null) {
      crane.Move();
      if(currentJob != null) {
        crane.hook.heightBias = currentJob.GetHeightBias();
        // The job stays current after OnFinish until IsFinished returns true, so it is checked
        // again on later frames.
        if(crane.arrivedAtTarget) {
          currentJob.crane = crane;
          currentJob.OnFinish();
          if(currentJob.IsFinished()) currentJob = null;
        }
      }
    }
  }

  [CanBeNull]
  protected virtual DepotCraneTransportJob GenerateExitJob(float startbias = 0, float endbias = 0) {
    if(crane == null) return null;

    foreach(var goinstorage in storage.StoredItems().AvailableElements()) {
      var h = hoppers.ExitHoppers.FirstOrDefault(h1 => h1 != null &&
                                                      h1.GetTileNotNull().itemsOnTile.Count() == 0 &&
                                                      h1.typeFilter.AcceptsItem(goinstorage)
      );
      if(h != null) {
        var inTile = h.GetTileNotNull();
        if(inTile.Available())
          return new DepotCraneTransportJob(crane, goinstorage, inTile, startbias: startbias, endbias: endbias);
      }
    }
    return null;
  }

  [CanBeNull]
  protected virtual DepotCraneTransportJob GenerateEntryJob() {
    if(crane == null) return null;
    // Items on entry hoppers are tried highest first, by world y, and the first item with a free
    // storage tile for its object type gets the job.
    foreach(var entrygo in ItemsWaitingForEntry()
              .Where(i => i != null && i.transform != null)
              .OrderByDescending(i => i.transform.position.y)
    ) {
      var storageTile = storage.AvailableTiles(entrygo.GetObjectType()).FirstOrDefault();
      // Items that are not Available are passed to ReservedResources._Free before the tile check.
      if(!entrygo.Available()) ReservedResources._Free(entrygo);
        
      if(crane == null) return null;
      if(storageTile != null) return new DepotCraneTransportJob(crane, entrygo, storageTile);
    }
    return null;
  }

  [NotNull]
  public virtual IEnumerable<GameObject> ItemsWaitingForEntry() {
    if(hoppers   == null) throw new NullReferenceException("hoppers");
    if(hoppers.EntryHoppers == null) throw new NullReferenceException("hoppers.EntryHoppers");
    // Flattens the items lying on the tiles of all non-null entry hoppers, and throws if the
    // collection or its entry list is missing.
    return hoppers.EntryHoppers
                  .Where(e => e != null)
                  .SelectMany(h => h.GetTileNotNull().itemsOnTile);
  }

  public override void OnBeforeSerialize() {
    base.OnBeforeSerialize();
    _hoppers = JsonUtility.ToJson(hoppers);
    if(currentJob != null) {
      _currentJob     = JsonUtility.ToJson(currentJob);
      // Only the short type name is stored, so OnAfterDeserialize looks up the concrete job class
      // by that name.
      _currentJobType = currentJob.GetType().Name;
    } if(crane?.goodBeingTransported != null) {
      _currentgood = crane.goodBeingTransported.Serialize();
    }
  }

  public override void OnAfterDeserialize() {
    base.OnAfterDeserialize();
    // Injection runs before the saved hopper JSON is written over the hoppers field.
    this.Inject();
    JsonUtility.FromJsonOverwrite(_hoppers, hoppers);
    if(!string.IsNullOrEmpty(_currentJob)) {
      // Searches the assembly of the concrete picker type; SingleOrDefault throws if two types
      // share the name.
      var t = GetType().Assembly.GetTypes().SingleOrDefault(t1 => t1.Name == _currentJobType);
      if(t != null) currentJob = JsonUtility.FromJson(_currentJob, t) as AbstractCraneJob;
      else Debug.LogError("Job type " + _currentJobType + " not found.");
      if(currentJob != null) {
        if(crane != null) currentJob.crane = crane;
        // A cancelled job is dropped, so GenerateNewJob creates a fresh one.
        if(currentJob.craneState == AbstractCraneJob.CraneState.CANCELLED) currentJob = null;
      }
    }
  }

  public override void OnDelayedDeserialize() {
    base.OnDelayedDeserialize();
    // The good is restored only if a crane exists by the delayed phase.
    if(!string.IsNullOrEmpty(_currentgood) && crane != null)
      crane.goodBeingTransported = _currentgood.Deserialize();
  }
}
