/*
 * Shared, abstract data of buildings whose crane moves goods: which objects make up the crane, how
 * long its moves last, where the storage tiles lie relative to the building, and whether the crane
 * is spawned and arranges goods. Subclasses such as DepotInfo add their part and pick the
 * component type.
 */
using System;
using JetBrains.Annotations;

/// <summary>
/// A building that moves goods between its storage tiles and its hoppers with a crane (depots, harbours, automated farms).
/// </summary>
[Serializable]
[Documentation("A building with storage tiles and a crane that picks up and drops goods.", DocumentationAttribute.EInfoType.Building)]
public abstract class PickerInfo : BuildingInfo
{
    /// <summary>
    /// These three prefab names may stay null.
    /// </summary>
    [CanBeNull]
    [Documentation("Object type of the moving crane bridge.")]
    public string CranePrefab;

    [CanBeNull]
    [Documentation("Object type of the crane's frame.")]
    public string FramePrefab;

    [CanBeNull]
    [Documentation("Object type of the crane's hook.")]
    public string HookPrefab;

    /// <summary>
    /// Going by the two descriptions, a move over 4 tiles with the defaults lasts 1 + 4 × 0.25 = 2
    /// seconds.
    /// </summary>
    [Documentation("Base time in seconds the crane needs for one move.")]
    public float CraneTransportDurationBase = 1f;

    [Documentation("Additional time in seconds the crane needs per tile of distance.")]
    public float CraneTransportDurationPerDistance = 0.25f;

    /// <summary>
    /// The example "-1,-1;0,-1;1,-1" names three tiles, all at y offset -1 and at x offsets -1, 0
    /// and 1.
    /// </summary>
    [CanBeNull]
    [Documentation("Storage tiles relative to the building: x,y pairs separated by ; (e.g. -1,-1;0,-1;1,-1).")]
    public string StorageTiles;

    [Documentation("Spawn a crane when the building is finished.")]
    public bool SpawnCrane = true;

    [Documentation("Arrange goods on the storage tiles when picking them up.")]
    public bool ArrangeOnPickup;
}
