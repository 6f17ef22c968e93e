/*
 * Runs an inserter building that carries one object at a time from its input tile to its output
 * tile. The per-frame work is handed to InserterProcess.Update, which uses GoodToPickup, PickUp,
 * CanDropOff and UpdateAngle on this class. Start works out both tiles from the type's spots,
 * builds the arm parts one frame later, and keeps the input belt and output track references
 * current through signals. The process is saved as JSON and the output track as a string.
 * OnDelayedDeserialize rebuilds the tiles, then reserves and picks up again any object that was
 * being carried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class InserterCC : BuildingCC<InserterInfo>
{
    /// <summary>
    /// Holds the carried object, the mode and the current arm angle. OnBeforeSerialize also writes
    /// it as JSON into _Process.
    /// </summary>
    [NotNull] public InserterProcess process = new InserterProcess();
    /// <summary>
    /// Not serialized. It is recomputed from type.InputSpot in Start and in OnDelayedDeserialize.
    /// </summary>
    [NotNull] [NonSerialized] public Tile InputTile;

    [NotNull] [NonSerialized] public Tile OutputTile;

    private float startHeight, endHeight;
    /// <summary>
    /// Set from the first TrackCC on the output tile each time the track count changes. It is saved
    /// through _OutputTrack.
    /// </summary>
    private TrackCC OutputTrack;
    public ConveyorBeltCC inputConveyorBelt;
    public GameObject part1Cont, part2Cont;
    [NotNull] private InserterPartFactory partFactory;

    [NotNull] private NextFrameManager nextFrameManager;


    [NotNull] private Signal.TrackCountChanged trackCountChanged;
    [NotNull] private Signal.ConveyorBeltBuilt conveyorBeltBuilt;

    [NotNull] private List<TrainWagonCC> trainWagonCollection;

    [SerializeField] private string _OutputTrack;

    [SerializeField] private string _Process;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        partFactory = injectionFastPath.partFactory;
        trainWagonCollection = injectionFastPath.trainWagonCollection;
        trackCountChanged = injectionFastPath.trackCountChanged;
        conveyorBeltBuilt = injectionFastPath.conveyorBeltBuilt;
        nextFrameManager = injectionFastPath.nextFrameManager;
    }

    /// <summary>
    /// Rotates a local spot by the building's rotation before the lookup. For example, an
    /// OutputSpot of (0,0,1) on a building turned 90° about Y becomes (1,0,0).
    /// </summary>
    [NotNull]
    private Tile ToTile(Vector3 v)
    {
        if (this == null) throw new NullReferenceException("this");
        if (transform == null) throw new ArgumentNullException(nameof(transform));
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
        return TileManager.GetNotNull(gameObject, transform.rotation * v);
    }

    /// <summary>
    /// If an active object is still being carried, it is dropped on the inserter's own tile. It is
    /// skipped if no tile is found.
    /// </summary>
    private void OnDisable()
    {
        if (process.transporting != null && process.transporting.activeSelf)
        {
            var t = TileManager.Get(this);
            if (t == null) return;
            t.ProcessDrop(process.transporting, null, true);
        }
    }

    private void Start()
    {
        InputTile = ToTile(type.InputSpot);
        OutputTile = ToTile(type.OutputSpot);


        // The parts are built on the next frame. The this != null check uses Unity's overloaded
        // equality, so nothing is built if the inserter was destroyed in the meantime.
        nextFrameManager.Register(() =>
        {
            if (this != null) partFactory.CreatePartObjects(this);
        });

        // Must come after InputTile is set, because AssignBelt reads that tile.
        AssignBelt();

        conveyorBeltBuilt.Listen(OnConveyorRepoChanged);
        // Resolves the output track once now, then again on every track-count signal.
        OnTrackRepoChanged();
        trackCountChanged.Listen(OnTrackRepoChanged);
    }

    private void OnConveyorRepoChanged([CanBeNull] ConveyorBeltCC b)
    {
        // Only a belt closer than 5 by ExtGameObject.Dist2 causes the input tile to be scanned
        // again.
        if (b != null && b.gameObject != null && this != null && ExtGameObject.Dist2(b, this) < 5) AssignBelt();
    }

    private void AssignBelt()
    {
        inputConveyorBelt = InputTile.stuffOnTile.FirstComponent<ConveyorBeltCC>();
    }

    private void OnTrackRepoChanged()
    {
        if (this != null)
            OutputTrack = OutputTile.stuffOnTile.FirstComponent<TrackCC>();
    }

    private void Update()
    {
        process.Update(this);
    }

    /// <summary>
    /// Stores the angle and rotates the containers about X: part1 by -angle, part2 by 180 +
    /// 1.5·angle. For example, angle 20 gives -20° and 210°. The containers are null until the part
    /// factory has run.
    /// </summary>
    public void UpdateAngle(float angle)
    {
        process.currentAngle = angle;

        if (part1Cont != null && part2Cont != null)
        {
            var part1ContTransform = part1Cont.transform;
            if (part1ContTransform == null)
                throw new ArgumentNullException(nameof(part1ContTransform));
            part1ContTransform.localRotation = Quaternion.Euler(-angle, 0, 0);
            var part2ContTransform = part2Cont.transform;
            if (part2ContTransform == null)
                throw new ArgumentNullException(nameof(part2ContTransform));
            part2ContTransform.localRotation = Quaternion.Euler(180 + 1.5f * angle, 0, 0);
        }
    }


    /// <summary>
    /// Checked in this order: a belt feeding the output belt with an object on its way in, tile
    /// availability, a track (a wagon there must be able to load), an empty automatic-workshop
    /// input position, and finally tile capacity for otype.
    /// </summary>
    public bool CanDropOff([NotNull] ObjectType otype)
    {
        if (otype == null) throw new ArgumentNullException(nameof(otype));
        var ot = OutputTile;
        if (ot == null) throw new NullReferenceException(nameof(ot));
        if (ot.belt != null)
        {
            var conv = ot.belt.GetComponentNotNull<ConveyorBeltCC>();
            // Refuses when any belt leading into the output belt has an object on its link toward
            // that belt.
            if (conv.ins.Any(i =>
                    i.previousBelt != null && i.previousBelt.outs.Any(o => o.nextBelt == conv && o.objectOnBelt != null)))
                return false;
        }
        if (!ot.Available()) return false;
        if (OutputTrack != null)
            return OutputTrack.WagonOnTrack()?.CanLoad() ?? false;

        // An automatic workshop that lists this output tile as an input position accepts the drop
        // only while the tile holds no items.
        var notNull = ot.stuffOnTile.Select(s => s.GetComponent<AutomaticWorkshopCC>()).NotNull();
        foreach (var automaticWorkshopCc in notNull)
            if (automaticWorkshopCc.InputPositions.Contains((Vector3) OutputTile)
                && ot.itemsOnTile.Any() == false)
            {
                return true;
            }
        
        return OutputTile.CanTakeOneMoreOf(otype, 0);
    }


    /// <summary>
    /// A carried object is detached from its wagon's cargo when its parent has a TrainWagonCC. It
    /// is then removed from the input tile and from the tile it is actually on, and recorded as
    /// transported. These two tiles can be different.
    /// </summary>
    public void PickUp([NotNull] GameObject __toPickUp)
    {
        if (__toPickUp == null) throw new NullReferenceException("_toPickUp");
        VisibilityUpdater.MakeVisible(__toPickUp);
        if (__toPickUp.transform != null && __toPickUp.transform.parent != null)
        {
            var trainWagonCC = __toPickUp.transform.parent.gameObject.GetComponent<TrainWagonCC>();
            if (trainWagonCC != null) trainWagonCC.UnloadCargo();
        }

        InputTile.ProcessPickup(__toPickUp, null, true);
        TileManager.GetNotNull(__toPickUp).ProcessPickup(__toPickUp, null, true);
        process.transporting = __toPickUp;
    }

    [CanBeNull]
    public GameObject GoodToPickup()
    {
        var goodInInput = ItemsWeAreInterestedIn().FirstOrDefault();
        if (goodInInput == null)
        {
            var wagon = trainWagonCollection.FirstOrDefault(x => x != null
                                                                 && TileManager.Get(x) == InputTile
                                                                 && x.train != null &&
                                                                 x.train.locomotive != null
                                                                 && Math.Abs(x.train.locomotive.speed) < 0.001f);
            if (wagon == null) return null;
            goodInInput = wagon.cargo;
        }

        return goodInInput;
    }

    [NotNull]
    protected virtual IEnumerable<GameObject> ItemsWeAreInterestedIn()
    {
        if (InputTile == null) return new GameObject[] { };
        return InputTile.itemsOnTile.AvailableElements();
    }

    /// <summary>
    /// Releases the carried object's reservation and puts it back on its tile, unless that tile
    /// already lists it.
    /// </summary>
    private void OnDestroy()
    {
        if (process != null)
        {
            var nbGameObject = process.transporting;
            if (nbGameObject != null && nbGameObject.HasMeta())
            {
                this.Free(nbGameObject);
                var tile = nbGameObject.GetTile();
                if (tile != null && tile.itemsOnTile.Contains(nbGameObject) == false)
                    tile.ProcessDrop(nbGameObject, null, true);
            }
        }
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        _Process = JsonUtility.ToJson(process);
        SerializationUtil.MonoBehaviourToString(OutputTrack, ref _OutputTrack);
    }

    public override void OnAfterDeserialize()
    {
        // Overwrites the existing process instance in place instead of creating a new one.
        JsonUtility.FromJsonOverwrite(_Process, process);
        base.OnAfterDeserialize();
    }

    /// <summary>
    /// Tiles are resolved again first, because ReserveSafe and PickUp both need InputTile and
    /// OutputTile.
    /// </summary>
    public override void OnDelayedDeserialize()
    {
        InputTile = ToTile(type.InputSpot);
        OutputTile = ToTile(type.OutputSpot);

        if (process.transporting != null)
        {
            this.ReserveSafe(process.transporting);
            PickUp(process.transporting);
        }

        // An inserter that was on its way to drop off reserves the output tile again.
        if (process.mode == InserterProcess.Mode.TransportToDropoff) this.ReserveSafe(OutputTile);
        SerializationUtil.StringToMonoBehaviour<TrackCC>(_OutputTrack, ref OutputTrack);
    }
}
