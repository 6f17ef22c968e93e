/*
 * Scenery data for mountains, instantiated as MountainCC.
 */
using System;
using UnityEngine;

[Serializable]
[Documentation("A mountain.", DocumentationAttribute.EInfoType.Scenery)]
public class MountainInfo : ComponentInfo
{
    public override Type InstantiationType => typeof(MountainCC);
}
