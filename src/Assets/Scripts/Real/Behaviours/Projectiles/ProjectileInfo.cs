/*
 * Holds the damage and travel speed settings for a projectile fired from a weapon;
 * InstantiationType names ProjectileCC as its component type.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("A projectile fired from a weapon.", DocumentationAttribute.EInfoType.Actor)]
public class ProjectileInfo : ComponentInfo
{
    [Documentation("Damage done by projectile when hitting an enemy.")]
    public float Damage;

    [Documentation("Speed in t/s at which projectile travels.")]
    public float Speed;

    [NotNull] public override Type InstantiationType => typeof(ProjectileCC);
}
