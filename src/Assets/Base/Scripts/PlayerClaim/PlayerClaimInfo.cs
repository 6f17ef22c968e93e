/*
 * Building data for player claims; instances are created as PlayerClaimCC components.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Documentation("Thing that expands territory.", DocumentationAttribute.EInfoType.Building)]
[UsedImplicitly]
public class PlayerClaimInfo : ClaimInfo
{
    public override Type InstantiationType => typeof(PlayerClaimCC);
}
