/*
 * Provides the shared controller for placed buildings of any BuildingInfo type. InjectFrom takes
 * services from a fast-path container, and Init fills Seats from the type's
 * SettlerInteractionSpots and the faction from the object's Meta. The interaction-spot methods
 * turn seat offsets into world positions and rotations. BeginDeconstruction starts a coroutine
 * that sinks the building, puffs smoke and finally hands it to the ObjectDestroyer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;

public class BuildingCC<T> : WorldObjectController<T>, IDeconstructable, IBuilding where T : BuildingInfo
{
    [NotNull]
    public readonly List<Seat> Seats = new List<Seat>();

    [NotNull] [Inject] protected ObjectDestroyer objectDestroyer;

    [NotNull] [Inject] private SmokeCloudEvent smokeCloudEvent;

    [NotNull] [Inject] private SoundEvent soundEvent;

    public Faction faction = Faction.Neutral;

    private const float deconstructSpeed = 0.5f;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        objectDestroyer = injectionFastPath.objectDestroyer;
        smokeCloudEvent = injectionFastPath.smokeCloudEvent;
        soundEvent = injectionFastPath.soundEvent;

        // Only subclasses that also implement IWarningFlagTarget get a WarningFlagSpawnerCC
        // attached.
        if (this is IWarningFlagTarget target)
        {
            gameObject.AddComponentNotNull<WarningFlagSpawnerCC>().Init(injectionFastPath, target);
        }


        // The buildingPlaced signal fires once per InjectFrom call, after the services are
        // assigned.
        injectionFastPath.buildingPlaced.Fire();
    }

    /// <summary>
    /// Unity's overloaded null check returns null here for a destroyed component instead of
    /// touching its gameObject.
    /// </summary>
    public virtual GameObject DeconstuctableObject() => this != null ? gameObject : null;

    public void SetFaction(Faction _faction) => faction = _faction;


    public void BeginDeconstruction() => WelmeraThreadDispatcher.Register(DestructionProcess());

    private IEnumerator DestructionProcess()
    {
        // Yielding first delays the work by one frame, so the destroyed-object check runs only
        // after that frame.
        yield return null;

        if (this == null)
        {
            yield break;
        }

        soundEvent.Fire("Deconstruct", gameObject);

        var progress = 0.0f;

        // Progress and the downward Translate both grow by deltaTime times 0.5 per frame. The loop
        // therefore lasts about 4 seconds and sinks the object about 2 units along its local up
        // axis.
        while (progress < 2.0f)
        {
            if (this == null || transform == null)
            {
                yield break;
            }

            progress += Time.deltaTime * deconstructSpeed;
            transform.Translate(0, -Time.deltaTime * deconstructSpeed, 0);

            // The smoke chance per frame scales with Size squared. For example, Size 2 at 60 fps
            // gives 2*2*2*0.0167 ≈ 0.13 per frame, about 8 clouds a second, and at most one per
            // frame.
            var probabitlity = objectType.baseInfo.Size * objectType.baseInfo.Size * 2 * Time.deltaTime;
            if (Random.value < probabitlity)
            {
                // The cloud appears 0.5 above the pivot, scattered within ±0.4*Size along the
                // world forward and right axes, not the building's own axes.
                var position = transform.position + Vector3.up * 0.5f
                                                  + objectType.baseInfo.Size * (0.4f - 0.8f * Random.value) *
                                                  Vector3.forward
                                                  + objectType.baseInfo.Size * (0.4f - 0.8f * Random.value) *
                                                  Vector3.right;
                smokeCloudEvent.Fire(position, 0f, null);
            }

            yield return null;
        }

        if (this != null && gameObject != null)
        {
            objectDestroyer.Destroy(gameObject, true);
        }
    }

    /// <summary>
    /// A building counts as under construction while a ConstructionJobCC component is attached.
    /// </summary>
    public bool BeingBuilt() => GetComponent<ConstructionJobCC>() != null;

    [NotNull]
    public ObjectType GetObjectType() => objectType;

    #region InteractionSpot

    private Vector3 GetInteractionSpotLocal(int i = 0)
    {
        var spot = Seats.SafeGetByIndex(i);

        // When no seat comes back for index i, the building origin (zero offset or zero rotation)
        // is used.
        if (spot == null)
        {
            return Vector3.zero;
        }

        return spot.posrot.position;
    }

    private Vector3 GetInteractionRotationLocal(int i = 0)
    {
        var spot = Seats.SafeGetByIndex(i);

        if (spot == null)
        {
            return Vector3.zero;
        }

        return spot.posrot.rotation;
    }

    /// <summary>
    /// The local offset is rotated by the building and then moved to its position. For example, a
    /// building at (10,0,5) turned 90° about Y maps seat offset (1,0,0) to (10,0,4).
    /// </summary>
    public Vector3 GetInteractionSpotGlobal(int i = 0) =>
        this.SafeRotation() * GetInteractionSpotLocal(i) + this.SafePosition();

    /// <summary>
    /// The rotation is the seat's Euler angles added component-wise to the building's Euler angles,
    /// with no quaternion composition.
    /// </summary>
    public Vector3 GetInteractionRotationGlobal(int i = 0) =>
        GetInteractionRotationLocal(i) + this.SafeRotation().eulerAngles;

    public Vector3 GetInteractionSpotGlobal([NotNull] Seat s) => this.SafeRotation() * s.posrot.position + this.SafePosition();

    public Vector3 GetInteractionRotationGlobal([NotNull] Seat s) => s.posrot.rotation + this.SafeRotation().eulerAngles;

    #endregion

    public override void Init(T _type, ObjectType _objectType)
    {
        base.Init(_type, _objectType);

        var ocs = gameObject.Meta();

        faction = ocs.faction;

        // Seats are appended, not cleared, so a second Init would add the spots again.
        if (type.SettlerInteractionSpots != null)
        {
            Seats.AddRange(type.SettlerInteractionSpots.Select(i => new Seat {posrot = i}));
        }
    }


    public class Seat
    {
        public PositionAndRotation posrot;
    }

    public virtual (bool, string) Warning() => (false, "");

    public override Vector3 WarningFlagPosition()
    {
        if (this == null || transform == null)
        {
            return Vector3.zero;
        }

        // The type's flag offset is rotated with the building so the flag stays at the same
        // relative place.
        return transform.position + transform.rotation * type.WarningFlagPosition;
    }
}
