/*
 * Keeps a conveyor belt's voxel model and its moving-belt effect object matched to how the belt is
 * connected. Injection supplies the collaborators, and Start creates the effect object and queues
 * a first refresh on the next-frame manager. Start also listens for newly built belts and queues
 * another refresh when one is built close by. Each refresh reads the look variant, swaps the model
 * prefab, places the effect and, while a construction job component is attached, sets partial
 * transparency. OnFinalize runs the refresh once more without that transparency step and then
 * calls MakeTransparent with 1.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[NotAffectedByConstructionJob]
public class ConveyorBeltModelUpdaterCC : BuildingCC<ConveyorBeltModelUpdaterInfo>, IFinalizationCallbackReceiver
{
    [NotNull]
    TwoWayLookProcessorCB lookProcessor;
    [NotNull]
    ModelInfo modelInfo;
    [NotNull]
    VoxelModel voxelModel;
    [NotNull]
    TransparencyManager transparencyManager;
    [NotNull]
    Signal.ConveyorBeltBuilt beltBuilt;
    [NotNull]
    NextFrameManager nextFrameManager;
    public GameObject conveyorEffect;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        lookProcessor = injectionFastPath.lookProcessorCB;
        modelInfo = injectionFastPath.ModelInfo(this);
        voxelModel = injectionFastPath.VoxelModel(this);
        if(injectionFastPath.transparencyManager == null)
            throw new NullReferenceException(nameof(injectionFastPath.transparencyManager));
        transparencyManager = injectionFastPath.transparencyManager;
        beltBuilt = injectionFastPath.conveyorBeltBuilt;
        nextFrameManager = injectionFastPath.nextFrameManager;
    }

    public void Start()
    {
        // Loads the effect prefab from the resource path held in type.Effect and clones it.
        conveyorEffect = Instantiate(Resources.Load<GameObject>(type.Effect));
        if(conveyorEffect == null)
            throw new NullReferenceException(nameof(conveyorEffect));
        // Parents the effect to this building, and resetting its local rotation makes it face the
        // same way as the belt.
        conveyorEffect.SetParent(this.gameObject, true);
        if (conveyorEffect.transform != null)
            conveyorEffect.transform.localRotation = Quaternion.identity;

        // Runs for every belt built. Only belts whose Dist2 to this one is below 5 queue a
        // refresh. The this != null test uses Unity's destroyed-object equality, so a listener
        // whose updater was destroyed does nothing.
        beltBuilt.Listen(b =>
        {
            if (b != null && b.gameObject != null && this != null && ExtGameObject.Dist2(b, this) < 5f)
                nextFrameManager.Register(UpdateModel);
        });
        nextFrameManager.Register(UpdateModel);
    }


    /// <summary>
    /// Passes false so the 0.3 construction transparency is skipped before MakeTransparent is
    /// called with 1.
    /// </summary>
    public void OnFinalize()
    {
        UpdateModel(false);
        transparencyManager.MakeTransparent(gameObject, 1f);
    }

    /// <summary>
    /// Parameterless overload so the refresh can be registered with the next-frame manager as a
    /// plain callback.
    /// </summary>
    private void UpdateModel()
    {
        UpdateModel(true);
    }

    private void UpdateModel(bool canBeTransparent)
    {
        // The this == null and transform == null tests catch a component Unity has already
        // destroyed, because a queued refresh can run after destruction.
        if (this == null
            || transform == null
            || lookProcessor == null
            || modelInfo == null
            || voxelModel == null)
            return;

        var look = lookProcessor.GetLook(this);
        // The prefab is swapped only for types with more than one model, using the last prefab for
        // the current variant.
        if (modelInfo.ModelCount > 1)
            voxelModel.Apply(modelInfo.GetPrefabs(look.var).Last().NN());
        // Any height above 0.5 becomes 0.67, so 1.0 turns into 0.67 while 0.4 stays 0.4. The
        // effect is then placed at this height.
        if (type.Height > 0.5)
            type.Height = 0.67f;

        // True means there is no effect object, and then the transparency step is skipped.
        if (SetupConveyorEffect(look))
            return;

        if (canBeTransparent && this != null && gameObject != null && transparencyManager != null &&
                 gameObject.HasComponent<ConstructionJobCC>())
            transparencyManager.MakeTransparent(gameObject, 0.3f);
    }

    /// <summary>
    /// Variant 0 hides the effect. Variants 1 and 2 scale it to 0.75 along local z and shift it by
    /// −0.125 or +0.125. Variant 3 uses full scale and is centred. Every visible case sits at
    /// type.Height. Any other variant leaves the effect unchanged, and the method returns false.
    /// </summary>
    bool SetupConveyorEffect(TwoWayLookProcessor<ConveyorBeltCC>.Look look)
    {
        if (conveyorEffect == null || conveyorEffect.transform == null)
            return true;

        switch (look.var)
        {
            case 0:
                conveyorEffect.SetActive(false);
                break;
            case 1:
                conveyorEffect.transform.localScale = new Vector3(1, 1, .75f);
                conveyorEffect.transform.localPosition = new Vector3(0, type.Height, -.25f / 2);
                conveyorEffect.SetActive(true);
                break;
            case 2:
                conveyorEffect.transform.localScale = new Vector3(1, 1, .75f);
                conveyorEffect.transform.localPosition = new Vector3(0, type.Height, .25f / 2);
                conveyorEffect.SetActive(true);
                break;
            case 3:
                conveyorEffect.transform.localScale = Vector3.one;
                conveyorEffect.transform.localPosition = Vector3.up * type.Height;
                conveyorEffect.SetActive(true);
                break;
        }

        return false;
    }
}
