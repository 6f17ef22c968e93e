/*
 * Workshop info that differs from its base only by instantiating AutomaticWorkshopCC as its
 * component.
 */
using System;
using UnityEngine;
using JetBrains.Annotations;
using Zenject;

[Documentation("A workshop that produces automatically given it has the required inputs.", DocumentationAttribute.EInfoType.Building)]
public class AutomaticWorkshopInfo : AbstractWorkshopInfo
{
    public override Type InstantiationType => typeof(AutomaticWorkshopCC);
}
