/*
 * A serializable map modifier holding the replacement targets as one count*name string, null when
 * unset.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Replaces the production targets of the map.", DocumentationAttribute.EInfoType.MapModifier)]
public class OverrideTargetProductionInfo : ComponentInfo
{
    [CanBeNull]
    [Documentation("Goods to produce, e.g. 5*Plank,2*Bread")]
    public string Target;
}
