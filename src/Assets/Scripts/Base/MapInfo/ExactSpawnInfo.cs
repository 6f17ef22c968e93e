/*
 * Describes one object, or one rectangular zone, that a map places at a fixed tile. It is a
 * Serializable ComponentInfo, so its public fields are the data the map carries, and each
 * Documentation attribute describes a field for the map modifier docs.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Spawns one object at an exact place (tutorials and fixed maps).", DocumentationAttribute.EInfoType.MapModifier)]
public class ExactSpawnInfo : ComponentInfo
{
    [NotNull]
    [Documentation("Object type to spawn, or a zone type (StockpileZoneCC, FarmZoneCC, GroveZoneCC, PastureZoneCC).")]
    public string ObjectType = "";

    [Documentation("Tile x coordinate.")]
    public int X;

    [Documentation("Tile y coordinate.")]
    public int Y;

    /// <summary>
    /// Width and Height both default to 1, so a zone that leaves them out covers one tile. For
    /// example, X = 4 with Width = 3 spans tiles 4, 5 and 6.
    /// </summary>
    [Documentation("Zones only: width of the zone in tiles (x direction), starting at X.")]
    public int Width = 1;

    [Documentation("Zones only: height of the zone in tiles (y direction), starting at Y.")]
    public int Height = 1;

    [Documentation("Rotation around the vertical axis in degrees.")]
    public float Rotation;

    /// <summary>
    /// If a map leaves the faction out, the spawned object is Neutral.
    /// </summary>
    [Documentation("Faction of the spawned object (Player, Enemy or Neutral).")]
    public Faction Faction = Faction.Neutral;

    [CanBeNull]
    [Documentation("Optional: name under which objectives and scripts find the spawned object (e.g. ObjectID of an objective).")]
    public string ID;

    [Documentation("Do not run the generic spawns (colonists, enemy camps, resources) on this map.")]
    public bool SuppressGenericSpawns;
}
