/*
 * Serializable data for mineable scenery; its SystemType is MineableContentCreator, which turns
 * MinesTo, RandomLootAmount, SpawnOnRemove and AttachToSoil into the object's content.
 */
using System;

[Serializable]
[Documentation("Things that can be mined, e.g. trees", DocumentationAttribute.EInfoType.Scenery)]
public class MineableInfo : ComponentInfo
{
    public override Type SystemType => typeof(MineableContentCreator);

    [Documentation("Base time required to mine this object.", DocumentationAttribute.EInfoType.Unspecified)]
    public int TimeToMine = 30;

    [Documentation("List of things you get from mining.", DocumentationAttribute.EInfoType.Unspecified)]
    public string MinesTo;

    [Documentation("List of random loot you get from mining.", DocumentationAttribute.EInfoType.Unspecified)]
    public int RandomLootAmount;

    [Documentation("Thing to spawn after last element is mined.", DocumentationAttribute.EInfoType.Unspecified)]
    public string SpawnOnRemove;

    [Documentation("Attach to underlying object, e.g. ore -> soil tile.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool AttachToSoil;
}
