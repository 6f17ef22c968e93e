/*
 * Configures a group spawned at a map spawn point: what spawns, which enemies come with it, its
 * faction, and whether the player starts there. CanSpawnOn decides which tiles accept the group.
 */
using System;
using System.Linq;
using JetBrains.Annotations;

[Serializable]
[Documentation(
    "A group of things spawned together at a spawn point of the map (e.g. the player's start).",
    DocumentationAttribute.EInfoType.MapModifier
)]
public class CustomSpawnInfo : ComponentInfo
{
    [CanBeNull]
    [Documentation("Tile types on which it can spawn. Leave empty for any walkable tile.")]
    public string[] SpawnTiles;

    public bool CanSpawnOn([CanBeNull] TileInfo ti)
    {
        if (ti == null) return false;
        // A non-empty list matches tile names exactly and ignores walkability. A null or empty
        // list accepts any walkable tile.
        if (SpawnTiles != null && SpawnTiles.Length != 0) return SpawnTiles.Contains(ti.name);
        return ti.Walkable;
    }

    [NotNull]
    [Documentation("Things that will be spawned, e.g. 2*Pig,1*RecruitingFlag")]
    public string ToSpawn = "";

    [NotNull]
    [Documentation("Enemies spawned at the same place, e.g. 2*Bandit")]
    public string EnemySpawn = "";

    [Documentation("The player's colonists start here.")]
    public bool MainPlayerSpawn;

    [Documentation("Faction of the things in ToSpawn.")]
    public Faction Faction = Faction.Neutral;
}
