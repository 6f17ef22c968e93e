/*
 * A road building that shapes its model from neighbouring roads and announces changes in the road
 * count. Start and OnDisable each fire the road-count signal. UpdateModel stores the look computed
 * by the road look processor, applies the last prefab of that variant and rotates the transform
 * about Y. OnFinalize calls UpdateModel.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class RoadCC : BuildingCC<RoadInfo>,
                      IFinalizationCallbackReceiver
{
    [NotNull]
    ModelInfo modelInfo = null!;

    [NotNull]
    VoxelModel voxelModel = null!;

    [NotNull]
    FourWayLookProcessorRoad lookProcessor = null!;

    [NotNull]
    Signal.RoadCountChanged roadCountChanged = null!;


    /// <summary>
    /// The last computed variant and rotation, left at its default (0, 0) until UpdateModel first
    /// runs.
    /// </summary>
    public FourWayLookProcessor<RoadCC>.Look look;


    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);

        modelInfo = injectionFastPath.ModelInfo(this);
        voxelModel = injectionFastPath.VoxelModel(this);
        lookProcessor = injectionFastPath.lookProcessorRoad;
        roadCountChanged = injectionFastPath.roadCountChanged;
    }


    private void Start()
    {
        roadCountChanged.Fire();
    }

    private void OnDisable()
    {
        roadCountChanged.Fire();
    }


    public void UpdateModel()
    {
        // Unity's null check makes calls on a destroyed road do nothing.
        if (this == null || gameObject == null) return;

        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer == null) throw new ArgumentNullException(nameof(meshRenderer));
        meshRenderer.enabled = true;

        look = lookProcessor.GetLook(this);
        VoxTemplate pf = modelInfo.GetPrefabs(look.var)
                                  .Last();
        if (pf == null) throw new ArgumentNullException(nameof(pf));

        if (transform == null) throw new NullReferenceException(nameof(transform));
        transform.localRotation = Quaternion.Euler(0f, look.rot, 0f);

        voxelModel.Apply(pf);
    }

    public void OnFinalize()
    {
        UpdateModel();
    }
}
