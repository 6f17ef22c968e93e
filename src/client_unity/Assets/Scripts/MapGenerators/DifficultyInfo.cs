/*
 * Holds map settings for enemy camp count and strength, and turns them into concrete numbers from
 * the map size and campaign progress.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
[Documentation(
    "How many enemy camps to spawn on this map.",
    DocumentationAttribute.EInfoType.MapModifier
)
]
public class DifficultyInfo : ComponentInfo
{
    [Documentation("How many camps to spawn per 1000 map tiles.")]
    public float Density = 1.5f;

    [Documentation("Base difficulty. Nearest camp will have around this as a total strength. Furthest camp will have 2x.")]
    public float Difficulty = 50;

    [Documentation("Minimum number of camps to spawn. (-1 to disable)")]
    public int MinSpawns = -1;

    [Documentation("Maximum number of camps to spawn. (-1 to disable)")]
    public int MaxSpawns = -1;
}

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class MapDifficultySettings
{
    [Inject, NotNull] private MapSizeInfo mapSizeInfo;
    [Inject, NotNull] private MapInfo map;
    [Inject, NotNull] private CampaignProgress campaignProgress;

    /// <summary>
    /// Grows fourfold per tier: tier 1 with no progress gives 2 × 4^0 = 2, and tier 2 halfway
    /// through gives 2 × 4^1.5 = 16.
    /// </summary>
    private float RelativeEnemyStrength => Mathf.Pow(4f, campaignProgress.Tier + campaignProgress.ProgressInTier - 1f) * 2f;
    public float difficultyMax => difficultyMin * 1.5f;
    /// <summary>
    /// Base difficulty scaled by campaign strength; 0 when no DifficultyInfo is found.
    /// </summary>
    public float difficultyMin => map.CI<DifficultyInfo>()?.Difficulty * RelativeEnemyStrength ?? 0;
    private float density => map.CI<DifficultyInfo>()?.Density ?? 0;

    public int NumberOfSpawns()
    {
        // Roughly density per 1000 tiles minus one: a map size of 100 at density 1.5 gives ceil(15
        // − 1) = 14.
        var total = Mathf.CeilToInt(mapSizeInfo * mapSizeInfo * density / 1000f - 1);
        if (total < 0) total = 0; //neg. map
        var min = map.CI<DifficultyInfo>()?.MinSpawns ?? -1;
        if (min != -1 && total < min) total = min;
        var max = map.CI<DifficultyInfo>()?.MaxSpawns ?? -1;
        // Maximum is applied after minimum, so it wins when the two conflict.
        if (max != -1 && total > max) total = max;
        Debug.Log($"density = {density}  mapSizeInfo = {(int) mapSizeInfo}  spawns = {total}");
        return total;
    }
}
