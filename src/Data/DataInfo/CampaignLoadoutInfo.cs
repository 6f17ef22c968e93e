using System;
using JetBrains.Annotations;

/// <item type="Class">
/// <description>
/// A loadout to choose from when starting a campaign.
/// </description>
/// <group>Data</group>
/// </item>
[Serializable]
[Documentation("A loadout to choose from when starting a campaign.", DocumentationAttribute.EInfoType.Data)]
public class CampaignLoadoutInfo : ComponentInfo
{
    /// <summary>Colonists and goods taken along, e.g. 4*SettlerMale,4*SettlerFemale,8*Log</summary>
    [NotNull]
    [Documentation("Colonists and goods taken along, e.g. 4*SettlerMale,4*SettlerFemale,8*Log", DocumentationAttribute.EInfoType.Unspecified)]
    public string Content = "";
}
