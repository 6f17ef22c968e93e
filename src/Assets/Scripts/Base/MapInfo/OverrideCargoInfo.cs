/*
 * A serializable map modifier whose four fields describe the replacement cargo: a tier, how much
 * of its targets, extra colonists as count*name pairs, and a skill bonus.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Replaces the cargo the colonists bring with the production targets of a tier.", DocumentationAttribute.EInfoType.MapModifier)]
public class OverrideCargoInfo : ComponentInfo
{
    [Documentation("Tier whose production targets make up the cargo.")]
    public int Tier;

    /// <summary>
    /// For example, 0.5 stands for half of the tier's targets.
    /// </summary>
    [Documentation("Part of the tier's targets to bring (0 to 1).")]
    public float Progress;

    [CanBeNull]
    [Documentation("Additional colonists, e.g. 2*SettlerMale,1*SettlerFemale")]
    public string Colonists;

    [Documentation("Experience levels added to all skills of the player's colonists.")]
    public float AddXPLevels;
}
