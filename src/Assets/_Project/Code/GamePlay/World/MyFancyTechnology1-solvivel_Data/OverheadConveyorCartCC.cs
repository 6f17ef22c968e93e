using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// The cart of an overhead conveyor network: takes the items lying on a station that is linked to other stations
/// and brings them along the rails to a linked station that can take them. A load it is carrying when the game is
/// saved stays where the cart is.
/// </summary>
[Serializable]
public class OverheadConveyorCartCC : WorldObjectController<OverheadConveyorCartInfo>
{
    // Tiles per second.
    private const float Speed = 1f;

    public int id;

    [CanBeNull] [NonSerialized]
    public OverheadConveyorCartJob job;

    [NotNull] [ItemNotNull] private List<OverheadConveyorCC> nodes;
    [CanBeNull] private OverheadConveyorNetworkManager networkManager;
    [NotNull] private EverySecondManager everySecondManager;

    // The rails still to pass on the way to the job's current destination.
    [CanBeNull] [ItemNotNull] private List<OverheadConveyorCC> path;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        nodes = injectionFastPath.overheadConveyorNodes;
        networkManager = injectionFastPath.overheadConveyorNetworkManager;
        everySecondManager = injectionFastPath.everySecondManager;
    }

    private void Start()
    {
        everySecondManager.Register(FindJob, gameObject, nameof(OverheadConveyorCartCC));
    }

    /// <summary>
    /// The rail the cart is at.
    /// </summary>
    [CanBeNull]
    public OverheadConveyorCC CurrentNode()
    {
        var t = TileManager.Get(this);
        return nodes.FirstOrDefault(n => n != null && n.tile == t);
    }

    private void FindJob()
    {
        if (this == null || job != null || networkManager == null) return;

        var node = CurrentNode();
        if (node == null) return;

        var network = networkManager.GetNetwork(node);
        foreach (var station in network.Where(s => s.type.Station && s.linkedStations.Any()))
        {
            var item = station.tile.itemsOnTile.AvailableElements().FirstOrDefault();
            if (item == null) continue;

            var target = station.linkedStations.FirstOrDefault(t =>
                t != null && t != station && network.Contains(t) && t.tile.CanTakeOneMoreOf(item.GetObjectType()));
            if (target == null) continue;

            job = new OverheadConveyorCartJob(item, station, target);
            this.Reserve(item);
            path = null;
            return;
        }
    }

    private void Update()
    {
        if (job == null) return;

        if (job.item == null)
        {
            job = null;
            path = null;
            return;
        }

        var destination = job.state == OverheadConveyorCartJob.State.GOTO_PICKUP ? job.source : job.target;
        var arrived = MoveTowards(destination);

        if (job != null && job.state == OverheadConveyorCartJob.State.GOTO_DROPOFF)
            job.item.transform.NN().position = transform.position;

        if (!arrived || job == null) return;

        if (job.state == OverheadConveyorCartJob.State.GOTO_PICKUP)
            PickUp();
        else
            DropOff();
    }

    /// <summary>
    /// Runs one frame along the rails towards the destination; true once the cart is there.
    /// </summary>
    private bool MoveTowards([NotNull] OverheadConveyorCC destination)
    {
        if (path == null || path.Any(n => n == null))
        {
            var from = CurrentNode();
            path = from != null && destination != null ? networkManager?.GetPath(from, destination) : null;
            if (path == null)
            {
                GiveUpJob();
                return false;
            }
        }

        if (path.Any())
        {
            var next = path[0].transform.NN().position;
            transform.position = Vector3.MoveTowards(transform.position, next, Speed * Time.deltaTime);
            if ((transform.position - next).sqrMagnitude < 0.0001f)
                path.RemoveAt(0);
        }

        return !path.Any();
    }

    private void PickUp()
    {
        var item = job.NN().item;
        if (!job.source.tile.itemsOnTile.Contains(item))
        {
            GiveUpJob();
            return;
        }

        job.source.tile.ProcessPickup(item, null, true);
        job.state = OverheadConveyorCartJob.State.GOTO_DROPOFF;
        path = null;
    }

    private void DropOff()
    {
        var item = job.NN().item;
        this.Free(item);
        job.target.tile.ProcessDrop(item, null, true);
        job = null;
        path = null;
    }

    /// <summary>
    /// The destination cannot be reached any more: a carried item is set down where the cart is.
    /// </summary>
    private void GiveUpJob()
    {
        var item = job.NN().item;
        this.Free(item);
        if (job.state == OverheadConveyorCartJob.State.GOTO_DROPOFF)
            TileManager.GetNotNull(this).ProcessDrop(item, null, true);
        job = null;
        path = null;
    }
}
