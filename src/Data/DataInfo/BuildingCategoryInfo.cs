using System;
using JetBrains.Annotations;

/// <item type="Class">
/// <description>
/// A category of the build menu.
/// </description>
/// <group>Data</group>
/// </item>
[Serializable]
[Documentation("A category of the build menu.", DocumentationAttribute.EInfoType.Data)]
public class BuildingCategoryInfo : ComponentInfo
{
    /// <summary>Name of the category, as buildings give it in their Category.</summary>
    [NotNull]
    [Documentation("Name of the category, as buildings give it in their Category.", DocumentationAttribute.EInfoType.Unspecified)]
    public string CategoryName = "";

    /// <summary>Icon of the category button: an icon name or an object type.</summary>
    [CanBeNull]
    [Documentation("Icon of the category button: an icon name or an object type.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Icon;
}
