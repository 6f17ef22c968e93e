/*
 * Defines claim buildings and their runtime component, which chooses a color index and keeps the
 * model, meta data and border signals in step with it. After injection, ClaimCC queues a borders
 * signal and GuessColor for a later frame. GuessColor copies the color of the nearest claim in the
 * shared list, unless a color was already set by loading, cloning or an earlier SetColor. Each
 * color change in this file goes through SetColor, which stores the index, fires the color signals
 * and reapplies the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Documentation("Thing that expands territory.", DocumentationAttribute.EInfoType.Building)]
public class ClaimInfo : BuildingInfo
{
    public override Type InstantiationType => typeof(ClaimCC);

    [Documentation("Range of influence.", DocumentationAttribute.EInfoType.Unspecified)]
    public int ClaimRange;
    
    [Documentation("Claims with lower priority override claims with higher priority;", DocumentationAttribute.EInfoType.Unspecified)]
    public int ClaimPriority = 5;
    
    [Documentation("Choose random color.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IsOutpost;
    
    [NotNull] [CheckInjection]
    [Documentation("Type of the border markers.", DocumentationAttribute.EInfoType.Unspecified)]
    public string BorderMarkerPrefab;
}

[System.Serializable]
public class ClaimCC : BuildingCC<ClaimInfo>, IFinalizationCallbackReceiver, ICloneableBuilding
{
    /// <summary>
    /// Index passed to modelInfo.GetPrefabs and copied to the meta prefabNum; 0 is the fallback
    /// when no claim is found or the claim is an outpost.
    /// </summary>
    public int color;
    /// <summary>
    /// Set by every SetColor call; once true, GuessColor returns at once, so a loaded or cloned
    /// color is not replaced by a guess.
    /// </summary>
    public bool guessed;

    [Inject] [NotNull] Signal.ClaimColorChanged claimColorChanged;
    [Inject] [NotNull] Signal.ClaimColorChangedWithSource claimColorChangedWS;
    [Inject] [NotNull] Signal.BordersChanged bordersChanged;
    [Inject] [NotNull] ModelInfo modelInfo;
    [Inject] [NotNull] [ItemNotNull] List<ClaimCC> claims;
    [Inject] [NotNull] VoxelModel voxelModel;
    [InjectOptional] [CanBeNull] TransparencyManager transparencyManager;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        claimColorChanged = injectionFastPath.claimColorChanged;
        claimColorChangedWS = injectionFastPath.claimColorChangedWS;
        bordersChanged = injectionFastPath.bordersChanged;
        modelInfo = injectionFastPath.ModelInfo(this);
        claims = injectionFastPath.claims;
        voxelModel = injectionFastPath.VoxelModel(this);
        transparencyManager = injectionFastPath.transparencyManager;
        
        // Both callbacks run on a later frame; the null check skips a component destroyed in the
        // meantime, which Unity compares equal to null.
        injectionFastPath.nextFrameManager.Register(() =>
        {
            if (this != null)
                bordersChanged.Fire(this);
        });
        injectionFastPath.nextFrameManager.Register(GuessColor);
    }

    public void SetColor(int _color)
    {
        var prevColor = color;
        color   = _color;
        guessed = true;
        // Signals fire only on a real change; a call with the current color, as from
        // OnAfterDeserialize, still refreshes the meta and model below.
        if (color != prevColor)
        {
            claimColorChanged.Fire();
            claimColorChangedWS.Fire(this);
        }
        
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
        if (gameObject.HasMeta())
            gameObject.Meta().prefabNum = color;
        // The last prefab listed for this color index is the one applied to the voxel model.
        var pf = modelInfo.GetPrefabs(color).Last().NN("?");
        voxelModel.Apply(pf);
        if (gameObject.HasComponent<ConstructionJobCC>() && transparencyManager != null)
            transparencyManager.MakeTransparent(gameObject, 0.3f, true);
    }

    public void GuessColor()
    {
        if (this == null)
            return;
        if (!enabled)
            return;
        if (guessed)
            return;
        guessed = true;
        if (!type.IsOutpost)
        {
            // Picks the claim with the smallest Dist2 to this one; an empty list gives null and so
            // color 0.
            var claim = claims.OrderBy(c => c.NN("?").Dist2(this)).FirstOrDefault();
            if (claim != null)
                SetColor(claim.color);
            else
                SetColor(0);
        }
        else
        {
            // Outposts never copy a neighbour and always take color 0.
            SetColor(0);
        }
    }
    
    void OnDestroy()
    {
        bordersChanged.Fire(this);
    }
    
    public void OnFinalize() => bordersChanged.Fire(this);
    
    public override void OnAfterDeserialize() 
    {
        base.OnAfterDeserialize();
        // Replays the stored color: no signal fires because it is unchanged, but guessed becomes
        // true and the model matches the loaded color.
        SetColor(color);
    }
    
    public void CloneBuildingFrom([CanBeNull] GameObject f)
    {
        if (f != null)
        {
            // A null source, or one without ClaimCC, leaves the color and guessed flag as they
            // were.
            var claim = f.GetComponent<ClaimCC>();
            if (claim != null)
                SetColor(claim.color);
        }
    }
}
