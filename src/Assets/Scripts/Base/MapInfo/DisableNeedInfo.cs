/*
 * A serializable map modifier listing the needs to switch off; its list starts empty rather than
 * null, matching its NotNull mark.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Colonists on this map do not have the given needs.", DocumentationAttribute.EInfoType.MapModifier)]
public class DisableNeedInfo : ComponentInfo
{
    [NotNull, ItemNotNull]
    [Documentation("Comma-separated names of the needs to disable (e.g. Food,Drink).")]
    public string[] Identifiers = new string[0];
}
