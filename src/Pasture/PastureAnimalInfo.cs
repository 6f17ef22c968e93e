/*
 * Serializable settings for a pasture animal, instantiated as PastureAnimalCC: taming difficulty,
 * the single object type it yields, and the yield interval.
 */
using System;

[Serializable]
[Documentation("Pasture animal.", DocumentationAttribute.EInfoType.Actor)]
public class PastureAnimalInfo : ComponentInfo
{
    public override Type InstantiationType => typeof(PastureAnimalCC);

    [Documentation("How hard is it to tame this animal.", DocumentationAttribute.EInfoType.Unspecified)]
    public float TamingDifficulty = 1f;

    /// <summary>
    /// One object type name, unlike the recipe string that MinesTo holds.
    /// </summary>
    [Documentation("What can be yielded from this animal? Single object type.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Yield;
    
    [Documentation("How long does it take until this animal can be milked etc.?", DocumentationAttribute.EInfoType.Unspecified)]
    public float YieldInterval = 120f;
}
