/*
 * Chooses and applies a power line's model from which of its four neighbours also hold power
 * lines. Start subscribes UpdateModel to the power-line-built signal, registers it with the
 * next-frame manager and fires the signal, so every existing line reshapes when a new one appears.
 * OnDisable fires the signal again, so neighbours reshape when a line goes away. UpdateModel takes
 * the variant and rotation from the look processor, applies the last prefab for that variant and
 * turns the transform about Y. OnFinalize runs the same update.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class PowerLineCC : BuildingCC<PowerLineInfo>,
                           IFinalizationCallbackReceiver
{
    [NotNull]
    [Inject] ModelInfo modelInfo = null!;

    [NotNull]
    [Inject] VoxelModel voxelModel = null!;

    [NotNull]
    [Inject] Signal.PowerLineBuilt powerLineBuilt = null!;

    [NotNull]
    [Inject] FourWayLookProcessorPowerLine lookProcessor = null!;

    [NotNull]
    [Inject] NextFrameManager nextFrameManager = null!;


    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);

        modelInfo = injectionFastPath.ModelInfo(this);
        voxelModel = injectionFastPath.VoxelModel(this);
        powerLineBuilt = injectionFastPath.powerLineBuilt;
        lookProcessor = injectionFastPath.lookProcessorPowerLine;
        nextFrameManager = injectionFastPath.nextFrameManager;
    }


    private void OnDisable()
    {
        // The null-conditional covers a disable that happens before injection has run.
        powerLineBuilt?.Fire();
    }

    private void Start()
    {
        powerLineBuilt.Listen(UpdateModel);
        nextFrameManager.Register(UpdateModel);

        powerLineBuilt.Fire();
    }


    private void UpdateModel()
    {
        // The listener added in Start is not removed here, so this can run after the object is
        // destroyed; Unity's null check catches that case.
        if (this == null || gameObject == null) return;

        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer == null) throw new ArgumentNullException(nameof(meshRenderer));
        meshRenderer.enabled = true;

        var look = lookProcessor.GetLook(this);
        // Last() throws if the model info has no prefabs for this variant.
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
