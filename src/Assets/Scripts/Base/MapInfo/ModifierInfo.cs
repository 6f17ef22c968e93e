/*
 * Serializable map-modifier component describing how a modifier is grouped, ordered and shown on
 * the custom map screen. It holds data only. The group rules named in its documentation strings
 * (one per group, mandatory, multichoice, default) are not checked or enforced anywhere in this
 * class.
 */
using System;

[Serializable]
[Documentation("A map modifier controls the map generation process or adds objectives and goals.",
    DocumentationAttribute.EInfoType.MapModifier)]
public class ModifierInfo : ComponentInfo
{
    [Documentation("Group of this modifier. Only one modifier of a given group can be active at the same time (e.g. map size)",
        DocumentationAttribute.EInfoType.Unspecified)]
    public string Group;

    [Documentation("A map needs to have one of these. (e.g. map size)",
        DocumentationAttribute.EInfoType.Unspecified)]
    public bool GroupIsMandatory;

    [Documentation("A map can have multiple from this group", DocumentationAttribute.EInfoType.Unspecified)]
    public bool GroupIsMultichoice;

    [Documentation("Is default of given group.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool GroupDefault;

    /// <summary>
    /// A float, so an item can be placed between two existing ones, e.g. 1.5 between 1 and 2.
    /// </summary>
    [Documentation("Order in which group items are placed.", DocumentationAttribute.EInfoType.Unspecified)]
    public float GroupIndex;

    /// <summary>
    /// Icon, Description and IntroText start as empty strings rather than null.
    /// </summary>
    [Documentation("Icon to use in UI.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Icon = "";

    [Documentation("Description key.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Description = "";

    [Documentation("Name of the introductory text key.", DocumentationAttribute.EInfoType.Unspecified)]
    public string IntroText = "";

    /// <summary>
    /// Visible, SpawnOnRandomMaps and AutoSpawn all default to true, so a modifier must opt out of
    /// each explicitly.
    /// </summary>
    [Documentation("Visible in the custom map screen.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Visible = true;

    [Documentation("Spawns on random maps. (vs. only when selected manually on the custom map screen)",
        DocumentationAttribute.EInfoType.Unspecified)]
    public bool SpawnOnRandomMaps = true;

    [Documentation("Automatically add one of this group to every map?",
        DocumentationAttribute.EInfoType.Unspecified)]
    public bool AutoSpawn = true;
}
