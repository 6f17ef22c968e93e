using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Changes how often things spawn on this map.", DocumentationAttribute.EInfoType.MapModifier)]
public class SpawnModifierInfo : ComponentInfo
{
    /// <summary>Comma-separated factors on spawn frequencies, object type first (e.g. Tree*2,Rock*0.5).</summary>
    [NotNull]
    [Documentation("Comma-separated factors on spawn frequencies, object type first (e.g. Tree*2,Rock*0.5).", DocumentationAttribute.EInfoType.Unspecified)]
    public string SpawnModifiers = "";
}
