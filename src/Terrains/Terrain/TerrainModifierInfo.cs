/*
 * Serializable settings record, derived from ComponentInfo, for a map modifier that scales the six
 * terrain-type frequencies and can force the rainbow, line-wise terrain layout.
 */
using System;
using JetBrains.Annotations;

/// <summary>
/// Adds a terrain modifier (map generator) to the game.
/// </summary>
[DocumentationAttribute(
    "Change the realtive frequency of the different terrain types.",
    DocumentationAttribute.EInfoType.MapModifier)]
[Serializable]
public class TerrainModifierInfo : ComponentInfo
{
    /// <summary>
    /// Starts as an empty array, not null, and the count of six is not checked here.
    /// </summary>
    [NotNull, Documentation(
         "List of 6 numbers for each terrain type. E.g. 1,1,1,1,2,2 for extra mountains.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float[] TerrainFrequencyModifiers = new float[0];

    [Documentation(
        "Force rainbow (line wise terrains)",
        DocumentationAttribute.EInfoType.Unspecified)]
    public bool ForceRainbow;

}
