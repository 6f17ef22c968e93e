/*
 * Building data for enemy camps, whose instances are created as EnemyClaimCC components.
 */
using System;
using UnityEngine;

[Documentation("Thing that expands territory.", DocumentationAttribute.EInfoType.Building)]
public class EnemyClaimInfo : ClaimInfo
{
    public override Type InstantiationType => typeof(EnemyClaimCC);
}
