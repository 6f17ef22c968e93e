/*
 * Defines the zeppelin unit. ZeppelinInfo holds its tuning values, and ZeppelinCC flies toward
 * whatever target the behaviour coroutine sets while being pushed apart from nearby zeppelins.
 * Start hands ZeppelinBehaviorFunctions.Logic to the dispatcher, so movement and decisions are
 * split between the two. The depot and cargo references are saved as strings and resolved again
 * after loading. Zeppelins whose depot cannot be resolved are destroyed.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Serializable]
[Documentation("Adds a zeppelin controller.", DocumentationAttribute.EInfoType.Vehicle)]
public class ZeppelinInfo : ComponentInfo
{
    public override Type InstantiationType => typeof(ZeppelinCC);

    /// <summary>
    /// In FixedUpdate this is the fraction of speed removed per second of simulation.
    /// </summary>
    [Documentation("Wind resistance.")]    public float Resistance   = 1;
    [Documentation("Acceleration in t/m².")]  public float Acceleration = 1;
    /// <summary>
    /// Height added above pickup, drop and wander points for cruising.
    /// </summary>
    [Documentation("Travel altitude.")] public float Altitude     = 1;
}

[Serializable]
public class ZeppelinCC : CarryingThingCC<ZeppelinInfo>, IFinalizationCallbackReceiver
{
    public Vector3 speed;
    public Vector3 target;

    [SerializeField] private string _depot;
    [SerializeField] private string _carriedItem;
    [SerializeField] private string _inTransport;

    [CanBeNull] public GameObject inTransport;
    [CanBeNull] public GameObject carriedItem;
    [NotNull] public ZeppelinFactoryCC depot;
    [Inject, NotNull] private List<ZeppelinCC> zeppelins;
    [Inject, NotNull] private ObjectDestroyer objectDestroyer;
    [Inject, NotNull] private ZeppelinBehaviorFunctions behaviorFunctions;

    /// <summary>
    /// Copies the injected fields from the shared fast path. A missing behaviorFunctions throws
    /// here because Start dereferences it.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        zeppelins       = injectionFastPath.zeppelins;
        objectDestroyer = injectionFastPath.objectDestroyer;
        if (injectionFastPath.behaviorFunctions == null)
        {
            throw new NullReferenceException("injectionFastPath.behaviorFunctions");
        }

        behaviorFunctions = injectionFastPath.behaviorFunctions;
    }

    public void OnFinalize()
    {
        var mr = GetComponent<MeshRenderer>();
        if (mr != null)
        {
            mr.enabled = true;
        }
    }

    public void Start()
    {
        WelmeraThreadDispatcher.Register(behaviorFunctions.Logic(this));
    }

    private float repulsionforce = 1;

    /// <summary>
    /// Accelerates toward target at type.Acceleration. The direction is normalized only beyond one
    /// unit, so the pull fades linearly inside that radius, and it is divided by 2.5 within three
    /// units. At 2 units away, for example, the acceleration is 0.4 × Acceleration. Speed then
    /// decays by Resistance × fixedDeltaTime each step, giving a factor of 0.98 for Resistance 1
    /// and a 0.02 step.
    /// </summary>
    private void FixedUpdate()
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        var tfm = transform;
        if (tfm == null)
        {
            throw new NullReferenceException("transform");
        }


        var towardsTarget    = target - tfm.position;
        var isMovingTowards = towardsTarget.sqrMagnitude > 9;
        if (towardsTarget.sqrMagnitude > 1)
        {
            towardsTarget = towardsTarget.normalized;
        }

        var acceleration = towardsTarget * type.Acceleration;

        if (!isMovingTowards)
        {
            acceleration /= 2.5f;
        }

        speed += acceleration * Time.fixedDeltaTime;

        speed *= 1 - type.Resistance * Time.fixedDeltaTime;

        // Every other zeppelin with a Dist2 below 0.25 pushes this one away along the line between
        // their positions, scaled by repulsionforce.
        foreach (var zc in zeppelins)
        {
            if (zc != this)
            {
                if (zc.Dist2(this) < 0.25f)
                {
                    var dir    = this.SafePosition() - zc.SafePosition();
                    var change = repulsionforce * Time.fixedDeltaTime * dir;
                    speed += change;
                }
            }
        }

        tfm.position += Time.fixedDeltaTime * speed;

        if (isMovingTowards)
        {
            // Beyond three units the direction is already normalized, so the slerp rate depends on
            // speed and height alone. Near the target the heading eases toward Vector3.right.
            tfm.rotation = Quaternion.Slerp(tfm.rotation, Quaternion.LookRotation(speed, Vector3.up),
                Time.fixedDeltaTime * speed.magnitude * towardsTarget.sqrMagnitude * tfm.position.y * 0.75f);
        }
        else
        {
            tfm.rotation = Quaternion.Slerp(tfm.rotation, Quaternion.LookRotation(Vector3.right, Vector3.up),
                Time.fixedDeltaTime / 2);
        }

        // Only the yaw is kept, so any pitch or roll from the slerp is dropped.
        tfm.rotation = Quaternion.Euler(0f, tfm.rotation.eulerAngles.y, 0);
    }


    /// <summary>
    /// Stores the depot and both cargo references as strings through SerializationUtil;
    /// OnDelayedDeserialize reverses this.
    /// </summary>
    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        SerializationUtil.MonoBehaviourToString(depot, ref _depot);

        SerializationUtil.GameObjectToString(inTransport, ref _inTransport);
        SerializationUtil.GameObjectToString(carriedItem, ref _carriedItem);
    }

    public override void OnDelayedDeserialize()
    {
        SerializationUtil.StringToMonoBehaviour(_depot, ref depot);

        // Each reference is restored in its own try block, so a failure is logged and the rest
        // still loads.
        try
        {
            if (!string.IsNullOrEmpty(_inTransport))
            {
                SerializationUtil.StringToGameObject(_inTransport, ref inTransport);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error deserializing _inTransport {_inTransport}: {e}");
        }

        try
        {
            if (!string.IsNullOrEmpty(_carriedItem))
            {
                SerializationUtil.StringToGameObject(_carriedItem, ref carriedItem);
                if (carriedItem == null)
                {
                    throw new NullReferenceException(nameof(carriedItem));
                }

                // The carried item's tile processes a pickup of it and the item is reserved again,
                // which restores the aboard state.
                carriedItem.GetTile().NN("citile").ProcessPickup(carriedItem, null, true);
                this.Reserve(carriedItem);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error deserializing _carriedItem {_carriedItem}: {e}");
        }

        // A zeppelin whose depot reference did not resolve is destroyed during loading.
        if (depot == null)
        {
            Debug.LogWarning("Destroying ghost zeppelin");
            if (this == null)
            {
                throw new NullReferenceException("this");
            }

            objectDestroyer.Destroy(gameObject, true);
        }
    }
}
