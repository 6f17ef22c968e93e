/*
 * Serializable settings record, derived from ComponentInfo, describing one terrain type: seed,
 * spawn density, floor types and their frequencies by height, world-map position, ambience track,
 * UI arrow colours and a tier. Each field carries a documentation string, and the class holds no
 * logic.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[DocumentationAttribute("Adds a terrain type to the game.", DocumentationAttribute.EInfoType.Terrain)]
[Serializable]
public class TerrainInfo : ComponentInfo
{
    /// <summary>
    /// Null means the map has no fixed seed.
    /// </summary>
    [Documentation("Fixed seed of the map. Leave empty for random seed.", DocumentationAttribute.EInfoType.Unspecified)]
    public int? Seed;

    // For documentation of member variables:
    [Documentation(
        "What percentage of the tiles will spawn things?",
        DocumentationAttribute.EInfoType.Unspecified)]
    public float SpawnDensity;

    /// <summary>
    /// Starts as an empty array, not null. The documentation expects six names ordered by height,
    /// but nothing here checks the count.
    /// </summary>
    [NotNull, Documentation(
         "List of 6 different floor type names by height, e.g. Floor_Ocean,Floor_Water,Floor_Sand,Floor_Grass,Floor_Earth,Floor_Earth.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public string[] FloorByHeight = new string[0];

    /// <summary>
    /// The documentation pairs these with the six FloorByHeight entries; the values are relative,
    /// so they need not sum to 1.
    /// </summary>
    [NotNull, Documentation(
         "Relative frequency of the 6 floog types, e.g. 0.6,0.1,0.15,0.4,0.1,0",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float[] TerrainFrequencies = new float[0];

    /// <summary>
    /// Two values are expected, one per axis, as in 0.5,0.5.
    /// </summary>
    [NotNull, Documentation(
         "Position of this terrain type on the world map, e.g. 0.5,0.5",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float[] PositionInWorld = new float[0];

    [Documentation(
        "Audio track to be played at the center of the map.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public string ambiencetrackcenter;

    /// <summary>
    /// Color(r, g, b) sets alpha to 1, so this default is opaque pure green.
    /// </summary>
    [Documentation(
        "Color of UI arrow: Set Task.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public Color ColorSettlerActiveTask = new Color(0, 1, 0);
    [Documentation(
        "Color of UI arrow: Stockpile Connection (in).",
        DocumentationAttribute.EInfoType.Unspecified)]
    public Color ColorStockpileConnectionIn = new Color(0.81f, 0.85f, 0);
    [Documentation(
        "Color of UI arrow: Stockpile Connection (in).",
        DocumentationAttribute.EInfoType.Unspecified)]
    public Color ColorStockpileConnectionOut = new Color(0.85f, 0.53f, 0);
    [Documentation(
        "Color of UI arrow: Logistics Connection.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public Color ColorLogisticsConnection = new Color(0.2f, 0.65f, 0.85f);

    /// <summary>
    /// Defaults to 0 unless the serialized data sets it.
    /// </summary>
    [Documentation(
        "Indication of the difficulty of this terrain.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public int Tier;

}
