/*
 * Declares vein scenery info that instantiates VeinCC, a world-object controller whose injection
 * hook takes nothing from the fast path.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
[Documentation("A vein.", DocumentationAttribute.EInfoType.Scenery)]
[UsedImplicitly]
public class VeinInfo : ComponentInfo
{
    public override Type InstantiationType => typeof(VeinCC);
}

[Serializable]
public class VeinCC : WorldObjectController<VeinInfo>
{
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
    }
}
