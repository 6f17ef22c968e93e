/*
 * Keeps each overhead rail's list of neighbouring rails, and its model, in step with the rails
 * around it. A rail fires OverheadConveyorBuilt when it starts and when it is destroyed. Every
 * live rail then rebuilds its connections and model on the next frame through NextFrameManager. A
 * rail finds its cart through the network manager. Linked stations are saved as strings and
 * resolved again after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// A piece of overhead conveyor rail. Rails on neighbouring tiles join into a network on which one cart runs;
/// a station hands the items lying on its tile to the stations it is linked with.
/// </summary>
[Serializable]
public class OverheadConveyorCC : BuildingCC<OverheadConveyorInfo>, IFinalizationCallbackReceiver
{
    /// <summary>
    /// The stations this station sends its items to.
    /// </summary>
    [NotNull] [ItemNotNull] [NonSerialized]
    public List<OverheadConveyorCC> linkedStations = new List<OverheadConveyorCC>();

    /// <summary>
    /// The rails on the neighbouring tiles.
    /// </summary>
    [NotNull] [ItemNotNull] [NonSerialized]
    public List<OverheadConveyorCC> connectedNodes = new List<OverheadConveyorCC>();

    /// <summary>
    /// Not serialized, so it is set in Init and fetched again in OnDelayedDeserialize.
    /// </summary>
    [NotNull] [NonSerialized]
    public Tile tile;

    /// <summary>
    /// The shared list of all rails, supplied by the injection fast path and scanned by
    /// UpdateConnections.
    /// </summary>
    [NotNull] [ItemNotNull] private List<OverheadConveyorCC> nodes;
    [NotNull] [ItemNotNull] private List<OverheadConveyorCartCC> carts;
    [CanBeNull] private OverheadConveyorNetworkManager networkManager;
    [NotNull] private Signal.OverheadConveyorBuilt overheadConveyorBuilt;
    [NotNull] private NextFrameManager nextFrameManager;
    [NotNull] private FourWayLookProcessorOC lookProcessor;
    [NotNull] private ModelInfo modelInfo;
    [NotNull] private VoxelModel voxelModel;

    [SerializeField] private List<string> _linkedStations = new List<string>();

    /// <summary>
    /// The cart running on this rail's network.
    /// </summary>
    [CanBeNull]
    public OverheadConveyorCartCC Cart
    {
        get
        {
            // With no network manager there is no cart. Otherwise the result is the first live
            // cart whose current node lies in this rail's network, or null.
            if (networkManager == null) return null;
            var network = networkManager.GetNetwork(this);
            return carts.FirstOrDefault(c => c != null && network.Contains(c.CurrentNode()));
        }
    }

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        nodes = injectionFastPath.overheadConveyorNodes;
        carts = injectionFastPath.overheadConveyorCarts;
        networkManager = injectionFastPath.overheadConveyorNetworkManager;
        overheadConveyorBuilt = injectionFastPath.overheadConveyorBuilt;
        nextFrameManager = injectionFastPath.nextFrameManager;
        lookProcessor = injectionFastPath.overheadConveyorLookProcessor;
        modelInfo = injectionFastPath.ModelInfo(this);
        voxelModel = injectionFastPath.VoxelModel(this);
    }

    public override void Init(OverheadConveyorInfo __type, ObjectType __objectType)
    {
        base.Init(__type, __objectType);
        tile = TileManager.GetNotNull(this);
    }

    private void Start()
    {
        UpdateConnections();
        overheadConveyorBuilt.Listen(OnOverheadConveyorBuilt);
        // The rail fires only after it starts listening, so it also reacts to its own signal and
        // rebuilds again on the next frame.
        overheadConveyorBuilt.Fire();
    }

    private void OnDestroy()
    {
        overheadConveyorBuilt.Unlisten(OnOverheadConveyorBuilt);
        // The rail stops listening first; the remaining rails then rebuild their connections and
        // models without it.
        overheadConveyorBuilt.Fire();
    }

    public void OnFinalize() => UpdateModel();

    private void OnOverheadConveyorBuilt()
    {
        // Unity's null check skips a rail that is already destroyed but whose handler still ran.
        if (this != null)
            nextFrameManager.Register(UpdateConnections);
    }

    private void UpdateConnections()
    {
        if (this == null) return;

        connectedNodes.Clear();
        // Neighbours are rails at Manhattan distance 1. For example, tile (3,4) joins (3,5) but
        // not the diagonal (4,5); the rail never joins itself.
        connectedNodes.AddRange(nodes.Where(n =>
            n != null && n != this && Math.Abs(n.tile.x - tile.x) + Math.Abs(n.tile.y - tile.y) == 1));
        UpdateModel();
    }

    private void UpdateModel()
    {
        // With one model or none there is no variant to choose, so the current model stays.
        if (this == null || transform == null || modelInfo.ModelCount <= 1) return;

        var look = lookProcessor.GetLook(this);
        // The look gives a variant and a Y rotation; the last prefab of that variant is applied.
        voxelModel.Apply(modelInfo.GetPrefabs(look.var).Last().NN());
        transform.localRotation = Quaternion.Euler(0, look.rot, 0);
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        linkedStations.MonoBehaviourListToString(ref _linkedStations);
    }

    public override void OnDelayedDeserialize()
    {
        base.OnDelayedDeserialize();
        tile = TileManager.GetNotNull(this);
        // Resolves the strings written in OnBeforeSerialize back into linkedStations.
        _linkedStations.StringToMonoBehaviourList(linkedStations);
    }
}
