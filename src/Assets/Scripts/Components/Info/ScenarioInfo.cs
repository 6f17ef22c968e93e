/*
 * A serializable component holding a scenario's settings for the UI and map setup: icon, sort
 * number, map seed, modifier names, tutorial flag and description.
 */
using System;
using JetBrains.Annotations;

[Serializable, Documentation("A fixed scenario consisting of multiple modifiers.", DocumentationAttribute.EInfoType.Scenario)]
public class ScenarioInfo : ComponentInfo
{
    [CanBeNull, Documentation("Icon to show in UI.", DocumentationAttribute.EInfoType.Unspecified)] public string Icon = default;
    [Documentation("Number of scenario (for sorting in UI).", DocumentationAttribute.EInfoType.Unspecified)] public int Number = default;
    /// <summary>
    /// Per its documentation, 0 means a random seed is used instead of a fixed one.
    /// </summary>
    [Documentation("Seed of the map. Leave at 0 for random seed.", DocumentationAttribute.EInfoType.Unspecified)] public int MapSeed=default;
    /// <summary>
    /// Starts as an empty array rather than null, so code reading it can loop without a null check.
    /// </summary>
    [NotNull, Documentation("List of modifiers.", DocumentationAttribute.EInfoType.Unspecified)] public string[] Modifiers = {};
    [Documentation("Is tutorial? For metrics and inclusion in tutorial menu.", DocumentationAttribute.EInfoType.Unspecified)] public bool Tutorial = false;
    [Documentation("Description string.", DocumentationAttribute.EInfoType.Unspecified)] [NotNull] public string Description = "";
}
