/*
 * Moves a projectile each frame towards a point half a unit above its target, turning it to face
 * that way. It damages the target once it is within one frame's step, then removes itself. The
 * target reference is saved as a string and restored after loading.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// A projectile flying from where it was fired to its target, which it damages on arrival.
/// </summary>
[Serializable]
public class ProjectileCC : WorldObjectController<ProjectileInfo>
{
    [CanBeNull] public HitpointCC target;

    [NotNull] private ObjectDestroyer objectDestroyer;

    [SerializeField] private string _target;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        objectDestroyer = injectionFastPath.objectDestroyer;
    }

    private void Update()
    {
        // If the target is gone, the projectile is removed without dealing damage.
        if (target == null || target.transform == null)
        {
            objectDestroyer.Destroy(gameObject);
            return;
        }

        var delta = target.transform.position + Vector3.up * 0.5f - transform.position;
        var step = type.Speed * Time.deltaTime;
        // For example, Speed 10 at 0.02 s per frame gives a step of 0.2. Within 0.2 units the hit
        // lands this frame instead of moving past the target.
        if (delta.magnitude <= step)
        {
            // Damage is a float rounded to whole hit points; Mathf.RoundToInt rounds 2.5 to 2 and
            // 3.5 to 4.
            target.Damage(Mathf.RoundToInt(type.Damage));
            objectDestroyer.Destroy(gameObject);
            return;
        }

        transform.rotation = Quaternion.LookRotation(delta);
        transform.position += delta.normalized * step;
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        SerializationUtil.MonoBehaviourToString(target, ref _target);
    }

    public override void OnDelayedDeserialize()
    {
        base.OnDelayedDeserialize();
        SerializationUtil.StringToMonoBehaviour(_target, ref target);
    }
}
