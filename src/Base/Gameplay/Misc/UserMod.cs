/*
 * Defines the data a mod description carries. UserModInfo holds the mod's name, version, load
 * priority, required mods and tags. UserModAuthor holds one author's name, optional contact fields
 * and role. Neither class contains logic; the Documentation attributes supply the description text
 * for each field, and ModName and AuthorName carry CheckInjection.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[System.Serializable]
[Documentation("Information about the mod.", DocumentationAttribute.EInfoType.ModDescription)]
public class UserModInfo : ComponentInfo {
    [CheckInjection]
    [Documentation("Name of the mod.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public string ModName;

    [DocumentationAttribute("Version number", DocumentationAttribute.EInfoType.Unspecified)]
    public float Version = 0.1f;

    [DocumentationAttribute("Loading priority of this mod. Lower priority = loaded earlier.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Priority;

    /// <summary>
    /// Required may be null when the mod depends on no other mods.
    /// </summary>
    [CanBeNull]
    [Documentation("Optional: Names of required other mods.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public string[] Required;

    [CanBeNull]
    [Documentation("Tags to be attached to this item. Tags can be: Item, Animal, Gameplay, Workshop, Vehicle, Terrain, Diorama, Other, Building, Farming, Bundle",
        DocumentationAttribute.EInfoType.Unspecified)]
    public string[] Tags = new string[] { "Other" };
}

[System.Serializable]
[Documentation("Information about the author of the mod. You can have multiple of these in a file. (optional)",
    DocumentationAttribute.EInfoType.ModDescription)]
public class UserModAuthor : ComponentInfo {
    [CheckInjection]
    [Documentation("Name/nickname of the author.", DocumentationAttribute.EInfoType.Unspecified)]
    public string AuthorName;

    [CanBeNull]
    [Documentation("Your ID on discord (optional).", DocumentationAttribute.EInfoType.Unspecified)]
    public string DiscordID;

    [CanBeNull]
    [Documentation("Your ID on Steam (optional).", DocumentationAttribute.EInfoType.Unspecified)]
    public string SteamID;

    [CanBeNull]
    [Documentation("Email of the author (optional).", DocumentationAttribute.EInfoType.Unspecified)]
    public string Email;

    [CanBeNull]
    [Documentation("Creator, Co-Creator etc. (optional).", DocumentationAttribute.EInfoType.Unspecified)]
    public string Role;
}
