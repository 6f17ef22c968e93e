/*
 * Serializable configuration for one enemy camp: the tile types it may spawn on, what it spawns,
 * and which enemies a recruiting flag requires to be defeated. CanSpawnOn checks a tile against
 * the optional tile list.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Serializable]
[Documentation(
    "Information on the setup of a single enemy camp.",
    DocumentationAttribute.EInfoType.Scenery
)]
public class EnemyCampInfo : ComponentInfo
{
    [CanBeNull]
    [Documentation("Tile types on which it can spawn.")]
    public string[] SpawnTiles;

    public bool CanSpawnOn([NotNull] TileInfo ti)
    {
        if (ti == null) throw new ArgumentNullException(nameof(ti));
        // A null or empty SpawnTiles list allows every tile type. Otherwise the tile's name must
        // match an entry exactly.
        if (SpawnTiles != null && SpawnTiles.Any())
        {
            if (SpawnTiles == null || !SpawnTiles.Contains(ti.name))
                return false;
        }

        return true;
    }

    [NotNull]
    [Documentation("Things that will be spawned, e.g. 2*Pig,1*RecruitingFlag")]
    public string ToSpawn = "";

    [NotNull]
    [Documentation("If recruiting flag is spawned: What enemies need to be defeated ")]
    public string EnemySpawn = "";
}
