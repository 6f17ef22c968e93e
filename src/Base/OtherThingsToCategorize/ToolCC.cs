/*
 * Represents a tool or weapon whose quality level sets its effect, crit chance, success chance and
 * displayed model frame. Quality changes go through the property so that the voxel model frame is
 * updated. Init resets quality to 0, and OnDelayedDeserialize refreshes the model from the saved
 * quality. Equip takes the item off its tile, tilts it and makes it the actor's equipped, reserved
 * tool. It then sets the owner, disables the collider and fires the tool-changed signal.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[System.Serializable]
[Documentation("A tool or weapon.", DocumentationAttribute.EInfoType.Items)]
public class ToolInfo : ComponentInfo {
    public override System.Type InstantiationType => typeof(ToolCC);

    [NotNull]
    [Documentation("Type of the tool (one of Combat, Crafting, Agriculture, Mining).",
        DocumentationAttribute.EInfoType.Unspecified)]
    public string TaskType = "";

    [Documentation("How good is the tool. Increase to base skill.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public float BaseEffect;
}

[System.Serializable]
public sealed class ToolCC : WorldObjectController<ToolInfo> {
    public static int MAXQUALITY = 2;
    /// <summary>
    /// Indexed by Quality, so only qualities 0 to 4 have a multiplier. Each entry is about 1.35
    /// times the one before it.
    /// </summary>
    [NotNull] private static readonly float[] _EffectMultiplier = new[] { 1, 1.35f, 1.8225f, 2.46037531f, 3.32150674f };
    [CanBeNull] public string TitleName() => objectType.localizedName;
    [CanBeNull] public Texture2D Icon() => objectType.GetIcon();
    public ActorCC owner;
    [SerializeField] private int quality;
    [NotNull] private Localization localization;
    [NotNull] private Signal.ToolChanged equippedToolChanged;
    [NotNull] private VoxelModel voxelModel;

    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        localization = injectionFastPath.localization;
        equippedToolChanged = injectionFastPath.equippedToolChanged;
        voxelModel = injectionFastPath.VoxelModel(this);
    }

    /// <summary>
    /// Example: BaseEffect 10 at quality 2 gives round(10 × 1.8225) = 18.
    /// </summary>
    public int Effect => Mathf.RoundToInt(type.BaseEffect * EffectMultiplier());

    public int Quality {
        get => quality;
        set {
            // Setting the property also updates the model; writing the field directly would leave
            // the shown frame stale.
            quality = value;
            UpdateModel();
        }
    }

    private void UpdateModel() {
        if (voxelModel != null) {
            // The frame wraps by the frame count, so quality 3 on a two-frame model shows frame 1.
            int frame = quality % objectType.modelInfo.AnimationFrames;
            voxelModel.SetAnimationFrame(frame, objectType.modelInfo);
        } else {
            UnityEngine.Debug.LogError("voxelModel null");
        }
    }

    [NotNull]
    public string TitleQuality() => localization.Get("Quality.Level" + Quality);

    /// <summary>
    /// At quality 2, the crit chance is 0.2 and the success chance from SuccessChance is 0.8.
    /// </summary>
    public float CritChance() => 0.1f * Quality;

    private float EffectMultiplier() => _EffectMultiplier[Quality];

    public float SuccessChance() => (0.6f + 0.1f * Quality);

    public Color ColorQuality() => UIRepo.ColorQuality[Quality];

    public override void Init(ToolInfo _type, ObjectType _objectType) {
        base.Init(_type, _objectType);
        Quality = 0;
    }

    private void EquipToSlot([NotNull] ActorCC actor) {
        if (this == null) {
            throw new NullReferenceException("this");
        }

        if (actor == null) {
            throw new NullReferenceException("actor");
        }

        // Any tool already equipped is unequipped first, before this tool takes the slot.
        actor.workSystem.skillEvaluator.TryUnequip();
        actor.workSystem.skillEvaluator.equippedToolOrWeapon = this;
        actor.Reserve(gameObject);
        AnimationCC ca = actor.GetComponent<AnimationCC>();
        if (ca != null) {
            ca.ProcessToolEquipped();
        }
    }

    public void Equip([NotNull] ActorCC actor) {
        if (this == null || transform == null) {
            return;
        }

        if (gameObject == null) {
            throw new NullReferenceException("gameObject");
        }

        Tile tile = TileManager.GetNotNull(gameObject);
        // A missing item is only logged; the pickup still goes ahead.
        if (!tile.itemsOnTile.Contains(gameObject)) {
            UnityEngine.Debug.LogError("Item " + gameObject + " not on tile " + tile);
        }

        tile.ProcessPickup(gameObject, actor.gameObject, true);
        transform.localRotation = Quaternion.Euler(0, 0, 45);
        EquipToSlot(actor);
        owner = actor;
        var coll = GetComponent<BoxCollider>();
        if (coll != null) {
            // owner was just set to the actor, so the collider is turned off while the tool is
            // held.
            coll.enabled = owner == null;
        }

        equippedToolChanged.Fire();
    }

    public override void OnDelayedDeserialize() {
        base.OnDelayedDeserialize();
        UpdateModel();
    }
}
