using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// A conveyor belt: carries items from tile to tile. Items come in from the previous belts through the
/// <see cref="ins"/>, stop in the middle of the belt and go on to the next belts through the <see cref="outs"/>.
/// An item that cannot go on lies on the belt's tile, where inserters and settlers can take it.
/// </summary>
[Serializable]
public class ConveyorBeltCC : BuildingCC<ConveyorBeltInfo>
{
    [NotNull] [ItemNotNull] [NonSerialized]
    public List<ConveyorPartIn> ins = new List<ConveyorPartIn>();

    [NotNull] [ItemNotNull] [NonSerialized]
    public List<ConveyorPartOut> outs = new List<ConveyorPartOut>();

    [NotNull] [NonSerialized]
    public Tile tile;

    /// <summary>
    /// An item is on its way onto this belt or waits in its middle.
    /// </summary>
    [NonSerialized]
    public bool reserved;

    /// <summary>
    /// Inserters waiting for the next item of this belt: while there are any, items stop in the middle of the belt.
    /// </summary>
    [NotNull] [ItemNotNull] [NonSerialized]
    public List<InserterCC> reservingInserters = new List<InserterCC>();

    [NotNull] [NonSerialized]
    public ConveyorBeltDistVisualization distVisualization;

    [NotNull] [ItemNotNull] private List<ConveyorBeltCC> belts;
    [NotNull] private Signal.ConveyorBeltBuilt beltBuilt;
    [NotNull] private NextFrameManager nextFrameManager;

    [SerializeField] private List<SerializedPart> _parts = new List<SerializedPart>();

    [Serializable]
    private class SerializedPart
    {
        public bool partIn;
        public string belt;
        public string objectOnBelt;
        public float transportProgress;
    }

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        belts = injectionFastPath.belts;
        beltBuilt = injectionFastPath.conveyorBeltBuilt;
        nextFrameManager = injectionFastPath.nextFrameManager;
        distVisualization = injectionFastPath.distVisualization;
    }

    public override void Init(ConveyorBeltInfo __type, ObjectType __objectType)
    {
        base.Init(__type, __objectType);
        tile = TileManager.GetNotNull(this);

        // A belt joins the belts around it as soon as it is placed, also while it is still being built: a belt that
        // is laid across it right after sees where its items go (and becomes a distributor there).
        UpdateConnections();
        foreach (var b in belts.Where(b => b != null && b != this && ExtGameObject.Dist2(b, this) < 5f).ToList())
            b.UpdateConnections(this);
    }

    private void Start()
    {
        UpdateConnections();
        beltBuilt.Listen(OnBeltBuilt);
        beltBuilt.Fire(this);
    }

    private void OnDestroy()
    {
        beltBuilt.Unlisten(OnBeltBuilt);
        foreach (var part in Parts().ToList())
            DropObject(part);
        if (type.Distributor)
            distVisualization.Hide(this);
        beltBuilt.Fire(this);
    }

    private void OnBeltBuilt([CanBeNull] ConveyorBeltCC b)
    {
        if (b != null && b.gameObject != null && this != null && ExtGameObject.Dist2(b, this) < 5f)
            nextFrameManager.Register(UpdateConnections);
    }

    private void Update()
    {
        reservingInserters.RemoveAll(i => i == null);
        ReleaseTakenObjects();

        foreach (var part in ins.ToList())
            part.DoTransport(this);
        foreach (var part in outs.ToList())
            part.DoTransport(this);

        UpdateTileRegistration();

        if (type.CanRegisterToTile)
            TryLoadItemFromTile();

        UpdateTileReservation();
    }

    #region Inserters

    public void ReserveNextPickup([NotNull] InserterCC inserter)
    {
        if (!reservingInserters.Contains(inserter))
            reservingInserters.Add(inserter);
    }

    public void UnreserveNextPickup()
    {
        reservingInserters.Clear();
    }

    /// <summary>
    /// An item waits on the belt, lying on its tile, ready to be taken.
    /// </summary>
    [Pure]
    public bool CanProvide()
    {
        return Parts().Any(p => p.objectOnBelt != null && p.objectRegisteredToTile && p.objectOnBelt.Available());
    }

    #endregion

    /// <summary>
    /// Puts an item lying on the belt's tile onto the belt, if it can go on to a next belt.
    /// </summary>
    public void TryLoadItemFromTile()
    {
        if (reservingInserters.Any())
            return;

        var item = tile.itemsOnTile.AvailableElements().FirstOrDefault(i => !IsOnBelt(i));
        if (item == null)
            return;

        var partout = outs.FirstOrDefault(o =>
            o.objectOnBelt == null && o.nextBelt != null && !o.nextBelt.reserved && o.CanMove(this));
        if (partout == null || partout.nextBelt == null)
            return;

        tile.ProcessPickup(item, null, true);
        this.Reserve(item);
        this.ReserveSafe(tile);
        partout.Load(this, item);
        partout.objectRegisteredToTile = false;
        // A freshly loaded item is on the move: belts behind may follow it right away.
        partout.movedLastFrame = true;
        partout.nextBelt.reserved = true;
    }

    [NotNull]
    [ItemNotNull]
    private IEnumerable<AbstractConveyorPart> Parts()
    {
        return ins.Cast<AbstractConveyorPart>().Concat(outs);
    }

    [Pure]
    private bool IsOnBelt([NotNull] GameObject item)
    {
        return Parts().Any(p => p.objectOnBelt == item);
    }

    /// <summary>
    /// Lets go of items that lay on the tile and were taken by someone else meanwhile.
    /// </summary>
    private void ReleaseTakenObjects()
    {
        foreach (var part in Parts())
        {
            if (part.objectOnBelt is null)
            {
                part.objectRegisteredToTile = false;
                continue;
            }

            var go = part.objectOnBelt;
            var taken = go == null
                        || part.objectRegisteredToTile
                        && (!tile.itemsOnTile.Contains(go) || !go.Available() && !(go.ReservedBy() is ConveyorBeltCC));
            if (!taken)
                continue;

            part.objectOnBelt = null;
            part.objectRegisteredToTile = false;
            if (part is ConveyorPartIn)
                reserved = false;
            else if (part is ConveyorPartOut partOut && partOut.nextBelt != null)
                partOut.nextBelt.reserved = false;
        }
    }

    /// <summary>
    /// An item that stopped lies on the belt's tile and is free to be taken; once it moves on, the belt holds it again.
    /// </summary>
    private void UpdateTileRegistration()
    {
        foreach (var part in Parts())
        {
            var go = part.objectOnBelt;
            if (go == null)
                continue;

            if (part.movedLastFrame)
            {
                if (part.objectRegisteredToTile)
                {
                    tile.Unregister(in go);
                    part.objectRegisteredToTile = false;
                }

                this.ReserveSafe(go);
            }
            else if (type.CanRegisterToTile && !part.objectRegisteredToTile)
            {
                tile.Register(in go);
                part.objectRegisteredToTile = true;
                this.Free(go);
            }
            else if (!part.objectRegisteredToTile)
            {
                this.ReserveSafe(go);
            }
        }
    }

    private void UpdateTileReservation()
    {
        if (Parts().Any(p => p.objectOnBelt != null))
            this.ReserveSafe(tile);
        else if (tile.ReservedBy() == (object) this)
            this.Free(tile);
    }

    #region Connections

    private void UpdateConnections() => UpdateConnections(null);

    /// <param name="placed">A belt being placed, not yet among the belts.</param>
    private void UpdateConnections([CanBeNull] ConveyorBeltCC placed)
    {
        if (this == null)
            return;

        var candidates = placed != null && !belts.Contains(placed) ? belts.Append(placed) : belts;
        var previousBelts = candidates.Where(b => b != null && b != this && HandsOnTo(b, this)).ToList();
        var nextBelts = candidates.Where(b => b != null && b != this && HandsOnTo(this, b)).ToList();

        foreach (var partIn in ins.Where(i => !previousBelts.Contains(i.previousBelt)).ToList())
        {
            DropObject(partIn);
            ins.Remove(partIn);
        }

        foreach (var partOut in outs.Where(o => !nextBelts.Contains(o.nextBelt)).ToList())
        {
            DropObject(partOut);
            outs.Remove(partOut);
        }

        foreach (var b in previousBelts.Where(b => ins.All(i => i.previousBelt != b)))
            ins.Add(new ConveyorPartIn(b));
        foreach (var b in nextBelts.Where(b => outs.All(o => o.nextBelt != b)))
            outs.Add(new ConveyorPartOut(b));

        if (type.Distributor)
            distVisualization.Show(this);
    }

    /// <summary>
    /// Whether belt a hands its items on to its neighbour b: a belt hands on to the belt it points at (unless
    /// that one points back), a distributor to every neighbour that does not point at it; both at the same height.
    /// </summary>
    [Pure]
    private static bool HandsOnTo([NotNull] ConveyorBeltCC a, [NotNull] ConveyorBeltCC b)
    {
        if (Math.Abs(b.tile.x - a.tile.x) + Math.Abs(b.tile.y - a.tile.y) != 1)
            return false;
        if (Math.Abs(a.type.HeightOut - b.type.HeightIn) > 0.1f)
            return false;
        if (a.type.Distributor)
            return !b.type.Distributor && !PointsAt(b, a);
        return PointsAt(a, b) && !PointsAt(b, a);
    }

    [Pure]
    private static bool PointsAt([NotNull] ConveyorBeltCC a, [NotNull] ConveyorBeltCC b)
    {
        if (a.type.Distributor)
            return false;
        var forward = a.SafeRotation() * Vector3.forward;
        return a.tile.x + Mathf.RoundToInt(forward.x) == b.tile.x && a.tile.y + Mathf.RoundToInt(forward.z) == b.tile.y;
    }

    /// <summary>
    /// The belt lets go of the item of a part that goes away: it stays on the belt's tile.
    /// </summary>
    private void DropObject([NotNull] AbstractConveyorPart part)
    {
        var go = part.objectOnBelt;
        var registered = part.objectRegisteredToTile;
        part.objectOnBelt = null;
        part.objectRegisteredToTile = false;
        if (go == null)
            return;

        if (part is ConveyorPartIn)
            reserved = false;
        else if (part is ConveyorPartOut partOut && partOut.nextBelt != null)
            partOut.nextBelt.reserved = false;

        if (!go.HasMeta())
            return;
        this.Free(go, tile);
        if (!registered)
            tile.ProcessDrop(go, null, false);
    }

    #endregion

    #region Serialization

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        _parts = new List<SerializedPart>();
        foreach (var partIn in ins.Where(p => p.objectOnBelt != null && p.previousBelt != null))
            _parts.Add(Serialize(partIn, true, partIn.previousBelt));
        foreach (var partOut in outs.Where(p => p.objectOnBelt != null && p.nextBelt != null))
            _parts.Add(Serialize(partOut, false, partOut.nextBelt));
    }

    [NotNull]
    private static SerializedPart Serialize([NotNull] AbstractConveyorPart part, bool partIn, [NotNull] ConveyorBeltCC belt)
    {
        var p = new SerializedPart { partIn = partIn, transportProgress = part.transportProgress };
        SerializationUtil.MonoBehaviourToString(belt, ref p.belt);
        SerializationUtil.GameObjectToString(part.objectOnBelt, ref p.objectOnBelt);
        return p;
    }

    public override void OnDelayedDeserialize()
    {
        base.OnDelayedDeserialize();
        tile = TileManager.GetNotNull(this);
        UpdateConnections();

        foreach (var p in _parts)
        {
            GameObject go = null;
            ConveyorBeltCC belt = null;
            SerializationUtil.StringToGameObject(p.objectOnBelt, ref go);
            SerializationUtil.StringToMonoBehaviour(p.belt, ref belt);
            if (go == null || belt == null)
                continue;

            if (p.partIn)
            {
                var partIn = ins.FirstOrDefault(i => i.previousBelt == belt && i.objectOnBelt == null);
                if (partIn == null)
                    continue;
                partIn.Load(belt, this, go);
                partIn.transportProgress = p.transportProgress;
                reserved = true;
            }
            else
            {
                var partOut = outs.FirstOrDefault(o => o.nextBelt == belt && o.objectOnBelt == null);
                if (partOut == null)
                    continue;
                TileManager.Get(in go)?.ProcessPickup(go, null, true);
                this.Reserve(go);
                this.ReserveSafe(tile);
                partOut.Load(this, go);
                partOut.transportProgress = p.transportProgress;
                belt.reserved = true;
            }
        }

        _parts.Clear();
    }

    #endregion
}
