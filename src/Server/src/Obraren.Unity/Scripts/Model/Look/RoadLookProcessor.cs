/*
 * Decides where walls and hedges count as connected and rebuilds their model from that. The
 * processor marks a neighbouring tile occupied when the base check does, or when a larger building
 * lines up with it. ConnectedDecorationCC asks the processor for a look, picks the prefab variant
 * and rotation, and reports road count changes on start and disable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class FourWayLookProcessorConnectedDecoration : FourWayLookProcessor<ConnectedDecorationCC>
{
    [Inject] [NotNull] [ItemNotNull] List<ConnectedDecorationCC> roads;
    
    public override bool IsTileOccupied(Component source, int dx, int dy)
    {
        // The base check wins first; the scan below only adds extra occupied cases.
        if (base.IsTileOccupied(source, dx, dy))
            return true;
        
        var tile = TileManager.Get(source, dx, dy);
        if (tile != null)
            foreach (var o in tile.stuffOnTile)
            {
                if (o.GetComponent<IBuilding>() != null)
                {
                    var objectType = o.GetObjectType();
                    
                    // Only buildings whose Size is not 1 are tested by position.
                    if (objectType.baseInfo.Size != 1)
                    {
                        var vector3 = o.SafePosition();
                        // Either rounded axis matching is enough: a building at (10.4, 0, 7.6)
                        // rounds to x 10, z 8, so tile (10, 3) counts as occupied.
                        if (Mathf.RoundToInt(vector3.x) == tile.x ||
                            Mathf.RoundToInt(vector3.z) == tile.y)
                            return true;
                    }
                }
            }

        return false;
    }

    public override IEnumerable<ConnectedDecorationCC> GetCollection() => roads;
}

[Serializable]
public class ConnectedDecorationCC : BuildingCC<ConnectedDecorationInfo>, IFinalizationCallbackReceiver
{
    [NotNull] ModelInfo modelInfo;
    [NotNull] VoxelModel voxelModel;
    [NotNull] FourWayLookProcessorConnectedDecoration lookProcessor;
    [NotNull] Signal.RoadCountChanged roadCountChanged;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        modelInfo = injectionFastPath.ModelInfo(this);
        voxelModel = injectionFastPath.VoxelModel(this);
        lookProcessor = injectionFastPath.lookProcessorConnectedDecoration;
        roadCountChanged = injectionFastPath.roadCountChanged;
    }

    void Start()
    {
        roadCountChanged.Fire();
    }

    void OnDisable()
    {
        roadCountChanged.Fire();
    }

    public FourWayLookProcessor<ConnectedDecorationCC>.Look look;
    
    public void UpdateModel()
    {
        // A destroyed component compares equal to null, so an update on it is silently skipped.
        if (this == null || gameObject == null) return;
        
        var meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer == null)
            throw new ArgumentNullException(nameof(meshRenderer));
        meshRenderer.enabled = true;

        // look.var selects the prefab list and look.rot is the Y rotation in degrees; the last
        // prefab of that list is applied.
        look = lookProcessor.GetLook(this);
        var pf       = modelInfo.GetPrefabs(look.var).Last();
        if (pf == null) throw new ArgumentNullException(nameof(pf));

        if (transform == null) throw new NullReferenceException(nameof(transform));
        transform.localRotation = Quaternion.Euler(0, look.rot, 0);
        voxelModel.Apply(pf);
    }
    
    /// <summary>
    /// Finishing the build recomputes the look from the current neighbours.
    /// </summary>
    public void OnFinalize() => UpdateModel(); 
}
